namespace Mivoza.Pdf.Imaging.Tiff
{
    /// <summary>
    /// TIFF tags.
    /// </summary>
    public enum TiffTag
    {
        Zer0Unknown = 0,
        /// <summary>
        /// Each value is the numeric tag code as stored in a TIFF directory entry, so the values
        /// cannot be renumbered.
        /// </summary>
        ImageWidth = 256,
        ImageLength = 257,
        BitsPerSample = 258,
        Compression = 259,
        PhotometricInterpretation = 262,
        FillOrder = 266,
        StripOffsets = 273,
        SamplesPerPixel = 277,
        RowsPerStrip = 278,
        StripByteCounts = 279,
        XResolution = 282,
        YResolution = 283,
        Option = 293,
        Unit = 296,
        Palette = 320,
        ExtraSamples = 338
    }
}
