namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Values start at 2, so default(TiffDataType) matches no member.
	/// </summary>
	internal enum TiffDataType
	{
		Ascii = 2,
		Short = 3,
		Long = 4,
		Rational = 5
	}
}
