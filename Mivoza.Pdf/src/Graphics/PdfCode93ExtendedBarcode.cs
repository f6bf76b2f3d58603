/*
 * Encodes any of the 128 ASCII characters on top of the Code 93 barcode it derives from, by
 * rewriting each input character into one or two symbols for the base encoder. Initialize lets the
 * base set up first, then widens the accepted alphabet and builds a per-character translation
 * table; GetDataToEncode later walks the input through that table. Space, digits and uppercase
 * letters pass through as themselves, while every other character becomes one of four prefix
 * characters (ü, û, ý, þ) followed by an uppercase letter.
 */
using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.Graphics
{
    public class PdfCode93ExtendedBarcode : PdfCode93Barcode
    {
        /// <summary>
        /// Translation table keyed by input character; each value is the symbol sequence that
        /// stands for it, one entry for a directly encodable character and two for a prefixed one.
        /// It is filled only in Initialize, so it stays null until that runs.
        /// </summary>
        private Dictionary<char, char[]> extendedMap;

        public PdfCode93ExtendedBarcode() : base ()
        {
        }

        public PdfCode93ExtendedBarcode(string data) : base (data)
        {
        }

        protected override void Initialize()
        {
            // Runs first so that the alphabet assigned next replaces any the base set, instead of
            // being overwritten by it.
            base.Initialize();
            // The full ASCII range in order, U+0000 through U+007F, so control characters,
            // lowercase letters and punctuation are accepted as input.
            allowedSymbols = "\u0000\u0001\u0002\u0003\u0004\u0005\u0006\u0007\b\t\n\u000b\f\r\u000e\u000f\u0010\u0011\u0012\u0013\u0014\u0015\u0016\u0017\u0018\u0019\u001a\u001b\u001c\u001d\u001e\u001f !\"#$%&\'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\u007f";
            // A new table is built on every call, so running Initialize again discards the
            // previous one.
            extendedMap = new Dictionary<char, char[]>();
            // U+0000 uses ü with U, while U+0015 further down uses û with U, so only the pair, not
            // the second character alone, identifies the input.
            extendedMap['\u0000'] = new char[] { 'ü', 'U' };
            extendedMap['\u0001'] = new char[] { 'û', 'A' };
            extendedMap['\u0002'] = new char[] { 'û', 'B' };
            extendedMap['\u0003'] = new char[] { 'û', 'C' };
            extendedMap['\u0004'] = new char[] { 'û', 'D' };
            extendedMap['\u0005'] = new char[] { 'û', 'E' };
            extendedMap['\u0006'] = new char[] { 'û', 'F' };
            extendedMap['\u0007'] = new char[] { 'û', 'G' };
            extendedMap['\b'] = new char[] { 'û', 'H' };
            extendedMap['\t'] = new char[] { 'û', 'I' };
            extendedMap['\n'] = new char[] { 'û', 'J' };
            extendedMap['\u000b'] = new char[] { 'û', 'K' };
            extendedMap['\f'] = new char[] { 'û', 'L' };
            extendedMap['\r'] = new char[] { 'û', 'M' };
            extendedMap['\u000e'] = new char[] { 'û', 'N' };
            extendedMap['\u000f'] = new char[] { 'û', 'O' };
            extendedMap['\u0010'] = new char[] { 'û', 'P' };
            extendedMap['\u0011'] = new char[] { 'û', 'Q' };
            extendedMap['\u0012'] = new char[] { 'û', 'R' };
            extendedMap['\u0013'] = new char[] { 'û', 'S' };
            extendedMap['\u0014'] = new char[] { 'û', 'T' };
            extendedMap['\u0015'] = new char[] { 'û', 'U' };
            extendedMap['\u0016'] = new char[] { 'û', 'V' };
            extendedMap['\u0017'] = new char[] { 'û', 'W' };
            extendedMap['\u0018'] = new char[] { 'û', 'X' };
            extendedMap['\u0019'] = new char[] { 'û', 'Y' };
            extendedMap['\u001a'] = new char[] { 'û', 'Z' };
            // From U+001B the prefix switches from û to ü, with A through E covering U+001B to
            // U+001F.
            extendedMap['\u001b'] = new char[] { 'ü', 'A' };
            extendedMap['\u001c'] = new char[] { 'ü', 'B' };
            extendedMap['\u001d'] = new char[] { 'ü', 'C' };
            extendedMap['\u001e'] = new char[] { 'ü', 'D' };
            extendedMap['\u001f'] = new char[] { 'ü', 'E' };
            // Space, digits and uppercase letters map to one symbol equal to themselves, so they
            // add no length to the encoded data.
            extendedMap['\u0020'] = new char[] { ' ' };
            // Punctuation from ! to / takes the ý prefix with A through O in order; the colon
            // further down takes ý with Z.
            extendedMap['!'] = new char[] { 'ý', 'A' };
            extendedMap['\"'] = new char[] { 'ý', 'B' };
            extendedMap['#'] = new char[] { 'ý', 'C' };
            extendedMap['$'] = new char[] { 'ý', 'D' };
            extendedMap['%'] = new char[] { 'ý', 'E' };
            extendedMap['&'] = new char[] { 'ý', 'F' };
            extendedMap['\''] = new char[] { 'ý', 'G' };
            extendedMap['('] = new char[] { 'ý', 'H' };
            extendedMap[')'] = new char[] { 'ý', 'I' };
            extendedMap['*'] = new char[] { 'ý', 'J' };
            extendedMap['+'] = new char[] { 'ý', 'K' };
            extendedMap[','] = new char[] { 'ý', 'L' };
            extendedMap['-'] = new char[] { 'ý', 'M' };
            extendedMap['.'] = new char[] { 'ý', 'N' };
            extendedMap['/'] = new char[] { 'ý', 'O' };
            extendedMap['0'] = new char[] { '0' };
            extendedMap['1'] = new char[] { '1' };
            extendedMap['2'] = new char[] { '2' };
            extendedMap['3'] = new char[] { '3' };
            extendedMap['4'] = new char[] { '4' };
            extendedMap['5'] = new char[] { '5' };
            extendedMap['6'] = new char[] { '6' };
            extendedMap['7'] = new char[] { '7' };
            extendedMap['8'] = new char[] { '8' };
            extendedMap['9'] = new char[] { '9' };
            extendedMap[':'] = new char[] { 'ý', 'Z' };
            // Semicolon through ? continue the ü series at F to J; @ and ` take V and W, [ to _
            // take K to O, and { to U+007F take P to T.
            extendedMap[';'] = new char[] { 'ü', 'F' };
            extendedMap['<'] = new char[] { 'ü', 'G' };
            extendedMap['='] = new char[] { 'ü', 'H' };
            extendedMap['>'] = new char[] { 'ü', 'I' };
            extendedMap['?'] = new char[] { 'ü', 'J' };
            extendedMap['@'] = new char[] { 'ü', 'V' };
            extendedMap['A'] = new char[] { 'A' };
            extendedMap['B'] = new char[] { 'B' };
            extendedMap['C'] = new char[] { 'C' };
            extendedMap['D'] = new char[] { 'D' };
            extendedMap['E'] = new char[] { 'E' };
            extendedMap['F'] = new char[] { 'F' };
            extendedMap['G'] = new char[] { 'G' };
            extendedMap['H'] = new char[] { 'H' };
            extendedMap['I'] = new char[] { 'I' };
            extendedMap['J'] = new char[] { 'J' };
            extendedMap['K'] = new char[] { 'K' };
            extendedMap['L'] = new char[] { 'L' };
            extendedMap['M'] = new char[] { 'M' };
            extendedMap['N'] = new char[] { 'N' };
            extendedMap['O'] = new char[] { 'O' };
            extendedMap['P'] = new char[] { 'P' };
            extendedMap['Q'] = new char[] { 'Q' };
            extendedMap['R'] = new char[] { 'R' };
            extendedMap['S'] = new char[] { 'S' };
            extendedMap['T'] = new char[] { 'T' };
            extendedMap['U'] = new char[] { 'U' };
            extendedMap['V'] = new char[] { 'V' };
            extendedMap['W'] = new char[] { 'W' };
            extendedMap['X'] = new char[] { 'X' };
            extendedMap['Y'] = new char[] { 'Y' };
            extendedMap['Z'] = new char[] { 'Z' };
            extendedMap['['] = new char[] { 'ü', 'K' };
            extendedMap['\\'] = new char[] { 'ü', 'L' };
            extendedMap[']'] = new char[] { 'ü', 'M' };
            extendedMap['^'] = new char[] { 'ü', 'N' };
            extendedMap['_'] = new char[] { 'ü', 'O' };
            extendedMap['`'] = new char[] { 'ü', 'W' };
            // Lowercase letters take the þ prefix with the matching uppercase letter, so 'q'
            // becomes þ then Q.
            extendedMap['a'] = new char[] { 'þ', 'A' };
            extendedMap['b'] = new char[] { 'þ', 'B' };
            extendedMap['c'] = new char[] { 'þ', 'C' };
            extendedMap['d'] = new char[] { 'þ', 'D' };
            extendedMap['e'] = new char[] { 'þ', 'E' };
            extendedMap['f'] = new char[] { 'þ', 'F' };
            extendedMap['g'] = new char[] { 'þ', 'G' };
            extendedMap['h'] = new char[] { 'þ', 'H' };
            extendedMap['i'] = new char[] { 'þ', 'I' };
            extendedMap['j'] = new char[] { 'þ', 'J' };
            extendedMap['k'] = new char[] { 'þ', 'K' };
            extendedMap['l'] = new char[] { 'þ', 'L' };
            extendedMap['m'] = new char[] { 'þ', 'M' };
            extendedMap['n'] = new char[] { 'þ', 'N' };
            extendedMap['o'] = new char[] { 'þ', 'O' };
            extendedMap['p'] = new char[] { 'þ', 'P' };
            extendedMap['q'] = new char[] { 'þ', 'Q' };
            extendedMap['r'] = new char[] { 'þ', 'R' };
            extendedMap['s'] = new char[] { 'þ', 'S' };
            extendedMap['t'] = new char[] { 'þ', 'T' };
            extendedMap['u'] = new char[] { 'þ', 'U' };
            extendedMap['v'] = new char[] { 'þ', 'V' };
            extendedMap['w'] = new char[] { 'þ', 'W' };
            extendedMap['x'] = new char[] { 'þ', 'X' };
            extendedMap['y'] = new char[] { 'þ', 'Y' };
            extendedMap['z'] = new char[] { 'þ', 'Z' };
            extendedMap['{'] = new char[] { 'ü', 'P' };
            extendedMap['|'] = new char[] { 'ü', 'Q' };
            extendedMap['}'] = new char[] { 'ü', 'R' };
            extendedMap['~'] = new char[] { 'ü', 'S' };
            extendedMap['\u007f'] = new char[] { 'ü', 'T' };
        }

        /// <summary>
        /// Builds the symbol string by appending each input character's table entry in input order.
        /// Example: "a1!" gives þ A, then 1, then ý A, so the result is "þA1ýA", five symbols for
        /// three characters. The dictionary indexer throws KeyNotFoundException for a character
        /// outside U+0000 to U+007F, so such input stops encoding rather than being skipped.
        /// </summary>
        protected override string GetDataToEncode(string originalData)
        {
            StringBuilder dataBuilder = new StringBuilder();
            for (int i = 0; i < originalData.Length; i++)
            {
                char[] data = extendedMap[originalData[i]];
                if (data != null)
                {
                    // Copies one or two symbols, keeping the prefix ahead of its letter.
                    for (int j = 0; j < data.Length; j++)
                    {
                        dataBuilder.Append(data[j]);
                    }
                }
            }
            return dataBuilder.ToString();
        }
    }
}
