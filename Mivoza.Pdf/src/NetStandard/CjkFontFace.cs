using Mivoza.Pdf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Sequential codes from zero through sessionCount at 30.
    /// </summary>
    enum CjkFontFace
    {
        idLength = 0,
        parentGenerator = 1,
        previousKeywords = 2,
        childKeywords = 3,
        addressCollection = 4,
        versionPosition = 5,
        windowHandle = 6,
        handlerLength = 7,
        timerLength = 8,
        valuesDisposed = 9,
        previousPropStore = 10,
        idCollection = 11,
        colorCount = 12,
        generatorInstance = 13,
        dataSet = 14,
        nextQuery = 15,
        childWrapper = 16,
        firstOptions = 17,
        currentSession = 18,
        syncObjectToken = 19,
        addressInitialized = 20,
        reasonCache = 21,
        nextUserData = 22,
        idHeader = 23,
        pathList = 24,
        optionsToken = 25,
        captionHandle = 26,
        propStoreEnabled = 27,
        valuesInstance = 28,
        lastContainer = 29,
        sessionCount = 30,
        /// <summary>
        /// lockID is 21, the same value as reasonCache, so converting 21 back to a name cannot tell
        /// the two apart, and a switch cannot hold a case label for each.
        /// </summary>
        lockID = 21,
    }
}
