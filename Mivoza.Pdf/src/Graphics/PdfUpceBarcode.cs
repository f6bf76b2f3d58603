using Mivoza.Pdf.NetStandard;
using System.Text;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents Universal Product Code (UPC-E) barcode.
    /// </summary>
    public class PdfUpceBarcode : PdfEanBarcode
    {
        #region Fields

        /// <summary>
        /// Twenty six-entry parity rows, indexed by the check digit (0 to 9) plus 10 when the
        /// number system digit is 1.
        /// </summary>
        private byte[][] parityPatterns;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUpceBarcode"/> class.
        /// </summary>
        public PdfUpceBarcode()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUpceBarcode"/> class with the specified data to encode.
        /// </summary>
        /// <param name="data">The data to encode using Universal Product Code (UPC-E).</param>
        public PdfUpceBarcode(string data)
            :
            base(data)
        {

        }

        #endregion
        #region Override methods

        /// <summary>
        /// Performs additional custom actions when the Barcode object creates.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // UPC-E does not include check digit.
            separateCheckDigit = true;
            splitData = false;
            // Input is seven digits: the number system digit followed by the six UPC-E digits; the
            // check digit is computed, never supplied.
            requiredLength = new int[] { 7 };

            // An entry of 16 shifts a digit into the second symbol range of the character table;
            // an entry of 0 leaves it in the first.
            parityPatterns = new byte[20][];
            parityPatterns[0] = new byte[6] { 16, 16, 16, 0, 0, 0 };
            parityPatterns[1] = new byte[6] { 16, 16, 0, 16, 0, 0 };
            parityPatterns[2] = new byte[6] { 16, 16, 0, 0, 16, 0 };
            parityPatterns[3] = new byte[6] { 16, 16, 0, 0, 0, 16 };
            parityPatterns[4] = new byte[6] { 16, 0, 16, 16, 0, 0 };
            parityPatterns[5] = new byte[6] { 16, 0, 0, 16, 16, 0 };
            parityPatterns[6] = new byte[6] { 16, 0, 0, 0, 16, 16 };
            parityPatterns[7] = new byte[6] { 16, 0, 16, 0, 16, 0 };
            parityPatterns[8] = new byte[6] { 16, 0, 16, 0, 0, 16 };
            parityPatterns[9] = new byte[6] { 16, 0, 0, 16, 0, 16 };
            parityPatterns[10] = new byte[6] { 0, 0, 0, 16, 16, 16 };
            parityPatterns[11] = new byte[6] { 0, 0, 16, 0, 16, 16 };
            parityPatterns[12] = new byte[6] { 0, 0, 16, 16, 0, 16 };
            parityPatterns[13] = new byte[6] { 0, 0, 16, 16, 16, 0 };
            parityPatterns[14] = new byte[6] { 0, 16, 0, 0, 16, 16 };
            parityPatterns[15] = new byte[6] { 0, 16, 16, 0, 0, 16 };
            parityPatterns[16] = new byte[6] { 0, 16, 16, 16, 0, 0 };
            parityPatterns[17] = new byte[6] { 0, 16, 0, 16, 0, 16 };
            parityPatterns[18] = new byte[6] { 0, 16, 0, 16, 16, 0 };
            parityPatterns[19] = new byte[6] { 0, 16, 16, 0, 16, 0 };

            // Registers the extra symbol with its own pattern, separate from the inherited digit
            // symbols.
            managerCount['ÿ'] = new BarcodeCharacter('ÿ', 0, new byte[] { 0, 1, 1, 1, 1, 1, 1 });
        }

        /// <summary>
        /// Gets the barcode's text.
        /// </summary>
        /// <returns>Returns the barcode's text.</returns>
        protected override string GetBarcodeText()
        {
            // The check digit is computed on the expanded UPC-A form, because UPC-E carries it
            // only implicitly in the parity of its six digits.
            string upcaData = ExpandToUpcA(data);
            string checkSum = new string(GetCheckSumSymbols(upcaData));
            // The shown text is the seven input digits followed by the check digit, so it is eight
            // characters long.
            return data + checkSum;
        }

        /// <summary>
        /// Gets the barcode's symbols.
        /// </summary>
        /// <returns>Returns the barcode's symbols.</returns>
        protected override string GetBarcodeSymbols()
        {
            string startText = startSymbol != '\0' && showStartStopCharacters
                ? new string(startSymbol, 1)
                : "";

            string stopText = stopSymbol != '\0' && showStartStopCharacters
                ? new string(stopSymbol, 1)
                : "";

            // UPC-E does not include check digit.
            return startText + GetDataToEncode(data.Substring(1)) + stopText;
        }

        /// <summary>
        /// Computes and returns actual data to encode.
        /// </summary>
        /// <param name="originalData">The data to transform.</param>
        /// <returns>Returns actual data to encode.</returns>
        protected override string GetDataToEncode(string originalData)
        {
            StringBuilder StringBuilder = new StringBuilder();

            string upcaData = ExpandToUpcA(data);
            // Takes the single check digit as a number, for example '7' gives 7.
            int checkSum = GetCheckSumSymbols(upcaData)[0] - '0';

            // Number system 1 selects the second half of the table, so check digit 7 with leading
            // '1' uses row 17.
            checkSum = data[0] == '0' ? checkSum : checkSum + 10;

            byte[] parity = parityPatterns[checkSum];

            // Each of the six digits is offset by 0 or 16 per the parity row; originalData must
            // not exceed six characters or parity[i] runs past the row.
            for (int i = 0; i < originalData.Length; i++)
            {
                int value = originalData[i] - '0';
                StringBuilder.Append((char)(value + parity[i]));
            }

            return StringBuilder.ToString();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Expands seven-character UPC-E input (number system digit plus six digits) to eleven
        /// UPC-A digits without the check digit; the last digit selects the expansion rule.
        /// </summary>
        private string ExpandToUpcA(string upceData)
        {
            string middle = "";
            if (upceData[6] == '0' || upceData[6] == '1' || upceData[6] == '2')
            {
                // Last digit 0 to 2: for "0123450" the result is "0" + "12" + "0" + "0000" + "345"
                // = "01200000345".
                middle = upceData.Substring(1, 2) + upceData.Substring(6, 1) + "0000" + upceData.Substring(3, 3);
            }

            if (upceData[6] == '3')
            {
                // Last digit 3: three leading digits, five zeros, then two digits.
                middle = upceData.Substring(1, 3) + "00000" + upceData.Substring(4, 2);
            }

            if (upceData[6] == '4')
            {
                middle = upceData.Substring(1, 4) + "00000" + upceData.Substring(5, 1);
            }

            if (upceData[6] == '5' || upceData[6] == '6' || upceData[6] == '7' || upceData[6] == '8' || upceData[6] == '9')
            {
                // Last digit 5 to 9: five digits, four zeros, then the last digit itself.
                middle = upceData.Substring(1, 5) + "0000" + upceData.Substring(6, 1);
            }

            // Any input of seven characters yields an eleven-digit result; a non-digit last
            // character leaves only the leading digit.
            return upceData.Substring(0, 1) + middle;
        }

        #endregion

        /// <summary>
        /// Performs validation of the specified data.
        /// </summary>
        /// <param name="rawData">The data to validate.</param>
        /// <returns>Returns true if the data is valid; otherwise false.</returns>
        protected internal override bool ValidateData(string rawData)
        {
            bool result = base.ValidateData(rawData);

            // UPC-E allows only number system 0 or 1, matching the two halves of the parity table;
            // checked only after base validation so rawData[0] exists.
            if (result && rawData[0] != '0' && rawData[0] != '1')
            {
                result = false;
            }

            return result;
        }
    }
}
