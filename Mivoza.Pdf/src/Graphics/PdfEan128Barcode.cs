namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// EAN-128 variant of Code 128 that prefixes the data with a function symbol and an application
    /// identifier, and uses a single fixed code set.
    /// </summary>
    public class PdfEan128Barcode : PdfCode128Barcode
    {
        private string applicationIdentifier;

        public PdfEan128Barcode() : base ()
        {
            // Mixed encoding is switched off so every character comes from the one table built in
            // Initialize.
            isMixedBarcode = false;
        }

        public PdfEan128Barcode(string data) : base (data)
        {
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
                applicationIdentifier = value;
            }
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            // Start symbol 'ý' maps to value 104 in the table below.
            startSymbol = 'ý';   
            // Only 'ð' to 'ô' from the function range are accepted as input, although 'õ' and 'ö'
            // also have table entries.
            allowedSymbols = " !\"#$%&\'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\u007fðñòóô";
            // The second argument is the symbol value that takes part in the checksum; it runs
            // from 0 for space to 95 for DEL, one per character in code order.
            managerCount[' '] = new global::Mivoza.Pdf.NetStandard.ClientResolver(' ', 0, new byte[] { 2, 1, 2, 2, 2, 2 });
            managerCount['!'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('!', 1, new byte[] { 2, 2, 2, 1, 2, 2 });
            managerCount['"'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('"', 2, new byte[] { 2, 2, 2, 2, 2, 1 });
            managerCount['#'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('#', 3, new byte[] { 1, 2, 1, 2, 2, 3 });
            managerCount['$'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('$', 4, new byte[] { 1, 2, 1, 3, 2, 2 });
            managerCount['%'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('%', 5, new byte[] { 1, 3, 1, 2, 2, 2 });
            managerCount['&'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('&', 6, new byte[] { 1, 2, 2, 2, 1, 3 });
            managerCount['\''] = new global::Mivoza.Pdf.NetStandard.ClientResolver('\'', 7, new byte[] { 1, 2, 2, 3, 1, 2 });
            managerCount['('] = new global::Mivoza.Pdf.NetStandard.ClientResolver('(', 8, new byte[] { 1, 3, 2, 2, 1, 2 });
            managerCount[')'] = new global::Mivoza.Pdf.NetStandard.ClientResolver(')', 9, new byte[] { 2, 2, 1, 2, 1, 3 });
            managerCount['*'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('*', 10, new byte[] { 2, 2, 1, 3, 1, 2 });
            managerCount['+'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('+', 11, new byte[] { 2, 3, 1, 2, 1, 2 });
            managerCount[','] = new global::Mivoza.Pdf.NetStandard.ClientResolver(',', 12, new byte[] { 1, 1, 2, 2, 3, 2 });
            managerCount['-'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('-', 13, new byte[] { 1, 2, 2, 1, 3, 2 });
            managerCount['.'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('.', 14, new byte[] { 1, 2, 2, 2, 3, 1 });
            managerCount['/'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('/', 15, new byte[] { 1, 1, 3, 2, 2, 2 });
            managerCount['0'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('0', 16, new byte[] { 1, 2, 3, 1, 2, 2 });
            managerCount['1'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('1', 17, new byte[] { 1, 2, 3, 2, 2, 1 });
            managerCount['2'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('2', 18, new byte[] { 2, 2, 3, 2, 1, 1 });
            managerCount['3'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('3', 19, new byte[] { 2, 2, 1, 1, 3, 2 });
            managerCount['4'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('4', 20, new byte[] { 2, 2, 1, 2, 3, 1 });
            managerCount['5'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('5', 21, new byte[] { 2, 1, 3, 2, 1, 2 });
            managerCount['6'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('6', 22, new byte[] { 2, 2, 3, 1, 1, 2 });
            managerCount['7'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('7', 23, new byte[] { 3, 1, 2, 1, 3, 1 });
            managerCount['8'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('8', 24, new byte[] { 3, 1, 1, 2, 2, 2 });
            managerCount['9'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('9', 25, new byte[] { 3, 2, 1, 1, 2, 2 });
            managerCount[':'] = new global::Mivoza.Pdf.NetStandard.ClientResolver(':', 26, new byte[] { 3, 2, 1, 2, 2, 1 });
            managerCount[';'] = new global::Mivoza.Pdf.NetStandard.ClientResolver(';', 27, new byte[] { 3, 1, 2, 2, 1, 2 });
            managerCount['<'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('<', 28, new byte[] { 3, 2, 2, 1, 1, 2 });
            managerCount['='] = new global::Mivoza.Pdf.NetStandard.ClientResolver('=', 29, new byte[] { 3, 2, 2, 2, 1, 1 });
            managerCount['>'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('>', 30, new byte[] { 2, 1, 2, 1, 2, 3 });
            managerCount['?'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('?', 31, new byte[] { 2, 1, 2, 3, 2, 1 });
            managerCount['@'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('@', 32, new byte[] { 2, 3, 2, 1, 2, 1 });
            managerCount['A'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('A', 33, new byte[] { 1, 1, 1, 3, 2, 3 });
            managerCount['B'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('B', 34, new byte[] { 1, 3, 1, 1, 2, 3 });
            managerCount['C'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('C', 35, new byte[] { 1, 3, 1, 3, 2, 1 });
            managerCount['D'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('D', 36, new byte[] { 1, 1, 2, 3, 1, 3 });
            managerCount['E'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('E', 37, new byte[] { 1, 3, 2, 1, 1, 3 });
            managerCount['F'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('F', 38, new byte[] { 1, 3, 2, 3, 1, 1 });
            managerCount['G'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('G', 39, new byte[] { 2, 1, 1, 3, 1, 3 });
            managerCount['H'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('H', 40, new byte[] { 2, 3, 1, 1, 1, 3 });
            managerCount['I'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('I', 41, new byte[] { 2, 3, 1, 3, 1, 1 });
            managerCount['J'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('J', 42, new byte[] { 1, 1, 2, 1, 3, 3 });
            managerCount['K'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('K', 43, new byte[] { 1, 1, 2, 3, 3, 1 });
            managerCount['L'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('L', 44, new byte[] { 1, 3, 2, 1, 3, 1 });
            managerCount['M'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('M', 45, new byte[] { 1, 1, 3, 1, 2, 3 });
            managerCount['N'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('N', 46, new byte[] { 1, 1, 3, 3, 2, 1 });
            managerCount['O'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('O', 47, new byte[] { 1, 3, 3, 1, 2, 1 });
            managerCount['P'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('P', 48, new byte[] { 3, 1, 3, 1, 2, 1 });
            managerCount['Q'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('Q', 49, new byte[] { 2, 1, 1, 3, 3, 1 });
            managerCount['R'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('R', 50, new byte[] { 2, 3, 1, 1, 3, 1 });
            managerCount['S'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('S', 51, new byte[] { 2, 1, 3, 1, 1, 3 });
            managerCount['T'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('T', 52, new byte[] { 2, 1, 3, 3, 1, 1 });
            managerCount['U'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('U', 53, new byte[] { 2, 1, 3, 1, 3, 1 });
            managerCount['V'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('V', 54, new byte[] { 3, 1, 1, 1, 2, 3 });
            managerCount['W'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('W', 55, new byte[] { 3, 1, 1, 3, 2, 1 });
            managerCount['X'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('X', 56, new byte[] { 3, 3, 1, 1, 2, 1 });
            managerCount['Y'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('Y', 57, new byte[] { 3, 1, 2, 1, 1, 3 });
            managerCount['Z'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('Z', 58, new byte[] { 3, 1, 2, 3, 1, 1 });
            managerCount['['] = new global::Mivoza.Pdf.NetStandard.ClientResolver('[', 59, new byte[] { 3, 3, 2, 1, 1, 1 });
            managerCount['\\'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('\\', 60, new byte[] { 3, 1, 4, 1, 1, 1 });
            managerCount[']'] = new global::Mivoza.Pdf.NetStandard.ClientResolver(']', 61, new byte[] { 2, 2, 1, 4, 1, 1 });
            managerCount['^'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('^', 62, new byte[] { 4, 3, 1, 1, 1, 1 });
            managerCount['_'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('_', 63, new byte[] { 1, 1, 1, 2, 2, 4 });
            managerCount['`'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('`', 64, new byte[] { 1, 1, 1, 4, 2, 2 });
            managerCount['a'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('a', 65, new byte[] { 1, 2, 1, 1, 2, 4 });
            managerCount['b'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('b', 66, new byte[] { 1, 2, 1, 4, 2, 1 });
            managerCount['c'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('c', 67, new byte[] { 1, 4, 1, 1, 2, 2 });
            managerCount['d'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('d', 68, new byte[] { 1, 4, 1, 2, 2, 1 });
            managerCount['e'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('e', 69, new byte[] { 1, 1, 2, 2, 1, 4 });
            managerCount['f'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('f', 70, new byte[] { 1, 1, 2, 4, 1, 2 });
            managerCount['g'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('g', 71, new byte[] { 1, 2, 2, 1, 1, 4 });
            managerCount['h'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('h', 72, new byte[] { 1, 2, 2, 4, 1, 1 });
            managerCount['i'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('i', 73, new byte[] { 1, 4, 2, 1, 1, 2 });
            managerCount['j'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('j', 74, new byte[] { 1, 4, 2, 2, 1, 1 });
            managerCount['k'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('k', 75, new byte[] { 2, 4, 1, 2, 1, 1 });
            managerCount['l'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('l', 76, new byte[] { 2, 2, 1, 1, 1, 4 });
            managerCount['m'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('m', 77, new byte[] { 4, 1, 3, 1, 1, 1 });
            managerCount['n'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('n', 78, new byte[] { 2, 4, 1, 1, 1, 2 });
            managerCount['o'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('o', 79, new byte[] { 1, 3, 4, 1, 1, 1 });
            managerCount['p'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('p', 80, new byte[] { 1, 1, 1, 2, 4, 2 });
            managerCount['q'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('q', 81, new byte[] { 1, 2, 1, 1, 4, 2 });
            managerCount['r'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('r', 82, new byte[] { 1, 2, 1, 2, 4, 1 });
            managerCount['s'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('s', 83, new byte[] { 1, 1, 4, 2, 1, 2 });
            managerCount['t'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('t', 84, new byte[] { 1, 2, 4, 1, 1, 2 });
            managerCount['u'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('u', 85, new byte[] { 1, 2, 4, 2, 1, 1 });
            managerCount['v'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('v', 86, new byte[] { 4, 1, 1, 2, 1, 2 });
            managerCount['w'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('w', 87, new byte[] { 4, 2, 1, 1, 1, 2 });
            managerCount['x'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('x', 88, new byte[] { 4, 2, 1, 2, 1, 1 });
            managerCount['y'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('y', 89, new byte[] { 2, 1, 2, 1, 4, 1 });
            managerCount['z'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('z', 90, new byte[] { 2, 1, 4, 1, 2, 1 });
            managerCount['{'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('{', 91, new byte[] { 4, 1, 2, 1, 2, 1 });
            managerCount['|'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('|', 92, new byte[] { 1, 1, 1, 1, 4, 3 });
            managerCount['}'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('}', 93, new byte[] { 1, 1, 1, 3, 4, 1 });
            managerCount['~'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('~', 94, new byte[] { 1, 3, 1, 1, 4, 1 });
            managerCount['\u007f'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('\u007f', 95, new byte[] { 1, 1, 4, 1, 1, 3 });
            // The function characters carry values above 95 that are not in character order, for
            // example 'ð' is 102 and 'ò' is 96, so these entries must be changed as pairs of
            // character and value.
            managerCount['ð'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('ð', 102, new byte[] { 4, 1, 1, 1, 3, 1 });
            managerCount['ñ'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('ñ', 97, new byte[] { 4, 1, 1, 1, 1, 3 });
            managerCount['ò'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('ò', 96, new byte[] { 1, 1, 4, 3, 1, 1 });
            managerCount['ó'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('ó', 100, new byte[] { 1, 1, 4, 1, 3, 1 });
            managerCount['ô'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('ô', 98, new byte[] { 4, 1, 1, 3, 1, 1 });
            managerCount['õ'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('õ', 99, new byte[] { 1, 1, 3, 1, 4, 1 });
            managerCount['ö'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('ö', 101, new byte[] { 3, 1, 1, 1, 4, 1 });
            managerCount['ý'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('ý', 104, new byte[] { 2, 1, 1, 2, 1, 4 });
            // The stop symbol has seven elements rather than six and value -1, which keeps it
            // apart from the checksum values.
            managerCount['ÿ'] = new global::Mivoza.Pdf.NetStandard.ClientResolver('ÿ', -1, new byte[] { 2, 3, 3, 1, 1, 1, 2 });
        }

        /// <summary>
        /// 'ð' is placed before the identifier so the encoded data always starts with that function
        /// symbol, followed by the identifier and then the data.
        /// </summary>
        protected override string GetDataToEncode(string originalData)
        {
            return "ð" + applicationIdentifier + originalData;
        }

        /// <summary>
        /// Shows the identifier in parentheses, for example identifier "01" with data "123" gives
        /// "(01)123", with the check symbol added only when showCheckSum is set and a checksum is
        /// available.
        /// </summary>
        protected override string GetBarcodeText()
        {
            string checkSum = "";
            if (showCheckSum)
            {
                char[] checkSymbols = GetCheckSumSymbols();
                if (checkSymbols != null)
                {
                    // Only the first checksum symbol is shown.
                    checkSum = new string(checkSymbols[0], 1);
                }
            }
            return "(" + applicationIdentifier + ")" + data + checkSum;
        }

        /// <summary>
        /// Builds the complete symbol string as start, function symbol, identifier, data, check
        /// symbol and stop, with start and stop left out unless showStartStopCharacters is set.
        /// </summary>
        protected override string GetBarcodeSymbols()
        {
            string startPart = startSymbol != (char) 0 && showStartStopCharacters ? new string(startSymbol, 1) : "";
            string stopPart;
            if (stopSymbol != (char) 0 && showStartStopCharacters)
            {
                stopPart = new string(stopSymbol, 1);
            }
            else
            {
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
