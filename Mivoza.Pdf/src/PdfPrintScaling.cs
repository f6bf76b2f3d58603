namespace Mivoza.Pdf
{
    /// <summary>
    /// Print scaling (/PrintScaling); each name is the PDF name it writes.
    /// </summary>
    public enum PdfPrintScaling
    {
        None = 0,
        AppDefault = 1
    }
}
