/*
 * Reads a Type 1 font program from a stream and keeps what glyph building needs: a code-to-name
 * encoding, the font matrix and bounding box, decrypted subroutines keyed by index, and decrypted
 * charstrings keyed by glyph name. ParsePrivateDictionary drives the work. It copies the
 * clear-text part up to the "eexec" keyword, reads the rest as binary or ASCII hex, and decrypts
 * it with key 55665. It then pulls fields out of both buffers using a byte-pattern search and a
 * small whitespace tokenizer, which share the _data scratch buffer. /lenIV is read before
 * subroutines and charstrings because each of those is decrypted again with key 4330, with that
 * many leading bytes dropped. BuildGlyph passes each character code to a fresh
 * Type1CharstringInterpreter built on this instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Parse results live in instance fields, so one instance holds one font, and the charstring
    /// and subroutine lookups return null until ParsePrivateDictionary has run.
    /// </summary>
    internal class Type1FontProgram : FontFileProgram
    {
        /// <summary>
        /// Set by ReadEncoding only when the token after /Encoding is exactly StandardEncoding.
        /// </summary>
        private bool _isStandardEncoding = false;
        /// <summary>
        /// Keeps its default value unless /FontMatrix yields at least six numbers; its M11 entry
        /// decides _unitsPerEm.
        /// </summary>
        private PdfMatrix _fontMatrix = new PdfMatrix();
        /// <summary>
        /// Scratch buffer that every token parser writes into; tokens longer than 1024 bytes are
        /// cut off, and each parse call overwrites the previous token, so a token must be used
        /// before the next call.
        /// </summary>
        private byte[] _data = new byte[1024];
        /// <summary>
        /// Code-to-name table (256 entries) used by GetStandardCharString; a custom /Encoding
        /// overwrites the listed codes here as well as in _standardEncoding.
        /// </summary>
        private string[] _standardGlyphNames;
        private string[] _standardEncoding;
        /// <summary>
        /// Shift table for FindStringPosition, indexed by byte value and rebuilt on every call.
        /// </summary>
        private int[] _badCharTable = new int[256];
        /// <summary>
        /// Number of leading bytes dropped from each decrypted subroutine and charstring; stays 4
        /// unless /lenIV is found, and a negative value makes Decrypt copy the bytes unchanged.
        /// </summary>
        private int _lenIV = 4;
        /// <summary>
        /// Decrypted subroutines keyed by the index that follows "dup"; a repeated index keeps the
        /// last entry.
        /// </summary>
        private Dictionary<int, byte[]> _subRoutines = new Dictionary<int, byte[]>();
        /// <summary>
        /// Decrypted charstrings keyed by glyph name without the leading slash; a repeated name
        /// keeps the last entry.
        /// </summary>
        private Dictionary<string, byte[]> _charStrings = new Dictionary<string, byte[]>();
        /// <summary>
        /// Stays null until ParsePrivateDictionary builds its single record.
        /// </summary>
        private OtfEncodingRecordTable[] _encodingTables = null;

        internal Type1FontProgram()
            : base()
        {
            // Both tables are filled before any parsing, because ReadEncoding only overwrites the
            // entries a custom encoding lists and relies on the rest already being set.
            _fontType = FontProgramKind.Type1;
            Reset();
            InitializeStandardGlyphNames();
        }

        internal bool IsStandardEncoding
        {
            get
            {
                return _isStandardEncoding;
            }
        }

        /// <summary>
        /// Returns the encoding table itself, so entries changed by ReadEncoding show through here.
        /// </summary>
        internal override string[] GlyphNames
        {
            get
            {
                return _standardEncoding;
            }
        }

        internal override OtfEncodingRecordTable[] EncodingRecords
        {
            get
            {
                return _encodingTables;
            }
        }

        /// <summary>
        /// Reads up to 24 bytes and looks for either header marker in their UTF-8 text. The stream
        /// is left advanced by the bytes read, so a caller that parses afterwards must seek back.
        /// After a short read the unfilled bytes stay zero and cannot form a marker.
        /// </summary>
        internal static bool IsType1Font(Stream stream)
        {
            byte[] type1Header = new byte[24];
            int read = stream.Read(type1Header, 0, type1Header.Length);
            string str = Encoding.UTF8.GetString(type1Header, 0, type1Header.Length);

            return (str.IndexOf("%!FontType") != -1 || str.IndexOf("%!PS-AdobeFont") != -1);
        }

        /// <summary>
        /// Rebuilds only _standardEncoding; every code starts as ".notdef" and a fixed set of codes
        /// then gets a glyph name.
        /// </summary>
        private void Reset()
        {
            _standardEncoding = new string[256];

            for (var i = 0; i < _standardEncoding.Length; i++)
                _standardEncoding[i] = ".notdef";

            // Codes 32 to 126 follow printable ASCII order; the names from 161 upward leave gaps
            // such as 176, 181 and 209 to 224, which keep ".notdef".
            _standardEncoding[32] = "space";
            _standardEncoding[33] = "exclam";
            _standardEncoding[34] = "quotedbl";
            _standardEncoding[35] = "numbersign";
            _standardEncoding[36] = "dollar";
            _standardEncoding[37] = "percent";
            _standardEncoding[38] = "ampersand";
            _standardEncoding[39] = "quoteright";
            _standardEncoding[40] = "parenleft";
            _standardEncoding[41] = "parenright";
            _standardEncoding[42] = "asterisk";
            _standardEncoding[43] = "plus";
            _standardEncoding[44] = "comma";
            _standardEncoding[45] = "hyphen";
            _standardEncoding[46] = "period";
            _standardEncoding[47] = "slash";
            _standardEncoding[48] = "zero";
            _standardEncoding[49] = "one";
            _standardEncoding[50] = "two";
            _standardEncoding[51] = "three";
            _standardEncoding[52] = "four";
            _standardEncoding[53] = "five";
            _standardEncoding[54] = "six";
            _standardEncoding[55] = "seven";
            _standardEncoding[56] = "eight";
            _standardEncoding[57] = "nine";
            _standardEncoding[58] = "colon";
            _standardEncoding[59] = "semicolon";
            _standardEncoding[60] = "less";
            _standardEncoding[61] = "equal";
            _standardEncoding[62] = "greater";
            _standardEncoding[63] = "question";
            _standardEncoding[64] = "at";
            _standardEncoding[65] = "A";
            _standardEncoding[66] = "B";
            _standardEncoding[67] = "C";
            _standardEncoding[68] = "D";
            _standardEncoding[69] = "E";
            _standardEncoding[70] = "F";
            _standardEncoding[71] = "G";
            _standardEncoding[72] = "H";
            _standardEncoding[73] = "I";
            _standardEncoding[74] = "J";
            _standardEncoding[75] = "K";
            _standardEncoding[76] = "L";
            _standardEncoding[77] = "M";
            _standardEncoding[78] = "N";
            _standardEncoding[79] = "O";
            _standardEncoding[80] = "P";
            _standardEncoding[81] = "Q";
            _standardEncoding[82] = "R";
            _standardEncoding[83] = "S";
            _standardEncoding[84] = "T";
            _standardEncoding[85] = "U";
            _standardEncoding[86] = "V";
            _standardEncoding[87] = "W";
            _standardEncoding[88] = "X";
            _standardEncoding[89] = "Y";
            _standardEncoding[90] = "Z";
            _standardEncoding[91] = "bracketleft";
            _standardEncoding[92] = "backslash";
            _standardEncoding[93] = "bracketright";
            _standardEncoding[94] = "asciicircum";
            _standardEncoding[95] = "underscore";
            _standardEncoding[96] = "quoteleft";
            _standardEncoding[97] = "a";
            _standardEncoding[98] = "b";
            _standardEncoding[99] = "c";
            _standardEncoding[100] = "d";
            _standardEncoding[101] = "e";
            _standardEncoding[102] = "f";
            _standardEncoding[103] = "g";
            _standardEncoding[104] = "h";
            _standardEncoding[105] = "i";
            _standardEncoding[106] = "j";
            _standardEncoding[107] = "k";
            _standardEncoding[108] = "l";
            _standardEncoding[109] = "m";
            _standardEncoding[110] = "n";
            _standardEncoding[111] = "o";
            _standardEncoding[112] = "p";
            _standardEncoding[113] = "q";
            _standardEncoding[114] = "r";
            _standardEncoding[115] = "s";
            _standardEncoding[116] = "t";
            _standardEncoding[117] = "u";
            _standardEncoding[118] = "v";
            _standardEncoding[119] = "w";
            _standardEncoding[120] = "x";
            _standardEncoding[121] = "y";
            _standardEncoding[122] = "z";
            _standardEncoding[123] = "braceleft";
            _standardEncoding[124] = "bar";
            _standardEncoding[125] = "braceright";
            _standardEncoding[126] = "asciitilde";
            _standardEncoding[161] = "exclamdown";
            _standardEncoding[162] = "cent";
            _standardEncoding[163] = "sterling";
            _standardEncoding[164] = "fraction";
            _standardEncoding[165] = "yen";
            _standardEncoding[166] = "florin";
            _standardEncoding[167] = "section";
            _standardEncoding[168] = "currency1";
            _standardEncoding[169] = "quotesingle";
            _standardEncoding[170] = "quotedblleft";
            _standardEncoding[171] = "guillemotleft";
            _standardEncoding[172] = "guilsinglleft";
            _standardEncoding[173] = "guilsinglright";
            _standardEncoding[174] = "fi";
            _standardEncoding[175] = "fl";
            _standardEncoding[177] = "endash";
            _standardEncoding[178] = "dagger";
            _standardEncoding[179] = "daggerdbl";
            _standardEncoding[180] = "periodcentered";
            _standardEncoding[182] = "paragraph";
            _standardEncoding[183] = "bullet";
            _standardEncoding[184] = "quotesinglbase";
            _standardEncoding[185] = "quotedblbase";
            _standardEncoding[186] = "quotedblright";
            _standardEncoding[187] = "guillemotright";
            _standardEncoding[188] = "ellipsis";
            _standardEncoding[189] = "perthousand";
            _standardEncoding[191] = "questiondown";
            _standardEncoding[193] = "grave";
            _standardEncoding[194] = "acute";
            _standardEncoding[195] = "circumflex";
            _standardEncoding[196] = "tilde";
            _standardEncoding[197] = "macron";
            _standardEncoding[198] = "breve";
            _standardEncoding[199] = "dotaccent";
            _standardEncoding[200] = "dieresis";
            _standardEncoding[202] = "ring";
            _standardEncoding[203] = "cedilla";
            _standardEncoding[205] = "hungarumlaut";
            _standardEncoding[206] = "ogonek";
            _standardEncoding[207] = "caron";
            _standardEncoding[208] = "emdash";
            _standardEncoding[225] = "AE";
            _standardEncoding[227] = "ordfeminine";
            _standardEncoding[232] = "Lslash";
            _standardEncoding[233] = "Oslash";
            _standardEncoding[234] = "OE";
            _standardEncoding[235] = "ordmasculine";
            _standardEncoding[241] = "ae";
            _standardEncoding[245] = "dotlessi";
            _standardEncoding[248] = "lslash";
            _standardEncoding[249] = "oslash";
            _standardEncoding[250] = "oe";
            _standardEncoding[251] = "germandbls";
        }

        private void InitializeStandardGlyphNames()
        {
            // Fills a second 256-entry table with the same entries as Reset, kept as a separate
            // array so GetStandardCharString has its own copy to look up.
            _standardGlyphNames = new string[256];
            for (var i = 0; i < _standardGlyphNames.Length; i++)
                _standardGlyphNames[i] = ".notdef";

            _standardGlyphNames[32] = "space";
            _standardGlyphNames[33] = "exclam";
            _standardGlyphNames[34] = "quotedbl";
            _standardGlyphNames[35] = "numbersign";
            _standardGlyphNames[36] = "dollar";
            _standardGlyphNames[37] = "percent";
            _standardGlyphNames[38] = "ampersand";
            _standardGlyphNames[39] = "quoteright";
            _standardGlyphNames[40] = "parenleft";
            _standardGlyphNames[41] = "parenright";
            _standardGlyphNames[42] = "asterisk";
            _standardGlyphNames[43] = "plus";
            _standardGlyphNames[44] = "comma";
            _standardGlyphNames[45] = "hyphen";
            _standardGlyphNames[46] = "period";
            _standardGlyphNames[47] = "slash";
            _standardGlyphNames[48] = "zero";
            _standardGlyphNames[49] = "one";
            _standardGlyphNames[50] = "two";
            _standardGlyphNames[51] = "three";
            _standardGlyphNames[52] = "four";
            _standardGlyphNames[53] = "five";
            _standardGlyphNames[54] = "six";
            _standardGlyphNames[55] = "seven";
            _standardGlyphNames[56] = "eight";
            _standardGlyphNames[57] = "nine";
            _standardGlyphNames[58] = "colon";
            _standardGlyphNames[59] = "semicolon";
            _standardGlyphNames[60] = "less";
            _standardGlyphNames[61] = "equal";
            _standardGlyphNames[62] = "greater";
            _standardGlyphNames[63] = "question";
            _standardGlyphNames[64] = "at";
            _standardGlyphNames[65] = "A";
            _standardGlyphNames[66] = "B";
            _standardGlyphNames[67] = "C";
            _standardGlyphNames[68] = "D";
            _standardGlyphNames[69] = "E";
            _standardGlyphNames[70] = "F";
            _standardGlyphNames[71] = "G";
            _standardGlyphNames[72] = "H";
            _standardGlyphNames[73] = "I";
            _standardGlyphNames[74] = "J";
            _standardGlyphNames[75] = "K";
            _standardGlyphNames[76] = "L";
            _standardGlyphNames[77] = "M";
            _standardGlyphNames[78] = "N";
            _standardGlyphNames[79] = "O";
            _standardGlyphNames[80] = "P";
            _standardGlyphNames[81] = "Q";
            _standardGlyphNames[82] = "R";
            _standardGlyphNames[83] = "S";
            _standardGlyphNames[84] = "T";
            _standardGlyphNames[85] = "U";
            _standardGlyphNames[86] = "V";
            _standardGlyphNames[87] = "W";
            _standardGlyphNames[88] = "X";
            _standardGlyphNames[89] = "Y";
            _standardGlyphNames[90] = "Z";
            _standardGlyphNames[91] = "bracketleft";
            _standardGlyphNames[92] = "backslash";
            _standardGlyphNames[93] = "bracketright";
            _standardGlyphNames[94] = "asciicircum";
            _standardGlyphNames[95] = "underscore";
            _standardGlyphNames[96] = "quoteleft";
            _standardGlyphNames[97] = "a";
            _standardGlyphNames[98] = "b";
            _standardGlyphNames[99] = "c";
            _standardGlyphNames[100] = "d";
            _standardGlyphNames[101] = "e";
            _standardGlyphNames[102] = "f";
            _standardGlyphNames[103] = "g";
            _standardGlyphNames[104] = "h";
            _standardGlyphNames[105] = "i";
            _standardGlyphNames[106] = "j";
            _standardGlyphNames[107] = "k";
            _standardGlyphNames[108] = "l";
            _standardGlyphNames[109] = "m";
            _standardGlyphNames[110] = "n";
            _standardGlyphNames[111] = "o";
            _standardGlyphNames[112] = "p";
            _standardGlyphNames[113] = "q";
            _standardGlyphNames[114] = "r";
            _standardGlyphNames[115] = "s";
            _standardGlyphNames[116] = "t";
            _standardGlyphNames[117] = "u";
            _standardGlyphNames[118] = "v";
            _standardGlyphNames[119] = "w";
            _standardGlyphNames[120] = "x";
            _standardGlyphNames[121] = "y";
            _standardGlyphNames[122] = "z";
            _standardGlyphNames[123] = "braceleft";
            _standardGlyphNames[124] = "bar";
            _standardGlyphNames[125] = "braceright";
            _standardGlyphNames[126] = "asciitilde";
            _standardGlyphNames[161] = "exclamdown";
            _standardGlyphNames[162] = "cent";
            _standardGlyphNames[163] = "sterling";
            _standardGlyphNames[164] = "fraction";
            _standardGlyphNames[165] = "yen";
            _standardGlyphNames[166] = "florin";
            _standardGlyphNames[167] = "section";
            _standardGlyphNames[168] = "currency1";
            _standardGlyphNames[169] = "quotesingle";
            _standardGlyphNames[170] = "quotedblleft";
            _standardGlyphNames[171] = "guillemotleft";
            _standardGlyphNames[172] = "guilsinglleft";
            _standardGlyphNames[173] = "guilsinglright";
            _standardGlyphNames[174] = "fi";
            _standardGlyphNames[175] = "fl";
            _standardGlyphNames[177] = "endash";
            _standardGlyphNames[178] = "dagger";
            _standardGlyphNames[179] = "daggerdbl";
            _standardGlyphNames[180] = "periodcentered";
            _standardGlyphNames[182] = "paragraph";
            _standardGlyphNames[183] = "bullet";
            _standardGlyphNames[184] = "quotesinglbase";
            _standardGlyphNames[185] = "quotedblbase";
            _standardGlyphNames[186] = "quotedblright";
            _standardGlyphNames[187] = "guillemotright";
            _standardGlyphNames[188] = "ellipsis";
            _standardGlyphNames[189] = "perthousand";
            _standardGlyphNames[191] = "questiondown";
            _standardGlyphNames[193] = "grave";
            _standardGlyphNames[194] = "acute";
            _standardGlyphNames[195] = "circumflex";
            _standardGlyphNames[196] = "tilde";
            _standardGlyphNames[197] = "macron";
            _standardGlyphNames[198] = "breve";
            _standardGlyphNames[199] = "dotaccent";
            _standardGlyphNames[200] = "dieresis";
            _standardGlyphNames[202] = "ring";
            _standardGlyphNames[203] = "cedilla";
            _standardGlyphNames[205] = "hungarumlaut";
            _standardGlyphNames[206] = "ogonek";
            _standardGlyphNames[207] = "caron";
            _standardGlyphNames[208] = "emdash";
            _standardGlyphNames[225] = "AE";
            _standardGlyphNames[227] = "ordfeminine";
            _standardGlyphNames[232] = "Lslash";
            _standardGlyphNames[233] = "Oslash";
            _standardGlyphNames[234] = "OE";
            _standardGlyphNames[235] = "ordmasculine";
            _standardGlyphNames[241] = "ae";
            _standardGlyphNames[245] = "dotlessi";
            _standardGlyphNames[248] = "lslash";
            _standardGlyphNames[249] = "oslash";
            _standardGlyphNames[250] = "oe";
            _standardGlyphNames[251] = "germandbls";
        }

        /// <summary>
        /// Character codes are used directly as glyph table indexes, with no remapping.
        /// </summary>
        internal override int MapCharacterCode(int characterCode)
        {
            return characterCode;
        }

        /// <summary>
        /// A new interpreter is created for every glyph, so no interpreter state carries over
        /// between characters.
        /// </summary>
        protected override GlyphDefinition BuildGlyph(int characterCode)
        {
            Type1CharstringInterpreter charStringInterpreter = new Type1CharstringInterpreter(this);
            return charStringInterpreter.BuildGlyph(characterCode);
        }

        /// <summary>
        /// Linear scan that returns the first index whose name equals glyphName; when nothing
        /// matches the result is 0, the same as a match at index 0.
        /// </summary>
        internal override int GetGlyphIndexByName(string glyphName)
        {
            int charCodeIndex = 0;
            for (var i = 0; i < _fontProgramGlyphNames.Length; i++)
            {
                if (_fontProgramGlyphNames[i] == glyphName)
                {
                    charCodeIndex = i;
                    break;
                }
            }
            return charCodeIndex;
        }

        internal byte[] GetCharString(int charCode)
        {
            byte[] charString = null;


            // The code must lie in 0 to 255 and inside _fontProgramGlyphNames, otherwise the
            // result is null. For example, code 65 takes the name stored at index 65 and returns
            // the charstring saved under that name, or null if none was parsed.
            if (charCode >= 0 && charCode < 256 && charCode < _fontProgramGlyphNames.Length)
            {
                string glyphName = _fontProgramGlyphNames[charCode];
                if (glyphName != null)
                {
                    bool found = _charStrings.TryGetValue(glyphName, out charString);
                }
            }

            return charString;
        }

        internal byte[] GetStandardCharString(int charCode)
        {
            byte[] charString = null;


            if (charCode >= 0 && charCode < 256)
            {
                // Looks the name up in _standardGlyphNames, which holds the built-in names except
                // for codes that a custom /Encoding redefined.
                string glyphName = _standardGlyphNames[charCode];
                if (glyphName != null)
                {
                    bool found = _charStrings.TryGetValue(glyphName, out charString);
                }
            }

            return charString;
        }

        internal byte[] GetSubRoutine(int subroutineIndex)
        {
            byte[] subRoutines = null;
            // Returns null when no subroutine was stored under that index.
            bool found = _subRoutines.TryGetValue(subroutineIndex, out subRoutines);
            return subRoutines;
        }

        internal void ParsePrivateDictionary(Stream stream)
        {
            // The clear-text part is captured into a 16384-byte buffer only as far as the end of
            // "eexec".
            byte[] data = new byte[16384];
            // eexecIndex is the position of the final 'c' of "eexec", or the number of bytes
            // stored when the keyword is absent; it serves as the byte count for the clear-text
            // searches.
            int eexecIndex = FindEXecToken(stream, data);

            // Up to 256000 bytes of the encrypted section are read; cryptedLength is the byte
            // count after any hex packing.
            byte[] cryptedData = new byte[256000];
            int cryptedLength = ReadHexString(stream, cryptedData);
            
            int trimIndex = 0;

            // A first byte of 128 followed by segment type 1 or 2 is a PFB segment header (marker,
            // type, four-byte length), so the 6 header bytes are skipped before decrypting.
            if ((cryptedData[0] == 128 && (cryptedData[1] == 1 || cryptedData[1] == 2))) // binary segment
            {
                trimIndex = 6;
            }

            // eexec decryption starts from r = 55665 and drops the first 4 plaintext bytes, so the
            // new buffer is 4 bytes shorter than the span decrypted.
            cryptedData = Decrypt(cryptedData, trimIndex, cryptedLength, 55665, 4);
            cryptedLength = cryptedData.Length;


            // The font matrix, bounding box and encoding are read from the clear-text buffer;
            // everything after this comes from the decrypted buffer.
            ReadFontMatrix(data, eexecIndex);
            ReadEncoding(data, eexecIndex);
            // lenIV must be read before Subrs and CharStrings, since both are decrypted using the
            // _lenIV value.
            ReadLenIV(cryptedData, cryptedLength);
            ReadSubrs(cryptedData, cryptedLength);
            ReadCharStrings(cryptedData, cryptedLength);

            // Counts distinct glyph names, because a repeated name replaces its earlier entry.
            GlyphCount = _charStrings.Count;

            if (_fontMatrix == null)
            {
                _unitsPerEm = 1000;
            }
            else
            {
                // Converts the matrix scale into units per em by rounding its inverse: M11 = 0.001
                // gives 1/0.001 + 0.5 = 1000.5, which the cast truncates to 1000.
                _unitsPerEm = (ushort)(1d / _fontMatrix.M11 + 0.5);
            }

            // A single cmap-style record with platform 3, encoding 1 (Windows Unicode), marked as
            // Unicode and also made the active record.
            _encodingTables = new OtfEncodingRecordTable[1];
            OtfEncodingRecordTable encodingTable = new OtfEncodingRecordTable();
            encodingTable.PlatformID = 3;
            encodingTable.EncodingID = 1;
            encodingTable.Encoding = PdfFontEncoding.Unicode;
            _encodingTables[0] = encodingTable;
            _activeEncodingRecord = encodingTable;
        }

        /// <summary>
        /// Copies bytes from the stream into data one at a time until the last five stored bytes
        /// spell "eexec", and returns the index of that final 'c'. For example, if "eexec" occupies
        /// indexes 100 to 104, the result is 104 and the stream sits just after the 'c'.
        /// </summary>
        private int FindEXecToken(Stream stream, byte[] data)
        {
            int charIndex = 0;

            // When the keyword never appears, the loop ends at the end of the stream or when the
            // buffer is full, and the result is the number of bytes stored.
            while (charIndex < data.Length)
            {
                int nextByte = stream.ReadByte();

                if (nextByte == -1)
                    break;

                data[charIndex] = (byte)nextByte;

                // Only a 'c' can end the keyword, so the backward comparison runs only on that
                // byte.
                if ((char)data[charIndex] == 'c')
                {
                    string substr = "eexec";
                    int substrIndex = 4;

                    int index = charIndex;

                    bool foundSubstr = true;
                    // Walks backward from the 'c', comparing data[charIndex] down to
                    // data[charIndex - 4] with "eexec" read from its end.
                    for (; (index >= 0) && (substrIndex >= 0); index--, substrIndex--)
                    {
                        if ((char)data[index] != substr[substrIndex])
                        {
                            foundSubstr = false;
                            break;
                        }
                    }

                    // If the start of the buffer is reached before all five characters are
                    // compared (fewer than five bytes stored), substrIndex is still above 0 and
                    // the match is rejected.
                    if (substrIndex > 0)
                        foundSubstr = false;

                    if (foundSubstr)
                        break;
                }

                // The index is not advanced after a match, which is why the result points at the
                // 'c' rather than past it.
                charIndex++;
            }

            return charIndex;
        }

        private int ReadHexString(Stream stream, byte[] data)
        {
            // skip whitespaces
            int nextChar;


            // The stream starts just past the "eexec" keyword; only space, LF and CR are skipped
            // here.
            nextChar = stream.ReadByte();

            while (nextChar == 32 || nextChar == 10 || nextChar == 13)
            {
                nextChar = stream.ReadByte();
            }
                

            // Steps back one byte so the first non-whitespace byte is read again with the rest;
            // this needs a seekable stream, and when the stream ended during the skip it steps
            // back onto the last byte.
            stream.Position = stream.Position - 1;
            int length = (int)(stream.Length - stream.Position);

            // Everything left in the stream is read in one call, truncated to the buffer size.
            int count = stream.Read(data, 0, Math.Min(length, data.Length));

            // A section whose first four bytes are hex digits is in ASCII hex form (binary eexec
            // never starts so): each pair of digits is packed into one byte in place, and the line
            // breaks between them are skipped.
            if (count < 4 || !Uri.IsHexDigit((char)data[0]) || !Uri.IsHexDigit((char)data[1]) || !Uri.IsHexDigit((char)data[2]) || !Uri.IsHexDigit((char)data[3]))
                return count;

            // digits counts hex digits seen so far; the write index digits / 2 never passes the
            // read index i, so packing in place never overwrites input that has not been read yet.
            int digits = 0;
            for (int i = 0; i < count; i++)
            {
                if (Uri.IsHexDigit((char)data[i]))
                {
                    int value = Uri.FromHex((char)data[i]);
                    // An even digit sets the high nibble and an odd digit ORs in the low nibble:
                    // "A1" first stores 0xA0, then 0xA1.
                    data[digits / 2] = (byte)(digits % 2 == 0 ? value << 4 : data[digits / 2] | value);
                    digits++;
                }
            }

            // An odd final digit leaves a half-filled byte that is not included in the count.
            return digits / 2;
        }

        /// <summary>
        /// Type 1 decryption of count bytes from startIndex with seed r. Each output byte is the
        /// input XOR bits 8 to 15 of r, and r then advances from the cipher byte. The first key
        /// plaintext bytes are dropped, so ten input bytes with key 4 give six output bytes. A
        /// negative key copies the bytes unchanged.
        /// </summary>
        private byte[] Decrypt(byte[] data, int startIndex, int count, int r, int key)
        {
            byte[] decryptedData = null;

            // startIndex and count are clamped so the loop stays inside data, with count never
            // negative.
            if (startIndex < 0)
                startIndex = 0;

            int available = Math.Max(0, data.Length - startIndex);

            if (count > available)
                count = available;

            if (count < 0)
                count = 0;

            if (key >= 0)
            {
                // Output length is count minus the discarded prefix, floored at 0; the prefix
                // bytes are still run through the loop to advance r.
                decryptedData = new byte[Math.Max(count - key, 0)];

                const int c1 = 52845;
                const int c2 = 22719;

                long rValue = r;

                for (int i = startIndex; i < (startIndex + count); i++)
                {
                    if (i - startIndex >= key)
                        decryptedData[i - startIndex - key] = (byte)(data[i] ^ (rValue >> 8));

                    // r is a long and is never reduced modulo 65536. This gives the same bytes as
                    // the modular form, because the output uses only bits 8 to 15 and the low 16
                    // bits of the update depend only on the low 16 bits of r; overflow wraps in
                    // C#'s default unchecked context and keeps those bits.
                    rValue = (data[i] + rValue) * c1 + c2;
                }
            }
            else
            {
                decryptedData = new byte[count];
                Buffer.BlockCopy(data, startIndex, decryptedData, 0, count);
            }


            return decryptedData;
        }

        /// <summary>
        /// Horspool-style search that returns the index where str starts in data, or -1, scanning
        /// data from the beginning to its end. For "/lenIV" in "x/lenIV", the first alignment ends
        /// on 'I', which mismatches 'V' and shifts by 1; the next alignment matches backward all
        /// the way, leaving i = 1, the position of the '/'.
        /// </summary>
        private int FindStringPosition(byte[] data, int startIndex, int count, string str)
        {
            var result = -1;
            int i, j, skip;
            int length = data.Length;

            // A byte that does not occur in str allows a shift by the full pattern length.
            for (i = 0; i < 256; i++)
                _badCharTable[i] = str.Length;

            // Each pattern byte maps to its distance from the pattern end, so the last byte maps
            // to 0; for "/lenIV", '/' maps to 5 and 'I' to 1.
            for (i = 1; i <= str.Length; i++)
                _badCharTable[str[i - 1]] = str.Length - i;

            j = str.Length;
            i = skip = j;

            do
            {
                // On a match both cursors step back; when j reaches 0, i is the start index of the
                // match.
                if (data[i - 1] == str[j - 1])
                {
                    i--;
                    j--;
                }
                else
                {
                    // After k matched bytes, skip - j + 1 equals k + 1, which restores i to the
                    // end of the current alignment plus one. The larger of that and the table
                    // shift is used, so the window always moves forward.
                    if (skip - j + 1 > _badCharTable[data[i - 1]])
                    {
                        i = i + skip - j + 1;
                    }
                    else
                    {
                        i = i + _badCharTable[data[i - 1]];
                    }

                    j = skip;
                }                
            } while (j >= 1 && i <= length);

            // A stop with i at or beyond the data length counts as not found.
            if (i < length)
            {
                result = i;
            }

            return result;
        }

        /// <summary>
        /// Skips space, CR and LF, then copies the following run of non-whitespace bytes into token
        /// and returns the index just past it. Bytes beyond the token's capacity are consumed but
        /// not stored, and a start at or past count gives a length of 0. Tabs are not treated as
        /// separators.
        /// </summary>
        private int ParseToken(byte[] data, int startIndex, int count, byte[] token, out int tokenLength)
        {
            var length = 0;

            //skip whitespaces
            while (startIndex < count && (data[startIndex] == (byte)' ' || 
                                          data[startIndex] == (byte)'\r' ||
                                          data[startIndex] == (byte)'\n'))
            {
                startIndex++;
            }

            while ((startIndex < count) && (data[startIndex] != (byte)' ' &&
                                            data[startIndex] != (byte)'\r' &&
                                            data[startIndex] != (byte)'\n'))
            {
                if (length < token.Length)
                {
                    token[length] = data[startIndex];
                    length++;
                }
                startIndex++;
            }
            
            tokenLength = length;


            return startIndex;
        }

        /// <summary>
        /// Tokenizes like ParseToken, then reads the token as decimal digits by subtracting 48 from
        /// each byte. For "256" this gives 6*1 + 5*10 + 2*100 = 256, and an empty token gives 0.
        /// </summary>
        private int ParseTokenInt(byte[] data, int startIndex, int count, byte[] token, out int result)
        {
            var length = 0;


            //skip whitespaces
            while (startIndex < count &&
                   (data[startIndex] == (byte)' ' ||
                    data[startIndex] == (byte)'\r' ||
                    data[startIndex] == (byte)'\n'))
            {
                startIndex++;
            }

            while ((startIndex < count) &&
                   (data[startIndex] != (byte)' ' &&
                    data[startIndex] != (byte)'\r' &&
                    data[startIndex] != (byte)'\n'))
            {
                if (length < token.Length)
                {
                    token[length] = data[startIndex];
                    length++;
                }
                startIndex++;
            }

            result = 0;
            // Digits are processed from the rightmost one, with the place value multiplied by ten
            // at each step.
            length--;
            var r = 1;
            for (; length >= 0; length--)
            {
                result += (token[length] - 48) * r;
                r *= 10;
            }

            return startIndex;
        }

        /// <summary>
        /// Reads numbers after optional whitespace and an opening bracket until a token ends with
        /// the closing bracket. "[0.001 0 0 0.001 0 0]" yields six values, the last coming from
        /// "0]" with the bracket trimmed. A token that fails to parse adds 0.
        /// </summary>
        private double[] ParseNumberArray(byte[] data, int startIndex, int count, char arrayOpenChar, char arrayCloseChar)
        {
            List<double> arrayValues = new List<double>();
            var tokenLength = 0;
            double result = 0;

            bool isArrayEndFound = false;

            while ((startIndex < count) &&
                   (data[startIndex] == (byte)' ' ||
                    data[startIndex] == (byte)'\r' ||
                    data[startIndex] == (byte)'\n'))
            {
                startIndex++;
            }

            if (startIndex < count)
            {
                // The opening bracket is skipped only when it comes directly at the start; a
                // separate "[" would otherwise become a token.
                if (data[startIndex] == arrayOpenChar)
                    startIndex++;

                do
                {
                    startIndex = ParseToken(data, startIndex, count, _data, out tokenLength);

                    // Stops at the end of the input without adding anything further.
                    if (tokenLength == 0)
                        break;

                    // A token that runs into count ends the array without being added.
                    if (startIndex >= count)
                        break;

                    // A closing bracket attached to the last number ends the array after that
                    // number is added; a standalone closing bracket ends it with nothing added.
                    if (_data[tokenLength - 1] == arrayCloseChar)
                    {
                        tokenLength--;

                        if (tokenLength == 0)
                            break;

                        isArrayEndFound = true;
                    }

                    // Parsing uses the invariant culture, so '.' is always the decimal separator;
                    // a failed parse leaves result at 0, which is still added.
                    bool success = double.TryParse(Encoding.UTF8.GetString(_data, 0, tokenLength), NumberStyles.Float, CultureInfo.InvariantCulture, out result);

                    arrayValues.Add(result);

                } while (!isArrayEndFound);
            }

            return arrayValues.ToArray();
        }

        // Check if string is for example "dup".
        private bool CheckKeyword(byte[] data, int length, string asciiText)
        {
            // Lengths must match exactly, so a token that only starts with the keyword does not
            // count; each byte is compared with the character's code.
            if (length != asciiText.Length)
                return false;

            for (var i = 0; i < length; i++)
                if (data[i] != asciiText[i])
                    return false;

            return true;
        }

        /// <summary>
        /// Both keys are searched in the clear-text buffer; count limits how far the number tokens
        /// are read.
        /// </summary>
        private void ReadFontMatrix(byte[] fileData, int count)
        {
            var tokenLength = 0;

            var index = FindStringPosition(fileData, 0, count, "/FontMatrix");

            if (index != -1)
            {
                var numbers = ParseNumberArray(fileData, index + "/FontMatrix".Length, count, '[', ']');

                // Fewer than six numbers leaves _fontMatrix unchanged.
                if (numbers.Length >= 6)
                {
                    _fontMatrix = new PdfMatrix(numbers[0],
                                                numbers[1],
                                                numbers[2],
                                                numbers[3],
                                                numbers[4],
                                                numbers[5]);

                }
            }

            index = FindStringPosition(fileData, 0, count, "/FontBBox");

            if (index != -1)
            {
                // FontBBox is read with braces as delimiters, so a bracketed bounding box array is
                // not trimmed in the same way.
                var numbers = ParseNumberArray(fileData, index + "/FontBBox".Length, count, '{', '}');

                if (numbers.Length >= 4)
                {
                    _fontBBox = new BoundingBox(numbers[0], numbers[1], numbers[2], numbers[3]);
                }
            }
        }

        /// <summary>
        /// Handles either "/Encoding StandardEncoding" or a custom array such as "/Encoding 256
        /// array ... dup 65 /A put ... readonly". A custom array is read with a small state
        /// machine: "dup" moves to state 1, an integer then moves to state 2 with that code, and
        /// the next token is stored as the name for that code.
        /// </summary>
        private void ReadEncoding(byte[] data, int count)
        {
            var tokenLength = 0;

            int idx = FindStringPosition(data, 0, count, "/Encoding");
            int cIdx = 0;

            if (idx != -1)
            {
                cIdx = ParseToken(data, idx + "/Encoding".Length, count, _data, out tokenLength);
                int state = -1;
                int charCode = 0;

                // With the standard keyword the built-in tables are left as they are.
                _isStandardEncoding = CheckKeyword(_data, tokenLength, "StandardEncoding");

                if (!_isStandardEncoding)
                {
                    int itemsCount = 0;
                    // The token after /Encoding is taken as the declared size; a non-numeric or
                    // zero value skips the custom entries entirely.
                    bool success = int.TryParse(Encoding.UTF8.GetString(_data, 0, tokenLength), NumberStyles.Float, CultureInfo.InvariantCulture, out itemsCount);

                    if (itemsCount > 0)
                    {
                        while (true)
                        {
                            cIdx = ParseToken(data, cIdx, count, _data, out tokenLength);

                            if (tokenLength == 0 || cIdx >= count)
                                break;

                            // For "dup 65 /A put": "dup" sets state 1, "65" sets charCode and
                            // state 2, "/A" stores "A" and resets the state, and "put" matches no
                            // branch and is ignored.
                            if (CheckKeyword(_data, tokenLength, "dup"))
                            {
                                state = 1;
                            }
                            else if (state == 1)
                            {
                                if (int.TryParse(Encoding.UTF8.GetString(_data, 0, tokenLength), NumberStyles.Float, CultureInfo.InvariantCulture, out charCode))
                                {
                                    state = 2;
                                }
                            }
                            else if (state == 2)
                            {
                                // Codes outside 0 to 255 are dropped, but the state still resets
                                // so the next "dup" starts fresh.
                                if (charCode >= 0 && charCode < _standardEncoding.Length && charCode < _standardGlyphNames.Length)
                                {
                                    string encodingItem = Encoding.UTF8.GetString(_data, 0, tokenLength);
                                    // The leading slash is removed, and the same name is written
                                    // to both tables so GlyphNames and GetStandardCharString
                                    // agree.
                                    _standardEncoding[charCode] = encodingItem.Substring(1);
                                    _standardGlyphNames[charCode] = encodingItem.Substring(1);
                                }
                                state = -1;
                            }
                            else if (CheckKeyword(_data, tokenLength, "readonly"))
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches the decrypted private data; without /lenIV the default of 4 stays.
        /// </summary>
        private void ReadLenIV(byte[] data, int count)
        {
            int idx = FindStringPosition(data, 0, count, "/lenIV");
            int cIdx = 0;
            int tokenLength = 0;

            if (idx == -1)
                return;

            idx += "/lenIV".Length;
            cIdx = ParseToken(data, idx, count, _data, out tokenLength);

            if (tokenLength > 0)
            {
                // TryParse always writes its out argument, so a token that fails to parse leaves
                // _lenIV at 0.
                bool success = int.TryParse(Encoding.UTF8.GetString(_data, 0, tokenLength), NumberStyles.Float, CultureInfo.InvariantCulture, out _lenIV);
            }
        }

        /// <summary>
        /// Parses "/Subrs N array" followed by entries like "dup 0 15 RD &lt;15 bytes&gt; NP",
        /// reading at most N entries starting from the first "dup".
        /// </summary>
        private void ReadSubrs(byte[] data, int count)
        {
            int idx = FindStringPosition(data, 0, count, "/Subrs");
            int cIdx = 0;
            int tokenLength = 0;

            if (idx == -1)
                return;

            idx += "/Subrs".Length;
            
            // The declared entry count is stored in tokenLength and bounds the loop below.
            cIdx = ParseTokenInt(data, idx, count, _data, out tokenLength);

            int keywordLength = 0;
            bool isDupFound = false;

            // Tokens between the count and the first "dup" (such as "array") are skipped; when no
            // "dup" is found nothing is read.
            do
            {
                cIdx = ParseToken(data, cIdx, count, _data, out keywordLength);

                if (keywordLength == 0 || cIdx >= count)
                    break;

                isDupFound = CheckKeyword(_data, keywordLength, "dup");
            } while (!isDupFound);

            if (isDupFound)
            {
                // step back to the start of the first "dup" keyword.
                cIdx -= 3;

                // Each call consumes one entry, and the loop stops early when the data runs out.
                for (var i = 0; i < tokenLength; i++)
                {
                    if (cIdx >= count)
                        break;

                    AddSubrCharString(data, count, ref cIdx);
                }
            }
        }

        /// <summary>
        /// Reads one "dup index length RD &lt;binary&gt; trailer" entry, decrypts its bytes and
        /// stores them under the index, leaving cIdx at the end of the entry's line.
        /// </summary>
        private void AddSubrCharString(byte[] data, int count, ref int cIdx)
        {
            int tokenLength = 0;
            cIdx = ParseToken(data, cIdx, count, _data, out tokenLength);

            if (tokenLength == 0 || cIdx >= count)
                return;

            // If the token is not "dup", cIdx has still moved past it, so the caller's next
            // attempt starts at the following token.
            if (!CheckKeyword(_data, tokenLength, "dup"))
                return;

            int subrIndex = 0;
            cIdx = ParseTokenInt(data, cIdx, count, _data, out subrIndex);

            if (subrIndex >= 0)
            {
                int subrLength = 0;
                cIdx = ParseTokenInt(data, cIdx, count, _data, out subrLength);

                if (subrLength > 0)
                {
                    // Skips the token that introduces the binary data, such as "RD" or "-|".
                    cIdx = ParseToken(data, cIdx, count, _data, out tokenLength);

                    // Exactly one separator byte follows that token; skipping more would eat
                    // binary bytes that look like whitespace.
                    cIdx = cIdx + 1;

                    // The length is clamped to the bytes left in the buffer.
                    subrLength = Math.Min(subrLength, Math.Max(count - cIdx, 0));

                    // 4330 is a decryption key for Subr entries.
                    byte[] command = Decrypt(data, cIdx, subrLength, 4330, _lenIV);
                    _subRoutines[subrIndex] = command;

                    // The binary bytes are skipped by their declared length rather than scanned,
                    // because they may contain CR or LF.
                    cIdx = cIdx + subrLength;

                    // Skips the rest of the line, such as the "NP" or "noaccess put" trailer, so
                    // the next entry starts on a new line.
                    for (; cIdx < count && (data[cIdx] != (byte)'\n' && data[cIdx] != (byte)'\r'); cIdx++)
                    {
                    
                    }
                }
            }
        }

        /// <summary>
        /// Parses "/CharStrings N dict dup begin" followed by entries like "/A 45 RD &lt;45
        /// bytes&gt; ND", reading at most N entries and stopping at the first one that does not
        /// start with '/'.
        /// </summary>
        private void ReadCharStrings(byte[] data, int count)
        {
            int idx = FindStringPosition(data, 0, count, "/CharStrings");
            int cIdx = 0;
            int tokenLength = 0;

            if (idx == -1)
                return;

            idx += "/CharStrings".Length;
            
            // The declared entry count is stored in tokenLength.
            cIdx = ParseTokenInt(data, idx, count, _data, out tokenLength);

            // Skips words such as "dict dup begin" up to the first glyph name.
            for (; (cIdx < count) && (data[cIdx] != '/'); cIdx++)
            {

            }

            for (var i = 0; i < tokenLength; i++)
            {
                if (cIdx >= count || data[cIdx] != (byte)'/')
                    break;

                AddCharStringItem(data, count, ref cIdx);
            }
        }

        private void AddCharStringItem(byte[] data, int count, ref int cIdx)
        {
            if ((cIdx < data.Length) && (data[cIdx] == (byte)'/'))
            {
                int charStringKeyLength = 0;
                cIdx = ParseToken(data, cIdx, count, _data, out charStringKeyLength);
                string charStringKey = Encoding.UTF8.GetString(_data, 0, charStringKeyLength);
                // The leading slash is removed, so "/A" is stored under "A", matching the names
                // held in the encoding tables.
                charStringKey = charStringKey.Substring(1);

                int charStringLength = 0;
                // The declared byte length of the encrypted charstring.
                cIdx = ParseTokenInt(data, cIdx, count, _data, out charStringLength);

                // Skips the "RD" or "-|" token; exactly one separator byte then precedes the
                // binary data.
                cIdx = ParseToken(data, cIdx, count, _data, out charStringKeyLength);

                cIdx = cIdx + 1;

                // Clamped to the bytes remaining and to at least 0, so a bad length cannot read
                // past the buffer.
                charStringLength = Math.Max(0, Math.Min(charStringLength, count - cIdx));

                // 4330 is a decryption key for CharString entries.
                byte[] command = Decrypt(data, cIdx, charStringLength, 4330, _lenIV);
                // Charstrings use the same 4330 seed and lenIV prefix as subroutines.
                _charStrings[charStringKey] = command;

                cIdx = cIdx + charStringLength;

                // Consumes the trailing token (such as "ND" or "|-") that follows the binary
                // bytes.
                cIdx = ParseToken(data, cIdx, count, _data, out charStringKeyLength);

                // skip whitespace after trail characters like "ND" in type1 CharStrings.
                while ((cIdx < count) && ((data[cIdx] == ' ') || (data[cIdx] == '\r') || data[cIdx] == '\n'))
                {
                    cIdx = cIdx + 1;
                }
            }
        }
    }
}
