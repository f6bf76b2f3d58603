namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents SCC-14 barcode symbology.
	/// </summary>
	public class PdfScc14Barcode : PdfCode128CBarcode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfScc14Barcode"/> class.
		/// </summary>
		public PdfScc14Barcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfScc14Barcode"/> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfScc14Barcode(string data)
            : base(data)
        {
        }

        /// <summary>
        /// Initializes barcode fields.
        /// </summary>
        protected override void Initialize()
		{
			// The base sets the Code 128 C tables, and this method then limits input to thirteen
			// digits.
			base.Initialize();
			this.allowedSymbols = "0123456789";
			this.requiredLength = new int[] { 13 };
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
				// Weights go 3, 1, 3 from the rightmost digit.
				for (int i = data.Length - 1; i >= 0; i--)
				{
					int weight = weightIsThree ? 3 : 1;
					int value = data[i] - 48;
					checkSum += value * weight;

					weightIsThree = !weightIsThree;
				}

				// Pads the weighted sum to a multiple of ten. Example: sum 57 gives '3'.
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

            // The text shows the application identifier 01 in parentheses; the bars carry it
            // without them.
            return "(01)" + data + checkSum;
		}

		/// <summary>
		/// Gets barcode symbols.
		/// </summary>
		/// <returns>Barcode symbols.</returns>
		protected override string GetBarcodeSymbols()
		{
			string startStartSymbol = this.startSymbol == (char)0 || !this.showStartStopCharacters ? "" : new string(this.startSymbol, 1);

			string stopStartSymbol = this.stopSymbol == (char)0 || !this.showStartStopCharacters ? "" : new string(this.stopSymbol, 1);

            // 0xF0 is the character this library uses for FNC1 in Code 128; it must come first,
            // before the identifier.
            string fnc1 = new string((char)0xF0, 1);

            // Indexes the result directly, so clearing enableCheckSum makes this throw on the null
            // result.
            string checkSum = new string(GetCheckSumSymbols()[0], 1);

            return startStartSymbol + fnc1 + "01" + data + checkSum + stopStartSymbol;
		}
	}
}
