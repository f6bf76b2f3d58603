/*
 * Builds a Type 1 font either from AFM or PFM metrics plus an optional PFB font program, or from a
 * font dictionary read from an existing document. The public factories open or take streams and
 * call the metrics constructor, which parses the metrics, builds the font dictionary into
 * SelectConfig (filling the 256-entry widths table along the way), fixes WinAnsi encoding and then
 * reads metrics back from the descriptor. The dictionary constructor instead copies widths from
 * /Widths and takes the encoding from /Encoding. Width lookups map a character through WinAnsi to
 * a code that indexes the widths table, and TestStream scales a cap height by Size.
 */
namespace Mivoza.Pdf.Graphics
{
    using System;
    using System.IO;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Core.Encodings;
    using Mivoza.Pdf.Core.Filters;
    using Mivoza.Pdf.NetStandard;

    /// <summary>
    /// The Type 1 Font.
    /// </summary>
    public class PdfType1Font : PdfFont
    {
        /// <summary>
        /// Per-code glyph widths indexed by character code; stays null when a loaded dictionary has
        /// no /Widths array, in which case GetCharWidth returns 0.
        /// </summary>
        private double[] widths;

        internal PdfType1Font(Stream metricsStream, bool isAfm, Stream fontStream, double size, bool embed)
        {
            this.Size = size;

            Type1FontMetrics scope;

            // The flag passed by the factories picks the parser: true for AfmReader, false for
            // PfmReader.
            if (isAfm)
            {
                scope = AfmReader.Load(metricsStream);
            }
            else
            {
                PfmReader loader = new PfmReader(string.Empty);
                scope = loader.UpdateRegistry(metricsStream);
            }

            // Passing null makes CreateFontDictionary skip the FontFile entry, so the font program
            // is read only when embedding.
            Stream stream = embed ? fontStream : null;
            // Must run before LoadFontMetrics, which reads the font descriptor from SelectConfig;
            // it also fills this.widths as a side effect.
            this.SelectConfig = this.CreateFontDictionary(scope, stream);
            this.encoding = WinAnsiEncoding.DeployMenuItem;
            this.LoadFontMetrics();
        }

        internal PdfType1Font(PdfCosDictionary fontDictionary)
        {
            this.SelectConfig = fontDictionary;

            // Without a /Widths array the widths table stays null.
            if (fontDictionary[PdfNames.Widths] is PdfCosArray widths)
            {
                double[] widthsArray = widths.ReplaceContext();
                int firstCharCode = fontDictionary.InsertDrive("/FirstChar", 0);
                int lastCharCode = fontDictionary.InsertDrive("/LastChar", 255);

                this.widths = new double[256];
                // Stops at LastChar, at the 256-entry table end, or when the source array runs
                // out. Example: FirstChar 32, LastChar 126 and 95 widths fill codes 32 to 126 from
                // indices 0 to 94; codes below 32 stay 0. With only 50 widths the loop stops after
                // code 81.
                for (int i = Math.Max(firstCharCode, 0); i <= lastCharCode && i < this.widths.Length && i - firstCharCode < widthsArray.Length; i++)
                {
                    this.widths[i] = widthsArray[i - firstCharCode];
                }
            }

            // Unlike the metrics constructor, the encoding here follows the dictionary's /Encoding
            // entry.
            this.encoding = PdfEncoding.CloseActivator(fontDictionary[PdfNames.Encoding]);

            this.LoadFontMetrics();
        }

        /// <summary>
        /// Creates the PDF type1 font object
        /// </summary>
        /// <param name="metricsFile">The AFM or PFM font metrics file.</param>
        /// <param name="fontFile">the PFB font program file</param>
        /// <param name="size">the size of the font in unit of 1/72 inch</param>
        /// <param name="embed"><code>true</code> if the font should be embedded</param>
        /// <returns>the type 1 font</returns>
        public static PdfType1Font CreateWithAfmMetrics(string metricsFile, string fontFile, double size, bool embed)
        {
            // Both streams are disposed as soon as the font is built, so everything needed from
            // them must be read during construction.
            using (FileStream metricsStream = new FileStream(metricsFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (FileStream fontStream = new FileStream(fontFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return CreateWithAfmMetrics(metricsStream, fontStream, size, embed);
                }
            }
        }

        /// <summary>
        /// Creates the PDF type1 font object
        /// </summary>
        /// <param name="metricsFile">The PFM font metrics file.</param>
        /// <param name="fontFile">the PFB font program file</param>
        /// <param name="size">the size of the font in unit of 1/72 inch</param>
        /// <param name="embed"><code>true</code> if the font should be embedded</param>
        /// <returns>the type 1 font</returns>
        public static PdfType1Font CreateWithPfmMetrics(string metricsFile, string fontFile, double size, bool embed)
        {
            // Same stream handling as the AFM overload, but the false flag routes the metrics
            // through PfmReader.
            using (FileStream metricsStream = new FileStream(metricsFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (FileStream fontStream = new FileStream(fontFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return CreateWithPfmMetrics(metricsStream, fontStream, size, embed);
                }
            }
        }

        /// <summary>
        /// Creates the PDF type1 font object
        /// </summary>
        /// <param name="metricsStream">The AFM(Adobe Font Metrics file) or PFM(Portable Font Metrics) font metrics file stream.</param>
        /// <param name="fontStream">The PFB(Printer Font Binary) font program file stream.</param>
        /// <param name="size">The size of the font in unit of 1/72 inch.</param>
        /// <param name="embed"><code>true</code> if the font should be embedded.</param>
        /// <returns>The type 1 font.</returns>
        public static PdfType1Font CreateWithAfmMetrics(Stream metricsStream, Stream fontStream, double size, bool embed)
        {
            return new PdfType1Font(metricsStream, true, fontStream, size, embed);
        }

        /// <summary>
        /// Creates the PDF type1 font object
        /// </summary>
        /// <param name="metricsStream">The AFM(Adobe Font Metrics file) or PFM(Portable Font Metrics) font metrics file stream.</param>
        /// <param name="fontStream">The PFB(Printer Font Binary) font program file stream.</param>
        /// <param name="size">The size of the font in unit of 1/72 inch.</param>
        /// <param name="embed"><code>true</code> if the font should be embedded.</param>
        /// <returns>The type 1 font.</returns>
        public static PdfType1Font CreateWithPfmMetrics(Stream metricsStream, Stream fontStream, double size, bool embed)
        {
            return new PdfType1Font(metricsStream, false, fontStream, size, embed);
        }

        private PdfCosDictionaryContainer CreateFontDictionary(Type1FontMetrics scope, Stream fontStream)
        {
            // collect the widths first...
            this.widths = new double[256];

            // Codes missing from the metrics get the average width rather than 0, so every one of
            // the 256 codes has a width here, unlike the dictionary path.
            for (int i = 0; i < 256; i++)
            {
                if (scope.WidthsCache.ContainsKey(i))
                {
                    this.widths[i] = scope.WidthsCache[i];
                }
                else
                {
                    this.widths[i] = scope.AvgWidth;
                }
            }

            PdfCosDictionaryContainer fontDescriptor = new PdfCosDictionaryContainer();
            fontDescriptor[PdfNames.Type] = PdfNames.FontDescriptor;
            // The name is escaped and prefixed with a slash; LoadFontMetrics reverses this by
            // dropping the first character and unescaping.
            fontDescriptor[PdfNames.FontName] = new PdfCosName("/" + PdfSyntaxHelper.EscapeName(scope.FontName));
            fontDescriptor[PdfNames.CapHeight] = new PdfCosNumber(scope.CapHeight);
            fontDescriptor[PdfNames.Ascent] = new PdfCosNumber(scope.Ascender);
            fontDescriptor[PdfNames.Descent] = new PdfCosNumber(scope.Descender);
            fontDescriptor[PdfNames.ItalicAngle] = new PdfCosNumber(scope.ItalicAngle);
            fontDescriptor[PdfNames.StemV] = new PdfCosNumber(scope.StdVW);
            fontDescriptor[PdfNames.FontBBox] = new PdfCosArray(scope.FontBBox);
            fontDescriptor[PdfNames.Flags] = new PdfCosNumber(scope.Flags);

            if (fontStream != null)
            {
                // has font program
                int[] lengths;
                // The three values returned in lengths become Length1, Length2 and Length3 of the
                // embedded stream, so the indexing assumes at least three entries.
                PdfBlockStream basefont = PfbStreamBuilder.RebuildControl(fontStream, out lengths);
                PdfCosStream fontFile = new PdfCosStream();
                fontFile.InternalStream = Filter.QuoteResource(basefont);
                // The rebuilt block stream is disposed once its contents have been passed to
                // Filter.QuoteResource.
                basefont.Dispose();
                basefont = null;

                fontFile[PdfNames.Filter] = PdfNames.FlateDecode;
                fontFile[PdfNames.Length1] = new PdfCosNumber(lengths[0]);
                fontFile[PdfNames.Length2] = new PdfCosNumber(lengths[1]);
                fontFile[PdfNames.Length3] = new PdfCosNumber(lengths[2]);

                fontDescriptor[PdfNames.FontFile] = fontFile;
            }

            PdfCosDictionaryContainer fontDict = new PdfCosDictionaryContainer();
            fontDict[PdfNames.Type] = PdfNames.Font;
            fontDict[PdfNames.Subtype] = PdfNames.Type1;
            fontDict[PdfNames.BaseFont] = new PdfCosName("/" + PdfSyntaxHelper.EscapeName(scope.FontName));
            fontDict[PdfNames.Name] = new PdfCosName("/" + PdfSyntaxHelper.EscapeName(scope.FontName));
            // Encoding, FirstChar 0 and LastChar 255 match the 256-entry widths array written just
            // below and the WinAnsi encoding set in the constructor.
            fontDict[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
            fontDict[PdfNames.FirstChar] = new PdfCosNumber(0);
            fontDict[PdfNames.LastChar] = new PdfCosNumber(255);
            PdfCosArray widths = new PdfCosArray(this.widths);
            fontDict[PdfNames.Widths] = widths;
            fontDict[PdfNames.FontDescriptor] = fontDescriptor;
            return fontDict;
        }

        private void LoadFontMetrics()
        {
            // Without a descriptor dictionary, fontMetrics is left as it was.
            if (this.SelectConfig[PdfNames.FontDescriptor] is PdfCosDictionary fontDescriptorDict)
            {
                // "/" is passed as the fallback, and Substring(1) removes the leading slash before
                // unescaping.
                string fontName = PdfSyntaxHelper.UnescapeName(fontDescriptorDict.SelectSolution("/FontName", "/").Substring(1));

                // A missing bounding box becomes four zeros so the metrics constructor always gets
                // an array.
                if (!(fontDescriptorDict[PdfNames.FontBBox] is PdfCosArray bbox))
                {
                    bbox = new PdfCosArray(new double[4]);
                }

                // 0 is passed as the fallback for each of these descriptor entries.
                double ascent = fontDescriptorDict.DeployNode("/Ascent", 0);
                double descent = fontDescriptorDict.DeployNode("/Descent", 0);
                double leading = fontDescriptorDict.DeployNode("/Leading", 0);
                double capHeight = fontDescriptorDict.DeployNode("/CapHeight", 0);
                double xHeight = fontDescriptorDict.DeployNode("/XHeight", 0);
                double stemV = fontDescriptorDict.DeployNode("/StemV", 0);
                double stemH = fontDescriptorDict.DeployNode("/StemH", 0);
                double averageWidth = fontDescriptorDict.DeployNode("/AvgWidth", 0);
                double maxWidth = fontDescriptorDict.DeployNode("/MaxWidth", 0);

                this.fontMetrics = new PdfFontMetrics(fontName, ascent, descent, leading, capHeight, xHeight, stemV, stemH, averageWidth, maxWidth, bbox.ReplaceContext());
            }
        }

        internal override double TestStream
        {
            get
            {
                // Falls back from CapHeight to Ascent to 750, using -1 to detect an absent or
                // negative entry. Example: Size 12 and CapHeight 700 give 12 * 700 / 1000 = 8.4;
                // with no descriptor, 12 * 750 / 1000 = 9.
                double capHeight = 750;
                if (this.SelectConfig[PdfNames.FontDescriptor] is PdfCosDictionary fontDescriptorDict)
                {
                    capHeight = fontDescriptorDict.DeployNode("/CapHeight", -1);
                    if (capHeight < 0)
                    {
                        capHeight = fontDescriptorDict.DeployNode("/Ascent", -1);
                        if (capHeight < 0)
                        {
                            capHeight = 750;
                        }
                    }
                }

                return (this.Size * capHeight) / 1000.0;
            }
        }

        /// <summary>
        /// Returns the font size unchanged.
        /// </summary>
        internal override double DeployMenuItem => this.Size;

        internal override bool SplitSelection => true;

        internal override byte[] SelectAssembly(string text, bool encode)
        {
            // The text is passed through SortPciture and wrapped in parentheses before being
            // encoded with this font's encoding.
            text = "(" + this.SortPciture(text) + ")";
            return this.encoding.SortConnection(text);
        }

        /// <inheritdoc />
        public override double GetCharWidth(char charCode)
        {
            //normalize char
            var normChar = WinAnsiEncoding.DeployMenuItem.SortConnection(charCode.ToString());
            // Stays 0 when there is no widths table or the code falls outside it; values come
            // straight from the table, in the table's units, without scaling by Size.
            double charCodeWidth = 0;

            // Only the first encoded value is used as the index, and the bound check keeps it
            // inside the table.
            if (this.widths != null && normChar[0] < this.widths.Length)
            {
                charCodeWidth = this.widths[normChar[0]];
            }

            return charCodeWidth;
        }
    }
}
