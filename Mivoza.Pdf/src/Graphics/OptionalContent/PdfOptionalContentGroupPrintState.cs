namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    /// Optional content print state.
    /// </summary>
    public enum PdfOptionalContentGroupPrintState
    {
        AlwaysPrint = 0,
        NeverPrint = 1,
        PrintWhenVisible = 2
    }
}
