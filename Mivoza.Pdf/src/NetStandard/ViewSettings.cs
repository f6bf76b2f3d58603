using Mivoza.Pdf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Six sequential codes from zero.
    /// </summary>
    enum ViewSettings
    {
        idLength = 0,
        parentGenerator = 1,
        previousKeywords = 2,
        childKeywords = 3,
        addressCollection = 4,
        versionPosition = 5,
    }
}
