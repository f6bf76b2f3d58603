using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a PDF CMYK color space.
    /// </summary>
    public class PdfCmykColorSpace : PdfColorSpace
    {

        /// <summary>
        /// Creates new instance of PDF CMYK color space.
        /// </summary>
        public PdfCmykColorSpace()
            : base(PdfNames.DeviceCMYK)
        {
            type = PdfColorSpaceType.Cmyk;
        }

        /// <summary>
        /// Checks if other object equals current color space.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Every DeviceCMYK space has no parameters, so any two instances are equal.
            if (obj is PdfCmykColorSpace)
            {
                return true;
            }
            return false;
        }

        internal override string SearchOutline
        {
            get
            {
                // Always the fixed resource name, unlike the generated /CS_ name in the base
                // class.
                return "/DeviceCMYK";
            }
        }

        /// <summary>
        /// Inherited.
        /// </summary>
        public override int GetHashCode()
        {
            // Uses the reference hash while Equals treats all instances as equal, so equal spaces
            // can hash differently.
            return base.GetHashCode();
        }

        /// <summary>
        /// Gets the number of color component in the current color space.
        /// </summary>
        public override int ColorComponentCount
        {
            get
            {
                return 4;
            }
        }

        internal override PdfColorSpaceType JoinSymbol
        {
            get
            {
                return PdfColorSpaceType.Cmyk;
            }
        }

        /// <summary>
        /// <para>
        /// Converts color represented by current colorspace to RGB color.
        /// Calling this method instead of ToRgbColor of the PdfColor have better performance.
        /// </para>
        /// <para>
        /// If passed color parameter is not PdfCmykColor exception with be thrown in DEBUG mode.
        /// </para>
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset)
        {
            double r = 0.0;
            double g = 0.0;
            double b = 0.0;

            PdfColorUtility.ConvertCmykToRgb(color, colorOffset, ref r, ref g, ref b);
            // Adding 0.5 before the byte cast rounds to the nearest value; the utility is relied
            // on to return values in 0..1.
            rgb[rgbOffset] = (byte)(r * 255 + 0.5);
            rgb[rgbOffset + 1] = (byte)(g * 255 + 0.5);
            rgb[rgbOffset + 2] = (byte)(b * 255 + 0.5);
        }

        internal override void SortConnection(double[] source, int sourceOffset, double[] destination, int destinationOffset)
        {
            // DeviceCMYK passes through unchanged, four components in the same order.
            destination[destinationOffset] = source[sourceOffset];
            destination[destinationOffset + 1] = source[sourceOffset + 1];
            destination[destinationOffset + 2] = source[sourceOffset + 2];
            destination[destinationOffset + 3] = source[sourceOffset + 3];
        }

        internal override PdfColor DisconnectServer(double[] components)
        {
            return new PdfCmykColor(components[0], components[1], components[2], components[3]);
        }
    }
}
