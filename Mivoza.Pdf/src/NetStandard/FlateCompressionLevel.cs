namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Names that share a value are aliases; switch statements cannot list both.
	/// </summary>
	internal enum FlateCompressionLevel
	{
		categoryInstance = 0,
		fontEnabled = 0,
		userDataCollection = 1,
		rootId = 1,
		parentUrl = 2,
		pathPosition = 3,
		previousUri = 4,
		optionsLength = 5,
		outputDisposed = 6,
		syncObjectToken = 6,
		childId = 7,
		variable = 8,
		parentQuery = 9,
		cancelCache = 9
	}
}
