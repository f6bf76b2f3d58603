namespace Mivoza.Pdf.Imaging.Tiff
{
    /// <summary>
    /// TIFF field types.
    /// </summary>
    public enum TiffType
    {
        SHORT = 3,
        LONG = 4,
        RATIONAL = 5
    }
}
