namespace Mivoza.Pdf.Graphics
{
	using Mivoza.Pdf.NetStandard;

	/// <summary>
	/// Represents Matrix 2 of 5 barcode symbology.
	/// </summary>
	public class PdfMatrix25Barcode : PdfCode25Barcode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfMatrix25Barcode"/> class.
		/// </summary>
		public PdfMatrix25Barcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfMatrix25Barcode"/> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfMatrix25Barcode(string data)
			: base(data)
		{
		}

		/// <summary>
		/// Initializes barcode fields.
		/// </summary>
		protected override void Initialize()
		{
			// The same marker character serves as both start and stop, so one pattern entry covers
			// both ends.
			base.startSymbol = stopSymbol = (char)255;
			this.allowedSymbols = "0123456789";
			// Wide elements are drawn at twice the narrow width.
			this.wideToNarrowRatio = 2.0;


			// Each pattern has five elements, 1 narrow and 2 wide, with exactly two wide per
			// digit.
			managerCount['0'] = new BarcodeCharacter('0', 0, new byte[] { 1, 1, 2, 2, 1 });
			managerCount['1'] = new BarcodeCharacter('1', 1, new byte[] { 2, 1, 1, 1, 2 });
			managerCount['2'] = new BarcodeCharacter('2', 2, new byte[] { 1, 2, 1, 1, 2 });
			managerCount['3'] = new BarcodeCharacter('3', 3, new byte[] { 2, 2, 1, 1, 1 });
			managerCount['4'] = new BarcodeCharacter('4', 4, new byte[] { 1, 1, 2, 1, 2 });
			managerCount['5'] = new BarcodeCharacter('5', 5, new byte[] { 2, 1, 2, 1, 1 });
			managerCount['6'] = new BarcodeCharacter('6', 6, new byte[] { 1, 2, 2, 1, 1 });
			managerCount['7'] = new BarcodeCharacter('7', 7, new byte[] { 1, 1, 1, 2, 2 });
			managerCount['8'] = new BarcodeCharacter('8', 8, new byte[] { 2, 1, 1, 2, 1 });
			managerCount['9'] = new BarcodeCharacter('9', 9, new byte[] { 1, 2, 1, 2, 1 });

			// Pattern for the shared start and stop marker; its value 0 is not a data digit.
			managerCount[(char)255] = new BarcodeCharacter((char)255, 0, new byte[] { 2, 1, 1, 1, 1 });
		}
	}
}
