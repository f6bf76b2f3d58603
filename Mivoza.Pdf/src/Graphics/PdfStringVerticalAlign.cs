namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Vertical text alignment.
    /// </summary>
    public enum PdfStringVerticalAlign
    {
        Top = 0,
        Middle = 1,
        Bottom = 2
    }
}
