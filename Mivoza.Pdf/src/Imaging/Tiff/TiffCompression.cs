namespace Mivoza.Pdf.Imaging.Tiff
{
    /// <summary>
    /// TIFF compression schemes (tag 259).
    /// </summary>
    public enum TiffCompression
    {
        Uncompressed = 1,
        /// <summary>
        /// Names sharing 4, 5 or 32946 are aliases. They compare equal and cannot be told apart
        /// after a cast.
        /// </summary>
        CCITT1D = 2,
        Group3Fax = 3,
        Group4Fax = 4,
        CcittGroup4 = 4,
        LZW = 5,
        Lzw = 5,
        JPEG = 6,
        JPEG2 = 7,
        AdobeDeflate = 8,
        PackBits = 32773,
        Zip = 32946,
        Deflate = 32946,
        Flate = 32946
    }
}
