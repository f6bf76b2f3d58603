namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Values run from 0 to 23, one apart.
	/// </summary>
	internal enum PdfStreamTokenKind
	{
		categoryInstance = 0,
		fontEnabled = 1,
		userDataCollection = 2,
		rootId = 3,
		parentUrl = 4,
		pathPosition = 5,
		previousUri = 6,
		optionsLength = 7,
		outputDisposed = 8,
		syncObjectToken = 9,
		childId = 10,
		variable = 11,
		Xref = 12,
		cancelCache = 13,
		EndOfFile = 14,
		Invalid = 15,
		addressSet = 16,
		DictionaryEnd = 17,
		containerList = 18,
		nodeList = 19,
		pathDisposed = 20,
		colorSet = 21,
		Name = 22,
		String = 23
	}
}
