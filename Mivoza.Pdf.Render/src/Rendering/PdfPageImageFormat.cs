// ReSharper disable InconsistentNaming

namespace Mivoza.Pdf.Rendering
{
    /// <summary>
    /// Tiff has the value 0, so it is the default format.
    /// </summary>
    public enum PdfPageImageFormat
    {
        Tiff,
        TiffZipCompressed,
        TiffLzwCompressed,
        Png,
        Raw
    }
}
