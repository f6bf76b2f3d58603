using Mivoza.Pdf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Sequential up to windowHandle at 6, then sparse: 12, 16, 17, 19, 22, 23, 24.
    /// </summary>
    enum DerTag
    {
        /// <summary>
        /// DerObject.Compare sorts by these numeric values, so renumbering a member changes the
        /// sort order.
        /// </summary>
        idLength = 0,
        parentGenerator = 1,
        previousKeywords = 2,
        childKeywords = 3,
        addressCollection = 4,
        versionPosition = 5,
        windowHandle = 6,
        handlerLength = 12,
        timerLength = 16,
        valuesDisposed = 17,
        previousPropStore = 19,
        idCollection = 22,
        colorCount = 23,
        generatorInstance = 24,
    }
}
