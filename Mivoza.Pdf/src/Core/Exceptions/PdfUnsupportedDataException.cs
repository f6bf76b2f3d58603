namespace Mivoza.Pdf.Core.Exceptions
{
    /// <summary>
    /// Thrown when the data is valid but not supported by the operation.
    /// </summary>
    public class PdfUnsupportedDataException : PdfException
    {
        public PdfUnsupportedDataException(string message)
            : base(message) { }
    }
}
