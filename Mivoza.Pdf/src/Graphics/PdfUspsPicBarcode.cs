namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents USPS PIC barcode.
    /// </summary>
    public class PdfUspsPicBarcode : PdfCode128CBarcode
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUspsPicBarcode"/> class.
        /// </summary>
        public PdfUspsPicBarcode()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUspsPicBarcode"/> class with the specified data to encode.
        /// </summary>
        /// <param name="data">The data to encode using USPS PIC barcode.</param>
        public PdfUspsPicBarcode(string data)
            :
            base(data)
        {

        }

        #endregion
        #region Methods

        /// <summary>
        /// Performs additional custom actions when the Barcode object creates.
        /// </summary>
        protected override void Initialize()
        {
            // Base Code 128C setup runs first; the settings below override its symbol set, lengths
            // and check-sum flags.
            base.Initialize();

            allowedSymbols = "0123456789";
            // Input is either 21 digits, or 29 digits when prefixed with "420" and a five-digit
            // ZIP.
            requiredLength = new int[] { 21, 29 };
            showCheckSum = true;
            enableCheckSum = true;
        }

        /// <summary>
        /// Gets the input data used to compute check sum symbol.
        /// </summary>
        /// <returns>Returns the input data.</returns>
        internal protected override string GetDataForChecksum()
        {
            string checksumData = data;
            if (checksumData.StartsWith("420"))
            {
                // A "420" routing prefix plus five ZIP digits, eight characters in all, is
                // excluded from the check digit.
                checksumData = checksumData.Substring(8);
            }

            int oddSum = 0;
            int evenSum = 0;

            for (int i = 0; i < checksumData.Length; i++)
            {
                if (i % 2 == 0)
                {
                    // Positions 0, 2, 4 are weighted by 3, the others by 1: for "12" the sum is
                    // 3*1 + 2 = 5, giving check digit 5.
                    evenSum += 3 * (checksumData[i] - '0');
                }
                else
                {
                    oddSum += checksumData[i] - '0';
                }
            }

            int checkDigit = (oddSum + evenSum) % 10;

            // The outer modulo turns a remainder of 0 into check digit 0 rather than 10.
            checkDigit = (10 - checkDigit) % 10;

            // Returns the full data with its check digit appended, not just the digits that were
            // summed.
            return data + ((char)(checkDigit + '0')).ToString();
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

            // Character 0xF0 is placed right after the start symbol, before the digits.
            string functionCode = new string('\u00f0', 1);

            char[] checkSum = GetCheckSumSymbols();
            string dataForChecksum = GetDataForChecksum();

            string symbols = startText + functionCode + GetDataToEncode(dataForChecksum) + checkSum[0] + stopText;
            return symbols;
        }

        /// <summary>
        /// Gets string representation of text displayed below barcode.
        /// </summary>
        /// <returns>Returns string representation of text displayed below barcode.</returns>
        protected override string GetBarcodeText()
        {
            string input = GetDataForChecksum();

            // 22-character data, or data starting with "91", prints in groups of four; otherwise
            // 30-character data prints as 3, 5, then groups of four, and the final Substring(28)
            // keeps the last two digits.
            if (input.StartsWith("91") || input.Length == 22)
                return (input.Substring(0, 4) + " " + input.Substring(4, 4) + " " + input.Substring(8, 4)
                + " " + input.Substring(12, 4) + " " + input.Substring(16, 4) + " " + input.Substring(20));
            else
                return (input.Substring(0, 3) + " " + input.Substring(3, 5) + " " + input.Substring(8, 4)
                     + " " + input.Substring(12, 4) + " " + input.Substring(16, 4) + " " + input.Substring(20, 4) + " " + input.Substring(24, 4) + " " + input.Substring(28));
        }

        #endregion
    }
}
