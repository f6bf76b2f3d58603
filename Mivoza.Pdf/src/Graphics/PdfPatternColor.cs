using System;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents pattern color.
    /// </summary>
    public class PdfPatternColor : PdfColor
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of the PdfPatternColor class.
        /// </summary>
        /// <param name="colorSpace"></param>
        public PdfPatternColor(PdfPatternColorSpace colorSpace)
            : base(colorSpace)
        {
        }

        #endregion

        #region Object overloads

        /// <summary>
        /// Overrides base Equals method. Returns true if object equal current object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // A null argument or an object of any other type fails the cast and gives false.
            PdfPatternColor pc = obj as PdfPatternColor;
            if (pc == null)
            {
                return false;
            }

            // This compares references unless PdfColorSpace overloads the != operator. Two colours
            // count as equal only when they share the same colour-space object.
            if (this.ColorSpace != pc.ColorSpace)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overrides base GetHashCode method.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Equal colours share a colour space but may be distinct objects. If the base hash
            // depends on object identity, equal colours can hash differently, so this needs care
            // before the colour is used as a dictionary key.
            return base.GetHashCode();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// A pattern colour adds no numeric components to the values array, so it reports 0 written
        /// and leaves position unchanged.
        /// </summary>
        internal override int AllocateAspect(double[] values, int position)
        {
            return 0;
        }

        /// <summary>
        /// Creates a new instance of PdfPatternColor as copy of current instance.
        /// </summary>
        /// <returns></returns>
        public override PdfColor Copy()
        {
            // The copy reuses the same colour space, so Equals holds between the original and the
            // copy.
            return new PdfPatternColor(this.ColorSpace as PdfPatternColorSpace);
        }

        #endregion
    }
}
