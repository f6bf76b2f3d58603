namespace Mivoza.Pdf.Core.Exceptions
{
    /// <summary>
    /// Thrown when the encryption dictionary of a file is invalid or not supported.
    /// </summary>
    public class PdfEncryptionException : PdfException
    {
        public PdfEncryptionException(string message)
            : base(message) { }
    }
}
