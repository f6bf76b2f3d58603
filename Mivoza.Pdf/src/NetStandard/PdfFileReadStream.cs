using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The buffered, seekable read stream PdfFileParser parses a PDF file from. BufferedReadStream is
	/// that stream under another name; this is it.
	/// </summary>
	internal class PdfFileReadStream : BufferedReadStream
	{
		internal PdfFileReadStream(Stream stream)
			: base(stream)
		{
		}
	}
}
