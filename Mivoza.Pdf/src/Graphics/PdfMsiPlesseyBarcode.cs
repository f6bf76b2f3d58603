namespace Mivoza.Pdf.Graphics
{
	using Mivoza.Pdf.NetStandard;

	/// <summary>
	/// Represents MSI barcode symbology.
	/// </summary>
	public class PdfMsiPlesseyBarcode : Pdf1DBarcode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfMsiPlesseyBarcode"/> class.
		/// </summary>
		public PdfMsiPlesseyBarcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfMsiPlesseyBarcode"/> class.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfMsiPlesseyBarcode(string data)
			: base(data)
		{
		}

		/// <summary>
		/// Initializes barcode fields.
		/// </summary>
		protected override void Initialize()
		{
			this.startSymbol = (char)254;
			this.stopSymbol = (char)255;

			// The check digit is on by default; clear enableCheckSum to leave it out.
			this.enableCheckSum = true;

			this.allowedSymbols = "0123456789";
			// A zero gap makes the characters abut, so the patterns alone set all spacing.
			this.intercharacterGapSize = 0f;

			// Each digit takes eight elements, and every pair sums to 3.
			managerCount['0'] = new BarcodeCharacter('0', 0, new byte[] { 1, 2, 1, 2, 1, 2, 1, 2 });
			managerCount['1'] = new BarcodeCharacter('1', 1, new byte[] { 1, 2, 1, 2, 1, 2, 2, 1 });
			managerCount['2'] = new BarcodeCharacter('2', 2, new byte[] { 1, 2, 1, 2, 2, 1, 1, 2 });
			managerCount['3'] = new BarcodeCharacter('3', 3, new byte[] { 1, 2, 1, 2, 2, 1, 2, 1 });
			managerCount['4'] = new BarcodeCharacter('4', 4, new byte[] { 1, 2, 2, 1, 1, 2, 1, 2 });
			managerCount['5'] = new BarcodeCharacter('5', 5, new byte[] { 1, 2, 2, 1, 1, 2, 2, 1 });
			managerCount['6'] = new BarcodeCharacter('6', 6, new byte[] { 1, 2, 2, 1, 2, 1, 1, 2 });
			managerCount['7'] = new BarcodeCharacter('7', 7, new byte[] { 1, 2, 2, 1, 2, 1, 2, 1 });
			managerCount['8'] = new BarcodeCharacter('8', 8, new byte[] { 2, 1, 1, 2, 1, 2, 1, 2 });
			managerCount['9'] = new BarcodeCharacter('9', 9, new byte[] { 2, 1, 1, 2, 1, 2, 2, 1 });

			// Start and stop use separate marker characters with different patterns, two and three
			// elements long.
			managerCount[(char)254] = new BarcodeCharacter((char)254, 0, new byte[] { 2, 1 });
			managerCount[(char)255] = new BarcodeCharacter((char)255, 0, new byte[] { 1, 2, 1 });
		}

		/// <summary>
		/// Get checksum symbols to render.
		/// </summary>
		/// <returns>Checksum symbols if any, otherwise null.</returns>
		protected internal override char[] GetCheckSumSymbols()
		{
			if (this.enableCheckSum)
			{
				char[] symbols = new char[1];
				int checkSumValue = 0;
				int multiplier = 2;
				// Digits are weighted from the right with 2, 3, 4, 5, 6, 7 and then back to 2.
				for (int i = data.Length - 1; i >= 0; i--)
				{
					int value = data[i] - 48;
					checkSumValue += value * multiplier;

					multiplier++;
					if (multiplier > 7)
					{
						multiplier = 2;
					}
				}

				// A remainder of zero gives digit 0; otherwise the digit is 11 minus the
				// remainder.
				if (checkSumValue % 11 == 0)
				{
					symbols[0] = (char)48;
				}
				else
				{
					// A remainder of 1 gives the value 10, which is written as the two digits '1' and '0'.
					// Example: "1234" gives 4*2 + 3*3 + 2*4 + 1*5 = 30, remainder 8, digit '3'.
					if (checkSumValue % 11 == 1)
					{
						return new char[] { '1', '0' };
					}
					symbols[0] = (char)(48 + (11 - (checkSumValue % 11)));
				}

				return symbols;
			}
			return null;
		}
	}
}
