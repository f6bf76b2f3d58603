using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Fixed PDF name objects, built once and shared by all callers.
    /// </summary>
    internal partial class FlateWriter
    {
        internal static PdfCosName lastVariable = new FunctionEventArgs("/XFSPDF:StructureElements");
        internal static PdfCosName valuesPosition = new FunctionEventArgs("/XFSPDF:Type");
        internal static PdfCosName variableCache = new FunctionEventArgs("/XFSPDF:TrueTypeParser");
        internal static PdfCosName variableLength = new FunctionEventArgs("/XFSPDF:SessionID");
        internal static PdfCosName userDataID = new FunctionEventArgs("/AnnotationsLayer");
        internal static PdfCosName categoryDisposed = new FunctionEventArgs("/FormFieldsLayer");
    }
}
