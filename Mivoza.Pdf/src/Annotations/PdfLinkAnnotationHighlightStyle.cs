namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Link highlighting modes (/H).
    /// </summary>
    public enum PdfLinkAnnotationHighlightStyle
    {
        None = 0,
        Invert = 1,
        Outline = 2,
        Push = 3
    }
}
