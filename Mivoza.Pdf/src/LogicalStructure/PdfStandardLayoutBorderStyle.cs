namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Standard layout attribute BorderStyle.
    /// </summary>
    public enum PdfStandardLayoutBorderStyle
    {
        None = 0
    }
}
