using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Callback given the source stream, a save context and a long object number.
	/// </summary>
	internal delegate void StreamBodyWriteHandler(Stream sourceStream, PdfSaveContext saveContext, long objectNumber);
}
