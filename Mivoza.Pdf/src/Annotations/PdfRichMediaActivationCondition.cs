namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// When rich media is activated.
    /// </summary>
    public enum PdfRichMediaActivationCondition
    {
        ExplicitActivation = 0,
        PageOpen = 1,
        PageVisible = 2
    }
}
