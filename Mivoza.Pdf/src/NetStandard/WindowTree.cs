/*
 * Groups named constants in a struct that has no instance fields. Every member is const, so each
 * is read through the type name and none can change at run time. Negative shorts, small ints and
 * 0xFFFF values sit side by side, and several names share one value.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal struct WindowTree
	{
		internal const short lastVariable = -173;
		internal const short valuesPosition = -174;
		internal const short variableCache = -156;
		internal const short variableLength = -157;
		internal const short userDataID = -39;
		internal const short categoryDisposed = -110;
		internal const short parentColor = 2;
		/// <summary>
		/// Has the same value 2 as parentColor, but is typed int rather than short.
		/// </summary>
		internal const int nodePosition = 2;
		internal const int sessionCollection = 1;
		internal const int activeOptions = 38;
		/// <summary>
		/// 0xFFFF is 65535, the largest value that fits in 16 unsigned bits; activeTimer and
		/// rootQuery hold the same value.
		/// </summary>
		internal const int timerAvailable = 0xFFFF;
		internal const int activeTimer = 0xFFFF;
		internal const short uriMap = -169;
		internal const short firstCategory = -168;
		internal const short fontHeader = -161;
		internal const short filterInitialized = -160;
		internal const short currentId = -159;
		internal const int rootQuery = 0xFFFF;
		internal const short messageAvailable = -163;
		internal const short previousMessage = -164;
		internal const short rootData = 1;
		internal const short activeColor = -162;
		internal const int nextFilter = 0;
		internal const int logHeader = 1;
		internal const int containerHeader = 2;
		internal const int optionsHeader = 8;
		/// <summary>
		/// These four values (1, 4, 2, 16) are distinct single bits, so any of them can be combined
		/// with OR without overlap.
		/// </summary>
		internal const int activeVariable = 1;
		internal const int wrapperInitialized = 4;
		internal const int nameAvailable = 2;
		internal const int managerSet = 16;
		internal const short childColor = -175;
		internal const short currentSyncObject = -177;
		internal const short wrapperInstance = -109;
		internal const short previousUserData = -111;
		internal const short generatorCount = 6;
		internal const short timerCount = -112;
		/// <summary>
		/// 31 is 0x1F, the low five bits set.
		/// </summary>
		internal const int currentName = 31;
		internal const int lockToken = 3;
		internal const int syncObjectSet = 7;
		internal const int managerCount = 5;
		internal const int childOptions = 0;
		internal const int variableEnabled = 1;
		internal const int lineMap = 2;
		internal const int rootCategory = 0;
		internal const int activeName = 7;
		internal const short previousColor = -171;
	}
}
