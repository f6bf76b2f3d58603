namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents Pzn barcode symbology.
	/// </summary>
	public class PdfPznBarcode : PdfCode39Barcode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfPznBarcode"/> class.
		/// </summary>
		public PdfPznBarcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfPznBarcode"/> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfPznBarcode(string data)
		{
			// This constructor does not chain to the base data constructor; it sets data through
			// the Data property.
			this.Data = data;
		}

		/// <summary>
		/// Initializes barcode fields.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			this.allowedSymbols = "0123456789";
			// Six digits are accepted; the check digit is computed and appended.
			this.requiredLength = new int[] { 6 };

			this.showCheckSum = true;
		}

		/// <summary>
		/// Get checksum symbols to render.
		/// </summary>
		/// <returns>Checksum symbols if any, otherwise null.</returns>
		protected internal override char[] GetCheckSumSymbols()
		{
			int checkSum = 0;

			int coefficient = 2;

			// The check digit is computed over the encoded form, so overrides of GetDataToEncode
			// change the result.
			string dataToEncode = this.GetDataToEncode(this.data);

			for (int i = 0; i < dataToEncode.Length; i++)
			{
				var clientManager = managerCount[dataToEncode[i]];
				// Weights start at 2 and rise by one for each character.
				checkSum += clientManager.Value * coefficient;
				coefficient++;
			}

			checkSum %= 11;
			// A remainder of 10 has no single digit, so no check character is returned.
			if (checkSum != 10)
			{
				char checkchar = this.GetSymbolByValue(checkSum);
				if (checkchar != 0)
				{
					return new char[] { checkchar };
				}
			}

			return null;
		}

		/// <summary>
		/// Gets barcode symbols.
		/// </summary>
		/// <returns>Barcode symbols.</returns>
		protected override string GetBarcodeSymbols()
		{
			// Inserts the hyphen after the first symbol, presumed the start character, so it is
			// encoded right before the data.
			return base.GetBarcodeSymbols().Insert(1, "-");
		}

		/// <summary>
		/// Gets barcode text.
		/// </summary>
		/// <returns>Barcode text.</returns>
		protected override string GetBarcodeText()
		{
			char checkSum = (char)0;

			if (this.showCheckSum)
			{
				char[] checkSumChars = this.GetCheckSumSymbols();
				if (checkSumChars != null)
				{
					checkSum = checkSumChars[0];
				}
			}

			// Shown as "PZN-" and the data, then the check digit when there is one.
			string barcodeText = "PZN-" + this.data;
			if (checkSum != (char)0)
			{
				barcodeText += checkSum;
			}

			return barcodeText;
		}
	}
}
