namespace Mivoza.Pdf.Graphics.FormattedContent
{
    /// <summary>
    /// Paragraph line spacing.
    /// </summary>
    public enum PdfFormattedParagraphLineSpacing
    {
        Single = 0
    }
}
