namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents SSCC-18 barcode symbology.
	/// </summary>
	public class PdfSscc18Barcode : PdfCode128CBarcode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfSscc18Barcode"/> class.
		/// </summary>
		public PdfSscc18Barcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfSscc18Barcode"/> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfSscc18Barcode(string data)
			: base(data)
		{
		}

		/// <summary>
		/// Initializes barcode fields.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
			this.allowedSymbols = "0123456789";
			// Seventeen digits are accepted, and the check digit makes eighteen.
			this.requiredLength = new int[] { 17 };
			this.showCheckSum = true;

			this.enableCheckSum = true;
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

				bool weightIsThree = true;// last digit is multiplied by 3
				// Weights go 3, 1, 3 starting with the rightmost digit.
				for (int i = data.Length - 1; i >= 0; i--)
				{
					int weight = weightIsThree ? 3 : 1;
					int value = data[i] - 48;
					checkSum += value * weight;

					weightIsThree = !weightIsThree;
				}

				// Pads the weighted sum up to the next multiple of ten.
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

		/// <summary>
		/// Gets barcode text.
		/// </summary>
		/// <returns>Barcode text.</returns>
		protected override string GetBarcodeText()
		{
			string checkSum = "";

            if (showCheckSum)
            {
                char[] checkSumChars = GetCheckSumSymbols();
                if (checkSumChars != null)
                {
                    checkSum = new string(checkSumChars[0], 1);
                }
            }

            // The application identifier 00 is shown in parentheses before the data.
            return "(00)" + data + checkSum;
		}

		/// <summary>
		/// Gets barcode symbols.
		/// </summary>
		/// <returns>Barcode symbols.</returns>
		protected override string GetBarcodeSymbols()
		{
			string startStartSymbol = this.startSymbol == (char)0 || !this.showStartStopCharacters ? "" : new string(this.startSymbol, 1);

			string stopStartSymbol = this.stopSymbol == (char)0 || !this.showStartStopCharacters ? "" : new string(this.stopSymbol, 1);

            // Character used here as FNC1, placed before the identifier.
            string fnc1 = new string((char)0xF0, 1);

            // With enableCheckSum cleared, GetCheckSumSymbols returns null and this indexing
            // throws.
            string checkSum = new string(GetCheckSumSymbols()[0], 1);

            return startStartSymbol + fnc1 + "00" + data + checkSum + stopStartSymbol;
		}
	}
}
