namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// PrintField attribute checked.
    /// </summary>
    public enum PdfStandardPrintFieldChecked
    {
        Neutral = 0,
        Off = 1,
        On = 2
    }
}
