using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents the Code 128 barcode symbology using Code 128 "A" subset character set.
	/// </summary>
	public class PdfCode128ABarcode : PdfCode128Barcode
	{
		/// <summary>
		/// The three mode characters below are keys of the pattern table, not printable data; the
		/// mixed encoder appends them to the encoded string to mark a code set change.
		/// </summary>
		internal const char codeSetSwitchMode = 'ô';
		/// <summary>
		/// Maps to value 99 in the table below, so placing it in the data switches the following
		/// symbols to character set C.
		/// </summary>
		internal const char codeSetCMode = 'ü';
		/// <summary>
		/// Maps to value 100 in the table below, so placing it in the data switches the following
		/// symbols to character set B.
		/// </summary>
		internal const char codeSetBMode = 'û';

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCode128ABarcode"/> class.
		/// </summary>
		public PdfCode128ABarcode() :
			base()
		{
			// Set after the base constructor, which sets it to true, so the checksum symbol is
			// looked up by value instead of by the offset computed during mixed encoding.
			this.isMixedBarcode = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCode128ABarcode"/> class.
		/// </summary>
		/// <param name="data">Sets the <see cref="PdfBarcode.Data"/> property.</param>
		public PdfCode128ABarcode(string data) :
			base(data)
		{
			this.isMixedBarcode = false;
		}

		/// <summary>
		/// Initializes barcode.
		/// </summary>
		protected override void Initialize()
		{
			// The base call runs first so that the start symbol, allowed symbols and patterns set
			// here replace the character set B values assigned by the base class.
			base.Initialize();

			// Value 103 selects character set A and also seeds the checksum sum, so changing this
			// symbol changes every check symbol.
			this.startSymbol = 'ù';//start symbol for Code128

			// Only control codes 0 to 31, space to underscore, and the five function characters
			// are accepted; lowercase letters are not in set A.
			this.allowedSymbols = "\x00\x01\x02\x03\x04\x05\x06\x07\x08\x09\x0A\x0B\x0C\x0D\x0E\x0F\x10\x11\x12\x13\x14\x15\x16\x17\x18\x19\x1A\x1B\x1C\x1D\x1E\x1F !\"#$%&\'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_ðñòóô";

			// Control characters take values 64 to 95, after the printable symbols; the second
			// argument is the value used in the checksum, not the position in this list.
			this.symbolPatterns['\x00'] = new BarcodeSymbolPattern('\x00', 64, new byte[] { 1, 1, 1, 4, 2, 2 });
			this.symbolPatterns['\x01'] = new BarcodeSymbolPattern('\x01', 65, new byte[] { 1, 2, 1, 1, 2, 4 });
			this.symbolPatterns['\x02'] = new BarcodeSymbolPattern('\x02', 66, new byte[] { 1, 2, 1, 4, 2, 1 });
			this.symbolPatterns['\x03'] = new BarcodeSymbolPattern('\x03', 67, new byte[] { 1, 4, 1, 1, 2, 2 });
			this.symbolPatterns['\x04'] = new BarcodeSymbolPattern('\x04', 68, new byte[] { 1, 4, 1, 2, 2, 1 });
			this.symbolPatterns['\x05'] = new BarcodeSymbolPattern('\x05', 69, new byte[] { 1, 1, 2, 2, 1, 4 });
			this.symbolPatterns['\x06'] = new BarcodeSymbolPattern('\x06', 70, new byte[] { 1, 1, 2, 4, 1, 2 });
			this.symbolPatterns['\x07'] = new BarcodeSymbolPattern('\x07', 71, new byte[] { 1, 2, 2, 1, 1, 4 });
			this.symbolPatterns['\x08'] = new BarcodeSymbolPattern('\x08', 72, new byte[] { 1, 2, 2, 4, 1, 1 });
			this.symbolPatterns['\x09'] = new BarcodeSymbolPattern('\x09', 73, new byte[] { 1, 4, 2, 1, 1, 2 });
			this.symbolPatterns['\x0A'] = new BarcodeSymbolPattern('\x0A', 74, new byte[] { 1, 4, 2, 2, 1, 1 });
			this.symbolPatterns['\x0B'] = new BarcodeSymbolPattern('\x0B', 75, new byte[] { 2, 4, 1, 2, 1, 1 });
			this.symbolPatterns['\x0C'] = new BarcodeSymbolPattern('\x0C', 76, new byte[] { 2, 2, 1, 1, 1, 4 });
			this.symbolPatterns['\x0D'] = new BarcodeSymbolPattern('\x0D', 77, new byte[] { 4, 1, 3, 1, 1, 1 });
			this.symbolPatterns['\x0E'] = new BarcodeSymbolPattern('\x0E', 78, new byte[] { 2, 4, 1, 1, 1, 2 });
			this.symbolPatterns['\x0F'] = new BarcodeSymbolPattern('\x0F', 79, new byte[] { 1, 3, 4, 1, 1, 1 });
			this.symbolPatterns['\x10'] = new BarcodeSymbolPattern('\x10', 80, new byte[] { 1, 1, 1, 2, 4, 2 });
			this.symbolPatterns['\x11'] = new BarcodeSymbolPattern('\x11', 81, new byte[] { 1, 2, 1, 1, 4, 2 });
			this.symbolPatterns['\x12'] = new BarcodeSymbolPattern('\x12', 82, new byte[] { 1, 2, 1, 2, 4, 1 });
			this.symbolPatterns['\x13'] = new BarcodeSymbolPattern('\x13', 83, new byte[] { 1, 1, 4, 2, 1, 2 });
			this.symbolPatterns['\x14'] = new BarcodeSymbolPattern('\x14', 84, new byte[] { 1, 2, 4, 1, 1, 2 });
			this.symbolPatterns['\x15'] = new BarcodeSymbolPattern('\x15', 85, new byte[] { 1, 2, 4, 2, 1, 1 });
			this.symbolPatterns['\x16'] = new BarcodeSymbolPattern('\x16', 86, new byte[] { 4, 1, 1, 2, 1, 2 });
			this.symbolPatterns['\x17'] = new BarcodeSymbolPattern('\x17', 87, new byte[] { 4, 2, 1, 1, 1, 2 });
			this.symbolPatterns['\x18'] = new BarcodeSymbolPattern('\x18', 88, new byte[] { 4, 2, 1, 2, 1, 1 });
			this.symbolPatterns['\x19'] = new BarcodeSymbolPattern('\x19', 89, new byte[] { 2, 1, 2, 1, 4, 1 });
			this.symbolPatterns['\x1A'] = new BarcodeSymbolPattern('\x1A', 90, new byte[] { 2, 1, 4, 1, 2, 1 });
			this.symbolPatterns['\x1B'] = new BarcodeSymbolPattern('\x1B', 91, new byte[] { 4, 1, 2, 1, 2, 1 });
			this.symbolPatterns['\x1C'] = new BarcodeSymbolPattern('\x1C', 92, new byte[] { 1, 1, 1, 1, 4, 3 });
			this.symbolPatterns['\x1D'] = new BarcodeSymbolPattern('\x1D', 93, new byte[] { 1, 1, 1, 3, 4, 1 });
			this.symbolPatterns['\x1E'] = new BarcodeSymbolPattern('\x1E', 94, new byte[] { 1, 3, 1, 1, 4, 1 });
			this.symbolPatterns['\x1F'] = new BarcodeSymbolPattern('\x1F', 95, new byte[] { 1, 1, 4, 1, 1, 3 });
			// Space to underscore take values 0 to 63, in character code order, so for these the
			// value is the character code minus 32.
			this.symbolPatterns[' '] = new BarcodeSymbolPattern(' ', 0, new byte[] { 2, 1, 2, 2, 2, 2 });
			this.symbolPatterns['!'] = new BarcodeSymbolPattern('!', 1, new byte[] { 2, 2, 2, 1, 2, 2 });
			this.symbolPatterns['"'] = new BarcodeSymbolPattern('"', 2, new byte[] { 2, 2, 2, 2, 2, 1 });
			this.symbolPatterns['#'] = new BarcodeSymbolPattern('#', 3, new byte[] { 1, 2, 1, 2, 2, 3 });
			this.symbolPatterns['$'] = new BarcodeSymbolPattern('$', 4, new byte[] { 1, 2, 1, 3, 2, 2 });
			this.symbolPatterns['%'] = new BarcodeSymbolPattern('%', 5, new byte[] { 1, 3, 1, 2, 2, 2 });
			this.symbolPatterns['&'] = new BarcodeSymbolPattern('&', 6, new byte[] { 1, 2, 2, 2, 1, 3 });
			this.symbolPatterns['\''] = new BarcodeSymbolPattern('\'', 7, new byte[] { 1, 2, 2, 3, 1, 2 });
			this.symbolPatterns['('] = new BarcodeSymbolPattern('(', 8, new byte[] { 1, 3, 2, 2, 1, 2 });
			this.symbolPatterns[')'] = new BarcodeSymbolPattern(')', 9, new byte[] { 2, 2, 1, 2, 1, 3 });
			this.symbolPatterns['*'] = new BarcodeSymbolPattern('*', 10, new byte[] { 2, 2, 1, 3, 1, 2 });
			this.symbolPatterns['+'] = new BarcodeSymbolPattern('+', 11, new byte[] { 2, 3, 1, 2, 1, 2 });
			this.symbolPatterns[','] = new BarcodeSymbolPattern(',', 12, new byte[] { 1, 1, 2, 2, 3, 2 });
			this.symbolPatterns['-'] = new BarcodeSymbolPattern('-', 13, new byte[] { 1, 2, 2, 1, 3, 2 });
			this.symbolPatterns['.'] = new BarcodeSymbolPattern('.', 14, new byte[] { 1, 2, 2, 2, 3, 1 });
			this.symbolPatterns['/'] = new BarcodeSymbolPattern('/', 15, new byte[] { 1, 1, 3, 2, 2, 2 });
			this.symbolPatterns['0'] = new BarcodeSymbolPattern('0', 16, new byte[] { 1, 2, 3, 1, 2, 2 });
			this.symbolPatterns['1'] = new BarcodeSymbolPattern('1', 17, new byte[] { 1, 2, 3, 2, 2, 1 });
			this.symbolPatterns['2'] = new BarcodeSymbolPattern('2', 18, new byte[] { 2, 2, 3, 2, 1, 1 });
			this.symbolPatterns['3'] = new BarcodeSymbolPattern('3', 19, new byte[] { 2, 2, 1, 1, 3, 2 });
			this.symbolPatterns['4'] = new BarcodeSymbolPattern('4', 20, new byte[] { 2, 2, 1, 2, 3, 1 });
			this.symbolPatterns['5'] = new BarcodeSymbolPattern('5', 21, new byte[] { 2, 1, 3, 2, 1, 2 });
			this.symbolPatterns['6'] = new BarcodeSymbolPattern('6', 22, new byte[] { 2, 2, 3, 1, 1, 2 });
			this.symbolPatterns['7'] = new BarcodeSymbolPattern('7', 23, new byte[] { 3, 1, 2, 1, 3, 1 });
			this.symbolPatterns['8'] = new BarcodeSymbolPattern('8', 24, new byte[] { 3, 1, 1, 2, 2, 2 });
			this.symbolPatterns['9'] = new BarcodeSymbolPattern('9', 25, new byte[] { 3, 2, 1, 1, 2, 2 });
			this.symbolPatterns[':'] = new BarcodeSymbolPattern(':', 26, new byte[] { 3, 2, 1, 2, 2, 1 });
			this.symbolPatterns[';'] = new BarcodeSymbolPattern(';', 27, new byte[] { 3, 1, 2, 2, 1, 2 });
			this.symbolPatterns['<'] = new BarcodeSymbolPattern('<', 28, new byte[] { 3, 2, 2, 1, 1, 2 });
			this.symbolPatterns['='] = new BarcodeSymbolPattern('=', 29, new byte[] { 3, 2, 2, 2, 1, 1 });
			this.symbolPatterns['>'] = new BarcodeSymbolPattern('>', 30, new byte[] { 2, 1, 2, 1, 2, 3 });
			this.symbolPatterns['?'] = new BarcodeSymbolPattern('?', 31, new byte[] { 2, 1, 2, 3, 2, 1 });
			this.symbolPatterns['@'] = new BarcodeSymbolPattern('@', 32, new byte[] { 2, 3, 2, 1, 2, 1 });
			this.symbolPatterns['A'] = new BarcodeSymbolPattern('A', 33, new byte[] { 1, 1, 1, 3, 2, 3 });
			this.symbolPatterns['B'] = new BarcodeSymbolPattern('B', 34, new byte[] { 1, 3, 1, 1, 2, 3 });
			this.symbolPatterns['C'] = new BarcodeSymbolPattern('C', 35, new byte[] { 1, 3, 1, 3, 2, 1 });
			this.symbolPatterns['D'] = new BarcodeSymbolPattern('D', 36, new byte[] { 1, 1, 2, 3, 1, 3 });
			this.symbolPatterns['E'] = new BarcodeSymbolPattern('E', 37, new byte[] { 1, 3, 2, 1, 1, 3 });
			this.symbolPatterns['F'] = new BarcodeSymbolPattern('F', 38, new byte[] { 1, 3, 2, 3, 1, 1 });
			this.symbolPatterns['G'] = new BarcodeSymbolPattern('G', 39, new byte[] { 2, 1, 1, 3, 1, 3 });
			this.symbolPatterns['H'] = new BarcodeSymbolPattern('H', 40, new byte[] { 2, 3, 1, 1, 1, 3 });
			this.symbolPatterns['I'] = new BarcodeSymbolPattern('I', 41, new byte[] { 2, 3, 1, 3, 1, 1 });
			this.symbolPatterns['J'] = new BarcodeSymbolPattern('J', 42, new byte[] { 1, 1, 2, 1, 3, 3 });
			this.symbolPatterns['K'] = new BarcodeSymbolPattern('K', 43, new byte[] { 1, 1, 2, 3, 3, 1 });
			this.symbolPatterns['L'] = new BarcodeSymbolPattern('L', 44, new byte[] { 1, 3, 2, 1, 3, 1 });
			this.symbolPatterns['M'] = new BarcodeSymbolPattern('M', 45, new byte[] { 1, 1, 3, 1, 2, 3 });
			this.symbolPatterns['N'] = new BarcodeSymbolPattern('N', 46, new byte[] { 1, 1, 3, 3, 2, 1 });
			this.symbolPatterns['O'] = new BarcodeSymbolPattern('O', 47, new byte[] { 1, 3, 3, 1, 2, 1 });
			this.symbolPatterns['P'] = new BarcodeSymbolPattern('P', 48, new byte[] { 3, 1, 3, 1, 2, 1 });
			this.symbolPatterns['Q'] = new BarcodeSymbolPattern('Q', 49, new byte[] { 2, 1, 1, 3, 3, 1 });
			this.symbolPatterns['R'] = new BarcodeSymbolPattern('R', 50, new byte[] { 2, 3, 1, 1, 3, 1 });
			this.symbolPatterns['S'] = new BarcodeSymbolPattern('S', 51, new byte[] { 2, 1, 3, 1, 1, 3 });
			this.symbolPatterns['T'] = new BarcodeSymbolPattern('T', 52, new byte[] { 2, 1, 3, 3, 1, 1 });
			this.symbolPatterns['U'] = new BarcodeSymbolPattern('U', 53, new byte[] { 2, 1, 3, 1, 3, 1 });
			this.symbolPatterns['V'] = new BarcodeSymbolPattern('V', 54, new byte[] { 3, 1, 1, 1, 2, 3 });
			this.symbolPatterns['W'] = new BarcodeSymbolPattern('W', 55, new byte[] { 3, 1, 1, 3, 2, 1 });
			this.symbolPatterns['X'] = new BarcodeSymbolPattern('X', 56, new byte[] { 3, 3, 1, 1, 2, 1 });
			this.symbolPatterns['Y'] = new BarcodeSymbolPattern('Y', 57, new byte[] { 3, 1, 2, 1, 1, 3 });
			this.symbolPatterns['Z'] = new BarcodeSymbolPattern('Z', 58, new byte[] { 3, 1, 2, 3, 1, 1 });
			this.symbolPatterns['['] = new BarcodeSymbolPattern('[', 59, new byte[] { 3, 3, 2, 1, 1, 1 });
			this.symbolPatterns['\\'] = new BarcodeSymbolPattern('\\', 60, new byte[] { 3, 1, 4, 1, 1, 1 });
			this.symbolPatterns[']'] = new BarcodeSymbolPattern(']', 61, new byte[] { 2, 2, 1, 4, 1, 1 });
			this.symbolPatterns['^'] = new BarcodeSymbolPattern('^', 62, new byte[] { 4, 3, 1, 1, 1, 1 });
			this.symbolPatterns['_'] = new BarcodeSymbolPattern('_', 63, new byte[] { 1, 1, 1, 2, 2, 4 });
			// The function and mode characters take values 96 to 102 out of order, so
			// GetSymbolByValue depends on these values and not on the order of the allowed
			// symbols.
			this.symbolPatterns['ð'] = new BarcodeSymbolPattern('ð', 102, new byte[] { 4, 1, 1, 1, 3, 1 });
			this.symbolPatterns['ñ'] = new BarcodeSymbolPattern('ñ', 97, new byte[] { 4, 1, 1, 1, 1, 3 });
			this.symbolPatterns['ò'] = new BarcodeSymbolPattern('ò', 96, new byte[] { 1, 1, 4, 3, 1, 1 });
			this.symbolPatterns['ó'] = new BarcodeSymbolPattern('ó', 101, new byte[] { 3, 1, 1, 1, 4, 1 });
			this.symbolPatterns['ô'] = new BarcodeSymbolPattern('ô', 98, new byte[] { 4, 1, 1, 3, 1, 1 });
			this.symbolPatterns['ü'] = new BarcodeSymbolPattern('ü', 99, new byte[] { 1, 1, 3, 1, 4, 1 });
			this.symbolPatterns['û'] = new BarcodeSymbolPattern('û', 100, new byte[] { 1, 1, 4, 1, 3, 1 });
			// Registered so the checksum code can read its value; it is not in the allowed
			// symbols, so it cannot appear in the data itself.
			this.symbolPatterns['ù'] = new BarcodeSymbolPattern('ù', 103, new byte[] { 2, 1, 1, 4, 1, 2 });//start symbol for Code128
			// The stop pattern has seven widths instead of six, and value -1 keeps it out of any
			// checksum value lookup.
			this.symbolPatterns['ÿ'] = new BarcodeSymbolPattern('ÿ', -1, new byte[] { 2, 3, 3, 1, 1, 1, 2 });//barcode stop for Code128
		}

		/// <summary>
		/// Gets <see cref="PdfBarcode.Data"/> value passed through barcode specific logic, for example Code128 adds
		/// charset and checksum, for Code39 adds '*' to the end and to the beginning, UPC-A again adds checksum.
		/// </summary>
		/// <param name="originalData">Original data value.</param>
		/// <returns>Processed data value.</returns>
		protected override string GetDataToEncode(string originalData)
		{
			// Set A needs no code set switching, so the data is returned as it is; start, check
			// and stop symbols are added by the base class.
			return originalData;
		}
	}
}
