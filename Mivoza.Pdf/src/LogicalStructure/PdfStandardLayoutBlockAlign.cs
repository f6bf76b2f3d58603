namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Standard layout attribute BlockAlign.
    /// </summary>
    public enum PdfStandardLayoutBlockAlign
    {
        Before = 0
    }
}
