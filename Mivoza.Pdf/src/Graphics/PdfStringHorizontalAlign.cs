namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Horizontal text alignment; the first three are the quadding values (/Q).
    /// </summary>
    public enum PdfStringHorizontalAlign
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Justified = 3
    }
}
