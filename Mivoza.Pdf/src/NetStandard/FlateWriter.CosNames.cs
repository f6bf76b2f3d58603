using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Fixed PDF name objects, built once and shared by all callers.
    /// </summary>
    internal partial class FlateWriter
    {
        /// <summary>
        /// Each value keeps its leading slash, the same form FontTextConverter uses when comparing
        /// name values such as "/Identity-H".
        /// </summary>
        internal static PdfCosName xfsStructureElements = new PdfCosRawName("/XFSPDF:StructureElements");
        internal static PdfCosName xfsType = new PdfCosRawName("/XFSPDF:Type");
        internal static PdfCosName xfsTrueTypeParser = new PdfCosRawName("/XFSPDF:TrueTypeParser");
        internal static PdfCosName xfsSessionId = new PdfCosRawName("/XFSPDF:SessionID");
        internal static PdfCosName annotationsLayer = new PdfCosRawName("/AnnotationsLayer");
        internal static PdfCosName formFieldsLayer = new PdfCosRawName("/FormFieldsLayer");
    }
}
