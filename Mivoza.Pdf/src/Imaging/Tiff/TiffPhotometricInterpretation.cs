namespace Mivoza.Pdf.Imaging.Tiff
{
    /// <summary>
    /// TIFF photometric interpretation (tag 262).
    /// </summary>
    public enum TiffPhotometricInterpretation
    {
        WhiteIsZero = 0,
        BlackIsZero = 1,
        RGB = 2,
        Palette = 3,
        CMYK = 5
    }
}
