namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents UPC-A barcode symbology.
	/// </summary>
	public class PdfUpcaBarcode : PdfEanBarcode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfUpcaBarcode"/> class.
		/// </summary>
		public PdfUpcaBarcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfUpcaBarcode"/> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfUpcaBarcode(string data)
			: base(data)
		{
		}

		/// <summary>
		/// Initializes barcode fields.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
			// Eleven data digits plus the check digit are encoded.
			this.separateCheckDigit = true;
			this.splitData = true;
			this.requiredLength = new int[] { 11 };
			this.groupEncodeCount = 6;
			this.groupDisplayCount = 5;
		}

		/// <summary>
		/// Gets barcode text.
		/// </summary>
		/// <returns>Barcode text.</returns>
		protected override string GetBarcodeText()
		{
			char[] checkSumChars = null;

			string checkSum = "";

			if (this.enableCheckSum)
			{
				checkSumChars = this.GetCheckSumSymbols();
				// The check digit is appended only when enableCheckSum is set.
				checkSum += checkSumChars[0];
			}

			return this.data + checkSum;
		}

		/// <summary>
		/// Gets barcode symbols.
		/// </summary>
		/// <returns>Barcode symbols.</returns>
		protected override string GetBarcodeSymbols()
		{
			string startStartSymbol = this.startSymbol == (char)0 || !this.showStartStopCharacters ? "" : new string(this.startSymbol, 1);

			string stopStartSymbol = this.stopSymbol == (char)0 || !this.showStartStopCharacters ? "" : new string(this.stopSymbol, 1);

			// Padding with a leading '0' reuses the thirteen digit EAN encoding; the check digit
			// is always encoded in the bars, whatever the displayed text shows.
			return startStartSymbol + this.GetDataToEncode("0" + this.data + this.GetCheckSumSymbols()[0]) + stopStartSymbol;
		}
	}
}
