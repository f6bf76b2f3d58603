using System;
using Mivoza.Pdf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Mostly single-bit flags; generatorInstance and windowHandle share 33554432, so testing
    /// either flag also matches the other.
    /// </summary>
    [Flags]
    enum PdfFieldFlags
    {
        idLength = 1,
        parentGenerator = 2,
        previousKeywords = 4,
        childKeywords = 16384,
        addressCollection = 32768,
        versionPosition = 65536,
        windowHandle = 33554432,
        handlerLength = 4096,
        timerLength = 8192,
        valuesDisposed = 1048576,
        previousPropStore = 4194304,
        idCollection = 8388608,
        colorCount = 16777216,
        generatorInstance = 33554432,
        dataSet = 131072,
        nextQuery = 262144,
        childWrapper = 524288,
        firstOptions = 2097152,
        currentSession = 67108864,
    }
}
