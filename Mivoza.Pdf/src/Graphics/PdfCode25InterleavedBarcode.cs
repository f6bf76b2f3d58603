/*
 * Encodes a string of decimal digits as a barcode in which each symbol stands for a pair of
 * digits. Initialize fills the inherited managerCount table with one entry for each pair value
 * from 0 to 99, plus a start entry and a stop entry. Each pair entry is keyed by the character
 * whose code equals that pair value. GetBarcodeSymbols joins the data to the check symbols and
 * passes the whole string to GetDataToEncode. GetDataToEncode pads the digits to an even length
 * and turns each two-digit pair into the character with that code. GetBarcodeSymbols then wraps
 * the result in the start and stop characters when they are shown. The keys in Initialize and the
 * conversion in GetDataToEncode use the same numbering, so the pair "48" becomes (char)48, which
 * is the key '0'.
 */
using System.Text;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents Code 25 Interleaved barcode PDF object.
	/// </summary>
	public class PdfCode25InterleavedBarcode : PdfCode25Barcode
	{
		/// <summary>
		/// Initializes a new instance of <see cref="PdfCode25InterleavedBarcode" /> class.
		/// </summary>
		public PdfCode25InterleavedBarcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="PdfCode25InterleavedBarcode" /> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfCode25InterleavedBarcode(string data)
		: base(data)
		{
		}

		/// <summary>
		/// Sets the symbology settings and builds the character table. The printable keys do not
		/// mean what they show: '0' holds pair 48, ' ' holds pair 32 and '\n' holds pair 10,
		/// because every key is simply the character whose code is the pair value. Changing a key
		/// without changing GetDataToEncode would leave that pair without a matching entry.
		/// </summary>
		protected override void Initialize()
		{
			// The start and stop keys, 0xFE and 0xFF, lie above 99. GetDataToEncode only produces
			// codes from 0 to 99, so no digit pair can turn into the start or stop character.
			this.startSymbol = '\xFE';
			this.stopSymbol = '\xFF';
			// Only digits are allowed because GetDataToEncode parses every two characters as a
			// decimal number from 00 to 99.
			this.allowedSymbols = "0123456789";
			this.intercharacterGapSize = 0;
			this.wideToNarrowRatio = 3;
			// The pair entries run in ascending order with no gaps, from code 0 up to 'c' (code
			// 99). Each has ten elements, and its second argument repeats the pair value, so the
			// key, the value and the position in the list all agree.
			this.managerCount['\0'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\0', 0, new byte[] { 1, 1, 1, 1, 2, 2, 2, 2, 1, 1 });
			this.managerCount['\x1'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x1', 1, new byte[] { 1, 2, 1, 1, 2, 1, 2, 1, 1, 2 });
			this.managerCount['\x2'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x2', 2, new byte[] { 1, 1, 1, 2, 2, 1, 2, 1, 1, 2 });
			this.managerCount['\x3'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x3', 3, new byte[] { 1, 2, 1, 2, 2, 1, 2, 1, 1, 1 });
			this.managerCount['\x4'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x4', 4, new byte[] { 1, 1, 1, 1, 2, 2, 2, 1, 1, 2 });
			this.managerCount['\x5'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x5', 5, new byte[] { 1, 2, 1, 1, 2, 2, 2, 1, 1, 1 });
			this.managerCount['\x6'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x6', 6, new byte[] { 1, 1, 1, 2, 2, 2, 2, 1, 1, 1 });
			this.managerCount['\x7'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x7', 7, new byte[] { 1, 1, 1, 1, 2, 1, 2, 2, 1, 2 });
			this.managerCount['\x8'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x8', 8, new byte[] { 1, 2, 1, 1, 2, 1, 2, 2, 1, 1 });
			this.managerCount['\x9'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x9', 9, new byte[] { 1, 1, 1, 2, 2, 1, 2, 2, 1, 1 });
			this.managerCount['\n'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\n', 10, new byte[] { 2, 1, 1, 1, 1, 2, 1, 2, 2, 1 });
			this.managerCount['\xB'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\xB', 11, new byte[] { 2, 2, 1, 1, 1, 1, 1, 1, 2, 2 });
			this.managerCount['\xC'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\xC', 12, new byte[] { 2, 1, 1, 2, 1, 1, 1, 1, 2, 2 });
			this.managerCount['\r'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\r', 13, new byte[] { 2, 2, 1, 2, 1, 1, 1, 1, 2, 1 });
			this.managerCount['\xE'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\xE', 14, new byte[] { 2, 1, 1, 1, 1, 2, 1, 1, 2, 2 });
			this.managerCount['\xF'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\xF', 15, new byte[] { 2, 2, 1, 1, 1, 2, 1, 1, 2, 1 });
			this.managerCount['\x10'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x10', 16, new byte[] { 2, 1, 1, 2, 1, 2, 1, 1, 2, 1 });
			this.managerCount['\x11'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x11', 17, new byte[] { 2, 1, 1, 1, 1, 1, 1, 2, 2, 2 });
			this.managerCount['\x12'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x12', 18, new byte[] { 2, 2, 1, 1, 1, 1, 1, 2, 2, 1 });
			this.managerCount['\x13'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x13', 19, new byte[] { 2, 1, 1, 2, 1, 1, 1, 2, 2, 1 });
			this.managerCount['\x14'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x14', 20, new byte[] { 1, 1, 2, 1, 1, 2, 1, 2, 2, 1 });
			this.managerCount['\x15'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x15', 21, new byte[] { 1, 2, 2, 1, 1, 1, 1, 1, 2, 2 });
			this.managerCount['\x16'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x16', 22, new byte[] { 1, 1, 2, 2, 1, 1, 1, 1, 2, 2 });
			this.managerCount['\x17'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x17', 23, new byte[] { 1, 2, 2, 2, 1, 1, 1, 1, 2, 1 });
			this.managerCount['\x18'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x18', 24, new byte[] { 1, 1, 2, 1, 1, 2, 1, 1, 2, 2 });
			this.managerCount['\x19'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x19', 25, new byte[] { 1, 2, 2, 1, 1, 2, 1, 1, 2, 1 });
			this.managerCount['\x1A'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x1A', 26, new byte[] { 1, 1, 2, 2, 1, 2, 1, 1, 2, 1 });
			this.managerCount['\x1B'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x1B', 27, new byte[] { 1, 1, 2, 1, 1, 1, 1, 2, 2, 2 });
			this.managerCount['\x1C'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x1C', 28, new byte[] { 1, 2, 2, 1, 1, 1, 1, 2, 2, 1 });
			this.managerCount['\x1D'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x1D', 29, new byte[] { 1, 1, 2, 2, 1, 1, 1, 2, 2, 1 });
			this.managerCount['\x1E'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x1E', 30, new byte[] { 2, 1, 2, 1, 1, 2, 1, 2, 1, 1 });
			this.managerCount['\x1F'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\x1F', 31, new byte[] { 2, 2, 2, 1, 1, 1, 1, 1, 1, 2 });
			this.managerCount[' '] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(' ', 32, new byte[] { 2, 1, 2, 2, 1, 1, 1, 1, 1, 2 });
			this.managerCount['!'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('!', 33, new byte[] { 2, 2, 2, 2, 1, 1, 1, 1, 1, 1 });
			this.managerCount['"'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('"', 34, new byte[] { 2, 1, 2, 1, 1, 2, 1, 1, 1, 2 });
			this.managerCount['#'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('#', 35, new byte[] { 2, 2, 2, 1, 1, 2, 1, 1, 1, 1 });
			this.managerCount['$'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('$', 36, new byte[] { 2, 1, 2, 2, 1, 2, 1, 1, 1, 1 });
			this.managerCount['%'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('%', 37, new byte[] { 2, 1, 2, 1, 1, 1, 1, 2, 1, 2 });
			this.managerCount['&'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('&', 38, new byte[] { 2, 2, 2, 1, 1, 1, 1, 2, 1, 1 });
			this.managerCount['\''] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\'', 39, new byte[] { 2, 1, 2, 2, 1, 1, 1, 2, 1, 1 });
			this.managerCount['('] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('(', 40, new byte[] { 1, 1, 1, 1, 2, 2, 1, 2, 2, 1 });
			this.managerCount[')'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(')', 41, new byte[] { 1, 2, 1, 1, 2, 1, 1, 1, 2, 2 });
			this.managerCount['*'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('*', 42, new byte[] { 1, 1, 1, 2, 2, 1, 1, 1, 2, 2 });
			this.managerCount['+'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('+', 43, new byte[] { 1, 2, 1, 2, 2, 1, 1, 1, 2, 1 });
			this.managerCount[','] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(',', 44, new byte[] { 1, 1, 1, 1, 2, 2, 1, 1, 2, 2 });
			this.managerCount['-'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('-', 45, new byte[] { 1, 2, 1, 1, 2, 2, 1, 1, 2, 1 });
			this.managerCount['.'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('.', 46, new byte[] { 1, 1, 1, 2, 2, 2, 1, 1, 2, 1 });
			this.managerCount['/'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('/', 47, new byte[] { 1, 1, 1, 1, 2, 1, 1, 2, 2, 2 });
			this.managerCount['0'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('0', 48, new byte[] { 1, 2, 1, 1, 2, 1, 1, 2, 2, 1 });
			this.managerCount['1'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('1', 49, new byte[] { 1, 1, 1, 2, 2, 1, 1, 2, 2, 1 });
			this.managerCount['2'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('2', 50, new byte[] { 2, 1, 1, 1, 2, 2, 1, 2, 1, 1 });
			this.managerCount['3'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('3', 51, new byte[] { 2, 2, 1, 1, 2, 1, 1, 1, 1, 2 });
			this.managerCount['4'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('4', 52, new byte[] { 2, 1, 1, 2, 2, 1, 1, 1, 1, 2 });
			this.managerCount['5'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('5', 53, new byte[] { 2, 2, 1, 2, 2, 1, 1, 1, 1, 1 });
			this.managerCount['6'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('6', 54, new byte[] { 2, 1, 1, 1, 2, 2, 1, 1, 1, 2 });
			this.managerCount['7'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('7', 55, new byte[] { 2, 2, 1, 1, 2, 2, 1, 1, 1, 1 });
			this.managerCount['8'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('8', 56, new byte[] { 2, 1, 1, 2, 2, 2, 1, 1, 1, 1 });
			this.managerCount['9'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('9', 57, new byte[] { 2, 1, 1, 1, 2, 1, 1, 2, 1, 2 });
			this.managerCount[':'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(':', 58, new byte[] { 2, 2, 1, 1, 2, 1, 1, 2, 1, 1 });
			this.managerCount[';'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(';', 59, new byte[] { 2, 1, 1, 2, 2, 1, 1, 2, 1, 1 });
			this.managerCount['<'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('<', 60, new byte[] { 1, 1, 2, 1, 2, 2, 1, 2, 1, 1 });
			this.managerCount['='] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('=', 61, new byte[] { 1, 2, 2, 1, 2, 1, 1, 1, 1, 2 });
			this.managerCount['>'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('>', 62, new byte[] { 1, 1, 2, 2, 2, 1, 1, 1, 1, 2 });
			this.managerCount['?'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('?', 63, new byte[] { 1, 2, 2, 2, 2, 1, 1, 1, 1, 1 });
			this.managerCount['@'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('@', 64, new byte[] { 1, 1, 2, 1, 2, 2, 1, 1, 1, 2 });
			this.managerCount['A'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('A', 65, new byte[] { 1, 2, 2, 1, 2, 2, 1, 1, 1, 1 });
			this.managerCount['B'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('B', 66, new byte[] { 1, 1, 2, 2, 2, 2, 1, 1, 1, 1 });
			this.managerCount['C'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('C', 67, new byte[] { 1, 1, 2, 1, 2, 1, 1, 2, 1, 2 });
			this.managerCount['D'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('D', 68, new byte[] { 1, 2, 2, 1, 2, 1, 1, 2, 1, 1 });
			this.managerCount['E'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('E', 69, new byte[] { 1, 1, 2, 2, 2, 1, 1, 2, 1, 1 });
			this.managerCount['F'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('F', 70, new byte[] { 1, 1, 1, 1, 1, 2, 2, 2, 2, 1 });
			this.managerCount['G'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('G', 71, new byte[] { 1, 2, 1, 1, 1, 1, 2, 1, 2, 2 });
			this.managerCount['H'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('H', 72, new byte[] { 1, 1, 1, 2, 1, 1, 2, 1, 2, 2 });
			this.managerCount['I'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('I', 73, new byte[] { 1, 2, 1, 2, 1, 1, 2, 1, 2, 1 });
			this.managerCount['J'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('J', 74, new byte[] { 1, 1, 1, 1, 1, 2, 2, 1, 2, 2 });
			this.managerCount['K'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('K', 75, new byte[] { 1, 2, 1, 1, 1, 2, 2, 1, 2, 1 });
			this.managerCount['L'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('L', 76, new byte[] { 1, 1, 1, 2, 1, 2, 2, 1, 2, 1 });
			this.managerCount['M'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('M', 77, new byte[] { 1, 1, 1, 1, 1, 1, 2, 2, 2, 2 });
			this.managerCount['N'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('N', 78, new byte[] { 1, 2, 1, 1, 1, 1, 2, 2, 2, 1 });
			this.managerCount['O'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('O', 79, new byte[] { 1, 1, 1, 2, 1, 1, 2, 2, 2, 1 });
			this.managerCount['P'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('P', 80, new byte[] { 2, 1, 1, 1, 1, 2, 2, 2, 1, 1 });
			this.managerCount['Q'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('Q', 81, new byte[] { 2, 2, 1, 1, 1, 1, 2, 1, 1, 2 });
			this.managerCount['R'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('R', 82, new byte[] { 2, 1, 1, 2, 1, 1, 2, 1, 1, 2 });
			this.managerCount['S'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('S', 83, new byte[] { 2, 2, 1, 2, 1, 1, 2, 1, 1, 1 });
			this.managerCount['T'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('T', 84, new byte[] { 2, 1, 1, 1, 1, 2, 2, 1, 1, 2 });
			this.managerCount['U'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('U', 85, new byte[] { 2, 2, 1, 1, 1, 2, 2, 1, 1, 1 });
			this.managerCount['V'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('V', 86, new byte[] { 2, 1, 1, 2, 1, 2, 2, 1, 1, 1 });
			this.managerCount['W'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('W', 87, new byte[] { 2, 1, 1, 1, 1, 1, 2, 2, 1, 2 });
			this.managerCount['X'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('X', 88, new byte[] { 2, 2, 1, 1, 1, 1, 2, 2, 1, 1 });
			this.managerCount['Y'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('Y', 89, new byte[] { 2, 1, 1, 2, 1, 1, 2, 2, 1, 1 });
			this.managerCount['Z'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('Z', 90, new byte[] { 1, 1, 2, 1, 1, 2, 2, 2, 1, 1 });
			this.managerCount['['] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('[', 91, new byte[] { 1, 2, 2, 1, 1, 1, 2, 1, 1, 2 });
			this.managerCount['\\'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\\', 92, new byte[] { 1, 1, 2, 2, 1, 1, 2, 1, 1, 2 });
			this.managerCount[']'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(']', 93, new byte[] { 1, 2, 2, 2, 1, 1, 2, 1, 1, 1 });
			this.managerCount['^'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('^', 94, new byte[] { 1, 1, 2, 1, 1, 2, 2, 1, 1, 2 });
			this.managerCount['_'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('_', 95, new byte[] { 1, 2, 2, 1, 1, 2, 2, 1, 1, 1 });
			this.managerCount['`'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('`', 96, new byte[] { 1, 1, 2, 2, 1, 2, 2, 1, 1, 1 });
			this.managerCount['a'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('a', 97, new byte[] { 1, 1, 2, 1, 1, 1, 2, 2, 1, 2 });
			this.managerCount['b'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('b', 98, new byte[] { 1, 2, 2, 1, 1, 1, 2, 2, 1, 1 });
			this.managerCount['c'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('c', 99, new byte[] { 1, 1, 2, 2, 1, 1, 2, 2, 1, 1 });
			// The start and stop entries both take value 0. Their arrays are shorter than the
			// ten-element pair entries, with four and three elements.
			this.managerCount['\xFE'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\xFE', 0, new byte[] { 1, 1, 1, 1 });
			this.managerCount['\xFF'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('\xFF', 0, new byte[] { 2, 1, 1 });
		}

		/// <summary>
		/// Builds the full symbol string: an optional start character, then the encoded data and
		/// check symbols, then an optional stop character. For data "123" with no check symbols,
		/// the result is start + (char)1 + (char)23 + stop when start and stop characters are
		/// shown. Without them it is just the two pair characters.
		/// </summary>
		protected override string GetBarcodeSymbols()
		{
			// A start or stop symbol of '\0' counts as absent, and so does showStartStopCharacters
			// being false. Either case gives an empty string instead of the character, so the same
			// code serves both settings.
			string startSymbolToUse = (this.startSymbol == '\0' || !this.showStartStopCharacters) ? "" : new string(this.startSymbol, 1);
			string stopSymbolToUse = (this.stopSymbol == '\0' || !this.showStartStopCharacters) ? "" : new string(this.stopSymbol, 1);
			char[] symbols = null;
			string checkSumSymbols = "";
			// The check symbols come from the inherited GetCheckSumSymbols. A null result adds
			// nothing, so the data is then encoded on its own.
			symbols = this.GetCheckSumSymbols();
			if (symbols != null)
			{
				// The symbols are joined in array order, so they follow the data digits in the
				// same order they were returned.
				for (int i = 0; i < symbols.Length; i++)
				{
					checkSumSymbols = checkSumSymbols + symbols[i];
				}
			}

			// The check symbols are appended before pairing, so they become part of the digit
			// pairs and count toward the even-length padding. For example, data "12" with check
			// "5" gives "125", which is padded to "0125" and encoded as pairs 1 and 25.
			return startSymbolToUse + this.GetDataToEncode(this.data + checkSumSymbols) + stopSymbolToUse;
		}

		/// <summary>
		/// Turns a digit string into one character for every two digits; each character's code is
		/// that two-digit value, from 0 to 99. An empty string gives an empty result, because its
		/// length is even and the loop never runs.
		/// </summary>
		protected override string GetDataToEncode(string originalData)
		{
			StringBuilder result = new StringBuilder();
			string dataTemp = originalData;
			// An odd length gets a leading zero. This keeps the numeric value unchanged and lines
			// up the pairs: "123" becomes "0123" and is read as 01 and 23. Without the zero, the
			// last pair would be one character short.
			if (dataTemp.Length % 2 == 1)
			{
				dataTemp = "0" + dataTemp;
			}

			// The loop steps two characters at a time, and each step adds one output character, so
			// the result is half the padded length.
			for (int i = 0; i < dataTemp.Length; i += 2)
			{
				// Substring(i, 2) never runs past the end, because the length is now even.
				// int.Parse reads the pair in decimal, and a pair it cannot read, such as "1A",
				// throws FormatException, so the input must hold only digits. The cast keeps the
				// value as the character code: "07" becomes (char)7 and "99" becomes 'c'.
				char c = (char)int.Parse(dataTemp.Substring(i, 2));
				result.Append(c);
			}

			return result.ToString();
		}
	}
}
