/*
 * Represents a PDF font that is either one of the fourteen built-in faces, measured from the
 * StandardFontMetrics tables, or a face handed to PdfNetStandardFont. The face enum value drives
 * everything. CreateFontDictionary builds the dictionary stored in SelectConfig, picks the
 * encoding and refreshes fontMetrics through UpdateMetrics. The FontFace setter reruns it whenever
 * the face changes. Bold and Italic getters derive the style from the face alone, and their
 * setters switch to the sibling face of the same family, so changing style always goes through
 * FontFace.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Wraps one of the fourteen built-in PDF fonts. Faces whose enum value is 100 or more go
    /// through an embedded PdfNetStandardFont (CJK font) instead, and every measuring and encoding member defers to
    /// it when it is set.
    /// </summary>
    public class PdfStandardFont : PdfFont
    {
        /// <summary>
        /// Set only by CreateFontDictionary: non-null for faces numbered 100 or more, null for
        /// built-in faces. Every override tests it to choose between the StandardFontMetrics tables
        /// and delegation.
        /// </summary>
        private PdfNetStandardFont embeddedFont;
        /// <summary>
        /// Used directly as the row index into each StandardFontMetrics table (fontNames,
        /// charWidths, capHeights and the rest) for built-in faces, so its numeric value must stay
        /// within those tables.
        /// </summary>
        private PdfStandardFontFace fontFace;

        /// <summary>
        /// Builds from an existing font dictionary, which is kept as SelectConfig unchanged rather
        /// than rebuilt. A /BaseFont name matching none of the fourteen leaves fontFace at its
        /// default value, and embeddedFont stays null, so UpdateMetrics reads the built-in tables
        /// at that index.
        /// </summary>
        internal PdfStandardFont(PdfCosDictionary dictionary)
        {
            SelectConfig = dictionary;
            string baseFont = dictionary.SelectSolution("/BaseFont", null);
            // Names are compared by exact string equality, and the Oblique names map onto the
            // Italic enum members, e.g. /Courier-BoldOblique becomes CourierBoldItalic.
            if (baseFont == "/Helvetica")
            {
                this.fontFace = PdfStandardFontFace.Helvetica;
            }
            else if (baseFont == "/Helvetica-Bold")
            {
                this.fontFace = PdfStandardFontFace.HelveticaBold;
            }
            else if (baseFont == "/Helvetica-Oblique")
            {
                this.fontFace = PdfStandardFontFace.HelveticaItalic;
            }
            else if (baseFont == "/Helvetica-BoldOblique")
            {
                this.fontFace = PdfStandardFontFace.HelveticaBoldItalic;
            }
            else if (baseFont == "/Times-Roman")
            {
                this.fontFace = PdfStandardFontFace.TimesRoman;
            }
            else if (baseFont == "/Times-Bold")
            {
                this.fontFace = PdfStandardFontFace.TimesRomanBold;
            }
            else if (baseFont == "/Times-Italic")
            {
                this.fontFace = PdfStandardFontFace.TimesRomanItalic;
            }
            else if (baseFont == "/Times-BoldItalic")
            {
                this.fontFace = PdfStandardFontFace.TimesRomanBoldItalic;
            }
            else if (baseFont == "/Courier")
            {
                this.fontFace = PdfStandardFontFace.Courier;
            }
            else if (baseFont == "/Courier-Bold")
            {
                this.fontFace = PdfStandardFontFace.CourierBold;
            }
            else if (baseFont == "/Courier-Oblique")
            {
                this.fontFace = PdfStandardFontFace.CourierItalic;
            }
            else if (baseFont == "/Courier-BoldOblique")
            {
                this.fontFace = PdfStandardFontFace.CourierBoldItalic;
            }
            else if (baseFont == "/Symbol")
            {
                this.fontFace = PdfStandardFontFace.Symbol;
            }
            else if (baseFont == "/ZapfDingbats")
            {
                this.fontFace = PdfStandardFontFace.ZapfDingbats;
            }
        // Called directly because this path skips CreateFontDictionary, which would otherwise
        // refresh fontMetrics.
        UpdateMetrics();
        }

        /// <summary>
        /// Defaults to Helvetica at size 10.
        /// </summary>
        public PdfStandardFont() : this(PdfStandardFontFace.Helvetica, 10)
        {

        }

        public PdfStandardFont(PdfStandardFontFace fontFace, double size)
        {
            Size = size;
            this.fontFace = fontFace;
            // Underline and Strikethrough are reset explicitly; Bold and Italic need no assignment
            // because their getters read them from the face.
            Underline = false;
            Strikethrough = false;
            // Size and fontFace must be set before this call because CreateFontDictionary reads
            // both. For an embedded face, Size is passed into the PdfNetStandardFont.
            SelectConfig = CreateFontDictionary();
        }

        /// <summary>
        /// Copies another font. Italic and Bold are assigned after fontFace, and since both are
        /// derived from that same face, each setter finds the face already matching and leaves it
        /// unchanged. The final CreateFontDictionary call gives this instance its own dictionary,
        /// encoding and metrics instead of sharing the source's SelectConfig.
        /// </summary>
        public PdfStandardFont(PdfStandardFont font)
        {
            Size = font.Size;
            fontFace = font.FontFace;
            Italic = font.Italic;
            Bold = font.Bold;
            Underline = font.Underline;
            Strikethrough = font.Strikethrough;
            SelectConfig = CreateFontDictionary();
        }

        /// <summary>
        /// Assigning a different face rebuilds the dictionary, encoding and metrics through
        /// CreateFontDictionary; assigning the same face does nothing. The Bold and Italic setters
        /// route their face changes through here.
        /// </summary>
        public PdfStandardFontFace FontFace
        {
            get { return fontFace; }

            set
            {
                if (fontFace != value)
                {
                    fontFace = value;
                    SelectConfig = CreateFontDictionary();
                }
            }
        }

        /// <summary>
        /// Derived from the face alone: false for the eight non-bold faces listed, true for every
        /// other value, including faces numbered 100 or more.
        /// </summary>
        public override bool Bold
        {
            get
            {
                bool bold = true;

                switch (fontFace)
                {
                    case PdfStandardFontFace.Helvetica:
                    case PdfStandardFontFace.HelveticaItalic:
                    case PdfStandardFontFace.TimesRoman:
                    case PdfStandardFontFace.TimesRomanItalic:
                    case PdfStandardFontFace.Courier:
                    case PdfStandardFontFace.CourierItalic:
                    case PdfStandardFontFace.Symbol:
                    case PdfStandardFontFace.ZapfDingbats:
                        bold = false;
                        break;
                }

                return bold;
            }

            set
            {
                // base.Bold receives the requested value first, even when the face cannot change,
                // as for Symbol and ZapfDingbats or faces outside this switch.
                base.Bold = value;

                PdfStandardFontFace face = fontFace;

                // Each family moves only along its weight axis and keeps its italic state, e.g.
                // TimesRomanItalic with true becomes TimesRomanBoldItalic, and
                // TimesRomanBoldItalic with false becomes TimesRomanItalic. Setting the value a
                // face already has leaves face unchanged.
                switch (fontFace)
                {
                    case PdfStandardFontFace.Helvetica:

                        if (value)
                        {
                            face = PdfStandardFontFace.HelveticaBold;
                        }

                        break;

                    case PdfStandardFontFace.HelveticaBold:

                        if (!value)
                        {
                            face = PdfStandardFontFace.Helvetica;
                        }

                        break;

                    case PdfStandardFontFace.HelveticaItalic:

                        if (value)
                        {
                            face = PdfStandardFontFace.HelveticaBoldItalic;
                        }

                        break;

                    case PdfStandardFontFace.HelveticaBoldItalic:

                        if (!value)
                        {
                            face = PdfStandardFontFace.HelveticaItalic;
                        }

                        break;

                    case PdfStandardFontFace.Courier:

                        if (value)
                        {
                            face = PdfStandardFontFace.CourierBold;
                        }

                        break;

                    case PdfStandardFontFace.CourierBold:

                        if (!value)
                        {
                            face = PdfStandardFontFace.Courier;
                        }

                        break;

                    case PdfStandardFontFace.CourierItalic:

                        if (value)
                        {
                            face = PdfStandardFontFace.CourierBoldItalic;
                        }

                        break;

                    case PdfStandardFontFace.CourierBoldItalic:

                        if (!value)
                        {
                            face = PdfStandardFontFace.CourierItalic;
                        }

                        break;

                    case PdfStandardFontFace.TimesRoman:

                        if (value)
                        {
                            face = PdfStandardFontFace.TimesRomanBold;
                        }

                        break;

                    case PdfStandardFontFace.TimesRomanBold:

                        if (!value)
                        {
                            face = PdfStandardFontFace.TimesRoman;
                        }

                        break;

                    case PdfStandardFontFace.TimesRomanItalic:

                        if (value)
                        {
                            face = PdfStandardFontFace.TimesRomanBoldItalic;
                        }

                        break;

                    case PdfStandardFontFace.TimesRomanBoldItalic:

                        if (!value)
                        {
                            face = PdfStandardFontFace.TimesRomanItalic;
                        }

                        break;

                    // These two have no bold variant, so the face stays as it is.
                    case PdfStandardFontFace.Symbol:
                    case PdfStandardFontFace.ZapfDingbats:
                        face = fontFace;
                        break;
                }

                // FontFace is assigned only on a real change, so otherwise no dictionary is
                // rebuilt.
                if (face != fontFace)
                {
                    FontFace = face;
                }
            }
        }

        /// <summary>
        /// Same derivation as Bold: false for the eight upright faces listed, true for all others,
        /// including faces numbered 100 or more.
        /// </summary>
        public override bool Italic
        {
            get
            {
                bool italic = true;

                switch (fontFace)
                {
                    case PdfStandardFontFace.Helvetica:
                    case PdfStandardFontFace.HelveticaBold:
                    case PdfStandardFontFace.TimesRoman:
                    case PdfStandardFontFace.TimesRomanBold:
                    case PdfStandardFontFace.Courier:
                    case PdfStandardFontFace.CourierBold:
                    case PdfStandardFontFace.Symbol:
                    case PdfStandardFontFace.ZapfDingbats:
                        italic = false;
                        break;
                }

                return italic;
            }

            set
            {
                base.Italic = value;

                PdfStandardFontFace face = fontFace;

                // Mirrors the Bold setter on the italic axis while keeping weight, e.g.
                // HelveticaBold with true becomes HelveticaBoldItalic, and CourierItalic with
                // false becomes Courier. Faces outside the switch keep their value.
                switch (fontFace)
                {
                    case PdfStandardFontFace.Helvetica:

                        if (value)
                        {
                            face = PdfStandardFontFace.HelveticaItalic;
                        }

                        break;

                    case PdfStandardFontFace.HelveticaBold:

                        if (value)
                        {
                            face = PdfStandardFontFace.HelveticaBoldItalic;
                        }

                        break;

                    case PdfStandardFontFace.HelveticaItalic:

                        if (!value)
                        {
                            face = PdfStandardFontFace.Helvetica;
                        }

                        break;

                    case PdfStandardFontFace.HelveticaBoldItalic:

                        if (!value)
                        {
                            face = PdfStandardFontFace.HelveticaBold;
                        }

                        break;

                    case PdfStandardFontFace.Courier:

                        if (value)
                        {
                            face = PdfStandardFontFace.CourierItalic;
                        }

                        break;

                    case PdfStandardFontFace.CourierBold:

                        if (value)
                        {
                            face = PdfStandardFontFace.CourierBoldItalic;
                        }

                        break;

                    case PdfStandardFontFace.CourierItalic:

                        if (!value)
                        {
                            face = PdfStandardFontFace.Courier;
                        }

                        break;

                    case PdfStandardFontFace.CourierBoldItalic:
                        if (!value)
                        {
                            face = PdfStandardFontFace.CourierBold;
                        }
                        break;

                    case PdfStandardFontFace.TimesRoman:
                        if (value)
                        {
                            face = PdfStandardFontFace.TimesRomanItalic;
                        }
                        break;

                    case PdfStandardFontFace.TimesRomanBold:
                        if (value)
                        {
                            face = PdfStandardFontFace.TimesRomanBoldItalic;
                        }
                        break;

                    case PdfStandardFontFace.TimesRomanItalic:
                        if (!value)
                        {
                            face = PdfStandardFontFace.TimesRoman;
                        }
                        break;

                    case PdfStandardFontFace.TimesRomanBoldItalic:
                        if (!value)
                        {
                            face = PdfStandardFontFace.TimesRomanBold;
                        }
                        break;

                    case PdfStandardFontFace.Symbol:
                    case PdfStandardFontFace.ZapfDingbats:
                        face = fontFace;
                        break;
                }

                // As in Bold, FontFace is only reassigned when the computed face differs.
                if (face != fontFace)
                {
                    FontFace = face;
                }
            }
        }

        /// <summary>
        /// For a built-in face the character is encoded with WinAnsiEncoding, and only the first
        /// resulting byte is used as the column in this face's row of charWidths; a character
        /// encoding to byte 65 returns charWidths[(int)fontFace][65].
        /// </summary>
        public override double GetCharWidth(char charCode)
        {
            if (embeddedFont == null)
            {
                byte[] bytes = WinAnsiEncoding.DeployMenuItem.SortConnection(charCode.ToString());
                return StandardFontMetrics.charWidths[(int)fontFace][bytes[0]];
            }
            else
            {
                return embeddedFont.GetCharWidth(charCode);
            }
        }

        /// <summary>
        /// For built-in faces the table cap height is scaled by Size / 1000: at Size 12 with a
        /// table value of 700 this returns 12 * 700 / 1000 = 8.4.
        /// </summary>
        internal override double TestStream
        {
            get
            {
                if (embeddedFont == null)
                {
                    return Size * StandardFontMetrics.capHeights[(int)fontFace] / 1000;
                }
                else
                {
                    return embeddedFont.TestStream;
                }
            }
        }

        /// <summary>
        /// Built-in faces report Size unchanged; embedded faces report the PdfNetStandardFont
        /// value.
        /// </summary>
        internal override double DeployMenuItem
        {
            get
            {
                if (embeddedFont == null)
                {
                    return Size;
                }
                else
                {
                    return embeddedFont.DeployMenuItem;
                }
            }
        }

        /// <summary>
        /// Always true for built-in faces; embedded faces answer for themselves.
        /// </summary>
        internal override bool SplitSelection
        {
            get
            {
                if (embeddedFont == null)
                {
                    return true;
                }
                else
                {
                    return embeddedFont.SplitSelection;
                }
            }
        }

        /// <summary>
        /// Builds the dictionary for the current face and, as side effects, sets embeddedFont, the
        /// encoding field and fontMetrics. Every caller here assigns the result to SelectConfig,
        /// which keeps all four consistent.
        /// </summary>
        private PdfCosDictionaryContainer CreateFontDictionary()
        {
            PdfCosDictionaryContainer dictionary = null;
            int index = (int)fontFace;
            // Enum values below 100 are the built-in faces and get a plain Type1 dictionary.
            // Values of 100 or more are handed to PdfNetStandardFont, which supplies its own dictionary.
            if (index < 100)
            {
                embeddedFont = null;
                dictionary = new PdfCosDictionaryContainer();
                dictionary[PdfNames.Type] = PdfNames.Font;
                dictionary[PdfNames.Subtype] = PdfNames.Type1;
                // Only indices below 12 get an /Encoding entry; indices 12 to 99 are written
                // without one.
                if (index < 12)
                {
                    dictionary[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                }
                // BaseFont comes from the fontNames table at the face index, so that table's order
                // must match the enum values.
                dictionary[PdfNames.BaseFont] = new PdfCosName(StandardFontMetrics.fontNames[index]);
                // Built-in text uses WinAnsi, matching GetCharWidth and SelectAssembly, which call
                // WinAnsiEncoding.DeployMenuItem directly.
                encoding = new WinAnsiEncoding();
            }
            else
            {
                // The embedded font receives the current Size at the moment the face is chosen.
                embeddedFont = new PdfNetStandardFont(fontFace, Size);
                // The as cast yields null if the embedded font's SelectConfig is not a
                // PdfCosDictionaryContainer.
                dictionary = embeddedFont.SelectConfig as PdfCosDictionaryContainer;
                // Embedded faces use IdentityEncoding in place of WinAnsi.
                encoding = new IdentityEncoding(false);
            }
            // Must run after embeddedFont is assigned above, since UpdateMetrics branches on it.
            UpdateMetrics();
            return dictionary;
        }

        /// <summary>
        /// Refreshes fontMetrics either from the per-face tables or from the embedded font's
        /// Metrics.
        /// </summary>
        private void UpdateMetrics()
        {
            if (embeddedFont == null)
            {
                int index = (int)fontFace;
                // The metrics name is the fontNames entry with its first character dropped.
                string fontName = StandardFontMetrics.fontNames[index].Substring(1);
                // Despite its name, this holds the face's fontBBoxes entry, which goes in as the
                // last constructor argument.
                double[] widths = StandardFontMetrics.fontBBoxes[index];
                double firstMetric = StandardFontMetrics.ascents[index];
                double secondMetric = StandardFontMetrics.descents[index];
                // The third, sixth, seventh and ninth arguments are zero for built-in faces; the
                // others come from ascents, descents, capHeights, xHeights and rootData at the
                // face index.
                double thirdMetric = 0;
                double fourthMetric = StandardFontMetrics.capHeights[index];
                double fifthMetric = StandardFontMetrics.xHeights[index];
                double sixthMetric = 0;
                double seventhMetric = 0;
                double eighthMetric = StandardFontMetrics.rootData[index];
                double ninthMetric = 0;
                fontMetrics = new PdfFontMetrics(fontName, firstMetric, secondMetric, thirdMetric, fourthMetric, fifthMetric, sixthMetric, seventhMetric, eighthMetric, ninthMetric, widths);
            }
            else
            {
                fontMetrics = embeddedFont.Metrics;
            }
        }

        /// <summary>
        /// Built-in faces wrap the SortPciture result in parentheses, the PDF literal string
        /// delimiters, then encode the whole string as WinAnsi bytes; option is ignored on this
        /// path. Embedded faces receive both arguments unchanged.
        /// </summary>
        internal override byte[] SelectAssembly(string text, bool option)
        {
            if (embeddedFont == null)
            {
                text = "(" + SortPciture(text) + ")";
                return WinAnsiEncoding.DeployMenuItem.SortConnection(text);
            }
            else
            {
                return embeddedFont.SelectAssembly(text, option);
            }
        }
    }
}
