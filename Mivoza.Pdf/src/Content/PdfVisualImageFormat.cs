namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Formats of the image data of a visual image.
    /// </summary>
    public enum PdfVisualImageFormat
    {
        Jpeg = 0,
        Jpeg2000 = 1,
        Raw = 2
    }
}
