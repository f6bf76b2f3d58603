/*
 * Supplies the Code 11 table and check characters to Pdf1DBarcode. Initialize sets '*' as start
 * and stop, digits and '-' as data, turns the checksum on and gives each data character a value 0
 * to 10. GetCheckSumSymbols weights those values to produce check character C, and a second, K,
 * for longer data; GetBarcodeSymbols places them before the stop symbol.
 */
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents code 11 barcode render surface.
	/// </summary>
	public class PdfCode11Barcode : Pdf1DBarcode
	{
		
		/// <summary>
		/// Constructs new code 11 barcode.
		/// </summary>
		public PdfCode11Barcode() : base() { }
        
        /// <summary>
        /// Constructs new code 11 barcode with specified data.
        /// </summary>
        /// <param name="data">Data to encode.</param>
		public PdfCode11Barcode(string data) : base(data) { }

		/// <summary>
		/// Initialize barcode.
		/// </summary>
		protected override void Initialize()
		{
			startSymbol = '*';
			stopSymbol = '*';
			allowedSymbols = "0123456789-";
			// On by default here, overriding the base constructor's false since Initialize runs
			// after it.
			enableCheckSum = true;
			managerCount['0'] = new BarcodeCharacter('0', 0  , new byte[] { 1, 1, 1, 1, 2 });
			managerCount['1'] = new BarcodeCharacter('1', 1  , new byte[] { 2, 1, 1, 1, 2 });
			managerCount['2'] = new BarcodeCharacter('2', 2  , new byte[] { 1, 2, 1, 1, 2 });
			managerCount['3'] = new BarcodeCharacter('3', 3  , new byte[] { 2, 2, 1, 1, 1 });
			managerCount['4'] = new BarcodeCharacter('4', 4 , new byte[] { 1, 1, 2, 1, 2 });
			managerCount['5'] = new BarcodeCharacter('5', 5 , new byte[] { 2, 1, 2, 1, 1 });
			managerCount['6'] = new BarcodeCharacter('6', 6 , new byte[] { 1, 2, 2, 1, 1 });
			managerCount['7'] = new BarcodeCharacter('7', 7 , new byte[] { 1, 1, 1, 2, 2 });
			managerCount['8'] = new BarcodeCharacter('8', 8 , new byte[] { 2, 1, 1, 2, 1 });
			managerCount['9'] = new BarcodeCharacter('9', 9 , new byte[] { 2, 1, 1, 1, 1 });
			// '-' carries 10, so every remainder 0 to 10 has a symbol; '*' shares value 0 with
			// '0'.
			managerCount['-'] = new BarcodeCharacter('-', 10, new byte[] { 1, 1, 2, 1, 1 });
			managerCount['*'] = new BarcodeCharacter('*', 0, new byte[] { 1, 1, 2, 2, 1 });
		}
         
		protected internal override char[] GetCheckSumSymbols()
		{
			if (enableCheckSum)
			{
				char checkC = '\0';
				char checkK = '\0';
				int checkValue = 0;
				string str = data;
				int length = str.Length;
				for (int i = 0; i < length; i++)
				{
					// Weights run 1 to 10 from the rightmost character and repeat. For "12", '1'
					// has weight 2 and '2' weight 1, giving 4 % 11 = 4, so C is '4'.
					int weight = (length - i) % 10;
					if (weight == 0)
						weight = 10;
					BarcodeCharacter pattern = managerCount[str[i]];
					if (pattern != null)
						checkValue += pattern.Value * weight;
				}
				checkValue %= 11;
				checkC = GetSymbolByValue(checkValue);
				if (checkC != '\0')
					str = str + checkC.ToString();

				// K is computed only when data plus C reaches 10 characters, using weights 1 to 9
				// from the right with C included.
				if (str.Length >= 10)
				{
					checkValue = 0;
					length = str.Length;
					for (int j = 0; j < length; j++)
					{
						int weight2 = (length - j) % 9;
						if (weight2 == 0)
							weight2 = 9;
						BarcodeCharacter pattern2 = managerCount[str[j]];
						if (pattern2 != null)
							checkValue += pattern2.Value * weight2;
					}
					checkValue %= 11;
					checkK = GetSymbolByValue(checkValue);
				}
				// Result holds C alone or C then K; null is returned when the checksum is off.
				int count = 1;
				if (checkK != '\0')
					count++;
				char[] chArray = new char[count];
				chArray[0] = checkC;
				if (checkK != '\0')
					chArray[1] = checkK;
				return chArray;
			}
			return null;
		}
	}
}
