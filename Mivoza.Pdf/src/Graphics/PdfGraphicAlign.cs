namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Alignment of a graphic in its box.
    /// </summary>
    public enum PdfGraphicAlign
    {
        Center = 0,
        Far = 1,
        Near = 2
    }
}
