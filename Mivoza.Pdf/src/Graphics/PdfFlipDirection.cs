namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Flip directions.
    /// </summary>
    public enum PdfFlipDirection
    {
        HorizontalFlip = 0,
        VerticalFlip = 1
    }
}
