namespace Mivoza.Pdf.Graphics
{
    using System;
    using System.Collections.Generic;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Core.Encodings;
    using Mivoza.Pdf.NetStandard;

    /// <summary>
    /// Defines a TrueType font features settings.
    /// </summary>
    public class PdfTrueTypeFontFeatures
    {
        /// <summary>
        /// Gets or sets the value indicating whether the font should render user color emojis if they are available.
        /// </summary>
        public bool EnableColorGlyphs { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether the font should render vertical glyphs format.
        /// </summary>
        public bool EnableVerticalGlyphs { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether the font should render all upper case glyphs as small caps.
        /// </summary>
        public bool EnableSmallCapsForUppercase { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether the font should render all lower case glyphs as small caps.
        /// </summary>
        public bool EnableSmallCapsForLowercase { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether the font should render figure glyphs as old style figures.
        /// </summary>
        public bool EnableOldStyleFigures { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether the font should render standard ligatures.
        /// </summary>
        public bool EnableStandardLigatures { get; set; }

        /// <summary>
        /// Returns the font tables the chosen features need, each as a 32-bit tag holding four
        /// ASCII bytes in big-endian order. The HashSet drops duplicates, and the array order is
        /// the set's own order. With no feature enabled, the result is an empty array.
        /// </summary>
        internal int[] CopyStream()
        {
            HashSet<int> tables = new HashSet<int>();

            if (EnableColorGlyphs)
            {
                // Color glyphs come in several formats (palette and layer tables, color bitmaps,
                // SVG), so every table that may carry them is requested.
                bool cpalAdded = tables.Add(0x4350414C); // = CPAL
                bool colrAdded = tables.Add(0x434F4C52); // = COLR
                bool cblcAdded = tables.Add(0x43424C43); // = CBLC
                bool cbdtAdded = tables.Add(0x43424454); // = CBDT
                // Tags are always four bytes, so the three-letter name is padded with a trailing
                // space (0x20).
                bool svgAdded = tables.Add(0x53564720); // = SVG
            }

            // All five features are glyph substitutions, so the single GSUB table covers any mix
            // of them. The set lists it only once.
            if (EnableSmallCapsForUppercase || EnableSmallCapsForLowercase || EnableOldStyleFigures || EnableStandardLigatures || EnableVerticalGlyphs)
            {
                bool gsubAdded = tables.Add(0x47535542); // = GSUB
            }

            int[] result = new int[tables.Count];
            tables.CopyTo(result, 0);
            return result;
        }
    }
}
