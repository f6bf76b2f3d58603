/*
 * Converts CSS-style hex colour strings into RgbaColor values and turns the alpha byte into a
 * 0-to-1 fraction. Parsing never throws: blank input, unsupported lengths and non-hex digits all
 * yield opaque black.
 */
using System;

namespace DrabeRia.Common.PdfGenerator.Core.Utilities
{
    public class ColorUtils
    {
        public static RgbaColor HexToRGBA(string hexValue)
        {
            try
            {
                if (hexValue == null || string.IsNullOrWhiteSpace(hexValue))
                {
                    return new RgbaColor(0, 0, 0, 255);
                }

                // Every '#' is removed, not just a leading one, so the remaining length alone
                // selects the format.
                var text = hexValue.Replace("#", "");

                //handles shorthand format
                byte r, g, b;
                byte alpha = 255;

                switch (text.Length)
                {
                    // Shorthand doubles each digit: "f80" gives "ff", "88", "00", i.e. 255, 136,
                    // 0, fully opaque.
                    case 3:
                        r = Convert.ToByte(string.Format("{0}{0}", text.Substring(0, 1)), 16);
                        g = Convert.ToByte(string.Format("{0}{0}", text.Substring(1, 1)), 16);
                        b = Convert.ToByte(string.Format("{0}{0}", text.Substring(2, 1)), 16);
                        return new RgbaColor(r, g, b, alpha);
                    // In the four- and eight-digit forms the alpha comes last, so "ff000080" is
                    // red at alpha 128.
                    case 4:
                        r = Convert.ToByte(string.Format("{0}{0}", text.Substring(0, 1)), 16);
                        g = Convert.ToByte(string.Format("{0}{0}", text.Substring(1, 1)), 16);
                        b = Convert.ToByte(string.Format("{0}{0}", text.Substring(2, 1)), 16);
                        alpha = Convert.ToByte(string.Format("{0}{0}", text.Substring(3, 1)), 16);
                        return new RgbaColor(r, g, b, alpha);
                    case 6:
                        r = Convert.ToByte(text.Substring(0, 2), 16);
                        g = Convert.ToByte(text.Substring(2, 2), 16);
                        b = Convert.ToByte(text.Substring(4, 2), 16);
                        return new RgbaColor(r, g, b, alpha);
                    case 8:
                        r = Convert.ToByte(text.Substring(0, 2), 16);
                        g = Convert.ToByte(text.Substring(2, 2), 16);
                        b = Convert.ToByte(text.Substring(4, 2), 16);
                        alpha = Convert.ToByte(text.Substring(6, 2), 16);
                        return new RgbaColor(r, g, b, alpha);
                    default:
                        return new RgbaColor(0, 0, 0, 255);
                }
            }
            catch
            {
                // Convert.ToByte throws on characters outside 0-9a-f, which lands here and gives
                // opaque black.
                return new RgbaColor(0, 0, 0, 255);
            }
        }

        /// <summary>
        /// Scales the 0-255 alpha byte to 0..1, e.g. 128 becomes about 0.502.
        /// </summary>
        public static double GetColorAlpha(RgbaColor color)
        {
            return (double)color.A / 255;
        }
    }


    /// <summary>
    /// Immutable once built; the parameterless constructor leaves all four channels at 0.
    /// </summary>
    public class RgbaColor
    {
        public RgbaColor()
        {
        }

        public RgbaColor(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte A { get; }

        public byte B { get; }

        public byte G { get; }

        public byte R { get; }
    }

}
