namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Widget visibility, from the annotation flags.
    /// </summary>
    public enum PdfFieldWidgetVisibility
    {
        Default = 0,
        Hidden = 1,
        HiddenPrintable = 2,
        OnlyPrint = 3,
        Visible = 4,
        VisibleNonPrintable = 5
    }
}
