namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Blend modes (/BM of a graphic state); each name is the PDF name it writes.
    /// </summary>
    public enum PdfBlendMode
    {
        None = 0,
        Normal = 1,
        Color = 2,
        ColorBurn = 3,
        ColorDodge = 4,
        Copy = 5,
        Darken = 6,
        Difference = 7,
        Exclusion = 8,
        HardLight = 9,
        Hue = 10,
        Lighten = 11,
        Luminosity = 12,
        Multiply = 13,
        Overlay = 14,
        Saturation = 15,
        Screen = 16,
        SoftLight = 17
    }
}
