namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// When rich media is deactivated.
    /// </summary>
    public enum PdfRichMediaDeactivationCondition
    {
        ExplicitDeactivation = 0,
        PageClose = 1,
        PageInvisible = 2
    }
}
