/*
 * Holds a font's global metrics: ascent, descent, leading, cap and x height, stem widths, average
 * and maximum width, and bounding box. They are set only by the constructors and read through
 * getter-only properties. The static TestStream builds metrics from a PDF font dictionary. Type3
 * fonts are scaled through /FontMatrix and /FontBBox; simple fonts without a descriptor use
 * built-in standard tables; simple fonts with a descriptor read /Ascent, /Descent, /CapHeight and
 * /Widths. Composite fonts read their first descendant's /DW, /W and /W2. Per-code widths live on
 * the derived metrics objects TestStream returns.
 */
namespace Mivoza.Pdf.Graphics
{
    using System;
    using System.Collections.Generic;
    using Core.Encodings;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.NetStandard;

    public class PdfFontMetrics
    {
        private String name;
        private double ascent;
        double descent;
        double leading;
        double capHeight;
        Double xHeight;
        Double stemV;
        Double stemH;
        Double averageWidth;
        Double maxWidth;
        PdfStandardRectangle boundingBox;


        /////////////////////////////////////////////////

        #region Constructors

        internal PdfFontMetrics(String name,
                              Double ascent,
                              Double descent,
                              Double leading,
                              Double capHeight,
                              Double xHeight,
                              Double stemV,
                              Double stemH,
                              Double averageWidth,
                              Double maxWidth,
                              Double[] boundingBox)
        {
            // boundingBox must hold at least four values, passed in order to the rectangle; a
            // shorter array throws IndexOutOfRangeException.
            this.name = name;
            this.ascent = ascent;
            this.descent = descent;
            this.leading = leading;
            this.capHeight = capHeight;
            this.xHeight = xHeight;
            this.stemV = stemV;
            this.stemH = stemH;
            this.averageWidth = averageWidth;
            this.maxWidth = maxWidth;
            this.boundingBox = new PdfStandardRectangle(boundingBox[0], boundingBox[1], boundingBox[2], boundingBox[3]);
        }

        internal PdfFontMetrics(PdfFontMetrics metrics)
        {
            // Field-by-field copy of another metrics object, bounding box included.
            this.name = metrics.name;
            this.ascent = metrics.ascent;
            this.descent = metrics.descent;
            this.leading = metrics.leading;
            this.capHeight = metrics.capHeight;
            this.xHeight = metrics.xHeight;
            this.stemV = metrics.stemV;
            this.stemH = metrics.stemH;
            this.averageWidth = metrics.averageWidth;
            this.maxWidth = metrics.maxWidth;
            this.boundingBox = metrics.boundingBox;
        }

        #endregion

        /////////////////////////////////////////////////

        #region Public Properties

        public String Name
        {
            get
            {
                return this.name;
            }
        }

        public double Ascent
        {
            get
            {
                return this.ascent;
            }
        }

        public double Descent
        {
            get
            {
                return this.descent;
            }
        }

        public double Leading
        {
            get
            {
                return this.leading;
            }
        }

        public double CapHeight
        {
            get
            {
                return this.capHeight;
            }
        }

        public double XHeight
        {
            get
            {
                return this.xHeight;
            }
        }

        public double StemV
        {
            get
            {
                return this.stemV;
            }
        }

        public double StemH
        {
            get
            {
                return this.stemH;
            }
        }

        public double AverageWidth
        {
            get
            {
                return this.averageWidth;
            }
        }

        public double MaxWidth
        {
            get
            {
                return this.maxWidth;
            }
        }

        public PdfStandardRectangle BoundingBox
        {
            get
            {
                return this.boundingBox;
            }
        }

        internal virtual bool AllocateAspect
        {
            get
            {
                return false;
            }
        }

        #endregion

        /////////////////////////////////////////////////

        #region Internal Methods

        internal virtual int ShowServer(int code)
        {
            // Base metrics keep no per-code data: any code maps to 0 here and CopyCondition gives
            // null.
            return 0;
        }

        internal virtual double[] CopyCondition(int cid)
        {
            return null;
        }

        /// <summary>
        /// Returns null when no branch can build metrics. That happens for a simple font with no
        /// descriptor whose name is neither standard nor one of the four aliases. It also happens
        /// for a composite font whose first descendant is not a dictionary.
        /// </summary>
        static internal PdfFontMetrics TestStream(PdfCosDictionary fontDictionary, PdfEncoding encoding)
        {
            PdfFontMetrics fontMetrics = null;

            string baseFont = fontDictionary.SelectSolution("/BaseFont", "");
            // Type3 glyphs use their own coordinate space, so heights and widths below are
            // converted through the font matrix into 1000-unit values.
            if (fontDictionary.GetKeyValueAsString(PdfNames.Subtype, "") == "/Type3")
            {
                // type3 fonts

                Double descent = 750;
                Double capHeight = 0;
                Double ascent = 750;
                // The scale is identity unless /FontMatrix has exactly six numbers; then elements
                // 0 and 3, the horizontal and vertical scale, are used.
                Double mx = 1;
                Double my = 1;
                PdfCosArray arrFontMatrix = fontDictionary[PdfNames.FontMatrix] as PdfCosArray;
                if (arrFontMatrix != null)
                {
                    if (arrFontMatrix.Length == 6)
                    {
                        mx = arrFontMatrix.GetElementAsNumber(0);
                        my = arrFontMatrix.GetElementAsNumber(3);
                    }
                }
                PdfCosArray arrFontBBox = fontDictionary[PdfNames.FontBBox] as PdfCosArray;
                double[] values;
                if (arrFontBBox != null)
                {
                    if (arrFontBBox.Length == 4)
                    {
                        values = arrFontBBox.ReplaceContext();
                        // Height comes from the bounding box as abs(ury - lly) * my * 1000. With
                        // FontMatrix [0.001 0 0 0.001 0 0] and FontBBox [0 -200 1000 800] this is
                        // 1000*0.001*1000 = 1000. Ascent takes the same value.
                        descent = Math.Abs(values[3] - values[1])*my*1000;
                        ascent = descent;
                    }
                }

                PdfSimpleFontMetrics ftm = new PdfSimpleFontMetrics(baseFont, descent, capHeight, 0, ascent, 0, 0, 0, 0, 0, new double[4]);

                ftm.DeployMenuItem = new int[256];
                // Without /Widths the shared table at index 8 is used. It is only read: its values
                // are copied into the 256 slots below.
                int[] buffer = StandardFontMetrics.charWidths[8];
                PdfCosArray arrWidths = fontDictionary[PdfNames.Widths] as PdfCosArray;
                if (arrWidths != null)
                {
                    buffer = new int[arrWidths.Length];
                    values = arrWidths.ReplaceContext();
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        // Scaled to 1000 units and rounded by adding 0.5 before truncation, so a
                        // width of 0.3337 with mx 1 gives 334.2, stored as 334.
                        buffer[i] = (int) (values[i]*mx*1000 + 0.5);
                    }
                }

                int firstChar = fontDictionary.InsertDrive("/FirstChar", 0);
                int lastChar = fontDictionary.InsertDrive("/LastChar", 255);

                // Codes outside /FirstChar../LastChar get 500, and codes in range beyond the end
                // of the width list reuse its last entry. With /FirstChar 32 and three widths,
                // code 32 takes the first, code 40 the third and code 20 gets 500. An empty list
                // leaves in-range codes at 0.
                for (int i = 0; i < ftm.DeployMenuItem.Length; i++)
                {
                    if (i < firstChar || i > lastChar)
                    {
                        ftm.DeployMenuItem[i] = 500;
                    }
                    else
                    {
                        if (buffer.Length != 0)
                        {
                            ftm.DeployMenuItem[i] = (i - firstChar) < buffer.Length ? buffer[i - firstChar] : buffer[buffer.Length - 1];
                        }
                    }
                }

                fontMetrics = ftm;
            }
            else
            {
                PdfCosDictionary descriptor = null;
                PdfCosArray descendantFonts = fontDictionary[PdfNames.DescendantFonts] as PdfCosArray;
                if (descendantFonts == null)
                {
                    descriptor = fontDictionary[PdfNames.FontDescriptor] as PdfCosDictionary;
                    if (descriptor == null)
                    {
                        //no font description - standard 14 font
                        int SelId = Array.IndexOf(StandardFontMetrics.fontNames, baseFont);

                        // Names outside the standard list fall back to four aliases mapped onto
                        // fixed table indexes.
                        if (SelId == -1)
                        {
                            switch (baseFont)
                            {
                                case "/Arial":
                                    SelId = 0;
                                    break;
                                case "/TimesNewRoman":
                                    SelId = 4;
                                    break;
                                case "/CourierNew":
                                    SelId = 8;
                                    break;
                                case "/CourierNew,Bold":
                                    SelId = 9;
                                    break;
                            }
                        }

                        // A name that is still unknown after the aliases leaves fontMetrics null.
                        if (SelId != -1)
                        {
                            PdfSimpleFontMetrics ftm = new PdfSimpleFontMetrics(baseFont,
                                StandardFontMetrics.ascents[SelId],
                                StandardFontMetrics.descents[SelId],
                                0,
                                StandardFontMetrics.capHeights[SelId],
                                StandardFontMetrics.xHeights[SelId],
                                0, 0,
                                StandardFontMetrics.rootData[SelId],
                                0,
                                StandardFontMetrics.fontBBoxes[SelId]);



                            // The width table is copied, so the remap below leaves the shared
                            // table of this SelId as it is for every later font.
                            ftm.DeployMenuItem = (int[]) StandardFontMetrics.charWidths[SelId].Clone();

                            // Only indexes 0..7 are remapped through the encoding. For each code
                            // 0..255, the first character the encoding gives is looked up in the
                            // glyph width dictionary. Codes with no character or no entry keep the
                            // cloned table's width, and encoding must not be null on this path.
                            if (SelId >= 0 && SelId < 8)
                            {
                                Dictionary<char, int> dictionary = StandardFontMetrics.GetGlyphWidths(SelId);

                                for (int i = 0; i < 256; i++)
                                {
                                    Char[] chars = encoding.JoinSymbol(i);
                                    if (chars != null && chars.Length > 0 && dictionary.ContainsKey(chars[0]))
                                    {
                                        ftm.DeployMenuItem[i] = dictionary[chars[0]];
                                    }
                                }
                            }
                            fontMetrics = ftm;
                        }
                    }
                    else
                    {
                        // Missing descriptor values default to ascent 750, descent -250 and cap
                        // height 750.
                        double ascent = descriptor.DeployNode("/Ascent", 750);
                        double descent = descriptor.DeployNode("/Descent", -250);
                        Double capHeight = descriptor.DeployNode("/CapHeight", 750);

                        PdfSimpleFontMetrics ftm = new PdfSimpleFontMetrics(baseFont, ascent, descent, 0, capHeight, 0, 0, 0, 0, 0, new double[4]);

                        ftm.DeployMenuItem = new int[256];
                        // Without /Widths the shared table 0 is the fallback; it is read, not
                        // written, because its values are copied into the new array.
                        int[] arrWidths = StandardFontMetrics.charWidths[0];
                        PdfCosArray arrCosWidths = fontDictionary[PdfNames.Widths] as PdfCosArray;
                        if (arrCosWidths != null)
                        {
                            arrWidths = arrCosWidths.SaveEditor();
                        }

                        int firstChar = fontDictionary.InsertDrive("/FirstChar", 0);
                        int lastChar = fontDictionary.InsertDrive("/LastChar", 255);

                        // Same FirstChar/LastChar fill rule as the Type3 branch, but the widths
                        // are used unscaled.
                        for (int i = 0; i < ftm.DeployMenuItem.Length; i++)
                        {
                            if (i < firstChar || i > lastChar)
                            {
                                ftm.DeployMenuItem[i] = 500;
                            }
                            else
                            {
                                if (arrWidths.Length != 0)
                                {
                                    ftm.DeployMenuItem[i] = (i - firstChar) < arrWidths.Length ? arrWidths[i - firstChar] : arrWidths[arrWidths.Length - 1];
                                }
                            }
                        }
                        fontMetrics = ftm;
                    }
                }
                else
                {
                    // For a composite font, metrics come from the first descendant dictionary,
                    // which replaces fontDictionary for the rest of this branch. /BaseFont was
                    // already read from the top-level dictionary.
                    fontDictionary = (descendantFonts[0] as PdfCosDictionary);
                    if (fontDictionary != null)
                    {
                        descriptor = fontDictionary[PdfNames.FontDescriptor] as PdfCosDictionary;

                        double ascent = descriptor.DeployNode("/Ascent", 750);
                        double descent = descriptor.DeployNode("/Descent", -250);
                        Double capHeight = descriptor.DeployNode("/CapHeight", 750);

                        CidFontMetrics cftm = new CidFontMetrics(baseFont, ascent, descent, 0, capHeight, 0, 0, 0, 0, 0, new double[4]);

                        // /DW falls back to 1000 when absent.
                        cftm.DefaultWidth = fontDictionary.DeployNode("/DW", 1000);

                        cftm.Encoding = encoding;

                        // /W mixes two forms. In "c [w1 w2 ...]", consecutive CIDs starting at c
                        // get the listed widths. In "cfirst clast w", the whole range gets one
                        // width. So [1 [500 600] 10 20 250] sets CIDs 1 and 2 to 500 and 600, and
                        // CIDs 10..20 to 250. Elements that start neither form are skipped one at
                        // a time.
                        PdfCosArray arrW = fontDictionary[PdfNames.W] as PdfCosArray;
                        if (arrW != null)
                        {
                            for (int i = 0; i < arrW.Length; ++i)
                            {
                                PdfCosNumber cosNum = arrW[i] as PdfCosNumber;
                                if (cosNum != null)
                                {
                                    int first = (int) cosNum.Value;
                                    if (i + 1 < arrW.Length)
                                    {
                                        PdfCosArray cosArr = arrW[i + 1] as PdfCosArray;
                                        if (cosArr != null)
                                        {
                                            double[] list = cosArr.ReplaceContext();
                                            for (int j = 0; j < list.Length; ++j)
                                            {
                                                cftm.Widths[first + j] = list[j];
                                            }
                                            // Skips the array just consumed; the loop's own
                                            // increment then moves past the next element.
                                            ++i;
                                        }
                                        else
                                        {
                                            PdfCosNumber cosNum2 = arrW[i + 1] as PdfCosNumber;
                                            if(cosNum2 != null)
                                            {
                                                if (i + 2 < arrW.Length)
                                                {
                                                    PdfCosNumber cosNum3 = arrW[i + 2] as PdfCosNumber;
                                                    if(cosNum3 != null)
                                                    {
                                                        // The range is clamped to 0..0xFFFF, so a huge or
                                                        // negative bound cannot take the loop outside that
                                                        // span.
                                                        int last = Math.Min((int) cosNum2.Value, 0xFFFF);
                                                        double value = cosNum3.Value;
                                                        for (int j = Math.Max(first, 0); j <= last; ++j)
                                                        {
                                                            cftm.Widths[j] = value;
                                                        }
                                                        // Skips clast and w.
                                                        i += 2;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // /W2 holds vertical metrics per CID in the same two forms, with a triple
                        // (w1y, vx, vy) in place of each single width.
                        PdfCosArray arrW2 = fontDictionary[PdfNames.W2] as PdfCosArray;
                        if (arrW2 != null)
                        {
                            cftm.VerticalMetrics = new Dictionary<int, double[]>();
                            for (int i = 0; i < arrW2.Length; ++i)
                            {
                                PdfCosNumber cosNum = arrW2[i] as PdfCosNumber;
                                if (cosNum != null)
                                {
                                    int first = (int) cosNum.Value;
                                    if (i + 1 < arrW2.Length)
                                    {
                                        PdfCosArray cosArr = arrW2[i + 1] as PdfCosArray;
                                        if (cosArr != null)
                                        {
                                            double[] list = cosArr.ReplaceContext();
                                            // /W2 lists come in triples (w1y, vx, vy) for
                                            // consecutive CIDs, so triple j/3 belongs to CID
                                            // first + j/3. Leftover values that do not fill a
                                            // triple are ignored.
                                            for (int j = 0; j + 2 < list.Length; j += 3)
                                            {
                                                cftm.VerticalMetrics[first + j / 3] = new double[] {list[j], list[j + 1], list[j + 2]};
                                            }
                                            ++i;
                                        }
                                        else
                                        {
                                            PdfCosNumber cosNum2 = arrW2[i + 1] as PdfCosNumber;
                                            if(cosNum2 != null)
                                            {
                                                // The range form needs four more elements, clast and
                                                // three values; the triple applies to every CID from
                                                // cfirst to clast. For example, [5 8 -1000 500 880]
                                                // gives CIDs 5..8 the triple (-1000, 500, 880).
                                                if (i + 4 < arrW2.Length)
                                                {
                                                    PdfCosNumber cosNum3 = arrW2[i + 2] as PdfCosNumber;
                                                    PdfCosNumber cosNum4 = arrW2[i + 3] as PdfCosNumber;
                                                    PdfCosNumber cosNum5 = arrW2[i + 4] as PdfCosNumber;
                                                    if(cosNum3 != null && cosNum4 != null && cosNum5 != null)
                                                    {
                                                        int last = Math.Min((int) cosNum2.Value, 0xFFFF);
                                                        Double cid1 = cosNum3.Value;
                                                        Double cid2 = cosNum4.Value;
                                                        Double cid3 = cosNum5.Value;
                                                        for (int j = Math.Max(first, 0); j <= last; ++j)
                                                        {
                                                            cftm.VerticalMetrics[j] = new double[] {cid1, cid2, cid3};
                                                        }
                                                    }
                                                    i += 4;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without /W2, VerticalMetrics is set to an empty dictionary only when
                            // the encoding's FormatDrive is true; encoding must be non-null here.
                            if(encoding.FormatDrive == true)
                            {
                                cftm.VerticalMetrics = new Dictionary<int, double[]>();
                            }
                        }
                        fontMetrics = cftm;
                    }
                }
            }
            return fontMetrics;
        }

        #endregion
    }
}
