/*
 * Exception type for failures while handling PNG image data.
 */
namespace Mivoza.Pdf.Imaging.Png;

public class PngDecodeException : PdfImageDecodeException
{
	public PngDecodeException(string message)
		: base(message)
	{
	}
}
