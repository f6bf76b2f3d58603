using Mivoza;
using Mivoza.Pdf;
using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// An encoding that maps nothing: every lookup reports no code, no text and no bytes.
	/// </summary>
	internal class EmptyEncoding : PdfEncoding
	{
		// Methods
		public EmptyEncoding()
		{
		}

		internal override void AllocateAspect(int vIndex, string glyph)
		{
		}

		internal override int ChangePlugin(char vChar)
		{
			return -1;
		}

		internal override char[] JoinSymbol(int vIndex)
		{
			return null;
		}

		internal override byte[] SortConnection(string vText)
		{
			return null;
		}

		internal override int SortConnection(string vText, byte[] pBytes, int pIndex)
		{
			return 0;
		}

		internal override string DisconnectServer(byte[] pBytes, int pIndex, int pCount)
		{
			return null;
		}
	}
}
