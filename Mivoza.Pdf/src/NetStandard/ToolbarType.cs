using Mivoza.Pdf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Codes start at 2, so zero and one are not named members.
    /// </summary>
    enum ToolbarType
    {
        idLength = 2, 
        parentGenerator = 3, 
        previousKeywords = 4, 
        childKeywords = 5,
    }
}
