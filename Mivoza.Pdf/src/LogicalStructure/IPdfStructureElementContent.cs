using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// What a structure element can hold as its /K entry: another element, a marked-content
    /// reference or identifier, an object reference or a list of these.
    /// </summary>
    public interface IPdfStructureElementContent
    {
        /// <summary>
        /// Gets the COS object written as the content.
        /// </summary>
        PdfCosObject CosContent { get; }
    }
}
