namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Image orientations, with the EXIF orientation values.
    /// </summary>
    public enum PdfImageOrientation
    {
        TopLeft = 1,
        TopRight = 2,
        BottomRight = 3,
        BottomLeft = 4,
        LeftTop = 5,
        RightTop = 6,
        RightBottom = 7,
        LeftBottom = 8
    }
}
