namespace Mivoza.Pdf.Core.Exceptions
{
    /// <summary>
    /// Thrown when the file holds data that cannot be parsed.
    /// </summary>
    public class PdfInvalidDataException : PdfException
    {
        public PdfInvalidDataException(string message)
            : base(message) { }
    }
}
