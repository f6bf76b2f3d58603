namespace Mivoza.Pdf.Imaging.Tiff
{
    /// <summary>
    /// TIFF fill order (tag 266).
    /// </summary>
    public enum TiffFillOrder
    {
        MSBToLSB = 1
    }
}
