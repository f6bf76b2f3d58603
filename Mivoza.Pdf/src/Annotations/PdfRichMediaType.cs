namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Rich media content types.
    /// </summary>
    public enum PdfRichMediaType
    {
        Unknown = 0,
        Flash = 1,
        Sound = 2,
        ThreeD = 3,
        Video = 4
    }
}
