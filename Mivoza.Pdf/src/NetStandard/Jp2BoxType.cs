using Mivoza.Pdf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Holds 32-bit constants; the large ones are compared only as whole values, so each must stay
    /// exact.
    /// </summary>
    struct Jp2BoxType
    {
        internal const int idLength = 1651532643;
        internal const int parentGenerator = 1919251299;
        internal const int previousKeywords = 1667523942;
        internal const int childKeywords = 1668246642;
        internal const int addressCollection = 1668112752;
        internal const int versionPosition = 1785737827;
        /// <summary>
        /// The small values from windowHandle to currentSession are plain counts or switches,
        /// separate from the large codes around them.
        /// </summary>
        internal const int windowHandle = 0;
        internal const int handlerLength = 17;
        internal const int timerLength = 16;
        internal const int valuesDisposed = 1;
        internal const int previousPropStore = 0;
        /// <summary>
        /// idCollection is parentGenerator plus one, so the two differ in a single low bit.
        /// </summary>
        internal const int idCollection = 1919251300;
        internal const int colorCount = 1718909296;
        internal const int generatorInstance = 1785737760;
        internal const int dataSet = 1768449138;
        internal const int nextQuery = 7;
        internal const int childWrapper = 0;
        internal const int firstOptions = 1;
        internal const int currentSession = 256;
        internal const int syncObjectToken = 1685074537;
        internal const int addressInitialized = 1785737832;
        internal const int reasonCache = 1783636000;
        internal const int nextUserData = 1885564018;
        internal const int idHeader = 1920099697;
        internal const int pathList = 1919251232;
        internal const int optionsToken = 1970433056;
        internal const int captionHandle = 1970628964;
        internal const int propStoreEnabled = 1969843814;
        internal const int valuesInstance = 1969451892;
        internal const int lastContainer = 2020437024;
    }
}
