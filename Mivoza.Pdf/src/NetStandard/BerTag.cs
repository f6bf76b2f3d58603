namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Gaps after 6 mean values cannot be used as dense array indexes.
	/// </summary>
	internal enum BerTag
	{
		categoryInstance = 0,
		fontEnabled = 1,
		userDataCollection = 2,
		rootId = 3,
		parentUrl = 4,
		pathPosition = 5,
		previousUri = 6,
		optionsLength = 12,
		outputDisposed = 16,
		syncObjectToken = 17,
		childId = 19,
		variable = 22,
		parentQuery = 23,
		cancelCache = 24,
	}
}
