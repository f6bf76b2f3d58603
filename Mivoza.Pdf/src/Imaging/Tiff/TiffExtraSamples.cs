namespace Mivoza.Pdf.Imaging.Tiff
{
    /// <summary>
    /// TIFF extra samples (tag 338).
    /// </summary>
    public enum TiffExtraSamples
    {
        AssociatedAlpha = 1
    }
}
