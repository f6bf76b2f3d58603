namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Integer codes with gaps; the member order follows the values except for the last entry.
	/// </summary>
	internal enum StoreHelper
	{
		/// <summary>
		/// Values start at 0xfe, so default(StoreHelper) matches no member.
		/// </summary>
		categoryInstance = 0xfe,
		fontEnabled = 0xff,
		userDataCollection = 0x100,
		rootId = 0x101,
		parentUrl = 0x102,
		pathPosition = 0x103,
		previousUri = 0x106,
		optionsLength = 0x107,
		outputDisposed = 0x108,
		syncObjectToken = 0x109,
		childId = 0x10a,
		variable = 0x10d,
		parentQuery = 0x10e,
		cancelCache = 0x10f,
		variableDisposed = 0x110,
		nodeToken = 0x111,
		addressSet = 0x112,
		/// <summary>
		/// 0x113 and 0x114 are skipped.
		/// </summary>
		addressDisposed = 0x115,
		containerList = 0x116,
		nodeList = 0x117,
		pathDisposed = 0x118,
		colorSet = 0x119,
		rootFilter = 0x11a,
		sessionInstance = 0x11b,
		lineToken = 0x11c,
		nameID = 0x11d,
		messageInstance = 0x11e,
		nextOptions = 0x11f,
		handlerLength = 0x120,
		parentWrapper = 0x121,
		filterID = 0x122,
		generatorHandle = 0x123,
		containerEnabled = 0x124,
		nextOutput = 0x125,
		categoryHeader = 0x128,
		rootUrl = 0x129,
		rootVersion = 0x12d,
		userDataList = 0x131,
		dataInitialized = 0x132,
		wrapperDisposed = 0x13b,
		queryInstance = 0x13c,
		timerInstance = 0x13d,
		containerDisposed = 0x13e,
		generatorMap = 0x13f,
		filterToken = 0x140,
		messageHeader = 0x141,
		handlerToken = 0x142,
		logSet = 0x143,
		logHeader = 0x144,
		categoryAvailable = 0x145,
		idLength = 0x14c,
		firstName = 0x14d,
		addressInstance = 0x14e,
		timerCount = 0x150,
		queryAvailable = 0x151,
		parentCategory = 0x152,
		parentContainer = 0x153,
		rootColor = 0x154,
		generator = 0x155,
		wrapper = 0x156,
		/// <summary>
		/// The codes jump from 0x156 to 0x200 here.
		/// </summary>
		containerCollection = 0x200,
		containerMap = 0x201,
		lastGenerator = 0x202,
		syncObject = 0x203,
		namesPosition = 0x205,
		nextVersion = 0x206,
		previousPath = 0x207,
		firstFilter = 0x208,
		nextCategory = 0x209,
		filterInitialized = 0x211,
		rootAddress = 0x212,
		syncObjectSet = 0x213,
		queryPosition = 0x214,
		/// <summary>
		/// Far above the rest, so range checks must not assume 0x214 is the largest value.
		/// </summary>
		versionInitialized = 0x8298
	}
}
