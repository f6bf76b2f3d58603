namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// QR code character sets.
    /// </summary>
    public enum PdfQrBarcodeCharacterSet
    {
        ISO88591 = 0,
        UTF8 = 1
    }
}
