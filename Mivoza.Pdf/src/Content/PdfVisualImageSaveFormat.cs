namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Formats a visual image saves to.
    /// </summary>
    public enum PdfVisualImageSaveFormat
    {
        Native = 0,
        Png = 1,
        Raw = 2,
        Tiff = 3,
        TiffLzwCompressed = 4,
        TiffZipCompressed = 5
    }
}
