/*
 * Exception type for failures while decoding GIF image data.
 */
namespace Mivoza.Pdf.Imaging.Gif;

public class GifDecodeException : PdfImageDecodeException
{
	public GifDecodeException(string message)
		: base(message)
	{
	}
}
