namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Where a barcode draws its text.
    /// </summary>
    public enum PdfBarcodeTextPosition
    {
        None = 0,
        Bottom = 1,
        BottomEmbedded = 2,
        Top = 3,
        TopEmbedded = 4
    }
}
