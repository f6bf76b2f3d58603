/*
 * Encodes an eight-digit number by adding a computed check digit and rewriting the nine-digit
 * value in base 32, using an alphabet of digits and consonants. Initialize sets up a table of
 * those 32 symbols plus '*'. GetBarcodeSymbols calls GetCheckSumSymbols, appends its digit to the
 * data, converts the result with GetDataToEncode and wraps it in '*' when start and stop
 * characters are shown. GetBarcodeText puts "A" in front of the inherited text.
 */
using System.Text;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents Code 32 barcode PDF object.
	/// </summary>
	public class PdfCode32Barcode : PdfCode39Barcode
	{
		/// <summary>
		/// Holds the base-32 digits, where a character's index is its digit value. The string has
		/// 32 characters and no vowel letters, and its order matches the values given to the
		/// managerCount entries in Initialize: 'B' is 10 and 'Z' is 31.
		/// </summary>
		string base32Symbols = "0123456789BCDFGHJKLMNPQRSTUVWXYZ";

		/// <summary>
		/// Initializes a new instance of <see cref="PdfCode32Barcode" /> class.
		/// </summary>
		public PdfCode32Barcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="PdfCode32Barcode" /> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfCode32Barcode(string data)
		{
			this.Data = data;
		}

		protected override void Initialize()
		{
			this.startSymbol = '*';
			this.stopSymbol = '*';
			this.wideToNarrowRatio = 3;
			this.allowedSymbols = "0123456789";
			// A required length of eight matches GetCheckSumSymbols, which reads exactly the first
			// eight characters of data.
			this.requiredLength = new int[] { 8 };
			this.showCheckSum = true;
			// Each entry has nine elements. The values 0 to 31 follow the order of base32Symbols,
			// and '*' is used as both the start and the stop symbol.
			this.managerCount['0'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('0', 0, new byte[] { 1, 1, 1, 3, 3, 1, 3, 1, 1 });
			this.managerCount['1'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('1', 1, new byte[] { 3, 1, 1, 3, 1, 1, 1, 1, 3 });
			this.managerCount['2'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('2', 2, new byte[] { 1, 1, 3, 3, 1, 1, 1, 1, 3 });
			this.managerCount['3'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('3', 3, new byte[] { 3, 1, 3, 3, 1, 1, 1, 1, 1 });
			this.managerCount['4'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('4', 4, new byte[] { 1, 1, 1, 3, 3, 1, 1, 1, 3 });
			this.managerCount['5'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('5', 5, new byte[] { 3, 1, 1, 3, 3, 1, 1, 1, 1 });
			this.managerCount['6'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('6', 6, new byte[] { 1, 1, 3, 3, 3, 1, 1, 1, 1 });
			this.managerCount['7'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('7', 7, new byte[] { 1, 1, 1, 3, 1, 1, 3, 1, 3 });
			this.managerCount['8'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('8', 8, new byte[] { 3, 1, 1, 3, 1, 1, 3, 1, 1 });
			this.managerCount['9'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('9', 9, new byte[] { 1, 1, 3, 3, 1, 1, 3, 1, 1 });
			this.managerCount['B'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('B', 10, new byte[] { 1, 1, 3, 1, 1, 3, 1, 1, 3 });
			this.managerCount['C'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('C', 11, new byte[] { 3, 1, 3, 1, 1, 3, 1, 1, 1 });
			this.managerCount['D'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('D', 12, new byte[] { 1, 1, 1, 1, 3, 3, 1, 1, 3 });
			this.managerCount['F'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('F', 13, new byte[] { 1, 1, 3, 1, 3, 3, 1, 1, 1 });
			this.managerCount['G'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('G', 14, new byte[] { 1, 1, 1, 1, 1, 3, 3, 1, 3 });
			this.managerCount['H'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('H', 15, new byte[] { 3, 1, 1, 1, 1, 3, 3, 1, 1 });
			this.managerCount['J'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('J', 16, new byte[] { 1, 1, 1, 1, 3, 3, 3, 1, 1 });
			this.managerCount['K'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('K', 17, new byte[] { 3, 1, 1, 1, 1, 1, 1, 3, 3 });
			this.managerCount['L'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('L', 18, new byte[] { 1, 1, 3, 1, 1, 1, 1, 3, 3 });
			this.managerCount['M'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('M', 19, new byte[] { 3, 1, 3, 1, 1, 1, 1, 3, 1 });
			this.managerCount['N'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('N', 20, new byte[] { 1, 1, 1, 1, 3, 1, 1, 3, 3 });
			this.managerCount['P'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('P', 21, new byte[] { 1, 1, 3, 1, 3, 1, 1, 3, 1 });
			this.managerCount['Q'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('Q', 22, new byte[] { 1, 1, 1, 1, 1, 1, 3, 3, 3 });
			this.managerCount['R'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('R', 23, new byte[] { 3, 1, 1, 1, 1, 1, 3, 3, 1 });
			this.managerCount['S'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('S', 24, new byte[] { 1, 1, 3, 1, 1, 1, 3, 3, 1 });
			this.managerCount['T'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('T', 25, new byte[] { 1, 1, 1, 1, 3, 1, 3, 3, 1 });
			this.managerCount['U'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('U', 26, new byte[] { 3, 3, 1, 1, 1, 1, 1, 1, 3 });
			this.managerCount['V'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('V', 27, new byte[] { 1, 3, 3, 1, 1, 1, 1, 1, 3 });
			this.managerCount['W'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('W', 28, new byte[] { 3, 3, 3, 1, 1, 1, 1, 1, 1 });
			this.managerCount['X'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('X', 29, new byte[] { 1, 3, 1, 1, 3, 1, 1, 1, 3 });
			this.managerCount['Y'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('Y', 30, new byte[] { 3, 3, 1, 1, 3, 1, 1, 1, 1 });
			this.managerCount['Z'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('Z', 31, new byte[] { 1, 3, 3, 1, 3, 1, 1, 1, 1 });
			this.managerCount['*'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('*', 0, new byte[] { 1, 3, 1, 1, 3, 1, 3, 1, 1 });
		}

		/// <summary>
		/// Computes one check digit from the first eight characters of data, which must be digits.
		/// Fewer than eight characters throws IndexOutOfRangeException. Digits at even positions
		/// (0, 2, 4, 6) are added as they are. Digits at odd positions are doubled and the digits
		/// of each product are summed. For "12345678", the doubled values 4, 8, 12 and 16 give
		/// 4+8+3+7=22, the other digits give 1+3+5+7=16, and (22+16)%10 = 8, so the result is '8'.
		/// </summary>
		protected internal override char[] GetCheckSumSymbols()
		{
			int x1 = data[0] - 0x30;
			int x3 = (2 * (data[1] - 0x30));
			int x5 = data[2] - 0x30;
			int x7 = (2 * (data[3] - 0x30));
			int x9 = data[4] - 0x30;
			int x11 = (2 * (data[5] - 0x30));
			int x13 = data[6] - 0x30;
			int x15 = (2 * (data[7] - 0x30));
			// A doubled digit is at most 18, so /10 and %10 give its two decimal digits.
			int sum1 = (x3 / 10) + (x7 / 10) + (x11 / 10) + (x15 / 10) + (x3 % 10) + (x7 % 10) + (x11 % 10) + (x15 % 10);
			int sum2 = x1 + x5 + x9 + x13;
			int i = (sum1 + sum2) % 10;
			return new char[] { (char)(i + 0x30) };
		}

		/// <summary>
		/// The check digit goes into the encoded value whatever showCheckSum holds, because
		/// GetCheckSumSymbols is called unconditionally. Eight data digits plus the check digit
		/// make the nine-digit number that GetDataToEncode converts.
		/// </summary>
		protected override string GetBarcodeSymbols()
		{
			string startSymbolToUse = (this.startSymbol == '\0' || !this.showStartStopCharacters) ? "" : new string(this.startSymbol, 1);
			string stopSymbolToUse = (this.stopSymbol == '\0' || !this.showStartStopCharacters) ? "" : new string(this.stopSymbol, 1);
			char[] symbols = null;
			string checkSumSymbols = "";
			symbols = this.GetCheckSumSymbols();
			if (symbols != null)
			{
				for (int i = 0; i < symbols.Length; i++)
				{
					checkSumSymbols = checkSumSymbols + symbols[i];
				}
			}

			return startSymbolToUse + this.GetDataToEncode(this.data + checkSumSymbols) + stopSymbolToUse;
		}

		protected override string GetDataToEncode(string originalData)
		{
			StringBuilder result = new StringBuilder();
			// Nine digits are at most 999,999,999, which fits in an int. Since 32 to the sixth
			// power is 1,073,741,824, a nine-digit value never needs more than six base-32
			// characters.
			int currentValue = int.Parse(originalData);
			while (currentValue != 0)
			{
				// Each pass takes the least significant base-32 digit and inserts it at the front,
				// so the string reads most significant digit first. For 123456788, the digits come
				// out as 20, 8, 19, 23, 21 and 3, and the result is "3PRM8N".
				int curIndex = currentValue % this.base32Symbols.Length;
				currentValue = currentValue / this.base32Symbols.Length;
				result.Insert(0, this.base32Symbols[curIndex].ToString());
			}

			// The result is padded with "0" in front to exactly six characters. An input of zero
			// gives "000000", because the loop never runs.
			return result.ToString().PadLeft(6, '0');
		}

		/// <summary>
		/// The "A" prefix goes only on the text from the base class. The encoded symbols from
		/// GetBarcodeSymbols do not contain it.
		/// </summary>
		protected override string GetBarcodeText()
		{
			return "A" + base.GetBarcodeText();
		}
	}
}
