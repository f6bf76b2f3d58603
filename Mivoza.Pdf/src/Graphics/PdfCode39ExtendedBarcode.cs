/*
 * Turns any 7-bit ASCII text into a string made only of plain Code 39 characters, so the base Code
 * 39 barcode can draw it. Initialize first lets the base class set up its state. It then widens
 * allowedSymbols to every character from \0 to \x7f and builds lineMap, which gives each of those
 * characters a one- or two-character replacement. GetDataToEncode walks the input and joins the
 * replacements in order, so Initialize must have filled lineMap before any encoding runs.
 */
using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents code39 extended barcode.
    /// </summary>
    public class PdfCode39ExtendedBarcode : PdfCode39Barcode
    {
        /// <summary>
        /// Digits, capital letters and space map to themselves, and every other character maps to a
        /// two-character pair that begins with '$', '%', '/' or '+'. The field is null until
        /// Initialize runs.
        /// </summary>
        Dictionary<char, char[]> lineMap;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCode39ExtendedBarcode"/> class.
        /// </summary>
        public PdfCode39ExtendedBarcode()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCode39ExtendedBarcode"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public PdfCode39ExtendedBarcode(string data): base(data)
        {
        }

        /// <summary>
        /// Initializes the specified barcode.
        /// </summary>
        protected override void Initialize()
        {
            // This call runs before the assignments below, so the allowed set and map built here
            // replace any values the base call sets.
            base.Initialize();
            // Lists all 128 characters from \0 through \x7f, the same characters that are keyed in
            // lineMap below.
            allowedSymbols = "\0\x01\x02\x03\x04\x05\x06\x07\b\t\n\v\f\r\x0E\x0F\x10\x11\x12\x13\x14\x15\x16\x17\x18\x19\x1A\x1B\x1C\x1D\x1E\x1F !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\x7f";
            #region lineMap
            // Each call builds a new dictionary, so calling Initialize again replaces the map
            // instead of adding to it.
            lineMap = new Dictionary<char, char[]>();

            // \x01 through \x1A become '$' followed by 'A' through 'Z' in order, so \t (9) becomes
            // "$I". \0 and \x1B through \x1F use the '%' prefix instead.
            lineMap['\0'] = new char[2] { '%', 'U' };
            lineMap['\x01'] = new char[2] { '$', 'A' };
            lineMap['\x02'] = new char[2] { '$', 'B' };
            lineMap['\x03'] = new char[2] { '$', 'C' };
            lineMap['\x04'] = new char[2] { '$', 'D' };
            lineMap['\x05'] = new char[2] { '$', 'E' };
            lineMap['\x06'] = new char[2] { '$', 'F' };
            lineMap['\x07'] = new char[2] { '$', 'G' };
            lineMap['\b'] = new char[2] { '$', 'H' };
            lineMap['\t'] = new char[2] { '$', 'I' };
            lineMap['\n'] = new char[2] { '$', 'J' };
            lineMap['\v'] = new char[2] { '$', 'K' };
            lineMap['\f'] = new char[2] { '$', 'L' };
            lineMap['\r'] = new char[2] { '$', 'M' };
            lineMap['\x0E'] = new char[2] { '$', 'N' };
            lineMap['\x0F'] = new char[2] { '$', 'O' };
            lineMap['\x10'] = new char[2] { '$', 'P' };
            lineMap['\x11'] = new char[2] { '$', 'Q' };
            lineMap['\x12'] = new char[2] { '$', 'R' };
            lineMap['\x13'] = new char[2] { '$', 'S' };
            lineMap['\x14'] = new char[2] { '$', 'T' };
            lineMap['\x15'] = new char[2] { '$', 'U' };
            lineMap['\x16'] = new char[2] { '$', 'V' };
            lineMap['\x17'] = new char[2] { '$', 'W' };
            lineMap['\x18'] = new char[2] { '$', 'X' };
            lineMap['\x19'] = new char[2] { '$', 'Y' };
            lineMap['\x1A'] = new char[2] { '$', 'Z' };
            lineMap['\x1B'] = new char[2] { '%', 'A' };
            lineMap['\x1C'] = new char[2] { '%', 'B' };
            lineMap['\x1D'] = new char[2] { '%', 'C' };
            lineMap['\x1E'] = new char[2] { '%', 'D' };
            lineMap['\x1F'] = new char[2] { '%', 'E' };
            // Space is one of the characters kept as itself.
            lineMap[' '] = new char[1] { ' ' };
            // '!' through '/' become '/' followed by 'A' through 'O' in order. Because '$', '%',
            // '/' and '+' are themselves escaped ("/D", "/E", "/O", "/K"), a literal '$' in the
            // data is never mistaken for a '$' prefix.
            lineMap['!'] = new char[2] { '/', 'A' };
            lineMap['"'] = new char[2] { '/', 'B' };
            lineMap['#'] = new char[2] { '/', 'C' };
            lineMap['$'] = new char[2] { '/', 'D' };
            lineMap['%'] = new char[2] { '/', 'E' };
            lineMap['&'] = new char[2] { '/', 'F' };
            lineMap['\''] = new char[2] { '/', 'G' };
            lineMap['('] = new char[2] { '/', 'H' };
            lineMap[')'] = new char[2] { '/', 'I' };
            lineMap['*'] = new char[2] { '/', 'J' };
            lineMap['+'] = new char[2] { '/', 'K' };
            lineMap[','] = new char[2] { '/', 'L' };
            lineMap['-'] = new char[2] { '/', 'M' };
            lineMap['.'] = new char[2] { '/', 'N' };
            lineMap['/'] = new char[2] { '/', 'O' };
            // Digits are kept as themselves, one output character each.
            lineMap['0'] = new char[1] { '0' };
            lineMap['1'] = new char[1] { '1' };
            lineMap['2'] = new char[1] { '2' };
            lineMap['3'] = new char[1] { '3' };
            lineMap['4'] = new char[1] { '4' };
            lineMap['5'] = new char[1] { '5' };
            lineMap['6'] = new char[1] { '6' };
            lineMap['7'] = new char[1] { '7' };
            lineMap['8'] = new char[1] { '8' };
            lineMap['9'] = new char[1] { '9' };
            // ':' becomes "/Z", which skips the letters after 'O' in the '/' series.
            lineMap[':'] = new char[2] { '/', 'Z' };
            // ';' through '?' become "%F" through "%J", and '@' becomes "%V".
            lineMap[';'] = new char[2] { '%', 'F' };
            lineMap['<'] = new char[2] { '%', 'G' };
            lineMap['='] = new char[2] { '%', 'H' };
            lineMap['>'] = new char[2] { '%', 'I' };
            lineMap['?'] = new char[2] { '%', 'J' };
            lineMap['@'] = new char[2] { '%', 'V' };
            // Capital letters are kept as themselves.
            lineMap['A'] = new char[1] { 'A' };
            lineMap['B'] = new char[1] { 'B' };
            lineMap['C'] = new char[1] { 'C' };
            lineMap['D'] = new char[1] { 'D' };
            lineMap['E'] = new char[1] { 'E' };
            lineMap['F'] = new char[1] { 'F' };
            lineMap['G'] = new char[1] { 'G' };
            lineMap['H'] = new char[1] { 'H' };
            lineMap['I'] = new char[1] { 'I' };
            lineMap['J'] = new char[1] { 'J' };
            lineMap['K'] = new char[1] { 'K' };
            lineMap['L'] = new char[1] { 'L' };
            lineMap['M'] = new char[1] { 'M' };
            lineMap['N'] = new char[1] { 'N' };
            lineMap['O'] = new char[1] { 'O' };
            lineMap['P'] = new char[1] { 'P' };
            lineMap['Q'] = new char[1] { 'Q' };
            lineMap['R'] = new char[1] { 'R' };
            lineMap['S'] = new char[1] { 'S' };
            lineMap['T'] = new char[1] { 'T' };
            lineMap['U'] = new char[1] { 'U' };
            lineMap['V'] = new char[1] { 'V' };
            lineMap['W'] = new char[1] { 'W' };
            lineMap['X'] = new char[1] { 'X' };
            lineMap['Y'] = new char[1] { 'Y' };
            lineMap['Z'] = new char[1] { 'Z' };
            // '[' through '_' continue the '%' series at "%K" through "%O", and '`' becomes "%W".
            lineMap['['] = new char[2] { '%', 'K' };
            lineMap['\\'] = new char[2] { '%', 'L' };
            lineMap[']'] = new char[2] { '%', 'M' };
            lineMap['^'] = new char[2] { '%', 'N' };
            lineMap['_'] = new char[2] { '%', 'O' };
            lineMap['`'] = new char[2] { '%', 'W' };
            // Lower-case letters become '+' followed by the matching capital, so 'a' becomes "+A".
            lineMap['a'] = new char[2] { '+', 'A' };
            lineMap['b'] = new char[2] { '+', 'B' };
            lineMap['c'] = new char[2] { '+', 'C' };
            lineMap['d'] = new char[2] { '+', 'D' };
            lineMap['e'] = new char[2] { '+', 'E' };
            lineMap['f'] = new char[2] { '+', 'F' };
            lineMap['g'] = new char[2] { '+', 'G' };
            lineMap['h'] = new char[2] { '+', 'H' };
            lineMap['i'] = new char[2] { '+', 'I' };
            lineMap['j'] = new char[2] { '+', 'J' };
            lineMap['k'] = new char[2] { '+', 'K' };
            lineMap['l'] = new char[2] { '+', 'L' };
            lineMap['m'] = new char[2] { '+', 'M' };
            lineMap['n'] = new char[2] { '+', 'N' };
            lineMap['o'] = new char[2] { '+', 'O' };
            lineMap['p'] = new char[2] { '+', 'P' };
            lineMap['q'] = new char[2] { '+', 'Q' };
            lineMap['r'] = new char[2] { '+', 'R' };
            lineMap['s'] = new char[2] { '+', 'S' };
            lineMap['t'] = new char[2] { '+', 'T' };
            lineMap['u'] = new char[2] { '+', 'U' };
            lineMap['v'] = new char[2] { '+', 'V' };
            lineMap['w'] = new char[2] { '+', 'W' };
            lineMap['x'] = new char[2] { '+', 'X' };
            lineMap['y'] = new char[2] { '+', 'Y' };
            lineMap['z'] = new char[2] { '+', 'Z' };
            // '{' through \x7f become "%P" through "%T".
            lineMap['{'] = new char[2] { '%', 'P' };
            lineMap['|'] = new char[2] { '%', 'Q' };
            lineMap['}'] = new char[2] { '%', 'R' };
            lineMap['~'] = new char[2] { '%', 'S' };
            lineMap['\x7f'] = new char[2] { '%', 'T' };

            #endregion
        }

        /// <summary>
        /// Gets data to encode.
        /// </summary>
        /// <param name="originalData">The original data.</param>
        /// <returns></returns>
        protected override string GetDataToEncode(string originalData)
        {
            // Each input character yields one or two output characters, so the result is between n
            // and 2n characters long. An empty input gives an empty string.
            StringBuilder result = new StringBuilder();

            // originalData must not be null, because reading Length on null throws
            // NullReferenceException.
            int length = originalData.Length;

            for (int index = 0; index < length; index++)
            {
                // Every input character must be a key in lineMap, since the Dictionary indexer
                // throws KeyNotFoundException for a missing key.
                char[] codes = lineMap[originalData[index]];
                if (codes != null)
                {
                    int codeCount = codes.Length;

                    for (int codeIndex = 0; codeIndex < codeCount; codeIndex++)
                    {
                        // For example, "ab1" produces "+A", then "+B", then "1", for a result of
                        // "+A+B1".
                        result.Append(codes[codeIndex]);
                    }
                }
            }

            return result.ToString();
        }
    }
}
