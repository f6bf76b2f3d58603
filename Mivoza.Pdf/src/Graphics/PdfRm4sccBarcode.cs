/*
 * Sets up a four-state postal barcode over digits and uppercase letters, bracketed by '(' and ')'.
 * Initialize fills two lookups that must agree. managerCount gives each of the 36 allowed
 * characters a pattern and a Value that packs a row and a column from 0 to 5. generatorInstance
 * maps each row and column back to the character that carries them. GetCheckSumSymbols sums the
 * rows and the columns of the data separately, reduces each modulo 6 and reads the check character
 * from generatorInstance.
 */
namespace Mivoza.Pdf.Graphics
{
    using Mivoza.Pdf.NetStandard;

    /// <summary>
    /// Represents RM4SCC barcode symbology (also known as Royal Mail 4-State Customer Code or Royal Mail 4-State Code).
    /// </summary>
    public class PdfRm4sccBarcode : PdfPostalBarcode
    {
        /// <summary>
        /// A six-by-six check-character table filled by Initialize; entry [r][c] is the character
        /// whose Value is r * 256 + c, and GetCheckSumSymbols indexes it, so it must be built
        /// before a checksum is taken.
        /// </summary>
        private char[][] generatorInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfRm4sccBarcode"/> class.
        /// </summary>
        public PdfRm4sccBarcode()
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfRm4sccBarcode"/> class.
        /// </summary>
        /// <param name="data">Barcode data.</param>
        public PdfRm4sccBarcode(string data)
            : base(data)
        {
        }

        /// <summary>
        /// Initializes barcode fields.
        /// </summary>
        protected override void Initialize()
		{
			// The base setup runs first, so the start and stop symbols, checksum flag and table
			// entries set here replace the base values.
			base.Initialize();

			this.startSymbol = '(';
			this.stopSymbol = ')';
			this.enableCheckSum = true;

			// Every allowed character gets a table entry below, which the checksum reads for its
			// Value.
			this.allowedSymbols = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";


            // The rows follow the Values below: row 2 starts with 'B' because 'B' has Value 512 =
            // 2 * 256 + 0, and row 1 column 1 holds '0' because '0' has Value 257 = 1 * 256 + 1.
            generatorInstance = new char[6][];
            generatorInstance[0] = new char[] { 'Z', 'U', 'V', 'W', 'X', 'Y' };
            generatorInstance[1] = new char[] { '5', '0', '1', '2', '3', '4' };
            generatorInstance[2] = new char[] { 'B', '6', '7', '8', '9', 'A' };
            generatorInstance[3] = new char[] { 'H', 'C', 'D', 'E', 'F', 'G' };
            generatorInstance[4] = new char[] { 'N', 'I', 'J', 'K', 'L', 'M' };
            generatorInstance[5] = new char[] { 'T', 'O', 'P', 'Q', 'R', 'S' };

			// Each Value is row * 256 + column, with row and column each from 0 to 5, and all 36
			// pairs are distinct; changing a Value means moving that character in
			// generatorInstance too.
			managerCount['0'] = new PostalBarcodeCharacter('0', 257, new byte[] { 0, 0, 2, 2 });
            managerCount['1'] = new PostalBarcodeCharacter('1', 258, new byte[] { 0, 6, 3, 2 });
            managerCount['2'] = new PostalBarcodeCharacter('2', 259, new byte[] { 0, 6, 2, 3 });
            managerCount['3'] = new PostalBarcodeCharacter('3', 260, new byte[] { 6, 0, 3, 2 });
            managerCount['4'] = new PostalBarcodeCharacter('4', 261, new byte[] { 6, 0, 2, 3 });
            managerCount['5'] = new PostalBarcodeCharacter('5', 256, new byte[] { 6, 6, 3, 3 });
            managerCount['6'] = new PostalBarcodeCharacter('6', 513, new byte[] { 0, 3, 6, 2 });
            managerCount['7'] = new PostalBarcodeCharacter('7', 514, new byte[] { 0, 2, 0, 2 });
            managerCount['8'] = new PostalBarcodeCharacter('8', 515, new byte[] { 0, 2, 6, 3 });
            managerCount['9'] = new PostalBarcodeCharacter('9', 516, new byte[] { 6, 3, 0, 2 });
            managerCount['A'] = new PostalBarcodeCharacter('A', 517, new byte[] { 6, 3, 6, 3 });
            managerCount['B'] = new PostalBarcodeCharacter('B', 512, new byte[] { 6, 2, 0, 3 });
            managerCount['C'] = new PostalBarcodeCharacter('C', 769, new byte[] { 0, 3, 2, 6 });
            managerCount['D'] = new PostalBarcodeCharacter('D', 770, new byte[] { 0, 2, 3, 6 });
            managerCount['E'] = new PostalBarcodeCharacter('E', 771, new byte[] { 0, 2, 2, 0 });
            managerCount['F'] = new PostalBarcodeCharacter('F', 772, new byte[] { 6, 3, 3, 6 });
            managerCount['G'] = new PostalBarcodeCharacter('G', 773, new byte[] { 6, 3, 2, 0 });
            managerCount['H'] = new PostalBarcodeCharacter('H', 768, new byte[] { 6, 2, 3, 0 });
            managerCount['I'] = new PostalBarcodeCharacter('I', 1025, new byte[] { 3, 0, 6, 2 });
            managerCount['J'] = new PostalBarcodeCharacter('J', 1026, new byte[] { 3, 6, 0, 2 });
            managerCount['K'] = new PostalBarcodeCharacter('K', 1027, new byte[] { 3, 6, 6, 3 });
            managerCount['L'] = new PostalBarcodeCharacter('L', 1028, new byte[] { 2, 0, 0, 2 });
            managerCount['M'] = new PostalBarcodeCharacter('M', 1029, new byte[] { 2, 0, 6, 3 });
            managerCount['N'] = new PostalBarcodeCharacter('N', 1024, new byte[] { 2, 6, 0, 3 });
            managerCount['O'] = new PostalBarcodeCharacter('O', 1281, new byte[] { 3, 0, 2, 6 });
            managerCount['P'] = new PostalBarcodeCharacter('P', 1282, new byte[] { 3, 6, 3, 6 });
            managerCount['Q'] = new PostalBarcodeCharacter('Q', 1283, new byte[] { 3, 6, 2, 0 });
            managerCount['R'] = new PostalBarcodeCharacter('R', 1284, new byte[] { 2, 0, 3, 6 });
            managerCount['S'] = new PostalBarcodeCharacter('S', 1285, new byte[] { 2, 0, 2, 0 });
            managerCount['T'] = new PostalBarcodeCharacter('T', 1280, new byte[] { 2, 6, 3, 0 });
            managerCount['U'] = new PostalBarcodeCharacter('U', 1, new byte[] { 3, 3, 6, 6 });
            managerCount['V'] = new PostalBarcodeCharacter('V', 2, new byte[] { 3, 2, 0, 6 });
            managerCount['W'] = new PostalBarcodeCharacter('W', 3, new byte[] { 3, 2, 6, 0 });
            managerCount['X'] = new PostalBarcodeCharacter('X', 4, new byte[] { 2, 3, 0, 6 });
            managerCount['Y'] = new PostalBarcodeCharacter('Y', 5, new byte[] { 2, 3, 6, 0 });
            managerCount['Z'] = new PostalBarcodeCharacter('Z', 0, new byte[] { 2, 2, 0, 0 });

            // The start and stop entries carry Value 0 and a one-entry pattern; their keys must
            // match startSymbol and stopSymbol above.
            managerCount['('] = new PostalBarcodeCharacter('(', 0, new byte[] { 3 });
            managerCount[')'] = new PostalBarcodeCharacter(')', 0, new byte[] { 2 });
        }

        /// <summary>
        /// Get checksum symbols to render.
        /// </summary>
        /// <returns>Checksum symbols if any, otherwise null.</returns>
        protected internal override char[] GetCheckSumSymbols()
        {
            if (this.enableCheckSum)
            {
                char[] symbols = new char[1];

                int checkSum1 = 0;
                int checkSum2 = 0;

                for (int i = 0; i < data.Length; i++)
                {
                    // The cast throws if the table entry is not a PostalBarcodeCharacter; all entries set
                    // in Initialize are.
                    var emulator = (PostalBarcodeCharacter)managerCount[data[i]];
                    // The high byte of Value is the row and the low byte is the column; both sums
                    // grow with data length and are reduced only after the loop.
                    checkSum1 += emulator.Value >> 8;
                    checkSum2 += emulator.Value & 255;
                }

                checkSum1 %= 6;
                checkSum2 %= 6;

                // For "A1", 'A' is 517 (row 2, column 5) and '1' is 258 (row 1, column 2); the
                // sums 3 and 7 reduce to 3 and 1, and [3][1] is 'C'.
                symbols[0] = this.generatorInstance[checkSum1][checkSum2];

                return symbols;
            }
            // With the checksum turned off, no check character is produced.
            return null;
        }
    }
}
