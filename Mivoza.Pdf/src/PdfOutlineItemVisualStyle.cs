namespace Mivoza.Pdf
{
    /// <summary>
    /// Outline item text styles (/F of an outline item).
    /// </summary>
    public enum PdfOutlineItemVisualStyle
    {
        Normal = 0,
        Italic = 1,
        Bold = 2,
        BoldItalic = 3
    }
}
