namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// DataMatrix symbol sizes.
    /// </summary>
    public enum DataMatrixBarcodeSize
    {
        Auto = 0
    }
}
