namespace Mivoza.Pdf.Imaging.Tiff
{
    /// <summary>
    /// The exception that is thrown when tiff decoding fails.
    /// </summary>
    public class TiffDecodeException : PdfImageDecodeException
    {
        public TiffDecodeException(string message)
            : base(message) { }
    }
}
