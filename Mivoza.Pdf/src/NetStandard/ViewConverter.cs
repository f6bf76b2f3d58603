/*
 * Turns the raw bytes of a PDF text string into a list of glyphs, each holding its character code,
 * its byte width and the Unicode text for that code. The constructor picks one encoding from the
 * font dictionary's Encoding entry, which may be a name, a name found in a supplied collection, or
 * a dictionary with a base encoding and Differences. Without an Encoding entry, WinAnsiEncoding is
 * used. If the font also has a ToUnicode stream, that encoding is wrapped in an ImageManager and
 * filled by parsing the stream's bfchar and bfrange sections. CloseAspect then splits the bytes
 * into codes in a way that depends on the runtime type of the chosen encoding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.NetStandard;


namespace Mivoza.Pdf.NetStandard
{
    internal class ViewConverter
    {
        /// <summary>
        /// Set once by the constructor. CreateEncoding writes it directly as it works, because the
        /// loader methods and the ToUnicode parsers all read and change this field.
        /// </summary>
        private PdfEncoding encoding;

        /// <summary>
        /// Both the field assignment here and the writes inside CreateEncoding end with the same
        /// value. A null collection only disables the lookup of encodings by name.
        /// </summary>
        internal ViewConverter(PdfCosDictionary fontDictionary, PdfEncodingCollection encodings)
        {
            this.encoding = this.CreateEncoding(fontDictionary, encodings);
        }

        internal PdfEncoding ConnectPage
        {
            get { return this.encoding; }
        }

        /// <summary>
        /// The encoding's runtime type decides how bytes become codes: single bytes, mixed one and
        /// two byte codes, codes checked against the ToUnicode map, or fixed two byte codes. An
        /// empty array gives an empty list.
        /// </summary>
        internal List<PdfTextGlyph> CloseAspect(byte[] data)
        {
            List<PdfTextGlyph> glyphs = new List<PdfTextGlyph>();

            // For this type each byte is one code, and its text comes straight from the encoding.
            if (this.encoding is BuilderResolver)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    PdfTextGlyph glyph = new PdfTextGlyph();
                    glyph.RebuildPath = data[i];
                    glyph.Text = new string(this.encoding.JoinSymbol(data[i]));

                    glyphs.Add(glyph);
                }
            }
            else if (this.encoding is GroupDictionary)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    PdfTextGlyph glyph = new PdfTextGlyph();

                    // A byte below 128 is a one byte code. So is a final byte with nothing after
                    // it. Otherwise the byte starts a two byte code. For example, bytes 0x41 0x81
                    // 0x40 give code 0x41, then code 0x81*256+0x40 = 33088.
                    if (data[i] < 128 || i + 1 >= data.Length)
                    {
                        glyph.RebuildPath = data[i];
                        glyph.Text = new string(this.encoding.JoinSymbol(data[i]));
                    }
                    else
                    {
                        glyph.RebuildPath = data[i] * 256 + data[i + 1];
                        glyph.DisconnectBuilder = 2;
                        glyph.Text = new string(this.encoding.JoinSymbol(glyph.RebuildPath));

                        // Skips the second byte, which has already been used in the two byte code.
                        i++;
                    }

                    glyphs.Add(glyph);

                }
            }
            else if (this.encoding is ImageManager)
            {
                ImageManager toUnicodeEncoding = this.encoding as ImageManager;

                for (int i = 0; i < data.Length; i++)
                {
                    PdfTextGlyph glyph = new PdfTextGlyph();

                    // A valid one byte code is recorded first. A valid two byte code found next
                    // replaces it and uses up the following byte. If neither test passes,
                    // RebuildPath keeps the value the new glyph started with.
                    if (toUnicodeEncoding.CleanEmulator(data[i]))
                    {
                        glyph.RebuildPath = data[i];
                    }

                    if (i + 1 < data.Length)
                    {
                        int code = data[i] * 256 + data[i + 1];

                        if (toUnicodeEncoding.PrintProject(code))
                        {
                            i++;
                            glyph.RebuildPath = code;
                            glyph.DisconnectBuilder = 2;
                        }
                    }

                    // The ToUnicode map may have no entry for the code. In that case JoinSymbol
                    // returns null and Text is left unset instead of throwing.
                    char[] text = this.encoding.JoinSymbol(glyph.RebuildPath);

                    if (text != null)
                    {
                        glyph.Text = new string(text);
                    }

                    glyphs.Add(glyph);
                }
            }
            else if (this.encoding is DirectorySite || this.encoding is ActionSerializer)
            {
                // Every code is exactly two bytes, high byte first. An odd final byte is dropped,
                // so 5 bytes give 2 glyphs.
                for (int i = 0; i < data.Length / 2; i++)
                {
                    PdfTextGlyph glyph = new PdfTextGlyph();
                    glyph.DisconnectBuilder = 2;
                    glyph.RebuildPath = data[2 * i] * 256 + data[2 * i + 1];
                    glyph.Text = new string(this.encoding.JoinSymbol(glyph.RebuildPath));

                    glyphs.Add(glyph);
                }
            }
            else
            {
                // With no recognized encoding, each byte value is used directly as a UTF-16 code
                // unit. Byte 0xE9 becomes U+00E9.
                for (int i = 0; i < data.Length; i++)
                {
                    PdfTextGlyph glyph = new PdfTextGlyph();
                    glyph.RebuildPath = data[i];
                    glyph.Text = ((Char)data[i]).ToString();

                    glyphs.Add(glyph);
                }
            }

            return glyphs;
        }

        /// <summary>
        /// Order of precedence: a named encoding, then a collection entry matching that name, then
        /// an Encoding dictionary, then the WinAnsiEncoding default. A ToUnicode stream is applied
        /// on top, except when the font names WinAnsiEncoding.
        /// </summary>
        private PdfEncoding CreateEncoding(PdfCosDictionary fontDictionary, PdfEncodingCollection encodings)
        {
            // LoadNamedEncoding assigns only for names it knows. Clearing the field first makes an
            // unknown name leave null, and that null is what starts the collection search below.
            this.encoding = null;

            bool isWinAnsiEncoding = false;

            if (fontDictionary[PdfNames.Encoding] != null)
            {
                PdfCosName encodingName = fontDictionary[PdfNames.Encoding] as PdfCosName;

                if (encodingName != null)
                {
                    // Remembered so that a ToUnicode stream is ignored for fonts that name
                    // WinAnsiEncoding outright. It is not set when WinAnsi is only the default.
                    isWinAnsiEncoding = encodingName.Value == PdfNames.WinAnsiEncoding.Value;

                    LoadNamedEncoding(encodingName, false);

                    if (this.encoding == null && encodings != null)
                    {
                        for (int i = 0; i < encodings.Count; i++)
                        {
                            // The first collection entry whose DeployClient equals the encoding
                            // name wins. If none matches, the field stays null.
                            if (encodingName.Value == encodings[i].DeployClient)
                            {
                                this.encoding = encodings[i];
                                break;
                            }
                        }
                    }
                }
                else
                {
                    PdfCosDictionary encodingDictionary = fontDictionary[PdfNames.Encoding] as PdfCosDictionary;

                    if (encodingDictionary != null)
                    {
                        LoadEncodingDictionary(encodingDictionary);
                    }
                }
            }
            else
            {
                LoadNamedEncoding(PdfNames.WinAnsiEncoding, false);
            }

            PdfCosStream pdfCosStream = fontDictionary[PdfNames.ToUnicode] as PdfCosStream;

            // The current encoding is passed in only if it is a BuilderResolver; any other type
            // arrives as null. The wrapper must be assigned before LoadToUnicode, because the bf
            // parsers write into this.encoding and cast it to ImageManager.
            if (!isWinAnsiEncoding && pdfCosStream != null)
            {
                this.encoding = new ImageManager(this.encoding as BuilderResolver);
                LoadToUnicode(pdfCosStream);
            }

            return this.encoding;
        }

        /// <summary>
        /// createNew chooses between a freshly built instance and the static IncreaseAssembly value
        /// of the matching type. LoadEncodingDictionary passes true because it then edits the
        /// result through Differences. An unrecognized name leaves the field unchanged.
        /// </summary>
        private void LoadNamedEncoding(PdfCosName encodingName, bool createNew)
        {
            if (encodingName.Value == "/StandardEncoding" || encodingName.Value == "/AdobeStandardEncoding" || encodingName.Value == "/WinAnsiEncoding")
            {
                // With createNew these three names give a ClientFactory. Without it they give
                // AssemblyOptions.IncreaseAssembly, which is a different type.
                this.encoding = createNew ? new ClientFactory() : AssemblyOptions.IncreaseAssembly;
            }
            else if (encodingName.Value == "/PdfDocEncoding")
            {
                this.encoding = createNew ? new MemoryConverter() : MemoryConverter.IncreaseAssembly;
            }
            else if (encodingName.Value == "/MacRomanEncoding")
            {
                this.encoding = createNew ? new ToolbarSet() : ToolbarSet.IncreaseAssembly;
            }
            else if (encodingName.Value == "/UniGB-UCS2-H" || encodingName.Value == "/UniGB-UCS2-V" ||
                     encodingName.Value == "/UniGB-UTF16-H" || encodingName.Value == "/UniGB-UTF16-V" ||
                     encodingName.Value == "/UniCNS-UCS2-H" || encodingName.Value == "/UniCNS-UCS2-V" ||
                     encodingName.Value == "/UniCNS-UTF16-H" || encodingName.Value == "/UniCNS-UTF16-V" ||
                     encodingName.Value == "/UniJIS-UCS2-H" || encodingName.Value == "/UniJIS-UCS2-V" ||
                     encodingName.Value == "/UniJIS-UTF16-H" || encodingName.Value == "/UniJIS-UTF16-V" ||
                     encodingName.Value == "/UniKS-UCS2-H" || encodingName.Value == "/UniKS-UCS2-V" ||
                     encodingName.Value == "/UniKS-UTF16-H" || encodingName.Value == "/UniKS-UTF16-V" ||
                     encodingName.Value == "/Identity-H" || encodingName.Value == "/Identity-V")
            {
                // The CMap names listed here always map to the single ActionSerializer instance,
                // whatever createNew says. CloseAspect reads two bytes per code for this type.
                this.encoding = ActionSerializer.IncreaseAssembly;
            }
        }

        /// <summary>
        /// Builds an editable base encoding and then overrides single codes from the Differences
        /// array. The array mixes numbers, which set the current code, and glyph names, which each
        /// assign a code and advance it by one. For example, [32 /a /b 40 /c] maps 32, 33 and 40.
        /// </summary>
        private void LoadEncodingDictionary(PdfCosDictionary encodingDictionary)
        {
            PdfCosName pdfCosName = encodingDictionary[PdfNames.BaseEncoding] as PdfCosName;

            if (pdfCosName == null)
            {
                pdfCosName = PdfNames.WinAnsiEncoding;
            }

            LoadNamedEncoding(pdfCosName, true);
            // A base encoding name that is not recognized falls back to WinAnsi, so the
            // Differences loop below always has an encoding to write into.
            if (this.encoding == null)
            {
                LoadNamedEncoding(PdfNames.WinAnsiEncoding, true);
            }

            PdfCosArray differences = encodingDictionary[PdfNames.Differences] as PdfCosArray;

            if (differences != null)
            {
                int code = 0;

                for (int i = 0; i < differences.Length; i++)
                {
                    PdfCosName pdfCosName2 = differences[i] as PdfCosName;

                    if (pdfCosName2 != null)
                    {
                        char value;
                        // Name values are stored with their leading slash, and that slash is
                        // removed before the lookup.
                        string text = pdfCosName2.Value.Substring(1);

                        // A trailing ".sc" suffix is removed so the base glyph name is looked up.
                        // For example, "a.sc" becomes "a".
                        if (text.EndsWith(".sc"))
                        {
                            text = text.Remove(text.Length - 3);
                        }

                        // The glyph list comes first. Only names it lacks are tried as "uniXXXX"
                        // (exactly four hex digits) or "uXXXX[XX]" forms. For example, "uni0041"
                        // maps to U+0041.
                        if (PdfAdobeGlyphList.UpdateRegistry.TryGetValue(text, out value))
                        {
                            this.encoding.AllocateAspect(code, value.ToString());
                        }
                        else if (text.StartsWith("uni"))
                        {
                            text = text.Substring(3);

                            if (text.Length == 4)
                            {
                                int unicode;

                                if (Int32.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out unicode))
                                {
                                    this.encoding.AllocateAspect(code, ((Char)unicode).ToString());
                                }
                            }
                        }
                        else if (text.StartsWith("u"))
                        {
                            text = text.Substring(1);

                            if (text.Length > 0)
                            {
                                int unicode;

                                if (Int32.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out unicode))
                                {
                                    // BMP values become one char, and surrogate code points are
                                    // skipped. Values above 0xFFFF, up to 0x10FFFF, become a
                                    // surrogate pair, so "u1F600" maps to a two-char string.
                                    // Larger values are ignored.
                                    if (unicode <= 0xFFFF)
                                    {
                                        if (unicode < 0xD800 || unicode > 0xDFFF)
                                        {
                                            this.encoding.AllocateAspect(code, ((Char)unicode).ToString());
                                        }
                                    }
                                    else if (unicode <= 0x10FFFF)
                                    {
                                        this.encoding.AllocateAspect(code, Char.ConvertFromUtf32(unicode));
                                    }
                                }
                            }
                        }

                        // Every name advances the code, even one that could not be resolved, so
                        // later names keep their positions.
                        code++;
                    }
                    else
                    {
                        PdfCosNumber pdfCosNumber = differences[i] as PdfCosNumber;

                        if (pdfCosNumber != null)
                        {
                            // A number resets the current code, and the names that follow are
                            // assigned from it.
                            code = (Int32)pdfCosNumber.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the decoded CMap stream token by token. It rebuilds each bfchar pair or bfrange
        /// triple as delimited hex text in buffer and hands it to ProcessBfChar or ProcessBfRange.
        /// inBfChar and inBfRange follow the begin and end keywords, and stringCount counts the
        /// strings collected for the current entry.
        /// </summary>
        private void LoadToUnicode(PdfCosStream toUnicodeStream)
        {
            byte[] token = new byte[16384];
            byte[] buffer = new byte[16384];
            int bufferLength = 0;

            // Indexed by the high and low four bits of each byte, so every string byte is written
            // back as two hex digit bytes.
            byte[] hexDigits = new byte[]
            {
                    48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 65, 66, 67, 68, 69, 70
            };

            bool inBfRange = false;
            bool inBfChar = false;

            PdfBlockStream pdfBlockStream = toUnicodeStream.DecodedStream as PdfBlockStream;

            bool done = false;
            int tokenLength = 0;
            int stringCount = 0;

            NetworkConverter tokenType;
            AssistantCollection reader = new AssistantCollection(pdfBlockStream);

            while (!done)
            {
                tokenLength = reader.RebuildPath.LoadMemory(token, out tokenType);

                // A negative length from the tokenizer means no more tokens, and the method
                // returns at once.
                if (tokenLength < 0)
                {
                    done = true;
                    return;
                }

                switch (tokenType)
                {
                    case NetworkConverter.childId:
                    case NetworkConverter.variableDisposed:
                        done = true;
                        continue;
                    // A containerList token begins a group. Its raw tokens and hex-encoded strings
                    // are added to buffer until a nodeList token ends it, and this path covers
                    // bfrange entries with array destinations. If the stream ends first, parsing
                    // stops.
                    case NetworkConverter.containerList:
                        {
                            while (tokenType != NetworkConverter.nodeList && tokenType != NetworkConverter.childId &&
                                tokenType != NetworkConverter.variableDisposed)
                            {
                                if (tokenType == NetworkConverter.containerList)
                                {
                                    buffer = EnsureCapacity(buffer, bufferLength + tokenLength);
                                    Array.Copy(token, 0, buffer, bufferLength, tokenLength);
                                    bufferLength += tokenLength;
                                }
                                else if (tokenType == NetworkConverter.sessionInstance)
                                {
                                    buffer = EnsureCapacity(buffer, bufferLength + 2 * tokenLength + 2);
                                    buffer[bufferLength++] = 60;

                                    for (int j = 0; j < tokenLength; j++)
                                    {
                                        buffer[bufferLength++] = hexDigits[(int)token[j] / 16];
                                        buffer[bufferLength++] = hexDigits[(int)token[j] % 16];
                                    }

                                    buffer[bufferLength++] = 62;
                                }

                                tokenLength = reader.RebuildPath.LoadMemory(token, out tokenType);
                            }

                            if (tokenType == NetworkConverter.nodeList)
                            {
                                buffer = EnsureCapacity(buffer, bufferLength + tokenLength);
                                Array.Copy(token, 0, buffer, bufferLength, tokenLength);
                                bufferLength += tokenLength;

                                // The bfrange entry is complete with its group, so the two codes
                                // and the destinations already sit in buffer. Outside bfrange the
                                // collected bytes are discarded.
                                if (inBfRange)
                                {
                                    ProcessBfRange(buffer, bufferLength);
                                }

                                stringCount = 0;
                                bufferLength = 0;
                            }
                            else
                            {
                                done = true;
                            }

                            continue;
                        }
                    // Each string is written back as delimiter byte 60, hex digits, then byte 62.
                    // This is the textual form the bf parsers expect.
                    case NetworkConverter.sessionInstance:
                        {
                            buffer = EnsureCapacity(buffer, bufferLength + 2 * tokenLength + 2);
                            buffer[bufferLength++] = 60;

                            for (int i = 0; i < tokenLength; i++)
                            {
                                buffer[bufferLength++] = hexDigits[(int)token[i] / 16];
                                buffer[bufferLength++] = hexDigits[(int)token[i] % 16];
                            }

                            buffer[bufferLength++] = 62;
                            stringCount++;

                            // Two strings make a complete bfchar entry. Outside both sections the
                            // pair is dropped. Inside bfrange nothing is reset, so only a range
                            // can reach a count of three.
                            if (stringCount == 2)
                            {
                                if (inBfChar)
                                {
                                    ProcessBfChar(buffer, bufferLength);
                                    stringCount = 0;
                                    bufferLength = 0;
                                }
                                else if (!inBfRange)
                                {
                                    stringCount = 0;
                                    bufferLength = 0;
                                }
                            }

                            if (stringCount != 3)
                            {
                                continue;
                            }

                            // A bfrange entry with a string destination is complete after three
                            // strings: start code, end code and destination.
                            if (inBfRange)
                            {
                                ProcessBfRange(buffer, bufferLength);
                            }

                            stringCount = 0;
                            bufferLength = 0;

                            continue;
                        }
                    case NetworkConverter.cancelCache:
                        {
                            // Keywords are decoded to text through
                            // AssemblyOptions.IncreaseAssembly and compared exactly. Begin
                            // keywords clear any partial entry, and end keywords only clear the
                            // flag.
                            string keyword = AssemblyOptions.IncreaseAssembly.DeployProject(token, 0, tokenLength);

                            if (keyword == "beginbfchar")
                            {
                                inBfChar = true;
                                stringCount = 0;
                                bufferLength = 0;
                            }

                            if (keyword == "beginbfrange")
                            {
                                inBfRange = true;
                                stringCount = 0;
                                bufferLength = 0;
                            }

                            if (keyword == "endbfchar")
                            {
                                inBfChar = false;
                            }

                            if (keyword == "endbfrange")
                            {
                                inBfRange = false;
                            }

                            continue;
                        }
                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// Returns the same array when it is already big enough. Otherwise it returns a copy with
        /// the larger of the requested size and double the old length. For example, 16384 bytes
        /// with 20000 required grows to 32768.
        /// </summary>
        private static byte[] EnsureCapacity(byte[] buffer, int required)
        {
            if (required > buffer.Length)
            {
                Array.Resize(ref buffer, Math.Max(required, buffer.Length * 2));
            }

            return buffer;
        }

        /// <summary>
        /// Parses "&lt;start&gt;&lt;end&gt;" followed by one destination string or a bracketed list
        /// of strings. It then maps each code in the range, using the start code's byte count as
        /// the code width.
        /// </summary>
        private void ProcessBfRange(byte[] data, int length)
        {
            int[] programs = new int[2];
            int[] integers = new int[2];
            int codeCount = 0;

            List<List<char>> charLists = new List<List<char>>();

            List<char> currentChars = new List<char>();

            int value = 0;
            int digitCount = 0;
            bool inHexString = false;
            bool inDestination = false;

            for (int i = 0; i < length; i++)
            {
                // Byte 60 opens a hex string and byte 62 closes it. Bytes 91 and 93 mark the start
                // and end of a destination list.
                if (data[i] == 60)
                {
                    inHexString = true;
                }
                else if (data[i] == 62)
                {
                    inHexString = false;

                    if (inDestination)
                    {
                        if (digitCount > 0)
                        {
                            currentChars.Add((Char)value);

                            value = 0;
                            digitCount = 0;
                        }

                        charLists.Add(currentChars);
                        currentChars = new List<char>();
                    }
                    else if (codeCount < 2)
                    {
                        // The first two strings are the start and end codes. Their byte count is
                        // half the hex digit count, so "<0020>" gives a width of 2. Any string
                        // after these two is a destination.
                        integers[codeCount] = digitCount / 2;
                        programs[codeCount++] = value;

                        if (codeCount >= 2)
                        {
                            inDestination = true;
                        }
                    }

                    value = 0;
                    digitCount = 0;
                }
                else if (data[i] == 91)
                {
                    inDestination = true;
                }
                else if (data[i] == 93)
                {
                    inDestination = false;
                }
                else if (inHexString)
                {
                    // In a destination every four hex digits become one UTF-16 unit. Leftover
                    // digits are flushed as one more unit when the string closes.
                    value = (value << 4) + OptionsDesigner.CloseAspect(data[i]);
                    digitCount++;

                    if (digitCount == 4 & inDestination)
                    {
                        currentChars.Add((Char)value);
                        value = 0;
                        digitCount = 0;
                    }
                }
            }

            // The end is clamped to 0xFFFF. A negative start, or a start after the clamped end,
            // maps nothing.
            int lastCode = Math.Min(programs[1], 0xFFFF);

            if (programs[0] < 0 || programs[0] > lastCode)
            {
                return;
            }

            // With a single destination, its last char is increased for each code. For example,
            // <0020><0022><0041> maps 0x20, 0x21 and 0x22 to A, B and C.
            if (charLists.Count == 1)
            {
                List<char> chars = charLists[0];

                if (chars.Count > 0)
                {
                    int num = chars[(chars.Count - 1)];

                    for (int i = programs[0]; i <= lastCode; i++)
                    {
                        string text = new string(chars.ToArray());
                        this.encoding.AllocateAspect(i, text);

                        (this.encoding as ImageManager).NavigateAspect(i, integers[0]);

                        num++;
                        chars[(chars.Count - 1)] = (Char)num;
                    }
                }
            }
            else
            {
                // With a list, the n-th string maps start+n. The loop stops at whichever runs out
                // first, the range or the list.
                for (int i = programs[0]; i <= lastCode && i - programs[0] < charLists.Count; i++)
                {
                    string text = new string(charLists[(i - programs[0])].ToArray());
                    this.encoding.AllocateAspect(i, text);

                    (this.encoding as ImageManager).NavigateAspect(i, integers[0]);
                }
            }
        }

        /// <summary>
        /// Parses one "&lt;code&gt;&lt;destination&gt;" pair and maps the code to the destination
        /// text, recording the code's byte width as in ProcessBfRange.
        /// </summary>
        private void ProcessBfChar(byte[] data, int length)
        {
            int[] programs = new int[1];
            int[] integers = new int[1];
            int codeCount = 0;
            List<List<char>> charLists = new List<List<char>>();
            List<char> currentChars = new List<char>();

            int value = 0;
            int digitCount = 0;
            bool inHexString = false;
            bool inDestination = false;

            for (int i = 0; i < length; i++)
            {
                if (data[i] == 60)
                {
                    inHexString = true;
                }
                else if (data[i] == 62)
                {
                    inHexString = false;

                    if (inDestination)
                    {
                        // Leftover digits, fewer than four, are kept as one final UTF-16 unit.
                        if (digitCount > 0)
                        {
                            currentChars.Add((Char)value);
                        }

                        charLists.Add(currentChars);
                        currentChars = new List<char>();
                    }
                    else
                    {
                        // The first string is the source code. After it, every string is treated
                        // as destination text.
                        integers[codeCount] = digitCount / 2;
                        programs[codeCount++] = value;

                        if (codeCount >= 1)
                        {
                            inDestination = true;
                        }
                    }

                    value = 0;
                    digitCount = 0;
                }
                else if (inHexString)
                {
                    value = (value << 4) + OptionsDesigner.CloseAspect(data[i]);
                    digitCount++;

                    if (digitCount == 4 & inDestination)
                    {
                        currentChars.Add((Char)value);
                        value = 0;
                        digitCount = 0;
                    }
                }
            }

            // A mapping is made only when exactly one destination string was found.
            if (charLists.Count == 1)
            {
                string text = new string(charLists[0].ToArray());
                this.encoding.AllocateAspect(programs[0], text);

                (this.encoding as ImageManager).NavigateAspect(programs[0], integers[0]);
            }
        }
    }
}
