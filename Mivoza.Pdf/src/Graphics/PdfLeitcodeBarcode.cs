namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents Leitcode barcode symbology (ITF-14 like barcode symbology).
	/// </summary>
	public class PdfLeitcodeBarcode : PdfCode25InterleavedBarcode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfLeitcodeBarcode"/> class.
		/// </summary>
		public PdfLeitcodeBarcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfLeitcodeBarcode"/> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfLeitcodeBarcode(string data)
			: base(data)
		{
		}

		/// <summary>
		/// Initializes barcode fields.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
			this.requiredLength = new int[] { 13 };
			// The computed check digit is included in the text, which GetBarcodeText relies on to
			// reach fourteen characters.
			this.showCheckSum = true;
		}

		/// <summary>
		/// Get checksum symbols to render.
		/// </summary>
		/// <returns>Checksum symbols if any, otherwise null.</returns>
		protected internal override char[] GetCheckSumSymbols()
		{
			char[] chars = new char[1];

			int checkSum = 0;
			int[] coefficients = new int[] { 4, 9 };
			for (int i = 0; i < this.data.Length; i++)
			{
				// Digits are weighted 4, 9, 4, 9 from the left. Example: "12" gives 1*4 + 2*9 =
				// 22.
				checkSum += (this.data[i] - 48) * coefficients[i % 2];
			}

			checkSum %= 10;
			// The outer modulo maps a remainder of zero to digit 0 instead of 10. Example: 22
			// gives 8.
			checkSum = (10 - checkSum) % 10;

			chars[0] = (char)(48 + checkSum);
			return chars;
		}

		/// <summary>
		/// Gets barcode text.
		/// </summary>
		/// <returns>Barcode text.</returns>
		protected override string GetBarcodeText()
		{
			string innerText = base.GetBarcodeText();
			// Expects at least fourteen characters, thirteen data digits plus the check digit; a
			// shorter text makes Substring throw. Output groups are 5.3 3.2 1.
			innerText = innerText.Substring(0, 5) + "." + innerText.Substring(5, 3) + " " + innerText.Substring(8, 3) + "." + innerText.Substring(11, 2) + " " + innerText.Substring(13, 1);
			return innerText;
		}
	}
}
