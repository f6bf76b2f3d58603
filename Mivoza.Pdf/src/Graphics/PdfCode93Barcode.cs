/*
 * Defines a Code 93 barcode. Initialize sets the start and stop symbols and the 43 characters the
 * data may use. It also turns the checksum on and fills managerCount with one entry for each
 * symbol, each entry holding a number and a byte array. GetCheckSumSymbols reads the Value of
 * those entries to build two check characters. The first (C) weights the encoded data, and the
 * second (K) weights that data with C appended, so the passes must run in this order and
 * managerCount must be filled first.
 */
namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents code93 barcode.
    /// </summary>
    public class PdfCode93Barcode : Pdf1DBarcode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCode93Barcode"/> class.
        /// </summary>
        public PdfCode93Barcode()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCode93Barcode"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public PdfCode93Barcode(string data): this()
        {
            // Runs after the parameterless constructor body, so the data is stored only after that
            // constructor has finished.
            Data = data;
        }

        /// <summary>
        /// Initializes the specified barcode.
        /// </summary>
        protected override void Initialize()
        {
            #region properties

            // The start and stop characters both have entries at the end of managerCount, but
            // neither is in allowedSymbols.
            startSymbol = '*';
            stopSymbol = 'ÿ';
            allowedSymbols = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
            // With this true, GetCheckSumSymbols builds its two-character array instead of
            // returning null.
            enableCheckSum = true;
            intercharacterGapSize = 0;

            #endregion
            #region managerCount
            // The numbers given here run 0–9 for digits, 10–35 for 'A' through 'Z' and 36–42 for
            // '-', '.', ' ', '$', '/', '+' and '%'. The checksum loops multiply these values by
            // position weights.
            managerCount['0'] = new NetStandard.BarcodeCharacter('0', 0, new byte[] { 1, 3, 1, 1, 1, 2 });
            managerCount['1'] = new NetStandard.BarcodeCharacter('1', 1, new byte[] { 1, 1, 1, 2, 1, 3 });
            managerCount['2'] = new NetStandard.BarcodeCharacter('2', 2, new byte[] { 1, 1, 1, 3, 1, 2 });
            managerCount['3'] = new NetStandard.BarcodeCharacter('3', 3, new byte[] { 1, 1, 1, 4, 1, 1 });
            managerCount['4'] = new NetStandard.BarcodeCharacter('4', 4, new byte[] { 1, 2, 1, 1, 1, 3 });
            managerCount['5'] = new NetStandard.BarcodeCharacter('5', 5, new byte[] { 1, 2, 1, 2, 1, 2 });
            managerCount['6'] = new NetStandard.BarcodeCharacter('6', 6, new byte[] { 1, 2, 1, 3, 1, 1 });
            managerCount['7'] = new NetStandard.BarcodeCharacter('7', 7, new byte[] { 1, 1, 1, 1, 1, 4 });
            managerCount['8'] = new NetStandard.BarcodeCharacter('8', 8, new byte[] { 1, 3, 1, 2, 1, 1 });
            managerCount['9'] = new NetStandard.BarcodeCharacter('9', 9, new byte[] { 1, 4, 1, 1, 1, 1 });
            managerCount['A'] = new NetStandard.BarcodeCharacter('A', 10, new byte[] { 2, 1, 1, 1, 1, 3 });
            managerCount['B'] = new NetStandard.BarcodeCharacter('B', 11, new byte[] { 2, 1, 1, 2, 1, 2 });
            managerCount['C'] = new NetStandard.BarcodeCharacter('C', 12, new byte[] { 2, 1, 1, 3, 1, 1 });
            managerCount['D'] = new NetStandard.BarcodeCharacter('D', 13, new byte[] { 2, 2, 1, 1, 1, 2 });
            managerCount['E'] = new NetStandard.BarcodeCharacter('E', 14, new byte[] { 2, 2, 1, 2, 1, 1 });
            managerCount['F'] = new NetStandard.BarcodeCharacter('F', 15, new byte[] { 2, 3, 1, 1, 1, 1 });
            managerCount['G'] = new NetStandard.BarcodeCharacter('G', 16, new byte[] { 1, 1, 2, 1, 1, 3 });
            managerCount['H'] = new NetStandard.BarcodeCharacter('H', 17, new byte[] { 1, 1, 2, 2, 1, 2 });
            managerCount['I'] = new NetStandard.BarcodeCharacter('I', 18, new byte[] { 1, 1, 2, 3, 1, 1 });
            managerCount['J'] = new NetStandard.BarcodeCharacter('J', 19, new byte[] { 1, 2, 2, 1, 1, 2 });
            managerCount['K'] = new NetStandard.BarcodeCharacter('K', 20, new byte[] { 1, 3, 2, 1, 1, 1 });
            managerCount['L'] = new NetStandard.BarcodeCharacter('L', 21, new byte[] { 1, 1, 1, 1, 2, 3 });
            managerCount['M'] = new NetStandard.BarcodeCharacter('M', 22, new byte[] { 1, 1, 1, 2, 2, 2 });
            managerCount['N'] = new NetStandard.BarcodeCharacter('N', 23, new byte[] { 1, 1, 1, 3, 2, 1 });
            managerCount['O'] = new NetStandard.BarcodeCharacter('O', 24, new byte[] { 1, 2, 1, 1, 2, 2 });
            managerCount['P'] = new NetStandard.BarcodeCharacter('P', 25, new byte[] { 1, 3, 1, 1, 2, 1 });
            managerCount['Q'] = new NetStandard.BarcodeCharacter('Q', 26, new byte[] { 2, 1, 2, 1, 1, 2 });
            managerCount['R'] = new NetStandard.BarcodeCharacter('R', 27, new byte[] { 2, 1, 2, 2, 1, 1 });
            managerCount['S'] = new NetStandard.BarcodeCharacter('S', 28, new byte[] { 2, 1, 1, 1, 2, 2 });
            managerCount['T'] = new NetStandard.BarcodeCharacter('T', 29, new byte[] { 2, 1, 1, 2, 2, 1 });
            managerCount['U'] = new NetStandard.BarcodeCharacter('U', 30, new byte[] { 2, 2, 1, 1, 2, 1 });
            managerCount['V'] = new NetStandard.BarcodeCharacter('V', 31, new byte[] { 2, 2, 2, 1, 1, 1 });
            managerCount['W'] = new NetStandard.BarcodeCharacter('W', 32, new byte[] { 1, 1, 2, 1, 2, 2 });
            managerCount['X'] = new NetStandard.BarcodeCharacter('X', 33, new byte[] { 1, 1, 2, 2, 2, 1 });
            managerCount['Y'] = new NetStandard.BarcodeCharacter('Y', 34, new byte[] { 1, 2, 2, 1, 2, 1 });
            managerCount['Z'] = new NetStandard.BarcodeCharacter('Z', 35, new byte[] { 1, 2, 3, 1, 1, 1 });
            managerCount['-'] = new NetStandard.BarcodeCharacter('-', 36, new byte[] { 1, 2, 1, 1, 3, 1 });
            managerCount['.'] = new NetStandard.BarcodeCharacter('.', 37, new byte[] { 3, 1, 1, 1, 1, 2 });
            managerCount[' '] = new NetStandard.BarcodeCharacter(' ', 38, new byte[] { 3, 1, 1, 2, 1, 1 });
            managerCount['$'] = new NetStandard.BarcodeCharacter('$', 39, new byte[] { 3, 2, 1, 1, 1, 1 });
            managerCount['/'] = new NetStandard.BarcodeCharacter('/', 40, new byte[] { 1, 1, 2, 1, 3, 1 });
            managerCount['+'] = new NetStandard.BarcodeCharacter('+', 41, new byte[] { 1, 1, 3, 1, 2, 1 });
            managerCount['%'] = new NetStandard.BarcodeCharacter('%', 42, new byte[] { 2, 1, 1, 1, 3, 1 });
            // The start and stop entries both carry 0. The stop entry's array has seven elements,
            // while every other entry's array has six.
            managerCount['*'] = new NetStandard.BarcodeCharacter('*', 0, new byte[] { 1, 1, 1, 1, 4, 1 });
            managerCount['ÿ'] = new NetStandard.BarcodeCharacter('ÿ', 0, new byte[] { 1, 1, 1, 1, 4, 1, 1 });
            // These four are not in allowedSymbols. With values 43–46, they complete the range
            // 0–46 that total % 47 can produce.
            managerCount['û'] = new NetStandard.BarcodeCharacter('û', 43, new byte[] { 1, 2, 1, 2, 2, 1 });
            managerCount['ü'] = new NetStandard.BarcodeCharacter('ü', 44, new byte[] { 3, 1, 2, 1, 1, 1 });
            managerCount['ý'] = new NetStandard.BarcodeCharacter('ý', 45, new byte[] { 3, 1, 1, 1, 2, 1 });
            managerCount['þ'] = new NetStandard.BarcodeCharacter('þ', 46, new byte[] { 1, 2, 2, 2, 1, 1 });
            #endregion
        }

        /// <summary>
        /// Gets the check sum symbols.
        /// </summary>
        /// <returns></returns>
        protected internal override char[] GetCheckSumSymbols()
        {
            // When the checksum is disabled, the method returns null rather than an empty array.
            if (enableCheckSum)
            {
                // Slot 0 holds C and slot 1 holds K. A slot stays '\0' if the symbol lookup
                // returns 0.
                char[] resultChars = new char[2];
                int total = 0;
                // The weights apply to the string after GetDataToEncode, not to the raw data.
                string codedData = GetDataToEncode(data);
                int length = codedData.Length;

                // c checksum
                for (int index = 0; index < length; index++)
                {
                    // Weights count up from 1 at the rightmost character and wrap after 20. For a
                    // 3-character string, index 0 gets 3 and index 2 gets 1. For 21 characters,
                    // index 0 gets 21 % 20 = 1, and a remainder of 0 is turned into 20 below.
                    int position = (length - index) % 20;

                    if (position == 0)
                    {
                        position = 20;
                    }

                    var aspect = managerCount[codedData[index]];
                    if (aspect != null)
                    {
                        total += aspect.Value * position;
                    }
                }

                // Reduces the sum to 0–46. For the encoded string "AB", the weights are 2 and 1,
                // giving 10*2 + 11*1 = 31, so 31 is handed to GetSymbolByValue.
                total %= 47;

                char cSymbol = GetSymbolByValue(total);

                if (cSymbol != 0)
                {
                    resultChars[0] = cSymbol;
                    // Appending C here makes the K pass weigh the first check character as well as
                    // the data.
                    codedData = codedData + cSymbol;
                }


                total = 0;
                length = codedData.Length;
                // k checksum
                for (int index = 0; index < length; index++)
                {
                    // Same scheme as the C pass, but the weights wrap after 15, and the string is
                    // one character longer.
                    int position = (length - index) % 15;

                    if (position == 0)
                    {
                        position = 15;
                    }

                    var aspect = managerCount[codedData[index]];
                    if (aspect != null)
                    {
                        total += aspect.Value * position;
                    }
                }

                // Continuing the "AB" example with a C symbol valued 31, the weights 3, 2 and 1
                // give 10*3 + 11*2 + 31*1 = 83, and 83 % 47 = 36.
                total %= 47;

                char kSymbol = GetSymbolByValue(total);

                if (kSymbol != 0)
                {
                    resultChars[1] = kSymbol;
                }

                return resultChars;
            }
            else
            {
                return null;
            }
        }
    }
}
