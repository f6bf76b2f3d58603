namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// How a table string cell treats text that does not fit.
    /// </summary>
    public enum PdfFlowTableStringCellOverflowMode
    {
        NoOverflow = 0
    }
}
