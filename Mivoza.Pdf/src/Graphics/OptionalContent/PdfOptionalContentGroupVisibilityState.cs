namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    /// Optional content visibility state.
    /// </summary>
    public enum PdfOptionalContentGroupVisibilityState
    {
        AlwaysVisible = 0,
        NeverVisible = 1,
        VisibleWhenOn = 2
    }
}
