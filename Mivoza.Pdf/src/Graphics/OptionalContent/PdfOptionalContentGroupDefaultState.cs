namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    /// Initial state of an optional content group.
    /// </summary>
    public enum PdfOptionalContentGroupDefaultState
    {
        None = 0,
        Off = 1,
        On = 2
    }
}
