using Mivoza.Pdf.Core.Exceptions;

namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// Base of the errors raised while decoding an image.
    /// </summary>
    public class PdfImageDecodeException : PdfException
    {
        public PdfImageDecodeException(string message)
            : base(message) { }
    }
}
