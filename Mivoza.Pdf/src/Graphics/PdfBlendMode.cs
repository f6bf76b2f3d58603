namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Blend modes (/BM of a graphic state); each name is the PDF name it writes. The values follow
    /// the order of the PDF specification (separable modes, then Hue to Luminosity), which the
    /// renderer's table of blend compositors is indexed by; None (no /BM) is -1.
    /// </summary>
    public enum PdfBlendMode
    {
        None = -1,
        Normal = 0,
        Multiply = 1,
        Screen = 2,
        Overlay = 3,
        Darken = 4,
        Lighten = 5,
        ColorDodge = 6,
        ColorBurn = 7,
        HardLight = 8,
        SoftLight = 9,
        Difference = 10,
        Exclusion = 11,
        Hue = 12,
        Saturation = 13,
        Color = 14,
        Luminosity = 15,
        Copy = 16
    }
}
