namespace Mivoza.Pdf.NetStandard
{
	internal class PostalBarcodeCharacter : BarcodeCharacter
	{
		internal PostalBarcodeCharacter() : base() { }
		internal PostalBarcodeCharacter(char symbol, int value, byte[] bars) : base(symbol, value, bars) { }

		/// <summary>
		/// Ignores the ratio: n elements plus one-module gaps give 2n - 1, so 3 elements give 5.
		/// </summary>
		internal override double GetWidth(double wideToNarrowRatio)
		{
			double width = 0;
			if (pattern != null)
				width = 2 * pattern.Length - 1;
			return width;
		}
	}
}
