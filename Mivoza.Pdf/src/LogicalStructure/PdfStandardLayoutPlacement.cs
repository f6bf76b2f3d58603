namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Standard layout attribute Placement.
    /// </summary>
    public enum PdfStandardLayoutPlacement
    {
        Block = 0
    }
}
