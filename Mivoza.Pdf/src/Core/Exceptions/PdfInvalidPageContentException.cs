namespace Mivoza.Pdf.Core.Exceptions
{
    /// <summary>
    /// Thrown when a page content stream cannot be parsed.
    /// </summary>
    public class PdfInvalidPageContentException : PdfException
    {
        public PdfInvalidPageContentException(string message)
            : base(message) { }
    }
}
