namespace Mivoza.Pdf.Core.Filters
{
    /// <summary>
    /// Stream filters.
    /// </summary>
    public enum PdfFilterType
    {
        FlateDecode = 0,
        LZWDecode = 1
    }
}
