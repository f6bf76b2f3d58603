namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// QR code error correction levels.
    /// </summary>
    public enum PdfQrBarcodeErrorCorrectionLevel
    {
        L = 0,
        M = 1,
        Q = 2,
        H = 3
    }
}
