namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Line ending symbols (/LE); each name is the PDF name it writes.
    /// </summary>
    public enum PdfLineEndSymbol
    {
        None = 0,
        Circle = 1,
        ClosedArrow = 2,
        OpenArrow = 3
    }
}
