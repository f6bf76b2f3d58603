namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// List attribute ListNumbering.
    /// </summary>
    public enum PdfStandardListNumbering
    {
        None = 0
    }
}
