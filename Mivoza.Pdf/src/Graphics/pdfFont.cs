/*
 * Holds a PDF font's dictionary, encoding, metrics and text-state settings (size, style flags,
 * character spacing, rendering mode), and measures and lays out text with them. DeployClient turns
 * per-character widths from GetCharWidth into text-space widths. GetFittedTextLength builds on it
 * to break lines, and UnregisterPartition builds on it to stretch justified lines through per-gap
 * spacing numbers. The static DisconnectOptions picks a concrete font class from a dictionary's
 * /Subtype. DeployReference writes a compressed Unicode CMap stream from a code-to-code-point map.
 * Measurements return only spacing and offsets unless GetCharWidth is overridden.
 */
namespace Mivoza.Pdf.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Core.Encodings;
    using Mivoza.Pdf.Core.Filters;
    using Mivoza.Pdf.Graphics.Text;
    using Mivoza.Pdf.NetStandard;

    public abstract class PdfFont
    {
        #region Protected Members

        /// <summary>
        /// Random name of the form /XXXXXX+ with six uppercase letters, set by the constructor.
        /// </summary>
        protected String label;
        protected PdfEncoding encoding;
        protected PdfFontMetrics fontMetrics;

        #endregion


        /////////////////////////////////////////////////

        #region Consructors

        internal PdfFont()
        {
            //generate random label

            Guid guid = System.Guid.NewGuid();
            // The GUID bytes are folded into one integer, with byte p weighted by 2^(15-p), and
            // the result is added to the tick count to seed Random. Two fonts made in the same
            // tick are therefore very likely to get different seeds. The folded value is at most
            // 255 * 65535 = 16,711,425.
            Byte[] i = guid.ToByteArray();
            int j = 0;

            int p;
            for (p = 0; p < i.Length; p++)
            {
                j += i[p]*(1 << (15 - p));
            }

            Random random = new Random(Environment.TickCount + j);

            // Next(26) gives 0..25, so adding 65 yields the ASCII codes of A..Z.
            int ch1 = random.Next(26) + 65;
            int ch2 = random.Next(26) + 65;
            int ch3 = random.Next(26) + 65;
            int ch4 = random.Next(26) + 65;
            int ch5 = random.Next(26) + 65;
            int ch6 = random.Next(26) + 65;

            // The result looks like "/QWERTY+": a slash, six uppercase letters and a plus sign,
            // the shape of a subset prefix in a PDF font name.
            this.label = String.Format(CultureInfo.InvariantCulture, "/{0}{1}{2}{3}{4}{5}+",
                    (Char) ch1,
                    (Char) ch2,
                    (Char) ch3,
                    (Char) ch4,
                    (Char) ch5,
                    (Char) ch6);
        }

        #endregion

        /// <summary>
        /// Extra space added once between each pair of adjacent characters in DeployClient, in the
        /// same units as the width it returns.
        /// </summary>
        private double characterSpacing;

        /////////////////////////////////////////////////

        #region Public Properties

        public PdfTextRenderingMode TextRenderingMode
        {
            get
            {
                return this.textRenderingMode;
            }
            set
            {
                this.textRenderingMode = value;
            }
        }

        public double CharacterSpacing
        {
            get
            {
                return this.characterSpacing;
            }
            set
            {
                this.characterSpacing = value;
            }
        }

        #endregion

        /////////////////////////////////////////////////

        #region Private Members

        private PdfTextRenderingMode textRenderingMode = PdfTextRenderingMode.Default;

        #endregion

        internal PdfEncoding GenerateDomain
        {
            get
            {
                return this.encoding;
            }
            set
            {
                this.encoding = value;
            }
        }

        /// <summary>
        /// There is no setter here; the protected fontMetrics field must be assigned elsewhere, and
        /// until then this returns null.
        /// </summary>
        public PdfFontMetrics Metrics
        {
            get
            {
                return this.fontMetrics;
            }
        }

        /////////////////////////////////////////////////

        #region Private Members

        private PdfCosDictionary fontDictionary;
        /// <summary>
        /// DeployClient scales 1000-unit glyph widths by size/1000, and UnregisterPartition divides
        /// by it, so a zero size makes the word-spacing value infinite or NaN.
        /// </summary>
        private double size;
        private Boolean bold;
        private Boolean italic;
        private Boolean underline;
        private Boolean strikethrough;
        private double strikethroughOffset;

        #endregion

        /////////////////////////////////////////////////

        #region Public Properties

        public double Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
            }
        }

        public virtual bool Bold
        {
            get
            {
                return this.bold;
            }
            set
            {
                this.bold = value;
            }
        }

        public virtual bool Italic
        {
            get
            {
                return this.italic;
            }
            set
            {
                this.italic = value;
            }
        }

        public Boolean Underline
        {
            get
            {
                return this.underline;
            }
            set
            {
                this.underline = value;
            }
        }

        public Boolean Strikethrough
        {
            get
            {
                return this.strikethrough;
            }
            set
            {
                this.strikethrough = value;
            }
        }

        public double StrikethroughOffset
        {
            get
            {
                return this.strikethroughOffset;
            }
            set
            {
                this.strikethroughOffset = value;
            }
        }

        #endregion

        /////////////////////////////////////////////////

        #region Internal Properties

        internal PdfCosDictionary SelectConfig
        {
            get
            {
                return this.fontDictionary;
            }
            set
            {
                this.fontDictionary = value;
            }
        }

        internal virtual bool UnregisterToolbar
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the base font name with any subset prefix removed. Everything up to and
        /// including the first '+' is replaced by '/', so "/ABCDEF+Arial" becomes "/Arial". A name
        /// without '+' is returned unchanged.
        /// </summary>
        internal string DisableForm
        {
            get
            {
                string result = this.RemovePlugin;
                int i = result.IndexOf("+");
                if (i >= 0)
                {
                    result = "/" + result.Substring(i + 1);
                }
                return result;
            }
        }

        /// <summary>
        /// Returns /BaseFont from the font dictionary, or an empty string when the key is absent;
        /// the dictionary must already be set.
        /// </summary>
        internal string RemovePlugin
        {
            get
            {
                return this.fontDictionary.SelectSolution("/BaseFont", "");
            }
        }

        internal virtual double TestStream
        {
            get
            {
                return 0;
            }
        }

        internal virtual double DeployMenuItem
        {
            get
            {
                return 0;
            }
        }

        internal virtual bool SplitSelection
        {
            get
            {
                return false;
            }
        }

        #endregion

        /////////////////////////////////////////////////

        #region Public Methods        

        public virtual byte[] EncodeString(String text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            // Only the bytes between the first and the last are kept, so a wrapped literal such as
            // (Hello) of 7 bytes yields the 5 bytes of Hello. The array returned by SelectAssembly
            // must therefore hold at least two bytes.
            byte[] encodedStrREf = this.SelectAssembly(text, false);

            byte[] result = new byte[encodedStrREf.Length - 2];

            Array.Copy(encodedStrREf, 1, result, 0, result.Length);

            return result;
        }

        #endregion

        /////////////////////////////////////////////////

        #region Internal Methods

        internal virtual byte[] SelectAssembly(String text, Boolean option)
        {
            // The base font produces no bytes; EncodeString needs a derived class that returns a
            // real array here.
            return null;
        }

        /// <summary>
        /// Builds a justified line as string literals split at every space, with a spacing number
        /// between the pieces that widens or narrows each gap so the text fills width. It returns
        /// the WinAnsi-encoded bytes of the result.
        /// </summary>
        internal virtual byte[] UnregisterPartition(String text, double width, Boolean option)
        {
            // Spaces are counted on the raw text. Escaping adds backslashes but no spaces, so the
            // count still matches the escaped text.
            int numberOfSpaces = 0;
            int i = 0;
            while (i < text.Length)
            {
                if (text[i] == ' ')
                {
                    numberOfSpaces++;
                }
                i++;
            }
            text = this.SortPciture(text);

            double wordSpacing = 0;

            if (numberOfSpaces > 0)
            {
                // The spare width is spread evenly over the gaps in thousandths of the font size.
                // With width 100, measured width 90, 2 spaces and Size 10, wordSpacing =
                // 1000*10/2/10 = 500. It is written as -500, which widens each gap by 500/1000*10
                // = 5 units.
                wordSpacing = (1000*(width - this.DeployClient(text)))/numberOfSpaces/this.Size;
                // Each space becomes ")N( ": this closes the current literal, inserts the number
                // and reopens with the space itself. So "a b" turns into "a)-500( b", and after
                // wrapping below, "(a)-500( b)". In a TJ array a number between strings is
                // subtracted from the advance, hence the sign flip.
                String wordSpacingValue = String.Format(CultureInfo.InvariantCulture, "){0:0.######}( ", -wordSpacing);
                // When the text is wider than the box, wordSpacing turns negative and the written
                // number becomes positive, which narrows the gap.
                text = text.Replace(" ", wordSpacingValue);
            }

            text = "(" + text + ")";

            // Encoded with the shared WinAnsi encoding rather than the font's own encoding field.
            return WinAnsiEncoding.DeployMenuItem.SortConnection(text);
        }

        /// <summary>
        /// Escapes the characters that are special inside a PDF string literal. The backslash must
        /// be handled first; done later, it would double the backslashes just inserted for
        /// newlines, parentheses and the rest.
        /// </summary>
        internal virtual String SortPciture(String text)
        {
            StringBuilder stringBuilder = new StringBuilder(text);

            stringBuilder.Replace("\\", "\\\\");
            stringBuilder.Replace("\n", "\\n");
            stringBuilder.Replace("\r", "\\r");
            stringBuilder.Replace("\t", "\\t");
            stringBuilder.Replace("\b", "\\b");
            stringBuilder.Replace("\f", "\\f");
            stringBuilder.Replace("(", "\\(");
            stringBuilder.Replace(")", "\\)");

            return stringBuilder.ToString();
        }

        internal virtual void CloseActivator(String text)
        {
        }

        #endregion

        /////////////////////////////////////////////////

        #region Protected Methods

        protected internal virtual int GetFittedTextLength(String text, double width, PdfStringLayoutOptions slo)
        {
            // Returns how many characters of text fit on one line of the given width. The text is
            // cut into tokens: either a run of non-break characters, or one break character, with
            // CR followed by LF forming a single two-character token. A positive result counts the
            // characters through the last accepted token, including a line break that ends the
            // line. A negative result means the first word alone is wider than the line and was
            // not force-wrapped.
            int rindex = 0;
            int stringLen = 0;
            int leadingWhiteSpaceLength = 0;
            double substrLenth = 0;
            Char[] whiteSpaceChar = new[] { ' ' };
            Char[] breakChars = new[] { ' ', '\r', '\n' };

            bool endsWithNewLine = false;

            bool firstWord = true;

            String textForWork;

            if (slo.HorizontalAlign != PdfStringHorizontalAlign.Justified)
            {
                textForWork = text;
            }
                // in case of justified text text should be trimmed before compute, 
                // it allow API user does not take care about text formating 
                // we trim text '\n' char is not subject to be trimmed as this char force "justified" text 
                // to be broken 
            else
            {
                textForWork = text.TrimStart(whiteSpaceChar);
                // The trimmed leading spaces are added back to the result, so the count still
                // indexes the untrimmed text.
                leadingWhiteSpaceLength = text.Length - textForWork.Length;
            }

            while (true)
            {
                // search for first whitespaces or crlf marks
                int index = textForWork.IndexOfAny(breakChars);
                String substr;
                if (index >= 0)
                {
                    // A token that starts with a break character is one character long, or two for
                    // CR+LF. endsWithNewLine is false for these separator tokens and true for word
                    // tokens.
                    if (index == 0)
                    {
                        stringLen = 1;

                        if (textForWork[0] == '\r' && textForWork.Length > 1)
                        {
                            if (textForWork[1] == '\n')
                            {
                                stringLen = 2;
                            }
                        }
                        endsWithNewLine = false;
                    }
                    else
                    {
                        stringLen = index;
                        endsWithNewLine = true;
                    }
                    substr = textForWork.Substring(0, stringLen);

                    textForWork = textForWork.Substring(stringLen);
                }
                else
                {
                    // No break character is left, so the rest of the text is the last word.
                    substr = textForWork;
                    stringLen = substr.Length;
                    textForWork = "";
                    endsWithNewLine = true;
                }

                // measure length of current substring
                double substringLength = this.DeployClient(substr);

                // if it is not first word and adding of current word causes 
                // that line width overflow border - finish
                if (endsWithNewLine && (substrLenth + substringLength > width) && firstWord == false)
                {
                    break;
                }

                // Separator tokens are always accepted even when they overflow, so trailing spaces
                // count toward the result. Example: width 50, "Hello world", Hello and world each
                // 30 wide, a space 3 wide. Hello gives 5, the space gives 6, then 33+30 > 50 stops
                // with 6.
                substrLenth += substringLength;
                rindex += stringLen;

                // The first word is always accepted; only when it alone exceeds width is it cut or
                // flagged.
                if (endsWithNewLine & firstWord)
                {
                    firstWord = false;

                    // if this is first word and it has to long length  
                    if (substringLength > width)
                    {
                        if (slo.ForceLongWordsWrap)
                        {
                            // Counts the word's characters one at a time until the next one would
                            // overflow; the count restarts from 0.
                            double currentWidth = 0;
                            double charWidth = 0;
                            rindex = 0;

                            rindex = 0;

                            while (rindex < substr.Length)
                            {
                                charWidth = this.DeployClient(substr.Substring(rindex, 1));
                                if (currentWidth + charWidth > width)
                                {
                                    break;
                                }
                                currentWidth += charWidth;
                                rindex++;
                            }
                            break;
                        }
                        // negate number of characters which fit into small rect
                        // signal to "wrap" function 
                        // that the word which were not wrapped is too long
                        else
                        {
                            rindex = -rindex;
                            break;
                        }
                    }
                }

                // A CR or LF token ends the line once it has been counted, so the returned length
                // includes the line break.
                if (substr != "" && substr[0] == '\r')
                {
                    break;
                }

                if (substr != "" && substr[0] == '\n')
                {
                    break;
                }


                // Text exhausted: every remaining character fit.
                if (textForWork == "")
                    break;

            }
            return rindex + leadingWhiteSpaceLength;
        }

        #endregion

        /////////////////////////////////////////////////

        #region Internal Methods

        internal virtual double DeployClient(String text)
        {
            // Width in text space is the sum of character widths (in thousandths of the size)
            // times Size/1000. CharacterSpacing is added once per gap between characters, and
            // Size*0.039 more for bold italic. Example: two characters of width 667 at Size 12,
            // spacing 1, bold italic: 1334*12/1000 + 1 + 0.468 = 17.476.
            double width = 0;
            double charSpacing = 0;

            // For null text only the bold-italic offset is returned.
            if (text != null)
            {
                charSpacing = this.CharacterSpacing*(text.Length - 1);

                int i = 0;
                while (i < text.Length)
                {
                    char charCode = text[i];
                    width += this.GetCharWidth(charCode);

                    i++;
                }
            }

            double boldItalicOffset = 0;

            if (Bold)
            {
                if (this.Italic)
                {
                    boldItalicOffset = (Size/10.0)*0.39;
                }
            }
            return ((width*Size)/1000) + boldItalicOffset + charSpacing;
        }

        /// <summary>
        /// Returns 0 for every character unless overridden, so widths measured through the base
        /// class consist only of spacing and the bold-italic offset.
        /// </summary>
        public virtual double GetCharWidth(char charCode)
        {
            return 0;
        }

        #endregion

        /////////////////////////////////////////////////

        #region Private Methods

        internal static PdfFont DisconnectOptions(PdfCosDictionary fontDictionary)
        {
            // Chooses the font class from /Subtype and /BaseFont. It returns null for any other
            // subtype, and for a non-CJK /Type0 font without /DescendantFonts.
            PdfFont solution = null;

            string subtype = fontDictionary.SelectSolution("/Subtype", "");
            string baseFont = fontDictionary.SelectSolution("/BaseFont", "");

            switch (subtype)
            {
                case "/Type1":
                    // With a /FontDescriptor, a standard-14 name without /Widths still uses the
                    // built-in metrics; any other described Type1 font is handled as custom.
                    if (fontDictionary[PdfNames.FontDescriptor] is PdfCosDictionary)
                    {
                        // standard 14 font without own widths
                        if (Array.IndexOf(StandardFontMetrics.fontNames, baseFont) != -1 && fontDictionary[PdfNames.Widths] == null)
                        {
                            solution = new PdfStandardFont(fontDictionary);
                        }
                        else
                        {
                            // custom type 1 font
                            solution = new PdfType1Font(fontDictionary);
                        }
                    }
                    else
                    {
                        // Without a descriptor, the built-in metrics are used, and a missing
                        // /Encoding is written as WinAnsiEncoding into the caller's own
                        // dictionary.
                        solution = new PdfStandardFont(fontDictionary);
                        if (fontDictionary[PdfNames.Encoding] == null)
                        {
                            fontDictionary[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                        }
                    }
                    break;

                case "/TrueType":
                    solution = new PdfTrueTypeFont(fontDictionary, false);
                    break;

                case "/Type0":
                    // Any match in this list, including index 0, takes the CJK path.
                    if (Array.IndexOf(CjkFontNames.fontNames, baseFont) >= 0)
                    {
                        // now CJK fonts
                        solution = new PdfNetStandardFont(fontDictionary);
                    }
                    else
                    {
                        // A non-CJK composite font is classified by its first descendant:
                        // CIDFontType2 maps to the TrueType class, and every other subtype to the
                        // CIDFontType0 class.
                        PdfCosArray descendantFonts = fontDictionary.ListCommand("/DescendantFonts", null);
                        if (descendantFonts != null)
                        {
                            subtype = (descendantFonts[0] as PdfCosDictionary).SelectSolution("/Subtype", "");
                            if (subtype == "/CIDFontType2")
                            {
                                solution = new PdfTrueTypeFont(fontDictionary, false);
                            }
                            else
                            {
                                // now CIDFontType0
                                solution = new CidType0PdfFont(fontDictionary);
                            }
                        }
                    }
                    break;
            }

            return solution;
        }

        /// <summary>
        /// Writes a CMap that maps each key of unicodeMap, as a code in a two-byte codespace, to
        /// the UTF-16BE text of its code points. It returns the CMap as a Flate-marked stream.
        /// </summary>
        static internal PdfCosStream DeployReference(Dictionary<int, int[]> unicodeMap)
        {
            // Scratch buffer: each text piece is encoded into it and then written out, so a single
            // piece must encode to at most 1024 bytes.
            byte[] pBuffer = new byte[1024];

            PdfBlockStream stmCIDToGID = new PdfBlockStream();

            // CMap header with Adobe/UCS/0 system info; the codespace range written next, <0000>
            // to <FFFF>, makes every code two bytes.
            string cmapText = "/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n/CIDSystemInfo << /Registry (Adobe)/Ordering (UCS)/Supplement 0>> def\n/CMapName /Adobe-Identity-UCS def\n/CMapType 2 def\n";
            int ret = WinAnsiEncoding.DeployMenuItem.SortConnection(cmapText, pBuffer, 0);
            stmCIDToGID.Write(pBuffer, 0, ret);

            cmapText = "1 begincodespacerange\n<0000><FFFF>\nendcodespacerange\n";
            ret = WinAnsiEncoding.DeployMenuItem.SortConnection(cmapText, pBuffer, 0);
            stmCIDToGID.Write(pBuffer, 0, ret);

            int numberOfEntriesLeft = unicodeMap.Count;

            if (numberOfEntriesLeft > 0)
            {
                // Entries go into beginbfchar blocks of at most 100 each, the limit CMap syntax
                // sets per block, so 250 entries give blocks of 100, 100 and 50. The first block
                // is opened here, and countdown tracks how many entries it still needs.
                int toBeWritten = Math.Min(numberOfEntriesLeft, 100);
                int countdown = toBeWritten;

                cmapText = toBeWritten + " beginbfchar\n";
                ret = WinAnsiEncoding.DeployMenuItem.SortConnection(cmapText, pBuffer, 0);
                stmCIDToGID.Write(pBuffer, 0, ret);

                foreach (KeyValuePair<int, int[]> kvp in unicodeMap)
                {
                    if (kvp.Value.Length == 1)
                    {
                        // Code points up to 0xFFFF are written as four hex digits, larger ones as
                        // their UTF-16 surrogate pair. So key 3 mapped to 0x1F600 becomes <0003>
                        // <D83DDE00>.
                        if (kvp.Value[0] <= 0xFFFF)
                        {
                            cmapText = String.Format("<{0:X04}> <{1:X04}>\n", kvp.Key, kvp.Value[0]);
                        }
                        else
                        {
                            String str = Char.ConvertFromUtf32(kvp.Value[0]);
                            cmapText = String.Format("<{0:X04}> <{1:X04}{2:X04}>\n", kvp.Key, (Int32) str[0], (Int32) str[1]);
                        }
                    }
                    else
                    {
                        // A value with several code points is concatenated into one hex string,
                        // e.g. key 5 with [0x66, 0x69] gives <0005> <00660069>.
                        cmapText = String.Format("<{0:X04}> <", kvp.Key);

                        for (int i = 0; i < kvp.Value.Length; ++i)
                        {
                            if (kvp.Value[i] <= 0xFFFF)
                            {
                                cmapText += String.Format("{0:X04}", kvp.Value[i]);
                            }
                            else
                            {
                                String str = Char.ConvertFromUtf32(kvp.Value[i]);
                                cmapText += String.Format("{0:X04}{1:X04}\n", (Int32) str[0], (Int32) str[1]);
                            }
                        }

                        cmapText += ">\n";
                    }
                    ret = WinAnsiEncoding.DeployMenuItem.SortConnection(cmapText, pBuffer, 0);
                    stmCIDToGID.Write(pBuffer, 0, ret);

                    --countdown;
                    // A full block is closed, and the next one is opened if entries remain. The
                    // last block's countdown equals the remaining count, so the final entry always
                    // closes it. An empty map writes no bfchar block at all.
                    if (countdown == 0)
                    {
                        ret = WinAnsiEncoding.DeployMenuItem.SortConnection("endbfchar\n", pBuffer, 0);
                        stmCIDToGID.Write(pBuffer, 0, ret);

                        numberOfEntriesLeft -= toBeWritten;

                        if (numberOfEntriesLeft > 0)
                        {
                            toBeWritten = Math.Min(numberOfEntriesLeft, 100);
                            countdown = toBeWritten;

                            cmapText = toBeWritten + " beginbfchar\n";
                            ret = WinAnsiEncoding.DeployMenuItem.SortConnection(cmapText, pBuffer, 0);
                            stmCIDToGID.Write(pBuffer, 0, ret);
                        }
                    }
                }
            }
            cmapText = "endcmap\nCMapName currentdict /CMap defineresource pop\nend end\n";
            ret = WinAnsiEncoding.DeployMenuItem.SortConnection(cmapText, pBuffer, 0);
            stmCIDToGID.Write(pBuffer, 0, ret);

            // The collected CMap text is passed through Filter.QuoteResource, and the stream
            // dictionary declares /FlateDecode.
            return new PdfCosStream
            {
                [PdfNames.Filter] = PdfNames.FlateDecode,
                InternalStream = Filter.QuoteResource(stmCIDToGID)
            };
        }

        #endregion
    }
}
