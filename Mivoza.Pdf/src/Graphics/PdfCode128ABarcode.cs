/*
 * Holds the fixed Code 128 set A table, which maps each accepted character, the special characters
 * ð to ô, the start symbol 'ù' and the stop symbol 'ÿ' to a BarcodeCharacter carrying its Code 128
 * value and its bar and space widths. Unlike its base, the class marks itself as not mixed and
 * passes data through unchanged. Each data character is therefore looked up directly in this
 * table, and the checksum value is turned back into a symbol through GetSymbolByValue.
 * PdfCode128Barcode also creates short-lived instances of this class and reads startSymbol,
 * stopSymbol, allowedSymbols and managerCount from them while it builds its own table for each
 * piece of data.
 */
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents the Code 128 barcode symbology using Code 128 "A" subset character set.
	/// </summary>
	public class PdfCode128ABarcode : PdfCode128Barcode
	{
		/// <summary>
		/// These three keys carry values 98, 99 and 100 in the table below. PdfCode128Barcode
		/// appends 'ô' before a single character taken from the other of sets A and B, 'ü' to
		/// continue in set C and 'û' to continue in set B. It reads their patterns from the table
		/// of the set it is leaving.
		/// </summary>
		internal const char codeSetSwitchMode = 'ô';
		internal const char codeSetCMode = 'ü';
		internal const char codeSetBMode = 'û';

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCode128ABarcode"/> class.
		/// </summary>
		public PdfCode128ABarcode() :
			base()
		{
			// The base constructor runs first and sets this flag to true, so this line overrides
			// it. With false, GetCheckSumSymbols turns the checksum into a symbol through
			// GetSymbolByValue on this table instead of adding an offset.
			this.isMixedBarcode = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCode128ABarcode"/> class.
		/// </summary>
		/// <param name="data">Sets the <see cref="PdfBarcode.Data"/> property.</param>
		public PdfCode128ABarcode(string data) :
			base(data)
		{
			// base(data) has already set Data by the time this runs, so the non-mixed flag is
			// still applied last.
			this.isMixedBarcode = false;
		}

		/// <summary>
		/// Initializes barcode.
		/// </summary>
		protected override void Initialize()
		{
			// Runs first so that the stop symbol, gap and checksum flags set by the base stay in
			// place, while the start symbol and the narrower allowed set below replace what the
			// base set.
			base.Initialize();

			// GetCheckSumSymbols starts its weighted sum from this key's Value, 103, which is
			// given no position weight.
			this.startSymbol = 'ù';//start symbol for Code128

			// Replaces the base string with ASCII 0 to 95 (control characters, punctuation, digits
			// and upper case) plus ð to ô. Characters from '`' through \x7F are not accepted, so
			// PdfCode128Barcode's codeA checks reject them.
			this.allowedSymbols = "\x00\x01\x02\x03\x04\x05\x06\x07\x08\x09\x0A\x0B\x0C\x0D\x0E\x0F\x10\x11\x12\x13\x14\x15\x16\x17\x18\x19\x1A\x1B\x1C\x1D\x1E\x1F !\"#$%&\'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_ðñòóô";

			// Every entry's key matches the character stored in its BarcodeCharacter. Control
			// characters take values 64 to 95, while space through '_' take 0 to 63.
			this.managerCount['\x00'] = new BarcodeCharacter('\x00', 64, new byte[] { 1, 1, 1, 4, 2, 2 });
			this.managerCount['\x01'] = new BarcodeCharacter('\x01', 65, new byte[] { 1, 2, 1, 1, 2, 4 });
			this.managerCount['\x02'] = new BarcodeCharacter('\x02', 66, new byte[] { 1, 2, 1, 4, 2, 1 });
			this.managerCount['\x03'] = new BarcodeCharacter('\x03', 67, new byte[] { 1, 4, 1, 1, 2, 2 });
			this.managerCount['\x04'] = new BarcodeCharacter('\x04', 68, new byte[] { 1, 4, 1, 2, 2, 1 });
			this.managerCount['\x05'] = new BarcodeCharacter('\x05', 69, new byte[] { 1, 1, 2, 2, 1, 4 });
			this.managerCount['\x06'] = new BarcodeCharacter('\x06', 70, new byte[] { 1, 1, 2, 4, 1, 2 });
			this.managerCount['\x07'] = new BarcodeCharacter('\x07', 71, new byte[] { 1, 2, 2, 1, 1, 4 });
			this.managerCount['\x08'] = new BarcodeCharacter('\x08', 72, new byte[] { 1, 2, 2, 4, 1, 1 });
			this.managerCount['\x09'] = new BarcodeCharacter('\x09', 73, new byte[] { 1, 4, 2, 1, 1, 2 });
			this.managerCount['\x0A'] = new BarcodeCharacter('\x0A', 74, new byte[] { 1, 4, 2, 2, 1, 1 });
			this.managerCount['\x0B'] = new BarcodeCharacter('\x0B', 75, new byte[] { 2, 4, 1, 2, 1, 1 });
			this.managerCount['\x0C'] = new BarcodeCharacter('\x0C', 76, new byte[] { 2, 2, 1, 1, 1, 4 });
			this.managerCount['\x0D'] = new BarcodeCharacter('\x0D', 77, new byte[] { 4, 1, 3, 1, 1, 1 });
			this.managerCount['\x0E'] = new BarcodeCharacter('\x0E', 78, new byte[] { 2, 4, 1, 1, 1, 2 });
			this.managerCount['\x0F'] = new BarcodeCharacter('\x0F', 79, new byte[] { 1, 3, 4, 1, 1, 1 });
			this.managerCount['\x10'] = new BarcodeCharacter('\x10', 80, new byte[] { 1, 1, 1, 2, 4, 2 });
			this.managerCount['\x11'] = new BarcodeCharacter('\x11', 81, new byte[] { 1, 2, 1, 1, 4, 2 });
			this.managerCount['\x12'] = new BarcodeCharacter('\x12', 82, new byte[] { 1, 2, 1, 2, 4, 1 });
			this.managerCount['\x13'] = new BarcodeCharacter('\x13', 83, new byte[] { 1, 1, 4, 2, 1, 2 });
			this.managerCount['\x14'] = new BarcodeCharacter('\x14', 84, new byte[] { 1, 2, 4, 1, 1, 2 });
			this.managerCount['\x15'] = new BarcodeCharacter('\x15', 85, new byte[] { 1, 2, 4, 2, 1, 1 });
			this.managerCount['\x16'] = new BarcodeCharacter('\x16', 86, new byte[] { 4, 1, 1, 2, 1, 2 });
			this.managerCount['\x17'] = new BarcodeCharacter('\x17', 87, new byte[] { 4, 2, 1, 1, 1, 2 });
			this.managerCount['\x18'] = new BarcodeCharacter('\x18', 88, new byte[] { 4, 2, 1, 2, 1, 1 });
			this.managerCount['\x19'] = new BarcodeCharacter('\x19', 89, new byte[] { 2, 1, 2, 1, 4, 1 });
			this.managerCount['\x1A'] = new BarcodeCharacter('\x1A', 90, new byte[] { 2, 1, 4, 1, 2, 1 });
			this.managerCount['\x1B'] = new BarcodeCharacter('\x1B', 91, new byte[] { 4, 1, 2, 1, 2, 1 });
			this.managerCount['\x1C'] = new BarcodeCharacter('\x1C', 92, new byte[] { 1, 1, 1, 1, 4, 3 });
			this.managerCount['\x1D'] = new BarcodeCharacter('\x1D', 93, new byte[] { 1, 1, 1, 3, 4, 1 });
			this.managerCount['\x1E'] = new BarcodeCharacter('\x1E', 94, new byte[] { 1, 3, 1, 1, 4, 1 });
			this.managerCount['\x1F'] = new BarcodeCharacter('\x1F', 95, new byte[] { 1, 1, 4, 1, 1, 3 });
			// Printable characters start again at value 0, after the control characters' 64 to 95
			// above.
			this.managerCount[' '] = new BarcodeCharacter(' ', 0, new byte[] { 2, 1, 2, 2, 2, 2 });
			this.managerCount['!'] = new BarcodeCharacter('!', 1, new byte[] { 2, 2, 2, 1, 2, 2 });
			this.managerCount['"'] = new BarcodeCharacter('"', 2, new byte[] { 2, 2, 2, 2, 2, 1 });
			this.managerCount['#'] = new BarcodeCharacter('#', 3, new byte[] { 1, 2, 1, 2, 2, 3 });
			this.managerCount['$'] = new BarcodeCharacter('$', 4, new byte[] { 1, 2, 1, 3, 2, 2 });
			this.managerCount['%'] = new BarcodeCharacter('%', 5, new byte[] { 1, 3, 1, 2, 2, 2 });
			this.managerCount['&'] = new BarcodeCharacter('&', 6, new byte[] { 1, 2, 2, 2, 1, 3 });
			this.managerCount['\''] = new BarcodeCharacter('\'', 7, new byte[] { 1, 2, 2, 3, 1, 2 });
			this.managerCount['('] = new BarcodeCharacter('(', 8, new byte[] { 1, 3, 2, 2, 1, 2 });
			this.managerCount[')'] = new BarcodeCharacter(')', 9, new byte[] { 2, 2, 1, 2, 1, 3 });
			this.managerCount['*'] = new BarcodeCharacter('*', 10, new byte[] { 2, 2, 1, 3, 1, 2 });
			this.managerCount['+'] = new BarcodeCharacter('+', 11, new byte[] { 2, 3, 1, 2, 1, 2 });
			this.managerCount[','] = new BarcodeCharacter(',', 12, new byte[] { 1, 1, 2, 2, 3, 2 });
			this.managerCount['-'] = new BarcodeCharacter('-', 13, new byte[] { 1, 2, 2, 1, 3, 2 });
			this.managerCount['.'] = new BarcodeCharacter('.', 14, new byte[] { 1, 2, 2, 2, 3, 1 });
			this.managerCount['/'] = new BarcodeCharacter('/', 15, new byte[] { 1, 1, 3, 2, 2, 2 });
			this.managerCount['0'] = new BarcodeCharacter('0', 16, new byte[] { 1, 2, 3, 1, 2, 2 });
			this.managerCount['1'] = new BarcodeCharacter('1', 17, new byte[] { 1, 2, 3, 2, 2, 1 });
			this.managerCount['2'] = new BarcodeCharacter('2', 18, new byte[] { 2, 2, 3, 2, 1, 1 });
			this.managerCount['3'] = new BarcodeCharacter('3', 19, new byte[] { 2, 2, 1, 1, 3, 2 });
			this.managerCount['4'] = new BarcodeCharacter('4', 20, new byte[] { 2, 2, 1, 2, 3, 1 });
			this.managerCount['5'] = new BarcodeCharacter('5', 21, new byte[] { 2, 1, 3, 2, 1, 2 });
			this.managerCount['6'] = new BarcodeCharacter('6', 22, new byte[] { 2, 2, 3, 1, 1, 2 });
			this.managerCount['7'] = new BarcodeCharacter('7', 23, new byte[] { 3, 1, 2, 1, 3, 1 });
			this.managerCount['8'] = new BarcodeCharacter('8', 24, new byte[] { 3, 1, 1, 2, 2, 2 });
			this.managerCount['9'] = new BarcodeCharacter('9', 25, new byte[] { 3, 2, 1, 1, 2, 2 });
			this.managerCount[':'] = new BarcodeCharacter(':', 26, new byte[] { 3, 2, 1, 2, 2, 1 });
			this.managerCount[';'] = new BarcodeCharacter(';', 27, new byte[] { 3, 1, 2, 2, 1, 2 });
			this.managerCount['<'] = new BarcodeCharacter('<', 28, new byte[] { 3, 2, 2, 1, 1, 2 });
			this.managerCount['='] = new BarcodeCharacter('=', 29, new byte[] { 3, 2, 2, 2, 1, 1 });
			this.managerCount['>'] = new BarcodeCharacter('>', 30, new byte[] { 2, 1, 2, 1, 2, 3 });
			this.managerCount['?'] = new BarcodeCharacter('?', 31, new byte[] { 2, 1, 2, 3, 2, 1 });
			this.managerCount['@'] = new BarcodeCharacter('@', 32, new byte[] { 2, 3, 2, 1, 2, 1 });
			this.managerCount['A'] = new BarcodeCharacter('A', 33, new byte[] { 1, 1, 1, 3, 2, 3 });
			this.managerCount['B'] = new BarcodeCharacter('B', 34, new byte[] { 1, 3, 1, 1, 2, 3 });
			this.managerCount['C'] = new BarcodeCharacter('C', 35, new byte[] { 1, 3, 1, 3, 2, 1 });
			this.managerCount['D'] = new BarcodeCharacter('D', 36, new byte[] { 1, 1, 2, 3, 1, 3 });
			this.managerCount['E'] = new BarcodeCharacter('E', 37, new byte[] { 1, 3, 2, 1, 1, 3 });
			this.managerCount['F'] = new BarcodeCharacter('F', 38, new byte[] { 1, 3, 2, 3, 1, 1 });
			this.managerCount['G'] = new BarcodeCharacter('G', 39, new byte[] { 2, 1, 1, 3, 1, 3 });
			this.managerCount['H'] = new BarcodeCharacter('H', 40, new byte[] { 2, 3, 1, 1, 1, 3 });
			this.managerCount['I'] = new BarcodeCharacter('I', 41, new byte[] { 2, 3, 1, 3, 1, 1 });
			this.managerCount['J'] = new BarcodeCharacter('J', 42, new byte[] { 1, 1, 2, 1, 3, 3 });
			this.managerCount['K'] = new BarcodeCharacter('K', 43, new byte[] { 1, 1, 2, 3, 3, 1 });
			this.managerCount['L'] = new BarcodeCharacter('L', 44, new byte[] { 1, 3, 2, 1, 3, 1 });
			this.managerCount['M'] = new BarcodeCharacter('M', 45, new byte[] { 1, 1, 3, 1, 2, 3 });
			this.managerCount['N'] = new BarcodeCharacter('N', 46, new byte[] { 1, 1, 3, 3, 2, 1 });
			this.managerCount['O'] = new BarcodeCharacter('O', 47, new byte[] { 1, 3, 3, 1, 2, 1 });
			this.managerCount['P'] = new BarcodeCharacter('P', 48, new byte[] { 3, 1, 3, 1, 2, 1 });
			this.managerCount['Q'] = new BarcodeCharacter('Q', 49, new byte[] { 2, 1, 1, 3, 3, 1 });
			this.managerCount['R'] = new BarcodeCharacter('R', 50, new byte[] { 2, 3, 1, 1, 3, 1 });
			this.managerCount['S'] = new BarcodeCharacter('S', 51, new byte[] { 2, 1, 3, 1, 1, 3 });
			this.managerCount['T'] = new BarcodeCharacter('T', 52, new byte[] { 2, 1, 3, 3, 1, 1 });
			this.managerCount['U'] = new BarcodeCharacter('U', 53, new byte[] { 2, 1, 3, 1, 3, 1 });
			this.managerCount['V'] = new BarcodeCharacter('V', 54, new byte[] { 3, 1, 1, 1, 2, 3 });
			this.managerCount['W'] = new BarcodeCharacter('W', 55, new byte[] { 3, 1, 1, 3, 2, 1 });
			this.managerCount['X'] = new BarcodeCharacter('X', 56, new byte[] { 3, 3, 1, 1, 2, 1 });
			this.managerCount['Y'] = new BarcodeCharacter('Y', 57, new byte[] { 3, 1, 2, 1, 1, 3 });
			this.managerCount['Z'] = new BarcodeCharacter('Z', 58, new byte[] { 3, 1, 2, 3, 1, 1 });
			this.managerCount['['] = new BarcodeCharacter('[', 59, new byte[] { 3, 3, 2, 1, 1, 1 });
			this.managerCount['\\'] = new BarcodeCharacter('\\', 60, new byte[] { 3, 1, 4, 1, 1, 1 });
			this.managerCount[']'] = new BarcodeCharacter(']', 61, new byte[] { 2, 2, 1, 4, 1, 1 });
			this.managerCount['^'] = new BarcodeCharacter('^', 62, new byte[] { 4, 3, 1, 1, 1, 1 });
			this.managerCount['_'] = new BarcodeCharacter('_', 63, new byte[] { 1, 1, 1, 2, 2, 4 });
			// The special characters carry values 96 to 102 in an order unlike their character
			// codes; for example 'ð' is 102 and 'ò' is 96. A checksum from 96 to 102 resolves to
			// one of these keys.
			this.managerCount['ð'] = new BarcodeCharacter('ð', 102, new byte[] { 4, 1, 1, 1, 3, 1 });
			this.managerCount['ñ'] = new BarcodeCharacter('ñ', 97, new byte[] { 4, 1, 1, 1, 1, 3 });
			this.managerCount['ò'] = new BarcodeCharacter('ò', 96, new byte[] { 1, 1, 4, 3, 1, 1 });
			this.managerCount['ó'] = new BarcodeCharacter('ó', 101, new byte[] { 3, 1, 1, 1, 4, 1 });
			this.managerCount['ô'] = new BarcodeCharacter('ô', 98, new byte[] { 4, 1, 1, 3, 1, 1 });
			this.managerCount['ü'] = new BarcodeCharacter('ü', 99, new byte[] { 1, 1, 3, 1, 4, 1 });
			this.managerCount['û'] = new BarcodeCharacter('û', 100, new byte[] { 1, 1, 4, 1, 3, 1 });
			// A checksum is reduced modulo 103, so it ranges from 0 to 102 and never equals the
			// start symbol's 103.
			this.managerCount['ù'] = new BarcodeCharacter('ù', 103, new byte[] { 2, 1, 1, 4, 1, 2 });//start symbol for Code128
			// The stop pattern has seven widths rather than six. Its value of -1 lies outside the
			// 0 to 102 checksum range. The stop symbol is not in allowedSymbols, so it never
			// appears in the data that the checksum loop sums.
			this.managerCount['ÿ'] = new BarcodeCharacter('ÿ', -1, new byte[] { 2, 3, 3, 1, 1, 1, 2 });//barcode stop for Code128
		}

		/// <summary>
		/// Gets <see cref="PdfBarcode.Data"/> value passed through barcode specific logic, for example Code128 adds
		/// charset and checksum, for Code39 adds '*' to the end and to the beginning, UPC-A again adds checksum.
		/// </summary>
		/// <param name="originalData">Original data value.</param>
		/// <returns>Processed data value.</returns>
		protected override string GetDataToEncode(string originalData)
		{
			// Set A data needs no switch symbols, so the string is encoded as given. For "AB",
			// GetCheckSumSymbols sums 103 + 33*1 + 34*2 = 204, and 204 % 103 = 101, which is the
			// value of 'ó'.
			return originalData;
		}
	}
}
