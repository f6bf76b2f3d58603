/*
 * Describes the device RGB color space with three components. It turns component values in the 0
 * to 1 range into bytes and builds PdfRgbColor values from component arrays. Every instance
 * compares equal to every other, since the space carries no settings of its own.
 */
using System.ComponentModel;

namespace Mivoza.Pdf.Graphics
{
    public class PdfRgbColorSpace : PdfColorSpace
    {
        public PdfRgbColorSpace()
            : base(Mivoza.Pdf.Core.PdfNames.DeviceRGB)
        {
            this.type = PdfColorSpaceType.Rgb;
        }

        public override bool Equals(object obj)
        {
            return obj is PdfRgbColorSpace;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal override string SearchOutline
        {
            get
            {
                return "/DeviceRGB";
            }
        }

        public override int ColorComponentCount
        {
            get { return 3; }
        }

        internal override PdfColorSpaceType JoinSymbol
        {
            get { return PdfColorSpaceType.Rgb; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ConvertToRgb(double[] color, int colorOffset, byte[] rgb, int rgbOffset)
        {
            // Values above 1 are clamped in the caller's array itself, so the input array is
            // changed as a side effect.
            if (color[colorOffset] > 1)
                color[colorOffset] = 1;

            if (color[colorOffset + 1] > 1)
                color[colorOffset + 1] = 1;

            if (color[colorOffset + 2] > 1)
                color[colorOffset + 2] = 1;

            // Adding 0.5 before the byte cast rounds to the nearest value: 0.5 gives 127.5 + 0.5 =
            // 128, and 1 gives 255.
            rgb[rgbOffset] = (byte)((color[colorOffset] * 255) + 0.5);
            rgb[rgbOffset + 1] = (byte)((color[colorOffset + 1] * 255) + 0.5);
            rgb[rgbOffset + 2] = (byte)((color[colorOffset + 2] * 255) + 0.5);
        }

        internal override void SortConnection(double[] lastVariable, int valuesPosition, double[] variableCache, int variableLength)
        {
            // Copies the three components unchanged, starting at valuesPosition, into
            // variableCache from index variableLength onward.
            variableCache[variableLength] = lastVariable[valuesPosition];
            variableCache[variableLength + 1] = lastVariable[valuesPosition + 1];
            variableCache[variableLength + 2] = lastVariable[valuesPosition + 2];
        }

        internal override PdfColor DisconnectServer(double[] lastVariable)
        {
            // A null array, or one without exactly three values, yields a default PdfRgbColor
            // instead of an exception.
            if (lastVariable == null || lastVariable.Length != 3)
                return new PdfRgbColor();

            return new PdfRgbColor((byte)((255 * lastVariable[0]) + 0.5),
                (byte)((255 * lastVariable[1]) + 0.5),
                (byte)((255 * lastVariable[2]) + 0.5));
        }
    }
}
