namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Values start at 2, so default(TiffDataType) matches no member.
	/// </summary>
	internal enum TiffDataType
	{
		categoryInstance = 2,
		fontEnabled = 3,
		userDataCollection = 4,
		rootId = 5
	}
}
