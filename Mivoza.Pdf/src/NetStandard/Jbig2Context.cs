using System.IO;
using JBig2Decoder.NETStandard;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A JBIG2 decoding context (Jbig2Decoding, Jbig2PageDecoder): the data handed in, the
	/// context of the global segments it refers to, and the page once decoded. The decoding is
	/// JBig2Decoder.NETStandard's.
	/// </summary>
	internal class Jbig2Context
	{
		internal Jbig2Context(int options, Jbig2Context globals)
		{
			Options = options;
			Globals = globals;
			Data = new MemoryStream();
		}

		internal int Options { get; private set; }

		internal Jbig2Context Globals { get; private set; }

		internal MemoryStream Data { get; private set; }

		internal JBIG2Bitmap Page { get; set; }
	}
}
