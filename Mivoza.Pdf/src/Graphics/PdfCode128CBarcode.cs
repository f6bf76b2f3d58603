/*
 * Configures Code 128 set C on top of PdfCode128Barcode, where each symbol carries one pair of
 * decimal digits. Initialize fills managerCount with one entry per pair value 0–99, each keyed by
 * the character with that code, plus five other keys, and sets the start symbol. GetDataToEncode
 * packs the digit string into one character per pair, padding odd lengths with a leading zero.
 * GetCheckSumSymbols applies the same padding and pairing to the text from GetDataForChecksum to
 * compute a weighted modulo-103 check symbol. Both methods rely on the table and startSymbol that
 * Initialize sets, and their paddings must stay in step.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Overrides no drawing members. It changes only the symbol table, the start symbol, the
    /// allowed characters, and how digits are packed and checksummed.
    /// </summary>
    public class PdfCode128CBarcode : PdfCode128Barcode
    {
        /// <summary>
        /// Matches the key of the table entry that Initialize adds with Value 101.
        /// </summary>
        internal const char messageAvailable = 'ú';

        /// <summary>
        /// Matches the key of the table entry that Initialize adds with Value 100.
        /// </summary>
        internal const char rootQuery = 'û';

        public PdfCode128CBarcode()
        {
        }

        /// <summary>
        /// Passes the raw digit string to the base unchanged. Padding and pairing happen later in
        /// GetDataToEncode, so an odd-length value is stored exactly as given.
        /// </summary>
        public PdfCode128CBarcode(string data) : base(data)
        {
        }

        /// <summary>
        /// Base setup runs first, so the assignments below replace any startSymbol, allowedSymbols
        /// or same-key entries the base put in place.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // 'þ' is the key of the entry with Value 105, which GetCheckSumSymbols uses as the
            // first term of its sum.
            startSymbol = 'þ';
            // Holds the ten digits plus 'ð', the key whose table entry has Value 102.
            allowedSymbols = "0123456789ð";
            // In set C each key character is the number of the digit pair it stands for, so
            // (char)12 encodes the pair "12". GetDataToEncode builds those characters, and
            // GetCheckSumSymbols looks them up here.
            managerCount['\0'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\0', 0, new byte[6] { 2, 1, 2, 2, 2, 2 });
            // Every six-element pattern in this table sums to 11, here 2+2+2+1+2+2, which is the
            // Code 128 symbol width in modules. An edited pattern must keep that total, or its
            // symbol's width changes.
            managerCount['\u0001'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0001', 1, new byte[6] { 2, 2, 2, 1, 2, 2 });
            managerCount['\u0002'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0002', 2, new byte[6] { 2, 2, 2, 2, 2, 1 });
            managerCount['\u0003'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0003', 3, new byte[6] { 1, 2, 1, 2, 2, 3 });
            managerCount['\u0004'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0004', 4, new byte[6] { 1, 2, 1, 3, 2, 2 });
            managerCount['\u0005'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0005', 5, new byte[6] { 1, 3, 1, 2, 2, 2 });
            managerCount['\u0006'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0006', 6, new byte[6] { 1, 2, 2, 2, 1, 3 });
            managerCount['\u0007'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0007', 7, new byte[6] { 1, 2, 2, 3, 1, 2 });
            managerCount['\u0008'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0008', 8, new byte[6] { 1, 3, 2, 2, 1, 2 });
            managerCount['\t'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\t', 9, new byte[6] { 2, 2, 1, 2, 1, 3 });
            managerCount['\n'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\n', 10, new byte[6] { 2, 2, 1, 3, 1, 2 });
            managerCount['\u000b'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u000b', 11, new byte[6] { 2, 3, 1, 2, 1, 2 });
            managerCount['\f'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\f', 12, new byte[6] { 1, 1, 2, 2, 3, 2 });
            managerCount['\r'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\r', 13, new byte[6] { 1, 2, 2, 1, 3, 2 });
            managerCount['\u000e'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u000e', 14, new byte[6] { 1, 2, 2, 2, 3, 1 });
            managerCount['\u000f'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u000f', 15, new byte[6] { 1, 1, 3, 2, 2, 2 });
            managerCount['\u0010'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0010', 16, new byte[6] { 1, 2, 3, 1, 2, 2 });
            managerCount['\u0011'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0011', 17, new byte[6] { 1, 2, 3, 2, 2, 1 });
            managerCount['\u0012'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0012', 18, new byte[6] { 2, 2, 3, 2, 1, 1 });
            managerCount['\u0013'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0013', 19, new byte[6] { 2, 2, 1, 1, 3, 2 });
            managerCount['\u0014'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0014', 20, new byte[6] { 2, 2, 1, 2, 3, 1 });
            managerCount['\u0015'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0015', 21, new byte[6] { 2, 1, 3, 2, 1, 2 });
            managerCount['\u0016'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0016', 22, new byte[6] { 2, 2, 3, 1, 1, 2 });
            managerCount['\u0017'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0017', 23, new byte[6] { 3, 1, 2, 1, 3, 1 });
            managerCount['\u0018'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0018', 24, new byte[6] { 3, 1, 1, 2, 2, 2 });
            managerCount['\u0019'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u0019', 25, new byte[6] { 3, 2, 1, 1, 2, 2 });
            managerCount['\u001a'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u001a', 26, new byte[6] { 3, 2, 1, 2, 2, 1 });
            managerCount['\u001b'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u001b', 27, new byte[6] { 3, 1, 2, 2, 1, 2 });
            managerCount['\u001c'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u001c', 28, new byte[6] { 3, 2, 2, 1, 1, 2 });
            managerCount['\u001d'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u001d', 29, new byte[6] { 3, 2, 2, 2, 1, 1 });
            managerCount['\u001e'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u001e', 30, new byte[6] { 2, 1, 2, 1, 2, 3 });
            managerCount['\u001f'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\u001f', 31, new byte[6] { 2, 1, 2, 3, 2, 1 });
            managerCount[' '] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(' ', 32, new byte[6] { 2, 3, 2, 1, 2, 1 });
            managerCount['!'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('!', 33, new byte[6] { 1, 1, 1, 3, 2, 3 });
            managerCount['"'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('"', 34, new byte[6] { 1, 3, 1, 1, 2, 3 });
            managerCount['#'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('#', 35, new byte[6] { 1, 3, 1, 3, 2, 1 });
            managerCount['$'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('$', 36, new byte[6] { 1, 1, 2, 3, 1, 3 });
            managerCount['%'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('%', 37, new byte[6] { 1, 3, 2, 1, 1, 3 });
            managerCount['&'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('&', 38, new byte[6] { 1, 3, 2, 3, 1, 1 });
            managerCount['\''] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\'', 39, new byte[6] { 2, 1, 1, 3, 1, 3 });
            managerCount['('] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('(', 40, new byte[6] { 2, 3, 1, 1, 1, 3 });
            managerCount[')'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(')', 41, new byte[6] { 2, 3, 1, 3, 1, 1 });
            managerCount['*'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('*', 42, new byte[6] { 1, 1, 2, 1, 3, 3 });
            managerCount['+'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('+', 43, new byte[6] { 1, 1, 2, 3, 3, 1 });
            managerCount[','] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(',', 44, new byte[6] { 1, 3, 2, 1, 3, 1 });
            managerCount['-'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('-', 45, new byte[6] { 1, 1, 3, 1, 2, 3 });
            managerCount['.'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('.', 46, new byte[6] { 1, 1, 3, 3, 2, 1 });
            managerCount['/'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('/', 47, new byte[6] { 1, 3, 3, 1, 2, 1 });
            // Keys '0' to '9' are the characters with codes 48–57, so they stand for pairs 48–57,
            // not for the digits themselves. GetDataToEncode turns the pair "48" into '0', which
            // is looked up under this key.
            managerCount['0'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('0', 48, new byte[6] { 3, 1, 3, 1, 2, 1 });
            managerCount['1'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('1', 49, new byte[6] { 2, 1, 1, 3, 3, 1 });
            managerCount['2'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('2', 50, new byte[6] { 2, 3, 1, 1, 3, 1 });
            managerCount['3'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('3', 51, new byte[6] { 2, 1, 3, 1, 1, 3 });
            managerCount['4'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('4', 52, new byte[6] { 2, 1, 3, 3, 1, 1 });
            managerCount['5'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('5', 53, new byte[6] { 2, 1, 3, 1, 3, 1 });
            managerCount['6'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('6', 54, new byte[6] { 3, 1, 1, 1, 2, 3 });
            managerCount['7'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('7', 55, new byte[6] { 3, 1, 1, 3, 2, 1 });
            managerCount['8'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('8', 56, new byte[6] { 3, 3, 1, 1, 2, 1 });
            managerCount['9'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('9', 57, new byte[6] { 3, 1, 2, 1, 1, 3 });
            managerCount[':'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(':', 58, new byte[6] { 3, 1, 2, 3, 1, 1 });
            managerCount[';'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(';', 59, new byte[6] { 3, 3, 2, 1, 1, 1 });
            managerCount['<'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('<', 60, new byte[6] { 3, 1, 4, 1, 1, 1 });
            managerCount['='] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('=', 61, new byte[6] { 2, 2, 1, 4, 1, 1 });
            managerCount['>'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('>', 62, new byte[6] { 4, 3, 1, 1, 1, 1 });
            managerCount['?'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('?', 63, new byte[6] { 1, 1, 1, 2, 2, 4 });
            managerCount['@'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('@', 64, new byte[6] { 1, 1, 1, 4, 2, 2 });
            managerCount['A'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('A', 65, new byte[6] { 1, 2, 1, 1, 2, 4 });
            managerCount['B'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('B', 66, new byte[6] { 1, 2, 1, 4, 2, 1 });
            managerCount['C'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('C', 67, new byte[6] { 1, 4, 1, 1, 2, 2 });
            managerCount['D'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('D', 68, new byte[6] { 1, 4, 1, 2, 2, 1 });
            managerCount['E'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('E', 69, new byte[6] { 1, 1, 2, 2, 1, 4 });
            managerCount['F'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('F', 70, new byte[6] { 1, 1, 2, 4, 1, 2 });
            managerCount['G'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('G', 71, new byte[6] { 1, 2, 2, 1, 1, 4 });
            managerCount['H'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('H', 72, new byte[6] { 1, 2, 2, 4, 1, 1 });
            managerCount['I'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('I', 73, new byte[6] { 1, 4, 2, 1, 1, 2 });
            managerCount['J'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('J', 74, new byte[6] { 1, 4, 2, 2, 1, 1 });
            managerCount['K'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('K', 75, new byte[6] { 2, 4, 1, 2, 1, 1 });
            managerCount['L'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('L', 76, new byte[6] { 2, 2, 1, 1, 1, 4 });
            managerCount['M'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('M', 77, new byte[6] { 4, 1, 3, 1, 1, 1 });
            managerCount['N'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('N', 78, new byte[6] { 2, 4, 1, 1, 1, 2 });
            managerCount['O'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('O', 79, new byte[6] { 1, 3, 4, 1, 1, 1 });
            managerCount['P'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('P', 80, new byte[6] { 1, 1, 1, 2, 4, 2 });
            managerCount['Q'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('Q', 81, new byte[6] { 1, 2, 1, 1, 4, 2 });
            managerCount['R'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('R', 82, new byte[6] { 1, 2, 1, 2, 4, 1 });
            managerCount['S'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('S', 83, new byte[6] { 1, 1, 4, 2, 1, 2 });
            managerCount['T'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('T', 84, new byte[6] { 1, 2, 4, 1, 1, 2 });
            managerCount['U'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('U', 85, new byte[6] { 1, 2, 4, 2, 1, 1 });
            managerCount['V'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('V', 86, new byte[6] { 4, 1, 1, 2, 1, 2 });
            managerCount['W'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('W', 87, new byte[6] { 4, 2, 1, 1, 1, 2 });
            managerCount['X'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('X', 88, new byte[6] { 4, 2, 1, 2, 1, 1 });
            managerCount['Y'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('Y', 89, new byte[6] { 2, 1, 2, 1, 4, 1 });
            managerCount['Z'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('Z', 90, new byte[6] { 2, 1, 4, 1, 2, 1 });
            managerCount['['] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('[', 91, new byte[6] { 4, 1, 2, 1, 2, 1 });
            managerCount['\\'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\\', 92, new byte[6] { 1, 1, 1, 1, 4, 3 });
            managerCount[']'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(']', 93, new byte[6] { 1, 1, 1, 3, 4, 1 });
            managerCount['^'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('^', 94, new byte[6] { 1, 3, 1, 1, 4, 1 });
            managerCount['_'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('_', 95, new byte[6] { 1, 1, 4, 1, 1, 3 });
            managerCount['`'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('`', 96, new byte[6] { 1, 1, 4, 3, 1, 1 });
            managerCount['a'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('a', 97, new byte[6] { 4, 1, 1, 1, 1, 3 });
            managerCount['b'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('b', 98, new byte[6] { 4, 1, 1, 3, 1, 1 });
            managerCount['c'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('c', 99, new byte[6] { 1, 1, 3, 1, 4, 1 });
            // Keys 'ð', 'ú' and 'û' sit outside the 0–99 pair range. Their second argument does
            // not follow key order, so lookups must go through the key, not through a position.
            managerCount['ð'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('ð', 102, new byte[6] { 4, 1, 1, 1, 3, 1 });
            // 'ú' (messageAvailable) carries Value 101 and 'û' (rootQuery) below carries 100, so
            // their order in the code is the reverse of their values.
            managerCount['ú'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('ú', 101, new byte[6] { 3, 1, 1, 1, 4, 1 });
            managerCount['û'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('û', 100, new byte[6] { 1, 1, 4, 1, 3, 1 });
            // The Value 105 here is the seed that GetCheckSumSymbols reads through startSymbol.
            managerCount['þ'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('þ', 105, new byte[6] { 2, 1, 1, 2, 3, 2 });
            // This entry alone has seven elements rather than six. Code that walks CopyStream must
            // use its length and not assume six.
            managerCount['ÿ'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('ÿ', -1, new byte[7] { 2, 3, 3, 1, 1, 1, 2 });
        }

        /// <summary>
        /// Returns null when checksums are off. Otherwise it returns one symbol, picked by the
        /// weighted sum modulo 103.
        /// </summary>
        protected internal override char[] GetCheckSumSymbols()
        {
            // When checksums are off, no parsing happens at all, so data that int.Parse would
            // reject cannot make this method throw.
            if (enableCheckSum)
            {
                // The start symbol's Value seeds the sum with weight 1. Changing
                // startSymbol therefore changes every check symbol.
                Mivoza.Pdf.NetStandard.BarcodeCharacter value = managerCount[startSymbol];
                int num = value.Value;
                // Reads through the virtual hook rather than the data field, so a subclass can
                // checksum different text. By default the two are the same string.
                string dataForChecksum = GetDataForChecksum();
                // Odd-length data gets a leading zero, as in GetDataToEncode, so both split into
                // the same pairs. For example, "123" becomes "0123", giving pairs 01 and 23.
                if (dataForChecksum.Length % 2 == 1)
                {
                    dataForChecksum = "0" + dataForChecksum;
                }

                // i advances by two over the padded string, so the loop runs length/2 times. An
                // empty string skips the loop and leaves only the start value in the sum.
                for (int i = 0; i < dataForChecksum.Length; i += 2)
                {
                    // Each two-digit substring is parsed as 0–99, and that number is used as the
                    // lookup key. Non-digit input makes int.Parse throw.
                    int index = int.Parse(dataForChecksum.Substring(i, 2));
                    value = managerCount[(char)index];
                    // A pair with no entry adds nothing to the sum. Its position weight is still
                    // used up.
                    if (value != null)
                    {
                        // The weight is the pair's position starting at 1. For "0123", pair 01 has
                        // weight 1 and pair 23 has weight 2.
                        num += value.Value * (i / 2 + 1);
                    }
                }

                // Traced for "123": the seed is 105, pair 01 adds 1·1 and pair 23 adds 23·2,
                // giving 152, and 152 mod 103 = 49. Empty data gives 105 mod 103 = 2.
                num %= 103;
                // The remainder, in the range 0–102, goes to GetSymbolByValue, and its result
                // becomes the single check character returned.
                char value2 = GetSymbolByValue(num);
                return new char[1] { value2 };
            }

            // Null, not an empty array, signals that checksums are off.
            return null;
        }

        /// <summary>
        /// Subclasses can override this to checksum different text from the encoded data. Its
        /// result must stay all digits because of the parse above.
        /// </summary>
        protected internal virtual string GetDataForChecksum()
        {
            // Returns the stored data with no padding, because GetCheckSumSymbols adds the leading
            // zero itself.
            return data;
        }

        /// <summary>
        /// Turns each digit pair into one character whose code equals the pair's value. For
        /// example, "0123" becomes (char)1 and (char)23, so the output is half the padded length.
        /// </summary>
        protected override string GetDataToEncode(string originalData)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            // text starts as the input and is replaced only when a pad digit is needed. A null
            // originalData fails at the Length check below.
            string text = originalData;
            // The zero padding here must match the padding in GetCheckSumSymbols, or the checksum
            // would not match the drawn symbols.
            if (originalData.Length % 2 == 1)
            {
                // For "12345", text becomes "012345", which yields the pairs 01, 23 and 45.
                text = "0" + text;
            }

            // An empty input skips the loop and returns an empty string.
            for (int i = 0; i < text.Length; i += 2)
            {
                // int.Parse reads the two characters as a base-10 number, and the cast stores it
                // as a character code, 0–99 for digit pairs. A letter in a pair makes this throw a
                // FormatException.
                char value = (char)int.Parse(text.Substring(i, 2));
                stringBuilder.Append(value);
            }

            // The result holds one character per pair, and for digit input each of them is a key
            // in the table that Initialize builds.
            return stringBuilder.ToString();
        }
    }
}
