namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Standard layout attribute RubyAlign.
    /// </summary>
    public enum PdfStandardLayoutRubyAlign
    {
        Distribute = 0
    }
}
