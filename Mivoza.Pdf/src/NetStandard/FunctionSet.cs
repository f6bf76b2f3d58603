using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The buffered, seekable read stream PackageResolver parses a PDF file from. EditorToken is
	/// that stream under another name; this is it.
	/// </summary>
	internal class FunctionSet : EditorToken
	{
		internal FunctionSet(Stream stream)
			: base(stream)
		{
		}
	}
}
