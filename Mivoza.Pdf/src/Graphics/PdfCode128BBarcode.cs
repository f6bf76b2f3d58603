/*
 * Builds a symbol table for a barcode: Initialize fills managerCount with one BarcodeCharacter per
 * character, pairing it with an integer value and a pattern, and sets the start symbol and the
 * string of allowed characters. Both constructors defer to the base class and then clear
 * isMixedBarcode. GetDataToEncode returns its input unchanged, so text reaches the table with no
 * translation in this class.
 */
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    public class PdfCode128BBarcode : PdfCode128Barcode
    {
        /// <summary>
        /// These three constants are the keys used for the entries with values 98, 99 and 101 in
        /// Initialize, so code naming them refers to those exact table entries. Of the three, only
        /// ShiftSymbol appears in allowedSymbols.
        /// </summary>
        internal const char ShiftSymbol = 'ô';
        internal const char CodeCSymbol = 'ü';
        internal const char CodeASymbol = 'ú';

        public PdfCode128BBarcode()
            : base()
        {
            // Assigned after the base constructor has run, so false is the value left in place
            // whatever the base sets.
            isMixedBarcode = false;
        }

        public PdfCode128BBarcode(string data)
            : base(data)
        {
            // Same reset as the parameterless constructor, applied after base(data) has run.
            isMixedBarcode = false;
        }

        protected override void Initialize()
        {
            // Base setup runs first, so the startSymbol, allowedSymbols and managerCount
            // assignments below are the ones left in place when this method returns.
            base.Initialize();

            startSymbol = 'ý';
            allowedSymbols = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\u007Fðñòóô";

            AddSymbol(' ', 0, 2, 1, 2, 2, 2, 2);
            AddSymbol('!', 1, 2, 2, 2, 1, 2, 2);
            AddSymbol('"', 2, 2, 2, 2, 2, 2, 1);
            AddSymbol('#', 3, 1, 2, 1, 2, 2, 3);
            AddSymbol('$', 4, 1, 2, 1, 3, 2, 2);
            AddSymbol('%', 5, 1, 3, 1, 2, 2, 2);
            AddSymbol('&', 6, 1, 2, 2, 2, 1, 3);
            AddSymbol('\'', 7, 1, 2, 2, 3, 1, 2);
            AddSymbol('(', 8, 1, 3, 2, 2, 1, 2);
            AddSymbol(')', 9, 2, 2, 1, 2, 1, 3);
            AddSymbol('*', 10, 2, 2, 1, 3, 1, 2);
            AddSymbol('+', 11, 2, 3, 1, 2, 1, 2);
            AddSymbol(',', 12, 1, 1, 2, 2, 3, 2);
            AddSymbol('-', 13, 1, 2, 2, 1, 3, 2);
            AddSymbol('.', 14, 1, 2, 2, 2, 3, 1);
            AddSymbol('/', 15, 1, 1, 3, 2, 2, 2);
            AddSymbol('0', 16, 1, 2, 3, 1, 2, 2);
            AddSymbol('1', 17, 1, 2, 3, 2, 2, 1);
            AddSymbol('2', 18, 2, 2, 3, 2, 1, 1);
            AddSymbol('3', 19, 2, 2, 1, 1, 3, 2);
            AddSymbol('4', 20, 2, 2, 1, 2, 3, 1);
            AddSymbol('5', 21, 2, 1, 3, 2, 1, 2);
            AddSymbol('6', 22, 2, 2, 3, 1, 1, 2);
            AddSymbol('7', 23, 3, 1, 2, 1, 3, 1);
            AddSymbol('8', 24, 3, 1, 1, 2, 2, 2);
            AddSymbol('9', 25, 3, 2, 1, 1, 2, 2);
            AddSymbol(':', 26, 3, 2, 1, 2, 2, 1);
            AddSymbol(';', 27, 3, 1, 2, 2, 1, 2);
            AddSymbol('<', 28, 3, 2, 2, 1, 1, 2);
            AddSymbol('=', 29, 3, 2, 2, 2, 1, 1);
            AddSymbol('>', 30, 2, 1, 2, 1, 2, 3);
            AddSymbol('?', 31, 2, 1, 2, 3, 2, 1);
            AddSymbol('@', 32, 2, 3, 2, 1, 2, 1);
            AddSymbol('A', 33, 1, 1, 1, 3, 2, 3);
            AddSymbol('B', 34, 1, 3, 1, 1, 2, 3);
            AddSymbol('C', 35, 1, 3, 1, 3, 2, 1);
            AddSymbol('D', 36, 1, 1, 2, 3, 1, 3);
            AddSymbol('E', 37, 1, 3, 2, 1, 1, 3);
            AddSymbol('F', 38, 1, 3, 2, 3, 1, 1);
            AddSymbol('G', 39, 2, 1, 1, 3, 1, 3);
            AddSymbol('H', 40, 2, 3, 1, 1, 1, 3);
            AddSymbol('I', 41, 2, 3, 1, 3, 1, 1);
            AddSymbol('J', 42, 1, 1, 2, 1, 3, 3);
            AddSymbol('K', 43, 1, 1, 2, 3, 3, 1);
            AddSymbol('L', 44, 1, 3, 2, 1, 3, 1);
            AddSymbol('M', 45, 1, 1, 3, 1, 2, 3);
            AddSymbol('N', 46, 1, 1, 3, 3, 2, 1);
            AddSymbol('O', 47, 1, 3, 3, 1, 2, 1);
            AddSymbol('P', 48, 3, 1, 3, 1, 2, 1);
            AddSymbol('Q', 49, 2, 1, 1, 3, 3, 1);
            AddSymbol('R', 50, 2, 3, 1, 1, 3, 1);
            AddSymbol('S', 51, 2, 1, 3, 1, 1, 3);
            AddSymbol('T', 52, 2, 1, 3, 3, 1, 1);
            AddSymbol('U', 53, 2, 1, 3, 1, 3, 1);
            AddSymbol('V', 54, 3, 1, 1, 1, 2, 3);
            AddSymbol('W', 55, 3, 1, 1, 3, 2, 1);
            AddSymbol('X', 56, 3, 3, 1, 1, 2, 1);
            AddSymbol('Y', 57, 3, 1, 2, 1, 1, 3);
            AddSymbol('Z', 58, 3, 1, 2, 3, 1, 1);
            AddSymbol('[', 59, 3, 3, 2, 1, 1, 1);
            AddSymbol('\\', 60, 3, 1, 4, 1, 1, 1);
            AddSymbol(']', 61, 2, 2, 1, 4, 1, 1);
            AddSymbol('^', 62, 4, 3, 1, 1, 1, 1);
            AddSymbol('_', 63, 1, 1, 1, 2, 2, 4);
            AddSymbol('`', 64, 1, 1, 1, 4, 2, 2);
            AddSymbol('a', 65, 1, 2, 1, 1, 2, 4);
            AddSymbol('b', 66, 1, 2, 1, 4, 2, 1);
            AddSymbol('c', 67, 1, 4, 1, 1, 2, 2);
            AddSymbol('d', 68, 1, 4, 1, 2, 2, 1);
            AddSymbol('e', 69, 1, 1, 2, 2, 1, 4);
            AddSymbol('f', 70, 1, 1, 2, 4, 1, 2);
            AddSymbol('g', 71, 1, 2, 2, 1, 1, 4);
            AddSymbol('h', 72, 1, 2, 2, 4, 1, 1);
            AddSymbol('i', 73, 1, 4, 2, 1, 1, 2);
            AddSymbol('j', 74, 1, 4, 2, 2, 1, 1);
            AddSymbol('k', 75, 2, 4, 1, 2, 1, 1);
            AddSymbol('l', 76, 2, 2, 1, 1, 1, 4);
            AddSymbol('m', 77, 4, 1, 3, 1, 1, 1);
            AddSymbol('n', 78, 2, 4, 1, 1, 1, 2);
            AddSymbol('o', 79, 1, 3, 4, 1, 1, 1);
            AddSymbol('p', 80, 1, 1, 1, 2, 4, 2);
            AddSymbol('q', 81, 1, 2, 1, 1, 4, 2);
            AddSymbol('r', 82, 1, 2, 1, 2, 4, 1);
            AddSymbol('s', 83, 1, 1, 4, 2, 1, 2);
            AddSymbol('t', 84, 1, 2, 4, 1, 1, 2);
            AddSymbol('u', 85, 1, 2, 4, 2, 1, 1);
            AddSymbol('v', 86, 4, 1, 1, 2, 1, 2);
            AddSymbol('w', 87, 4, 2, 1, 1, 1, 2);
            AddSymbol('x', 88, 4, 2, 1, 2, 1, 1);
            AddSymbol('y', 89, 2, 1, 2, 1, 4, 1);
            AddSymbol('z', 90, 2, 1, 4, 1, 2, 1);
            AddSymbol('{', 91, 4, 1, 2, 1, 2, 1);
            AddSymbol('|', 92, 1, 1, 1, 1, 4, 3);
            AddSymbol('}', 93, 1, 1, 1, 3, 4, 1);
            AddSymbol('~', 94, 1, 3, 1, 1, 4, 1);
            AddSymbol('\u007F', 95, 1, 1, 4, 1, 1, 3);
            // From here the characters lie outside that range and the values do not follow
            // character order: ð gets 102, ñ 97, ò 96 and ó 100.
            AddSymbol('ð', 102, 4, 1, 1, 1, 3, 1);
            AddSymbol('ñ', 97, 4, 1, 1, 1, 1, 3);
            AddSymbol('ò', 96, 1, 1, 4, 3, 1, 1);
            AddSymbol('ó', 100, 1, 1, 4, 1, 3, 1);
            // The constants declared above are used as keys here, so their table entries match the
            // characters other code sees in them.
            AddSymbol(ShiftSymbol, 98, 4, 1, 1, 3, 1, 1);
            AddSymbol(CodeCSymbol, 99, 1, 1, 3, 1, 4, 1);
            AddSymbol(CodeASymbol, 101, 3, 1, 1, 1, 4, 1);
            // This key is the character assigned to startSymbol at the top of the method, so the
            // start symbol has its own table entry with value 104.
            AddSymbol('ý', 104, 2, 1, 1, 2, 1, 4);
            // This entry has value -1 and seven pattern entries, where every other call in this
            // method passes six.
            AddSymbol('ÿ', -1, 2, 3, 3, 1, 1, 1, 2);
        }

        /// <summary>
        /// Wraps the character, value and pattern in a BarcodeCharacter and stores it in
        /// managerCount keyed by the character.
        /// </summary>
        private void AddSymbol(char symbol, int value, params byte[] pattern)
        {
            managerCount[symbol] = new BarcodeCharacter(symbol, value, pattern);
        }

        /// <summary>
        /// Returns originalData as given, null or empty included, so every character is looked up
        /// in the table as it was supplied.
        /// </summary>
        protected override string GetDataToEncode(string originalData)
        {
            return originalData;
        }
    }
}
