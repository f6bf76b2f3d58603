namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Kinds of path items.
    /// </summary>
    public enum PdfPathItemType
    {
        CCurveTo = 0,
        CloseSubpath = 1,
        LineTo = 2,
        MoveTo = 3,
        Rectangle = 4,
        VCurveTo = 5,
        YCurveTo = 6
    }
}
