namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    /// Optional content export state.
    /// </summary>
    public enum PdfOptionalContentGroupExportState
    {
        AlwaysExport = 0,
        ExportWhenVisible = 1,
        NeverExport = 2
    }
}
