namespace Mivoza.Pdf.NetStandard
{
	internal class PostalBarcodeCharacter : BarcodeCharacter
	{
		internal PostalBarcodeCharacter() : base() { }
		internal PostalBarcodeCharacter(char symbol, int value, byte[] bars) : base(symbol, value, bars) { }

		/// <summary>
		/// Ignores the ratio: n elements plus one-module gaps give 2n - 1, so 3 elements give 5.
		/// </summary>
		internal override double SearchPlugin(double wideToNarrowRatio)
		{
			double width = 0;
			if (variableCache != null)
				width = 2 * variableCache.Length - 1;
			return width;
		}
	}
}
