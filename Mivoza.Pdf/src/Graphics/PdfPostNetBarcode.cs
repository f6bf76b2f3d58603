/*
 * Sets up a postal barcode over digit strings of length 5, 9 or 11. Initialize fills the per-digit
 * pattern table and uses '*' as both the start and the stop symbol. GetCheckSumSymbols adds one
 * check digit that brings the digit sum up to a multiple of ten.
 */
namespace Mivoza.Pdf.Graphics
{
	using Mivoza.Pdf.NetStandard;

	/// <summary>
	/// Represents USPS POSTNET barcode symbology.
	/// </summary>
	public class PdfPostNetBarcode : PdfPostalBarcode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfPostNetBarcode"/> class.
		/// </summary>
		public PdfPostNetBarcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfPostNetBarcode"/> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfPostNetBarcode(string data)
            : base(data)
        {
        }

        /// <summary>
        /// Initializes barcode fields.
        /// </summary>
        protected override void Initialize()
        {
            // The base setup runs first, so every value assigned below replaces whatever the base
            // put there.
            base.Initialize();

            // One symbol serves as both start and stop; its single-entry pattern is registered at
            // the end of this method.
            this.startSymbol = this.stopSymbol = (char)42;
            this.enableCheckSum = true;

            this.allowedSymbols = "0123456789";
            this.requiredLength = new int[] { 5, 9, 11 };

            // Each digit maps to a five-entry pattern with exactly two entries of 2; the second
            // argument is the digit's own value.
            managerCount['0'] = new PostalBarcodeCharacter('0', 0, new byte[] { 2, 2, 1, 1, 1 });
            managerCount['1'] = new PostalBarcodeCharacter('1', 1, new byte[] { 1, 1, 1, 2, 2 });
            managerCount['2'] = new PostalBarcodeCharacter('2', 2, new byte[] { 1, 1, 2, 1, 2 });
            managerCount['3'] = new PostalBarcodeCharacter('3', 3, new byte[] { 1, 1, 2, 2, 1 });
            managerCount['4'] = new PostalBarcodeCharacter('4', 4, new byte[] { 1, 2, 1, 1, 2 });
            managerCount['5'] = new PostalBarcodeCharacter('5', 5, new byte[] { 1, 2, 1, 2, 1 });
            managerCount['6'] = new PostalBarcodeCharacter('6', 6, new byte[] { 1, 2, 2, 1, 1 });
            managerCount['7'] = new PostalBarcodeCharacter('7', 7, new byte[] { 2, 1, 1, 1, 2 });
            managerCount['8'] = new PostalBarcodeCharacter('8', 8, new byte[] { 2, 1, 1, 2, 1 });
            managerCount['9'] = new PostalBarcodeCharacter('9', 9, new byte[] { 2, 1, 2, 1, 1 }); ;

            managerCount[(char)42] = new PostalBarcodeCharacter((char)42, 0, new byte[] { 2 });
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

                int checkSum = 0;
                // The digits are summed without weights, so the loop direction does not change the
                // result; each character is taken as a digit '0' to '9'.
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    int value = data[i] - 48;
                    checkSum += value;
                }

                // The two branches compute (10 - sum % 10) % 10: for "12345" the sum is 15,
                // remainder 5, giving '5'; for "55" the sum is 10, giving '0' rather than the ':'
                // that 48 + 10 would produce.
                if (checkSum % 10 == 0)
                {
                    symbols[0] = (char)48;
                }
                else
                {
                    symbols[0] = (char)(48 + (10 - (checkSum % 10)));
                }

                return symbols;
            }
            // With the checksum turned off, no check digit is produced.
            return null;
        }
    }
}
