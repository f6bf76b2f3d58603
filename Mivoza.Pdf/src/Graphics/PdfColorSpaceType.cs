namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Color space families. The renderer names the device and ICC families DeviceRgb, DeviceGray, DeviceCmyk and Icc; they are
    /// the same values as Rgb, Gray, Cmyk and IccBased, which the color spaces report.
    /// </summary>
    public enum PdfColorSpaceType
    {
        Unknown = 0,
        CalGray = 1,
        CalRgb = 2,
        Cmyk = 3,
        DeviceCmyk = Cmyk,
        DeviceGray = Gray,
        DeviceN = 6,
        DeviceRgb = Rgb,
        Gray = 8,
        Icc = IccBased,
        IccBased = 10,
        Indexed = 11,
        Lab = 12,
        Pattern = 13,
        Rgb = 14,
        Separation = 15
    }
}
