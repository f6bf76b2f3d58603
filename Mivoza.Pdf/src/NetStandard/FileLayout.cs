using System.IO;
using JBig2Decoder.NETStandard;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A JBIG2 decoding context (FunctionScope, OutlineDesigner): the data handed in, the
	/// context of the global segments it refers to, and the page once decoded. The decoding is
	/// JBig2Decoder.NETStandard's.
	/// </summary>
	internal class FileLayout
	{
		internal FileLayout(int options, FileLayout globals)
		{
			Options = options;
			Globals = globals;
			Data = new MemoryStream();
		}

		internal int Options { get; private set; }

		internal FileLayout Globals { get; private set; }

		internal MemoryStream Data { get; private set; }

		internal JBIG2Bitmap Page { get; set; }
	}
}
