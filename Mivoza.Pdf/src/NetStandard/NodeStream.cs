namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The single-byte WinAnsi encoding as the font writers and name readers use it: QuoteActivity
	/// turns text into bytes, DetachBitmap bytes into text (see WinAnsiEncoding).
	/// </summary>
	internal class NodeStream : WinAnsiEncoding
	{
		private static NodeStream instance;

		internal NodeStream()
		{
		}

		/// <summary>
		/// The shared instance.
		/// </summary>
		internal static NodeStream ListWindow
		{
			get
			{
				if (instance == null)
				{
					instance = new NodeStream();
				}
				return instance;
			}
		}

		internal byte[] QuoteActivity(string text)
		{
			return SortConnection(text);
		}

		internal string DetachBitmap(byte[] data, int offset, int count)
		{
			return DisconnectServer(data, offset, count);
		}
	}
}
