namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// QR code error correction levels.
    /// </summary>
    public enum PdfQrBarcodeErrorCorrectionLevel
    {
        L = 0
    }
}
