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
		WhiteIsZero = 0,
		/// <summary>
		/// BlackIsZero.
		/// </summary>
		BlackIsZero = 1,
		/// <summary>
		/// RGB.
		/// </summary>
		RGB = 2,
		/// <summary>
		/// Palette colour.
		/// </summary>
		Palette = 3,
		/// <summary>
		/// Separated (CMYK).
		/// </summary>
		CMYK = 5
	}
}
