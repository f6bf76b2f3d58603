/*
 * Supplies the Codabar symbol table to Pdf1DBarcode. Initialize sets start A, stop B, the data
 * characters and a seven-element pattern per character. No checksum override exists, so the
 * symbols are start, data and stop.
 */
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
			// The parameterless base constructor runs implicitly first, so Initialize has set
			// allowedSymbols before Data is validated.
			Data = data;
		}

		/// <summary>
		/// Initialize barcode.
		/// </summary>
		protected override void Initialize()
		{
			// A and B are in the table but not in allowedSymbols, so Data cannot contain them;
			// only GetBarcodeSymbols adds them.
			startSymbol = 'A';
			stopSymbol = 'B';
			allowedSymbols = "0123456789-$:/.+";
			// Patterns alternate bar and space starting with a bar, in X-dimension multiples;
			// every Value is 0.
			managerCount['0'] = new BarcodeCharacter('0', 0, new byte[] { 1, 1, 1, 1, 1, 2, 2 });
			managerCount['1'] = new BarcodeCharacter('1', 0, new byte[] { 1, 1, 1, 1, 2, 2, 1 });
			managerCount['2'] = new BarcodeCharacter('2', 0, new byte[] { 1, 1, 1, 2, 1, 1, 2 });
			managerCount['3'] = new BarcodeCharacter('3', 0, new byte[] { 2, 2, 1, 1, 1, 1, 1 });
			managerCount['4'] = new BarcodeCharacter('4', 0, new byte[] { 1, 1, 2, 1, 1, 2, 1 });
			managerCount['5'] = new BarcodeCharacter('5', 0, new byte[] { 2, 1, 1, 1, 1, 2, 1 });
			managerCount['6'] = new BarcodeCharacter('6', 0, new byte[] { 1, 2, 1, 1, 1, 1, 2 });
			managerCount['7'] = new BarcodeCharacter('7', 0, new byte[] { 1, 2, 1, 1, 2, 1, 1 });
			managerCount['8'] = new BarcodeCharacter('8', 0, new byte[] { 1, 2, 2, 1, 1, 1, 1 });
			managerCount['9'] = new BarcodeCharacter('9', 0, new byte[] { 2, 1, 1, 2, 1, 1, 1 });
			managerCount['-'] = new BarcodeCharacter('-', 0, new byte[] { 1, 1, 1, 2, 2, 1, 1 });
			managerCount['$'] = new BarcodeCharacter('$', 0, new byte[] { 1, 1, 2, 2, 1, 1, 1 });
			managerCount[':'] = new BarcodeCharacter(':', 0, new byte[] { 2, 1, 1, 1, 2, 1, 2 });
			managerCount['/'] = new BarcodeCharacter('/', 0, new byte[] { 2, 1, 2, 1, 1, 1, 2 });
			managerCount['.'] = new BarcodeCharacter('.', 0, new byte[] { 2, 1, 2, 1, 2, 1, 1 });
			managerCount['+'] = new BarcodeCharacter('+', 0, new byte[] { 1, 1, 2, 1, 2, 1, 2 });
			managerCount['A'] = new BarcodeCharacter('A', 0, new byte[] { 1, 1, 2, 2, 1, 2, 1 });
			managerCount['B'] = new BarcodeCharacter('B', 0, new byte[] { 1, 2, 1, 2, 1, 1, 2 });
		}
	}
}
