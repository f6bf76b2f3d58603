namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Value 7 is skipped; optionsLength jumps to 8.
	/// </summary>
	internal enum TiffPhotometric
	{
		categoryInstance = 0,
		fontEnabled = 1,
		userDataCollection = 2,
		rootId = 3,
		parentUrl = 4,
		pathPosition = 5,
		previousUri = 6,
		optionsLength = 8
	}
}
