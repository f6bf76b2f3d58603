namespace Mivoza.Pdf.Core.Exceptions
{
    /// <summary>
    /// Thrown when the password given does not open an encrypted file.
    /// </summary>
    public class PdfInvalidPasswordException : PdfException
    {
        public PdfInvalidPasswordException(string message)
            : base(message) { }
    }
}
