using System;
using System.Globalization;

namespace Client.Core.Helpers
{
    /// <summary>
    /// Colour helpers for the hex colours templates carry ("#RGB", "#RRGGBB", "#RRGGBBAA").
    /// Channels and alpha are 0..255.
    /// </summary>
    public static class Colors
    {
        public class Rgba
        {
            public Rgba()
            {
            }

            public Rgba(int red, int green, int blue, int alpha)
            {
                Red = red;
                Green = green;
                Blue = blue;
                Alpha = alpha;
            }

            public int Red { get; set; }
            public int Green { get; set; }
            public int Blue { get; set; }
            public int Alpha { get; set; }

            public override bool Equals(object obj)
            {
                return obj is Rgba other && other.Red == Red && other.Green == Green && other.Blue == Blue && other.Alpha == Alpha;
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Red, Green, Blue, Alpha);
            }
        }

        /// <summary>
        /// An alpha given in the hex text wins; defaultAlpha applies only when the text has none.
        /// Empty or unreadable text gives black.
        /// </summary>
        public static Rgba HexToRGBA(string hexValue, int defaultAlpha = 255)
        {
            // Null becomes empty text. Surrounding spaces and leading '#' are removed, so "  #FFF
            // " reads as "FFF".
            var text = (hexValue ?? "").Trim().TrimStart('#');
            try
            {
                switch (text.Length)
                {
                    case 3:
                    case 4:
                        // Each short digit is doubled: "#F80" gives (255, 136, 0, defaultAlpha).
                        return new Rgba(ShortHex(text, 0), ShortHex(text, 1), ShortHex(text, 2), text.Length == 4 ? ShortHex(text, 3) : defaultAlpha);
                    case 6:
                    case 8:
                        // For example "#11223344" gives (17, 34, 51, 68).
                        return new Rgba(Hex(text, 0), Hex(text, 2), Hex(text, 4), text.Length == 8 ? Hex(text, 6) : defaultAlpha);
                }
            }
            catch (FormatException)
            {
            }

            // Reached for other lengths (such as 5) and for non-hex digits, whose FormatException
            // is caught above.
            return new Rgba(0, 0, 0, defaultAlpha);
        }

        public static string RGBATo6DigitHex(Rgba color)
        {
            // Alpha is dropped and there is no '#': (255, 136, 0) gives "FF8800".
            return $"{color.Red:X2}{color.Green:X2}{color.Blue:X2}";
        }

        /// <summary>
        /// Alpha as a fraction, 0.0 to 1.0.
        /// </summary>
        public static double GetOpacity(Rgba color)
        {
            // For example an alpha of 128 gives about 0.502.
            return color.Alpha / 255d;
        }

        private static int Hex(string text, int index)
        {
            return int.Parse(text.Substring(index, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        private static int ShortHex(string text, int index)
        {
            // Repeating the digit turns 'A' into "AA", that is 170.
            return Hex(new string(text[index], 2), 0);
        }
    }
}
