namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Standard layout attribute RubyPosition.
    /// </summary>
    public enum PdfStandardLayoutRubyPosition
    {
        Before = 0
    }
}
