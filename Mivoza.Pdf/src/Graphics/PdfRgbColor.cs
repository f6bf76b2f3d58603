/*
 * Holds an RGB color as three bytes and is tied to a new PdfRgbColorSpace. The parameterless
 * constructor passes that color space to the PdfColor base, and the component constructor reaches
 * it by chaining to that constructor. The R, G and B properties read and write the byte fields
 * directly. Equals, GetHashCode, Copy and AllocateAspect all work from those same fields, so a
 * change made through a setter shows up in each of them at once. AllocateAspect scales each byte
 * into 0..1 and places the three values into a caller's array at a given offset, and
 * NormalizedComponents reuses it to build a standalone three-element array. ToRgbColor hands back
 * this instance, while Copy and every predefined color getter build a new one.
 */
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents RGB color.
    /// </summary>
    public class PdfRgbColor : PdfColor
    {
        /// <summary>
        /// Components are stored as bytes 0–255; AllocateAspect scales them to 0..1 when they are
        /// written out.
        /// </summary>
        private byte r;	//red
        private byte g;	//green
        private byte b;	//blue

        /// <summary>
        /// Creates a new instance of the <see cref="PdfRgbColor"/> class.
        /// </summary>
        public PdfRgbColor()
            : base(new PdfRgbColorSpace())
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="PdfRgbColor"/> class.
        /// </summary>
        /// <param name="r">The red color component value.</param>
        /// <param name="g">The green color component value.</param>
        /// <param name="b">The blue color component value.</param>
        public PdfRgbColor(byte r, byte g, byte b)
            : this()
        {
            // The byte parameters already confine each component to 0–255, so no check is made.
            // Because of the chained this() call, the RGB color space is set up in the base before
            // these assignments run.
            this.r = r;
            this.g = g;
            // Each color keeps its own three bytes, so a color built from another's components is
            // not affected by later changes to that other color.
            this.b = b;
        }

        /// <summary>
        /// Gets or sets the red color component value
        /// </summary>
        public byte R
        {
            // Returns the stored byte unchanged; it is scaled to 0..1 only when AllocateAspect
            // writes it out.
            get { return r; }
            // The setter changes this instance in place, and Equals and GetHashCode read the same
            // field. A color kept as a key in a hash-based collection must therefore not be
            // changed while it is stored there.
            set { r = value; }
        }

        /// <summary>
        /// Gets or sets the green color component value
        /// </summary>
        public byte G
        {
            // The stored byte becomes G / 255 in AllocateAspect, so for example 51 gives 0.2.
            get { return g; }
            // Setting G on an instance obtained from ToRgbColor changes the original color too,
            // because that method returns this.
            set { g = value; }
        }

        /// <summary>
        /// Gets or sets the blue color component value
        /// </summary>
        public byte B
        {
            // Blue is the last of the three values and is written at index + 2 by AllocateAspect.
            get { return b; }
            set { b = value; }
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Only another PdfRgbColor with the same three components is equal; null or any other
            // color type gives false.
            PdfRgbColor color = obj as PdfRgbColor;

            // The as cast also accepts an instance of a class derived from PdfRgbColor, so such an
            // object with the same three bytes compares equal.
            if (color == null)
                return false;

            // Components are checked in the order red, green, blue, and the first mismatch ends
            // the comparison. For example, (255, 0, 0) against (255, 0, 1) passes red and green
            // and returns false at blue.
            if (color.R != r)
                return false;

            if (color.G != g)
                return false;

            if (color.B != b)
                return false;

            // Reached only when all three bytes match, whichever constructor or predefined getter
            // produced each color.
            return true;
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is computed only from r, g and b, so two colors that Equals treats as equal
            // always get the same hash, which hash-based collections rely on.
            int hash = r;
            hash = hash << 16 + g;
            hash = hash << 8 + b;

            return hash.GetHashCode();
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override PdfColor Copy()
        {
            // Returns a new instance, so changing R, G or B on the copy leaves this color
            // unchanged.
            return new PdfRgbColor(r, g, b);
        }

        /// <summary>
        /// No conversion is needed because the color is already RGB. Callers that want an
        /// independent value can use Copy instead.
        /// </summary>
        public override PdfRgbColor ToRgbColor()
        {
            // Returns this same instance, not a copy; setting R, G or B on the result changes this
            // color.
            return this;
        }

        /// <summary>
        /// Writes red, green and blue at index, index + 1 and index + 2, each divided by 255 (for
        /// example 128 becomes about 0.502). The array must hold at least index + 3 entries. The
        /// return value is the count written, so the caller can advance index by it.
        /// </summary>
        internal override int AllocateAspect(double[] components, int index)
        {
            // The D suffix makes this a floating-point division; integer division would give 0 for
            // every component below 255. For example, Tomato (255, 99, 71) writes 1.0, about 0.388
            // and about 0.278.
            components[index] = r / 255D;
            components[index + 1] = g / 255D;
            // There is no bounds check. An array shorter than index + 3 makes an access throw
            // IndexOutOfRangeException, and any values already written stay in place.
            components[index + 2] = b / 255D;

            // The count equals the number of entries written above, so a caller filling one array
            // for several colors can add it to index to reach the next free slot.
            return 3;
        }

        /// <summary>
        /// Red, green and blue in the 0 to 1 range, as the structure attributes store them.
        /// </summary>
        internal double[] NormalizedComponents
        {
            // Each read allocates a new array, so a caller may change the returned values without
            // touching this color or any earlier result.
            get
            {
                double[] components = new double[3];
                // The returned count is not needed here, because the array was sized to exactly
                // the three entries AllocateAspect fills at offset 0.
                this.AllocateAspect(components, 0);
                // For White the result is { 1, 1, 1 } and for Black { 0, 0, 0 }.
                return components;
            }
        }

        #region Predefined Colors
        /// <summary>
        /// Each predefined color getter builds a new instance, so callers may change the result
        /// without affecting later reads. Aqua and Cyan hold the same values, as do Fuchsia and
        /// Magenta, so those pairs compare equal.
        /// </summary>
        public static PdfRgbColor AliceBlue
        {
            get { return new PdfRgbColor(240, 248, 255); }
        }

        public static PdfRgbColor AntiqueWhite
        {
            get { return new PdfRgbColor(250, 235, 215); }
        }

        /// <summary>
        /// Aqua and Cyan give equal bytes, so they also share a hash code and would occupy a single
        /// key in a dictionary of colors.
        /// </summary>
        public static PdfRgbColor Aqua
        {
            get { return new PdfRgbColor(0, 255, 255); }
        }

        public static PdfRgbColor Aquamarine
        {
            get { return new PdfRgbColor(127, 255, 212); }
        }

        public static PdfRgbColor Azure
        {
            get { return new PdfRgbColor(240, 255, 255); }
        }

        public static PdfRgbColor Beige
        {
            get { return new PdfRgbColor(245, 245, 220); }
        }

        public static PdfRgbColor Bisque
        {
            get { return new PdfRgbColor(255, 228, 196); }
        }

        /// <summary>
        /// All components are zero, so AllocateAspect writes 0, 0, 0.
        /// </summary>
        public static PdfRgbColor Black
        {
            get { return new PdfRgbColor(0, 0, 0); }
        }

        public static PdfRgbColor BlanchedAlmond
        {
            get { return new PdfRgbColor(255, 235, 205); }
        }

        public static PdfRgbColor Blue
        {
            get { return new PdfRgbColor(0, 0, 255); }
        }

        public static PdfRgbColor BlueViolet
        {
            get { return new PdfRgbColor(138, 43, 226); }
        }

        public static PdfRgbColor Brown
        {
            get { return new PdfRgbColor(165, 42, 42); }
        }

        public static PdfRgbColor BurlyWood
        {
            get { return new PdfRgbColor(222, 184, 135); }
        }

        public static PdfRgbColor CadetBlue
        {
            get { return new PdfRgbColor(95, 158, 160); }
        }

        public static PdfRgbColor Chartreuse
        {
            get { return new PdfRgbColor(127, 255, 0); }
        }

        public static PdfRgbColor Chocolate
        {
            get { return new PdfRgbColor(210, 105, 30); }
        }

        public static PdfRgbColor Coral
        {
            get { return new PdfRgbColor(255, 127, 80); }
        }

        public static PdfRgbColor CornflowerBlue
        {
            get { return new PdfRgbColor(100, 149, 237); }
        }

        public static PdfRgbColor Cornsilk
        {
            get { return new PdfRgbColor(255, 248, 220); }
        }

        public static PdfRgbColor Crimson
        {
            get { return new PdfRgbColor(220, 20, 60); }
        }

        public static PdfRgbColor Cyan
        {
            get { return new PdfRgbColor(0, 255, 255); }
        }

        public static PdfRgbColor DarkBlue
        {
            get { return new PdfRgbColor(0, 0, 139); }
        }

        public static PdfRgbColor DarkCyan
        {
            get { return new PdfRgbColor(0, 139, 139); }
        }

        public static PdfRgbColor DarkGoldenrod
        {
            get { return new PdfRgbColor(184, 134, 11); }
        }

        /// <summary>
        /// Each component is 169, higher than Gray's 128, so DarkGray is the lighter of the two;
        /// each channel normalizes to about 0.663.
        /// </summary>
        public static PdfRgbColor DarkGray
        {
            get { return new PdfRgbColor(169, 169, 169); }
        }

        public static PdfRgbColor DarkGreen
        {
            get { return new PdfRgbColor(0, 100, 0); }
        }

        public static PdfRgbColor DarkKhaki
        {
            get { return new PdfRgbColor(189, 183, 107); }
        }

        public static PdfRgbColor DarkMagenta
        {
            get { return new PdfRgbColor(139, 0, 139); }
        }

        public static PdfRgbColor DarkOliveGreen
        {
            get { return new PdfRgbColor(85, 107, 47); }
        }

        public static PdfRgbColor DarkOrange
        {
            get { return new PdfRgbColor(255, 140, 0); }
        }

        public static PdfRgbColor DarkOrchid
        {
            get { return new PdfRgbColor(153, 50, 204); }
        }

        public static PdfRgbColor DarkRed
        {
            get { return new PdfRgbColor(139, 0, 0); }
        }

        public static PdfRgbColor DarkSalmon
        {
            get { return new PdfRgbColor(233, 150, 122); }
        }

        public static PdfRgbColor DarkSeaGreen
        {
            get { return new PdfRgbColor(143, 188, 139); }
        }

        public static PdfRgbColor DarkSlateBlue
        {
            get { return new PdfRgbColor(72, 61, 139); }
        }

        public static PdfRgbColor DarkSlateGray
        {
            get { return new PdfRgbColor(47, 79, 79); }
        }

        public static PdfRgbColor DarkTurquoise
        {
            get { return new PdfRgbColor(0, 206, 209); }
        }

        public static PdfRgbColor DarkViolet
        {
            get { return new PdfRgbColor(148, 0, 211); }
        }

        public static PdfRgbColor DeepPink
        {
            get { return new PdfRgbColor(255, 20, 147); }
        }

        public static PdfRgbColor DeepSkyBlue
        {
            get { return new PdfRgbColor(0, 191, 255); }
        }

        public static PdfRgbColor DimGray
        {
            get { return new PdfRgbColor(105, 105, 105); }
        }

        public static PdfRgbColor DodgerBlue
        {
            get { return new PdfRgbColor(30, 144, 255); }
        }

        public static PdfRgbColor Firebrick
        {
            get { return new PdfRgbColor(178, 34, 34); }
        }

        public static PdfRgbColor FloralWhite
        {
            get { return new PdfRgbColor(255, 250, 240); }
        }

        public static PdfRgbColor ForestGreen
        {
            get { return new PdfRgbColor(34, 139, 34); }
        }

        public static PdfRgbColor Fuchsia
        {
            get { return new PdfRgbColor(255, 0, 255); }
        }

        public static PdfRgbColor Gainsboro
        {
            get { return new PdfRgbColor(220, 220, 220); }
        }

        public static PdfRgbColor GhostWhite
        {
            get { return new PdfRgbColor(248, 248, 255); }
        }

        public static PdfRgbColor Gold
        {
            get { return new PdfRgbColor(255, 215, 0); }
        }

        public static PdfRgbColor Goldenrod
        {
            get { return new PdfRgbColor(218, 165, 32); }
        }

        /// <summary>
        /// 128 per channel normalizes to about 0.502, just above the middle of the 0..1 range.
        /// </summary>
        public static PdfRgbColor Gray
        {
            get { return new PdfRgbColor(128, 128, 128); }
        }

        /// <summary>
        /// Green uses 128 rather than 255 for its green component; the full-intensity version is
        /// Lime, which writes 0, 1, 0.
        /// </summary>
        public static PdfRgbColor Green
        {
            get { return new PdfRgbColor(0, 128, 0); }
        }

        public static PdfRgbColor GreenYellow
        {
            get { return new PdfRgbColor(173, 255, 47); }
        }

        public static PdfRgbColor Honeydew
        {
            get { return new PdfRgbColor(240, 255, 240); }
        }

        public static PdfRgbColor HotPink
        {
            get { return new PdfRgbColor(255, 105, 180); }
        }

        public static PdfRgbColor IndianRed
        {
            get { return new PdfRgbColor(205, 92, 92); }
        }

        public static PdfRgbColor Indigo
        {
            get { return new PdfRgbColor(75, 0, 130); }
        }

        public static PdfRgbColor Ivory
        {
            get { return new PdfRgbColor(255, 255, 240); }
        }

        public static PdfRgbColor Khaki
        {
            get { return new PdfRgbColor(240, 230, 140); }
        }

        public static PdfRgbColor Lavender
        {
            get { return new PdfRgbColor(230, 230, 250); }
        }

        public static PdfRgbColor LavenderBlush
        {
            get { return new PdfRgbColor(255, 240, 245); }
        }

        public static PdfRgbColor LawnGreen
        {
            get { return new PdfRgbColor(124, 252, 0); }
        }

        public static PdfRgbColor LemonChiffon
        {
            get { return new PdfRgbColor(255, 250, 205); }
        }

        public static PdfRgbColor LightBlue
        {
            get { return new PdfRgbColor(173, 216, 230); }
        }

        public static PdfRgbColor LightCoral
        {
            get { return new PdfRgbColor(240, 128, 128); }
        }

        public static PdfRgbColor LightCyan
        {
            get { return new PdfRgbColor(224, 255, 255); }
        }

        public static PdfRgbColor LightGoldenrodYellow
        {
            get { return new PdfRgbColor(250, 250, 210); }
        }

        public static PdfRgbColor LightGreen
        {
            get { return new PdfRgbColor(144, 238, 144); }
        }

        public static PdfRgbColor LightGray
        {
            get { return new PdfRgbColor(211, 211, 211); }
        }

        public static PdfRgbColor LightPink
        {
            get { return new PdfRgbColor(255, 182, 193); }
        }

        public static PdfRgbColor LightSalmon
        {
            get { return new PdfRgbColor(255, 160, 122); }
        }

        public static PdfRgbColor LightSeaGreen
        {
            get { return new PdfRgbColor(32, 178, 170); }
        }

        public static PdfRgbColor LightSkyBlue
        {
            get { return new PdfRgbColor(135, 206, 250); }
        }

        public static PdfRgbColor LightSlateGray
        {
            get { return new PdfRgbColor(119, 136, 153); }
        }

        public static PdfRgbColor LightSteelBlue
        {
            get { return new PdfRgbColor(176, 196, 222); }
        }

        public static PdfRgbColor LightYellow
        {
            get { return new PdfRgbColor(255, 255, 224); }
        }

        public static PdfRgbColor Lime
        {
            get { return new PdfRgbColor(0, 255, 0); }
        }

        public static PdfRgbColor LimeGreen
        {
            get { return new PdfRgbColor(50, 205, 50); }
        }

        public static PdfRgbColor Linen
        {
            get { return new PdfRgbColor(250, 240, 230); }
        }

        public static PdfRgbColor Magenta
        {
            get { return new PdfRgbColor(255, 0, 255); }
        }

        /// <summary>
        /// Maroon (128, 0, 0) is half-intensity red, while Red writes 1, 0, 0.
        /// </summary>
        public static PdfRgbColor Maroon
        {
            get { return new PdfRgbColor(128, 0, 0); }
        }

        public static PdfRgbColor MediumAquamarine
        {
            get { return new PdfRgbColor(102, 205, 170); }
        }

        public static PdfRgbColor MediumBlue
        {
            get { return new PdfRgbColor(0, 0, 205); }
        }

        public static PdfRgbColor MediumOrchid
        {
            get { return new PdfRgbColor(186, 85, 211); }
        }

        public static PdfRgbColor MediumPurple
        {
            get { return new PdfRgbColor(147, 112, 219); }
        }

        public static PdfRgbColor MediumSeaGreen
        {
            get { return new PdfRgbColor(60, 179, 113); }
        }

        public static PdfRgbColor MediumSlateBlue
        {
            get { return new PdfRgbColor(123, 104, 238); }
        }

        public static PdfRgbColor MediumSpringGreen
        {
            get { return new PdfRgbColor(0, 250, 154); }
        }

        public static PdfRgbColor MediumTurquoise
        {
            get { return new PdfRgbColor(72, 209, 204); }
        }

        public static PdfRgbColor MediumVioletRed
        {
            get { return new PdfRgbColor(199, 21, 133); }
        }

        public static PdfRgbColor MidnightBlue
        {
            get { return new PdfRgbColor(25, 25, 112); }
        }

        public static PdfRgbColor MintCream
        {
            get { return new PdfRgbColor(245, 255, 250); }
        }

        public static PdfRgbColor MistyRose
        {
            get { return new PdfRgbColor(255, 228, 225); }
        }

        public static PdfRgbColor Moccasin
        {
            get { return new PdfRgbColor(255, 228, 181); }
        }

        public static PdfRgbColor NavajoWhite
        {
            get { return new PdfRgbColor(255, 222, 173); }
        }

        /// <summary>
        /// Navy (0, 0, 128) differs from DarkBlue (0, 0, 139) only in blue, so the two do not
        /// compare equal.
        /// </summary>
        public static PdfRgbColor Navy
        {
            get { return new PdfRgbColor(0, 0, 128); }
        }

        public static PdfRgbColor OldLace
        {
            get { return new PdfRgbColor(253, 245, 230); }
        }

        public static PdfRgbColor Olive
        {
            get { return new PdfRgbColor(128, 128, 0); }
        }

        public static PdfRgbColor OliveDrab
        {
            get { return new PdfRgbColor(107, 142, 35); }
        }

        public static PdfRgbColor Orange
        {
            get { return new PdfRgbColor(255, 165, 0); }
        }

        public static PdfRgbColor OrangeRed
        {
            get { return new PdfRgbColor(255, 69, 0); }
        }

        public static PdfRgbColor Orchid
        {
            get { return new PdfRgbColor(218, 112, 214); }
        }

        public static PdfRgbColor PaleGoldenrod
        {
            get { return new PdfRgbColor(238, 232, 170); }
        }

        public static PdfRgbColor PaleGreen
        {
            get { return new PdfRgbColor(152, 251, 152); }
        }

        public static PdfRgbColor PaleTurquoise
        {
            get { return new PdfRgbColor(175, 238, 238); }
        }

        public static PdfRgbColor PaleVioletRed
        {
            get { return new PdfRgbColor(219, 112, 147); }
        }

        public static PdfRgbColor PapayaWhip
        {
            get { return new PdfRgbColor(255, 239, 213); }
        }

        public static PdfRgbColor PeachPuff
        {
            get { return new PdfRgbColor(255, 218, 185); }
        }

        public static PdfRgbColor Peru
        {
            get { return new PdfRgbColor(205, 133, 63); }
        }

        public static PdfRgbColor Pink
        {
            get { return new PdfRgbColor(255, 192, 203); }
        }

        public static PdfRgbColor Plum
        {
            get { return new PdfRgbColor(221, 160, 221); }
        }

        public static PdfRgbColor PowderBlue
        {
            get { return new PdfRgbColor(176, 224, 230); }
        }

        public static PdfRgbColor Purple
        {
            get { return new PdfRgbColor(128, 0, 128); }
        }

        public static PdfRgbColor Red
        {
            get { return new PdfRgbColor(255, 0, 0); }
        }

        public static PdfRgbColor RosyBrown
        {
            get { return new PdfRgbColor(188, 143, 143); }
        }

        public static PdfRgbColor RoyalBlue
        {
            get { return new PdfRgbColor(65, 105, 225); }
        }

        public static PdfRgbColor SaddleBrown
        {
            get { return new PdfRgbColor(139, 69, 19); }
        }

        public static PdfRgbColor Salmon
        {
            get { return new PdfRgbColor(250, 128, 114); }
        }

        public static PdfRgbColor SandyBrown
        {
            get { return new PdfRgbColor(244, 164, 96); }
        }

        public static PdfRgbColor SeaGreen
        {
            get { return new PdfRgbColor(46, 139, 87); }
        }

        public static PdfRgbColor SeaShell
        {
            get { return new PdfRgbColor(255, 245, 238); }
        }

        public static PdfRgbColor Sienna
        {
            get { return new PdfRgbColor(160, 82, 45); }
        }

        /// <summary>
        /// 192 per channel normalizes to about 0.753, between Gray at 128 and LightGray at 211.
        /// </summary>
        public static PdfRgbColor Silver
        {
            get { return new PdfRgbColor(192, 192, 192); }
        }

        public static PdfRgbColor SkyBlue
        {
            get { return new PdfRgbColor(135, 206, 235); }
        }

        public static PdfRgbColor SlateBlue
        {
            get { return new PdfRgbColor(106, 90, 205); }
        }

        public static PdfRgbColor SlateGray
        {
            get { return new PdfRgbColor(112, 128, 144); }
        }

        public static PdfRgbColor Snow
        {
            get { return new PdfRgbColor(255, 250, 250); }
        }

        public static PdfRgbColor SpringGreen
        {
            get { return new PdfRgbColor(0, 255, 127); }
        }

        public static PdfRgbColor SteelBlue
        {
            get { return new PdfRgbColor(70, 130, 180); }
        }

        public static PdfRgbColor Tan
        {
            get { return new PdfRgbColor(210, 180, 140); }
        }

        /// <summary>
        /// Teal (0, 128, 128) has half the green and blue of Cyan; AllocateAspect gives 0, about
        /// 0.502 and about 0.502.
        /// </summary>
        public static PdfRgbColor Teal
        {
            get { return new PdfRgbColor(0, 128, 128); }
        }

        public static PdfRgbColor Thistle
        {
            get { return new PdfRgbColor(216, 191, 216); }
        }

        public static PdfRgbColor Tomato
        {
            get { return new PdfRgbColor(255, 99, 71); }
        }

        public static PdfRgbColor Turquoise
        {
            get { return new PdfRgbColor(64, 224, 208); }
        }

        public static PdfRgbColor Violet
        {
            get { return new PdfRgbColor(238, 130, 238); }
        }

        public static PdfRgbColor Wheat
        {
            get { return new PdfRgbColor(245, 222, 179); }
        }

        /// <summary>
        /// 255 is the only byte value that normalizes to exactly 1.0, so each of White's three
        /// components becomes 1.0.
        /// </summary>
        public static PdfRgbColor White
        {
            get { return new PdfRgbColor(255, 255, 255); }
        }

        public static PdfRgbColor WhiteSmoke
        {
            get { return new PdfRgbColor(245, 245, 245); }
        }

        public static PdfRgbColor Yellow
        {
            get { return new PdfRgbColor(255, 255, 0); }
        }

        public static PdfRgbColor YellowGreen
        {
            // The three components normalize to about 0.604, 0.804 and 0.196.
            get { return new PdfRgbColor(154, 205, 50); }
        }
        #endregion
    }
}
