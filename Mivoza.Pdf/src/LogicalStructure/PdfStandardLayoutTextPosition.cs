namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Standard layout attribute TextPosition.
    /// </summary>
    public enum PdfStandardLayoutTextPosition
    {
        Normal = 0,
        Subscript = 1,
        Superscript = 2
    }
}
