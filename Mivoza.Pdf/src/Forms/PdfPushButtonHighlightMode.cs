namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Push button highlighting modes (/H).
    /// </summary>
    public enum PdfPushButtonHighlightMode
    {
        None = 0,
        Invert = 1,
        Outline = 2,
        Push = 3
    }
}
