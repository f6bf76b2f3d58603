using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents codabar barcode render surface.
	/// </summary>
	public class PdfCodabarBarcode : Pdf1DBarcode
	{
		/// <summary>
		/// Constructs new codabar barcode surface.
		/// </summary>
		public PdfCodabarBarcode() : base() { }

		/// <summary>
		/// Constructs new codabar barcode surface with specified data.
		/// </summary>
		/// <param name="data">Data to encode.</param>
		public PdfCodabarBarcode(string data)
		{
			// Chains to the base constructor implicitly, so the patterns exist before Data is
			// validated.
			Data = data;
		}

		/// <summary>
		/// Initialize barcode.
		/// </summary>
		protected override void Initialize()
		{
			// A and B are only start and stop characters; they are not in allowedSymbols, so data
			// cannot contain them.
			startSymbol = 'A';
			stopSymbol = 'B';
			allowedSymbols = "0123456789-$:/.+";
			// Seven elements each: four bars and three spaces, 2 meaning wide. Digits, '-' and '$'
			// take 9 modules; ':', '/', '.', '+', A and B take 10. All values are 0.
			managerCount['0'] = new ClientResolver('0', 0, new byte[] { 1, 1, 1, 1, 1, 2, 2 });
			managerCount['1'] = new ClientResolver('1', 0, new byte[] { 1, 1, 1, 1, 2, 2, 1 });
			managerCount['2'] = new ClientResolver('2', 0, new byte[] { 1, 1, 1, 2, 1, 1, 2 });
			managerCount['3'] = new ClientResolver('3', 0, new byte[] { 2, 2, 1, 1, 1, 1, 1 });
			managerCount['4'] = new ClientResolver('4', 0, new byte[] { 1, 1, 2, 1, 1, 2, 1 });
			managerCount['5'] = new ClientResolver('5', 0, new byte[] { 2, 1, 1, 1, 1, 2, 1 });
			managerCount['6'] = new ClientResolver('6', 0, new byte[] { 1, 2, 1, 1, 1, 1, 2 });
			managerCount['7'] = new ClientResolver('7', 0, new byte[] { 1, 2, 1, 1, 2, 1, 1 });
			managerCount['8'] = new ClientResolver('8', 0, new byte[] { 1, 2, 2, 1, 1, 1, 1 });
			managerCount['9'] = new ClientResolver('9', 0, new byte[] { 2, 1, 1, 2, 1, 1, 1 });
			managerCount['-'] = new ClientResolver('-', 0, new byte[] { 1, 1, 1, 2, 2, 1, 1 });
			managerCount['$'] = new ClientResolver('$', 0, new byte[] { 1, 1, 2, 2, 1, 1, 1 });
			managerCount[':'] = new ClientResolver(':', 0, new byte[] { 2, 1, 1, 1, 2, 1, 2 });
			managerCount['/'] = new ClientResolver('/', 0, new byte[] { 2, 1, 2, 1, 1, 1, 2 });
			managerCount['.'] = new ClientResolver('.', 0, new byte[] { 2, 1, 2, 1, 2, 1, 1 });
			managerCount['+'] = new ClientResolver('+', 0, new byte[] { 1, 1, 2, 1, 2, 1, 2 });
			managerCount['A'] = new ClientResolver('A', 0, new byte[] { 1, 1, 2, 2, 1, 2, 1 });
			managerCount['B'] = new ClientResolver('B', 0, new byte[] { 1, 2, 1, 2, 1, 1, 2 });
		}
	}
}
