/*
 * Holds a single tint value for a separation color space, clamped to 0 to 1 and defaulting to 1,
 * and writes it out as one component.
 */
namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represent color fo the separation color space.
    /// </summary>
    public class PdfSeparationColor : PdfColor
    {
        double tint = 1;

        public PdfSeparationColor(PdfSeparationColorSpace colorSpace)
            : base(colorSpace)
        {
        }

        /// <summary>
        /// Tint of the color.
        /// </summary>
        public double Tint
        {
            get { return tint; }
            set
            {
                tint = value;

                // Out-of-range input is clamped rather than rejected: 1.4 is stored as 1 and -0.2
                // as 0.
                if (tint < 0)
                    tint = 0;

                if (tint > 1)
                    tint = 1;
            }
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override bool Equals(object obj)
        {
            PdfSeparationColor color = obj as PdfSeparationColor;

            if (color == null)
                return false;

            // Two colors are equal only when their ColorSpace values pass this != check and their
            // tints match.
            if (this.ColorSpace != color.ColorSpace)
                return false;

            if (color.Tint != this.Tint)
                return false;

            return true;
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override int GetHashCode()
        {
            return tint.GetHashCode();
        }

        internal override int AllocateAspect(double[] components, int index)
        {
            // Writes one value at index and returns 1, the count of components written.
            components[index] = tint;

            return 1;
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override PdfColor Copy()
        {
            // The copy refers to the same color space object, and the tint goes through the
            // setter, so it stays clamped.
            return new PdfSeparationColor(this.ColorSpace as PdfSeparationColorSpace) { Tint = this.Tint };
        }
    }
}
