using Mivoza.Pdf.Imaging;

namespace Mivoza.Pdf.Core.Filters
{
  /// <summary>
  /// Represents an error that occurred during jpeg image stream decoding.
  /// </summary>
  public class JpegDecodeException : PdfImageDecodeException
  {
    /// <summary>
    /// Initializes new instance of the <see cref="JpegDecodeException"/> class.
    /// </summary>
    /// <param name="message">The error description message.</param>
    public JpegDecodeException(string message)
        : base(message)
    {
    }
  }
}
