namespace Mivoza.Pdf.Imaging.Bmp
{
    /// <summary>
    /// The exception that is thrown when bmp decoding fails.
    /// </summary>
    public class BmpDecodeException : PdfImageDecodeException
    {
        /// <summary>
        ///  Initializes a new instance of the <see cref="BmpDecodeException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the exception</param>
        public BmpDecodeException(string message) : base(message) { }
    }
}
