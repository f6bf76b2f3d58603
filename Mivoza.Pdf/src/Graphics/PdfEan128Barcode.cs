/*
 * Encodes text as an EAN-128 style symbol on top of the Code 128 base class. Initialize replaces
 * the character table with one fixed set of characters, checksum values and bar and space width
 * patterns, and both constructors turn off mixed encoding so only that set is used.
 * GetDataToEncode puts the 'ð' function symbol and the application identifier in front of whatever
 * it is given. GetBarcodeSymbols builds the encoded string from that prefix, the data, one check
 * symbol and optional start and stop symbols. GetBarcodeText builds the human-readable line
 * separately, with the identifier in parentheses. The identifier field is read each time these
 * methods run, so changing it later changes the output of any later call.
 */
namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// EAN-128 variant of Code 128 that prefixes the data with a function symbol and an application
    /// identifier, and uses a single fixed code set.
    /// </summary>
    public class PdfEan128Barcode : PdfCode128Barcode
    {
        /// <summary>
        /// Starts as null and is never set by the constructors; GetDataToEncode and GetBarcodeText
        /// read it directly rather than through the property.
        /// </summary>
        private string applicationIdentifier;

        /// <summary>
        /// The flag is set after base() has finished, so this value replaces anything the base
        /// constructor left in isMixedBarcode.
        /// </summary>
        public PdfEan128Barcode() : base ()
        {
            // Mixed encoding is switched off so every character comes from the one table built in
            // Initialize.
            isMixedBarcode = false;
        }

        /// <summary>
        /// The data goes to the base class unchanged; the 'ð' and identifier prefix is not stored
        /// in it but is added each time GetDataToEncode runs.
        /// </summary>
        public PdfEan128Barcode(string data) : base (data)
        {
            // This constructor does not chain to the parameterless one, so it has to repeat the
            // assignment itself.
            isMixedBarcode = false;
        }
        
        /// <summary>
        /// Included both in the encoded symbols and, in parentheses, in the human-readable text;
        /// null is treated as an empty string by the concatenations that use it.
        /// </summary>
        public string ApplicationIdentifier 
        {
            get 
            {
                return applicationIdentifier;
            }
            set 
            {
                // The value is stored as given, with no check against allowedSymbols and no length
                // limit applied here.
                applicationIdentifier = value;
            }
        }
        
        /// <summary>
        /// Runs base.Initialize first and then overwrites the start symbol, the allowed input set
        /// and the table entries for every key listed below.
        /// </summary>
        protected override void Initialize()
        {
            // stopSymbol and wideToNarrowRatio are not assigned in this method, so their values
            // come from the base class; the 'ÿ' entry at the end is used only if the base stop
            // symbol is 'ÿ'.
            base.Initialize();
            // Start symbol 'ý' maps to value 104 in the table below.
            startSymbol = 'ý';   
            // Only 'ð' to 'ô' from the function range are accepted as input, although 'õ' and 'ö'
            // also have table entries.
            allowedSymbols = " !\"#$%&\'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\u007fðñòóô";
            // The second argument is the symbol value that takes part in the checksum; it runs
            // from 0 for space to 95 for DEL, one per character in code order.
            managerCount[' '] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter(' ', 0, new byte[] { 2, 1, 2, 2, 2, 2 });
            // Every six-element pattern in this table adds up to 11, for example '!' is
            // 2+2+2+1+2+2 = 11 and '#' is 1+2+1+2+2+3 = 11. A pattern edited to a different total
            // would not match the width of the other characters.
            managerCount['!'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('!', 1, new byte[] { 2, 2, 2, 1, 2, 2 });
            managerCount['"'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('"', 2, new byte[] { 2, 2, 2, 2, 2, 1 });
            managerCount['#'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('#', 3, new byte[] { 1, 2, 1, 2, 2, 3 });
            managerCount['$'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('$', 4, new byte[] { 1, 2, 1, 3, 2, 2 });
            managerCount['%'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('%', 5, new byte[] { 1, 3, 1, 2, 2, 2 });
            managerCount['&'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('&', 6, new byte[] { 1, 2, 2, 2, 1, 3 });
            managerCount['\''] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('\'', 7, new byte[] { 1, 2, 2, 3, 1, 2 });
            managerCount['('] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('(', 8, new byte[] { 1, 3, 2, 2, 1, 2 });
            managerCount[')'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter(')', 9, new byte[] { 2, 2, 1, 2, 1, 3 });
            managerCount['*'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('*', 10, new byte[] { 2, 2, 1, 3, 1, 2 });
            managerCount['+'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('+', 11, new byte[] { 2, 3, 1, 2, 1, 2 });
            managerCount[','] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter(',', 12, new byte[] { 1, 1, 2, 2, 3, 2 });
            managerCount['-'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('-', 13, new byte[] { 1, 2, 2, 1, 3, 2 });
            managerCount['.'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('.', 14, new byte[] { 1, 2, 2, 2, 3, 1 });
            managerCount['/'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('/', 15, new byte[] { 1, 1, 3, 2, 2, 2 });
            // For the run from space to DEL the value equals the character code minus 32. For
            // example, '0' has code 48, and 48 - 32 = 16.
            managerCount['0'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('0', 16, new byte[] { 1, 2, 3, 1, 2, 2 });
            managerCount['1'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('1', 17, new byte[] { 1, 2, 3, 2, 2, 1 });
            managerCount['2'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('2', 18, new byte[] { 2, 2, 3, 2, 1, 1 });
            managerCount['3'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('3', 19, new byte[] { 2, 2, 1, 1, 3, 2 });
            managerCount['4'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('4', 20, new byte[] { 2, 2, 1, 2, 3, 1 });
            managerCount['5'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('5', 21, new byte[] { 2, 1, 3, 2, 1, 2 });
            managerCount['6'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('6', 22, new byte[] { 2, 2, 3, 1, 1, 2 });
            managerCount['7'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('7', 23, new byte[] { 3, 1, 2, 1, 3, 1 });
            managerCount['8'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('8', 24, new byte[] { 3, 1, 1, 2, 2, 2 });
            managerCount['9'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('9', 25, new byte[] { 3, 2, 1, 1, 2, 2 });
            managerCount[':'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter(':', 26, new byte[] { 3, 2, 1, 2, 2, 1 });
            managerCount[';'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter(';', 27, new byte[] { 3, 1, 2, 2, 1, 2 });
            managerCount['<'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('<', 28, new byte[] { 3, 2, 2, 1, 1, 2 });
            managerCount['='] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('=', 29, new byte[] { 3, 2, 2, 2, 1, 1 });
            managerCount['>'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('>', 30, new byte[] { 2, 1, 2, 1, 2, 3 });
            managerCount['?'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('?', 31, new byte[] { 2, 1, 2, 3, 2, 1 });
            managerCount['@'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('@', 32, new byte[] { 2, 3, 2, 1, 2, 1 });
            // The same rule gives 'A' a value of 65 - 32 = 33 and, further down, 'a' a value of 97
            // - 32 = 65.
            managerCount['A'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('A', 33, new byte[] { 1, 1, 1, 3, 2, 3 });
            managerCount['B'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('B', 34, new byte[] { 1, 3, 1, 1, 2, 3 });
            managerCount['C'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('C', 35, new byte[] { 1, 3, 1, 3, 2, 1 });
            managerCount['D'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('D', 36, new byte[] { 1, 1, 2, 3, 1, 3 });
            managerCount['E'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('E', 37, new byte[] { 1, 3, 2, 1, 1, 3 });
            managerCount['F'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('F', 38, new byte[] { 1, 3, 2, 3, 1, 1 });
            managerCount['G'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('G', 39, new byte[] { 2, 1, 1, 3, 1, 3 });
            managerCount['H'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('H', 40, new byte[] { 2, 3, 1, 1, 1, 3 });
            managerCount['I'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('I', 41, new byte[] { 2, 3, 1, 3, 1, 1 });
            managerCount['J'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('J', 42, new byte[] { 1, 1, 2, 1, 3, 3 });
            managerCount['K'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('K', 43, new byte[] { 1, 1, 2, 3, 3, 1 });
            managerCount['L'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('L', 44, new byte[] { 1, 3, 2, 1, 3, 1 });
            managerCount['M'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('M', 45, new byte[] { 1, 1, 3, 1, 2, 3 });
            managerCount['N'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('N', 46, new byte[] { 1, 1, 3, 3, 2, 1 });
            managerCount['O'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('O', 47, new byte[] { 1, 3, 3, 1, 2, 1 });
            managerCount['P'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('P', 48, new byte[] { 3, 1, 3, 1, 2, 1 });
            managerCount['Q'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('Q', 49, new byte[] { 2, 1, 1, 3, 3, 1 });
            managerCount['R'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('R', 50, new byte[] { 2, 3, 1, 1, 3, 1 });
            managerCount['S'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('S', 51, new byte[] { 2, 1, 3, 1, 1, 3 });
            managerCount['T'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('T', 52, new byte[] { 2, 1, 3, 3, 1, 1 });
            managerCount['U'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('U', 53, new byte[] { 2, 1, 3, 1, 3, 1 });
            managerCount['V'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('V', 54, new byte[] { 3, 1, 1, 1, 2, 3 });
            managerCount['W'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('W', 55, new byte[] { 3, 1, 1, 3, 2, 1 });
            managerCount['X'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('X', 56, new byte[] { 3, 3, 1, 1, 2, 1 });
            managerCount['Y'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('Y', 57, new byte[] { 3, 1, 2, 1, 1, 3 });
            managerCount['Z'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('Z', 58, new byte[] { 3, 1, 2, 3, 1, 1 });
            managerCount['['] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('[', 59, new byte[] { 3, 3, 2, 1, 1, 1 });
            managerCount['\\'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('\\', 60, new byte[] { 3, 1, 4, 1, 1, 1 });
            managerCount[']'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter(']', 61, new byte[] { 2, 2, 1, 4, 1, 1 });
            managerCount['^'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('^', 62, new byte[] { 4, 3, 1, 1, 1, 1 });
            managerCount['_'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('_', 63, new byte[] { 1, 1, 1, 2, 2, 4 });
            managerCount['`'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('`', 64, new byte[] { 1, 1, 1, 4, 2, 2 });
            managerCount['a'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('a', 65, new byte[] { 1, 2, 1, 1, 2, 4 });
            managerCount['b'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('b', 66, new byte[] { 1, 2, 1, 4, 2, 1 });
            managerCount['c'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('c', 67, new byte[] { 1, 4, 1, 1, 2, 2 });
            managerCount['d'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('d', 68, new byte[] { 1, 4, 1, 2, 2, 1 });
            managerCount['e'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('e', 69, new byte[] { 1, 1, 2, 2, 1, 4 });
            managerCount['f'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('f', 70, new byte[] { 1, 1, 2, 4, 1, 2 });
            managerCount['g'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('g', 71, new byte[] { 1, 2, 2, 1, 1, 4 });
            managerCount['h'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('h', 72, new byte[] { 1, 2, 2, 4, 1, 1 });
            managerCount['i'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('i', 73, new byte[] { 1, 4, 2, 1, 1, 2 });
            managerCount['j'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('j', 74, new byte[] { 1, 4, 2, 2, 1, 1 });
            managerCount['k'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('k', 75, new byte[] { 2, 4, 1, 2, 1, 1 });
            managerCount['l'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('l', 76, new byte[] { 2, 2, 1, 1, 1, 4 });
            managerCount['m'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('m', 77, new byte[] { 4, 1, 3, 1, 1, 1 });
            managerCount['n'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('n', 78, new byte[] { 2, 4, 1, 1, 1, 2 });
            managerCount['o'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('o', 79, new byte[] { 1, 3, 4, 1, 1, 1 });
            managerCount['p'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('p', 80, new byte[] { 1, 1, 1, 2, 4, 2 });
            managerCount['q'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('q', 81, new byte[] { 1, 2, 1, 1, 4, 2 });
            managerCount['r'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('r', 82, new byte[] { 1, 2, 1, 2, 4, 1 });
            managerCount['s'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('s', 83, new byte[] { 1, 1, 4, 2, 1, 2 });
            managerCount['t'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('t', 84, new byte[] { 1, 2, 4, 1, 1, 2 });
            managerCount['u'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('u', 85, new byte[] { 1, 2, 4, 2, 1, 1 });
            managerCount['v'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('v', 86, new byte[] { 4, 1, 1, 2, 1, 2 });
            managerCount['w'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('w', 87, new byte[] { 4, 2, 1, 1, 1, 2 });
            managerCount['x'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('x', 88, new byte[] { 4, 2, 1, 2, 1, 1 });
            managerCount['y'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('y', 89, new byte[] { 2, 1, 2, 1, 4, 1 });
            managerCount['z'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('z', 90, new byte[] { 2, 1, 4, 1, 2, 1 });
            managerCount['{'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('{', 91, new byte[] { 4, 1, 2, 1, 2, 1 });
            managerCount['|'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('|', 92, new byte[] { 1, 1, 1, 1, 4, 3 });
            managerCount['}'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('}', 93, new byte[] { 1, 1, 1, 3, 4, 1 });
            managerCount['~'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('~', 94, new byte[] { 1, 3, 1, 1, 4, 1 });
            // DEL closes the sequential run at 127 - 32 = 95. It is also the last plain character
            // in allowedSymbols, entered there as an escape.
            managerCount['\u007f'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('\u007f', 95, new byte[] { 1, 1, 4, 1, 1, 3 });
            // The function characters carry values above 95 that are not in character order, for
            // example 'ð' is 102 and 'ò' is 96, so these entries must be changed as pairs of
            // character and value.
            managerCount['ð'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('ð', 102, new byte[] { 4, 1, 1, 1, 3, 1 });
            // Together with 'ð' above, the seven function entries from 'ð' to 'ö' use each value
            // from 96 to 102 exactly once, so no two of them share a checksum value.
            managerCount['ñ'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('ñ', 97, new byte[] { 4, 1, 1, 1, 1, 3 });
            managerCount['ò'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('ò', 96, new byte[] { 1, 1, 4, 3, 1, 1 });
            managerCount['ó'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('ó', 100, new byte[] { 1, 1, 4, 1, 3, 1 });
            managerCount['ô'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('ô', 98, new byte[] { 4, 1, 1, 3, 1, 1 });
            // 'õ' and 'ö' are missing from allowedSymbols, so input containing them is not covered
            // by the allowed set, even though their patterns and values are present here.
            managerCount['õ'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('õ', 99, new byte[] { 1, 1, 3, 1, 4, 1 });
            managerCount['ö'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('ö', 101, new byte[] { 3, 1, 1, 1, 4, 1 });
            // Value 104 is the highest in the table and no entry uses 103. Its pattern 2+1+1+2+1+4
            // also adds up to 11, like the data characters.
            managerCount['ý'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('ý', 104, new byte[] { 2, 1, 1, 2, 1, 4 });
            // The stop symbol has seven elements rather than six and value -1, which keeps it
            // apart from the checksum values.
            managerCount['ÿ'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('ÿ', -1, new byte[] { 2, 3, 3, 1, 1, 1, 2 });
        }

        /// <summary>
        /// 'ð' is placed before the identifier so the encoded data always starts with that function
        /// symbol, followed by the identifier and then the data.
        /// </summary>
        protected override string GetDataToEncode(string originalData)
        {
            // The identifier and the data are joined with no separator. Identifier "01" with data
            // "23" and identifier "012" with data "3" both give "ð0123". A null identifier gives
            // "ð" followed directly by the data.
            return "ð" + applicationIdentifier + originalData;
        }

        /// <summary>
        /// Shows the identifier in parentheses, for example identifier "01" with data "123" gives
        /// "(01)123", with the check symbol added only when showCheckSum is set and a checksum is
        /// available.
        /// </summary>
        protected override string GetBarcodeText()
        {
            // Stays empty unless a check symbol is found below, so by default the text ends with
            // the data.
            string checkSum = "";
            // With showCheckSum off, GetCheckSumSymbols is not called at all when the text is
            // built.
            if (showCheckSum)
            {
                // The symbols are computed each time the text is built; nothing here caches them.
                char[] checkSymbols = GetCheckSumSymbols();
                // A null result leaves checkSum empty, so the text is still built, just without a
                // check symbol.
                if (checkSymbols != null)
                {
                    // Only the first checksum symbol is shown.
                    checkSum = new string(checkSymbols[0], 1);
                }
            }
            // Uses the raw data rather than GetDataToEncode, so the 'ð' prefix and the start and
            // stop symbols never appear in the text. Identifier "01", data "123" and check symbol
            // c give "(01)123c".
            return "(" + applicationIdentifier + ")" + data + checkSum;
        }

        /// <summary>
        /// Builds the complete symbol string as start, function symbol, identifier, data, check
        /// symbol and stop, with start and stop left out unless showStartStopCharacters is set.
        /// </summary>
        protected override string GetBarcodeSymbols()
        {
            // A startSymbol of (char) 0 is treated as having no start symbol. Example with both
            // flags set, identifier "01", data "123" and check symbol c: the result is "ý" +
            // "ð01123c" + the stop symbol.
            string startPart = startSymbol != (char) 0 && showStartStopCharacters ? new string(startSymbol, 1) : "";
            string stopPart;
            // Same rule as startPart, applied to the stop symbol inherited from the base class;
            // the if/else produces the same result the conditional expression above produces for
            // the start.
            if (stopSymbol != (char) 0 && showStartStopCharacters)
            {
                stopPart = new string(stopSymbol, 1);
            }
            else
            {
                // With showStartStopCharacters off, the result is only the 'ð' prefix, identifier,
                // data and check symbol, for example "ð01123c".
                stopPart = "";
            }
            // Unlike GetBarcodeText this does not check for null, so GetCheckSumSymbols must
            // return at least one symbol here.
            string checkSum = new string(GetCheckSumSymbols()[0], 1);
            // The checksum is appended before GetDataToEncode, so it follows the data and ends up
            // after the identifier prefix.
            return startPart + GetDataToEncode(data + checkSum).ToString() + stopPart;
        }
    }
}
