namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Members are explicitly numbered so that stored or compared values stay stable when members
	/// are added or reordered.
	/// </summary>
	internal enum BuiltInFontIndex
	{
		lastVariable = 0,
		valuesPosition = 1,
		variableCache = 2,
		variableLength = 3,
		userDataID = 4,
		categoryDisposed = 5,
		parentColor = 6,
		nodePosition = 7,
		sessionCollection = 8,
		activeOptions = 9,
		timerAvailable = 10,
		activeTimer = 11,
		uriMap = 12,
		firstCategory = 13,
		fontHeader = 14,
		filterInitialized = 15,
		currentId = 16,
		rootQuery = 17,
		messageAvailable = 18,
		previousMessage = 19,
		rootData = 20,
		activeColor = 21,
		nextFilter = 22,
		logHeader = 23,
		containerHeader = 24,
		optionsHeader = 25,
		activeVariable = 26,
		wrapperInitialized = 27,
		nameAvailable = 28,
		managerSet = 29,
		childColor = 30,
		/// <summary>
		/// This value equals activeColor (21), so both names compare equal and Enum.ToString may
		/// return either name for 21.
		/// </summary>
		currentSyncObject = 21
	}
}
