namespace Mivoza.Pdf
{
    /// <summary>
    /// How the document is shown when opened (/PageMode); each name is the PDF name it writes.
    /// </summary>
    public enum PdfDisplayMode
    {
        FullScreen = 0,
        UseAttachments = 1,
        UseNone = 2,
        UseOC = 3,
        UseOutlines = 4,
        UseThumbs = 5
    }
}
