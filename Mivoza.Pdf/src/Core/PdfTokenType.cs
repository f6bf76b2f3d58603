namespace Mivoza.Pdf.Core
{
    /// <summary>
    /// Kinds of tokens the content lexer returns.
    /// </summary>
    public enum PdfTokenType
    {
        ArrayEnd = 0,
        ArrayStart = 1,
        EndOfStream = 2,
        Error = 3,
        Keyword = 4,
        String = 5
    }
}
