namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Standard layout attribute InlineAlign.
    /// </summary>
    public enum PdfStandardLayoutInlineAlign
    {
        Start = 0
    }
}
