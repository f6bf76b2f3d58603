namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Text markup annotation kinds; each name is the PDF subtype it writes.
    /// </summary>
    public enum PdfTextMarkupAnnotationType
    {
        Highlight = 0,
        Squiggly = 1,
        StrikeOut = 2,
        Underline = 3
    }
}
