namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Value 7 is skipped; CIELab jumps to 8.
	/// </summary>
	internal enum TiffPhotometric
	{
		WhiteIsZero = 0,
		BlackIsZero = 1,
		RGB = 2,
		Palette = 3,
		TransparencyMask = 4,
		CMYK = 5,
		YCbCr = 6,
		CIELab = 8
	}
}
