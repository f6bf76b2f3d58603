using System;
using System.Linq;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Provides methods for color space conversion.
    /// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class PdfColorUtility
    {
		/// <summary>
		/// Converts color from CMYK color space to RGB color space.
		/// </summary>
		public static void ConvertCmykToRgb(byte[] cmyk, int cmykOffset, byte[] rgb, int rgbOffset)
		{
			// Inverted 0..255 values: 255 means no ink of that colorant.
			double c1 = 255 - cmyk[cmykOffset];
			double m1 = 255 - cmyk[cmykOffset + 1];
			double y1 = 255 - cmyk[cmykOffset + 2];
			double k = 255 - cmyk[cmykOffset + 3];

			// Polynomial fit in the inverted values, later scaled by the inverted black k. For
			// example, with no ink the red term is about 250.9, and 250.9*255/255 + 0.5 gives 251
			// after truncation.
			double r = 80.0 + 0.5882 * c1 - 0.3529 * m1 - 0.1373 * y1 + 0.00185 * c1 * m1 + 0.00046 * y1 * c1;
			double g = 66.0 - 0.1961 * c1 + 0.2745 * m1 - 0.0627 * y1 + 0.00215 * c1 * m1 + 0.00008 * y1 * c1 + 0.00062 * y1 * m1;
			double b = 86.0 - 0.3255 * c1 - 0.1569 * m1 + 0.1647 * y1 + 0.00046 * c1 * m1 + 0.00123 * y1 * c1 + 0.00215 * y1 * m1;

			// The +0.5 rounds, because the byte cast truncates; clamping keeps the cast from
			// wrapping.
			r = r * k / 255 + 0.5;
			r = r > 255 ? 255 : r;
			r = r < 0 ? 0 : r;

			g = g * k / 255 + 0.5;
			g = g > 255 ? 255 : g;
			g = g < 0 ? 0 : g;

			b = b * k / 255 + 0.5;
			b = b > 255 ? 255 : b;
			b = b < 0 ? 0 : b;

			rgb[rgbOffset] = (byte)r;
			rgb[rgbOffset + 1] = (byte)g;
			rgb[rgbOffset + 2] = (byte)b;
		}

        /// <summary>
        /// Converts color from CMYK color space to RGB color space.
        /// </summary>
        public static void ConvertCmykToRgb(double[] cmyk, int cmykOffset, ref double r, ref double g, ref double b)
        {
            // Interpolates over the 16 corners of the CMYK unit cube. Each product weights one
            // corner, and each corner has its own fixed RGB value.
            double c = 1.0 - cmyk[cmykOffset];
            double m = 1.0 - cmyk[cmykOffset + 1];
            double y = 1.0 - cmyk[cmykOffset + 2];
            double k = 1.0 - cmyk[cmykOffset + 3];

            //cmyk array
            //0: cyan; 1: magenta; 2: yellow; 3: black;

            //result = c * m * y * k
            double result = c * m * y * k;
            // The corner with no ink maps to white, 1.0 for each channel.
            r = g = b = result;

            //result = c * m * y * black
            result = c * m * y * cmyk[cmykOffset + 3];
            r += 0.1373 * result;
            g += 0.1216 * result;
            b += 0.1255 * result;

            //result= c * m * yellow * k
            result = c * m * cmyk[cmykOffset + 2] * k;
            r += result;
            g += 0.9490 * result;

            //result= c * m * yellow * black
            result = c * m * cmyk[cmykOffset + 2] * cmyk[cmykOffset + 3];
            r += 0.1098 * result;
            g += 0.1020 * result;

            //result= c * magenta * y * k
            result = c * cmyk[cmykOffset + 1] * y * k;
            r += 0.9255 * result;
            b += 0.5490 * result;

            //result= c * magenta * y * black
            result = c * cmyk[cmykOffset + 1] * y * cmyk[cmykOffset + 3];
            r += 0.1412 * result;

            //result= c * magenta * yellow * k
            result = c * cmyk[cmykOffset + 1] * cmyk[cmykOffset + 2] * k;
            r += 0.9294 * result;
            g += 0.1098 * result;
            b += 0.1412 * result;

            //result= c * magenta * yellow * black
            result = c * cmyk[cmykOffset + 1] * cmyk[cmykOffset + 2] * cmyk[cmykOffset + 3];
            r += 0.1333 * result;

            //result= cyan * m * y * k
            result = cmyk[cmykOffset] * m * y * k;
            g += 0.6784 * result;
            b += 0.9373 * result;

            //result= cyan * m * y * black
            result = cmyk[cmykOffset] * m * y * cmyk[cmykOffset + 3];
            g += 0.0588 * result;
            b += 0.1412 * result;

            //result= cyan * m * yellow * k
            result = cmyk[cmykOffset] * m * cmyk[cmykOffset + 2] * k;
            g += 0.6510 * result;
            b += 0.3137 * result;

            //result= cyan * m * yellow * black
            result = cmyk[cmykOffset] * m * cmyk[cmykOffset + 2] * cmyk[cmykOffset + 3];
            g += 0.0745 * result;

            //result= cyan * magenta * y * k
            result = cmyk[cmykOffset] * cmyk[cmykOffset + 1] * y * k;
            r += 0.1804 * result;
            g += 0.1922 * result;
            b += 0.5725 * result;

            //result= cyan * magenta * y * black
            result = cmyk[cmykOffset] * cmyk[cmykOffset + 1] * y * cmyk[cmykOffset + 3];
            b += 0.0078 * result;

            //result= cyan * magenta * yellow * k
            result = cmyk[cmykOffset] * cmyk[cmykOffset + 1] * cmyk[cmykOffset + 2] * k;
            r += 0.2118 * result;
            g += 0.2119 * result;
            b += 0.2235 * result;
        }
        internal static void RebuildControl(double r, double g, double b, out double c, out double m, out double y, out double k)
        {
            // Pure black is handled separately because k = 1 would make the divisions below divide
            // by zero.
            if (r == 0.0 && g == 0.0 && b == 0.0)
            {
                c = m = y = 0.0;
                k = 1.0;
            }
            else
            {
                // K is the part that no channel covers. For example, r=0.5, g=0.25, b=0 gives
                // k=0.5, c=0, m=0.5, y=1.
                k = 1.0 - System.Math.Max(r, System.Math.Max(g, b));
                c = (1.0 - r - k) / (1.0 - k);
                m = (1.0 - g - k) / (1.0 - k);
                y = (1.0 - b - k) / (1.0 - k);
            }
        }
    }
}
