namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// TIFF photometric interpretation (tag 262), as TiffDirectory reads it.
	/// </summary>
	internal enum TiffPhotometricMode
	{
		/// <summary>
		/// WhiteIsZero.
		/// </summary>
		lastVariable = 0,
		/// <summary>
		/// BlackIsZero.
		/// </summary>
		valuesPosition = 1,
		/// <summary>
		/// RGB.
		/// </summary>
		variableCache = 2,
		/// <summary>
		/// Palette colour.
		/// </summary>
		variableLength = 3,
		/// <summary>
		/// Separated (CMYK).
		/// </summary>
		categoryDisposed = 5
	}
}
