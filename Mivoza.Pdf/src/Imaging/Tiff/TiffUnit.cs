namespace Mivoza.Pdf.Imaging.Tiff
{
    /// <summary>
    /// TIFF resolution unit (tag 296).
    /// </summary>
    public enum TiffUnit
    {
        Inch = 2
    }
}
