namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Standard layout attribute TextDecorationType.
    /// </summary>
    public enum PdfStandardLayoutTextDecorationType
    {
        None = 0
    }
}
