namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Color space families.
    /// </summary>
    public enum PdfColorSpaceType
    {
        Unknown = 0,
        CalGray = 1,
        CalRgb = 2,
        Cmyk = 3,
        DeviceCmyk = 4,
        DeviceGray = 5,
        DeviceN = 6,
        DeviceRgb = 7,
        Gray = 8,
        Icc = 9,
        IccBased = 10,
        Indexed = 11,
        Lab = 12,
        Pattern = 13,
        Rgb = 14,
        Separation = 15
    }
}
