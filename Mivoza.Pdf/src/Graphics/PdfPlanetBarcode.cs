namespace Mivoza.Pdf.Graphics
{
	using Mivoza.Pdf.NetStandard;

	/// <summary>
	/// Represents USPS PLANET barcode symbology.
	/// </summary>
	public class PdfPlanetBarcode : PdfPostalBarcode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfPlanetBarcode"/> class.
		/// </summary>
		public PdfPlanetBarcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfPlanetBarcode"/> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfPlanetBarcode(string data)
            : base(data)
        {
        }

        /// <summary>
        /// Initializes barcode fields.
        /// </summary>
        protected override void Initialize()
		{
			base.Initialize();

			// Character 42 marks both ends; its one element pattern is a single full bar.
			this.startSymbol = this.stopSymbol = (char)42;
			this.enableCheckSum = true;

			this.allowedSymbols = "0123456789";
			// Only twelve or fourteen digits are accepted before the check digit is added.
			this.requiredLength = new int[] { 12, 14 };


			// Five bars per digit: 2 is a full bar and 1 a half bar, with two half bars per digit.
			managerCount['0'] = new PostalBarcodeCharacter('0', 0, new byte[] { 1, 1, 2, 2, 2 });
			managerCount['1'] = new PostalBarcodeCharacter('1', 1, new byte[] { 2, 2, 2, 1, 1 });
			managerCount['2'] = new PostalBarcodeCharacter('2', 2, new byte[] { 2, 2, 1, 2, 1 });
			managerCount['3'] = new PostalBarcodeCharacter('3', 3, new byte[] { 2, 2, 1, 1, 2 });
			managerCount['4'] = new PostalBarcodeCharacter('4', 4, new byte[] { 2, 1, 2, 2, 1 });
			managerCount['5'] = new PostalBarcodeCharacter('5', 5, new byte[] { 2, 1, 2, 1, 2 });
			managerCount['6'] = new PostalBarcodeCharacter('6', 6, new byte[] { 2, 1, 1, 2, 2 });
			managerCount['7'] = new PostalBarcodeCharacter('7', 7, new byte[] { 1, 2, 2, 2, 1 });
			managerCount['8'] = new PostalBarcodeCharacter('8', 8, new byte[] { 1, 2, 2, 1, 2 });
			managerCount['9'] = new PostalBarcodeCharacter('9', 9, new byte[] { 1, 2, 1, 2, 2 });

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
				// Plain digit sum with no weights; the direction of the loop does not change it.
				for (int i = data.Length - 1; i >= 0; i--)
				{
					int value = data[i] - 48;
					checkSum += value;
				}

				// The digit is what brings the sum up to a multiple of ten. Example: sum 37 gives
				// '3'.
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
			return null;
		}
	}
}
