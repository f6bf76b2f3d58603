namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Annotation border styles (/S of the border style dictionary).
    /// </summary>
    public enum PdfAnnotationBorderStyle
    {
        Beveled = 0,
        Dashed = 1,
        Inset = 2,
        Solid = 3,
        Underline = 4
    }
}
