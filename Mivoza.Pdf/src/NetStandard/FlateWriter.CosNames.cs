using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Fixed PDF name objects, built once and shared by all callers.
    /// </summary>
    internal partial class FlateWriter
    {
        internal static PdfCosName lastVariable = new PdfCosRawName("/XFSPDF:StructureElements");
        internal static PdfCosName valuesPosition = new PdfCosRawName("/XFSPDF:Type");
        internal static PdfCosName variableCache = new PdfCosRawName("/XFSPDF:TrueTypeParser");
        internal static PdfCosName variableLength = new PdfCosRawName("/XFSPDF:SessionID");
        internal static PdfCosName userDataID = new PdfCosRawName("/AnnotationsLayer");
        internal static PdfCosName categoryDisposed = new PdfCosRawName("/FormFieldsLayer");
    }
}
