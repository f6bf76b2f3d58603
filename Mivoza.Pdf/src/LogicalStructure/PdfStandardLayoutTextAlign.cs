namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Standard layout attribute TextAlign.
    /// </summary>
    public enum PdfStandardLayoutTextAlign
    {
        Start = 0
    }
}
