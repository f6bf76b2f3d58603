namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The single-byte WinAnsi encoding as the font writers and name readers use it: GetBytes
	/// turns text into bytes, GetString bytes into text (see WinAnsiEncoding).
	/// </summary>
	internal class WinAnsiTextCodec : WinAnsiEncoding
	{
		private static WinAnsiTextCodec instance;

		internal WinAnsiTextCodec()
		{
		}

		/// <summary>
		/// The shared instance.
		/// </summary>
		internal static WinAnsiTextCodec Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new WinAnsiTextCodec();
				}
				return instance;
			}
		}

		internal byte[] GetBytes(string text)
		{
			return SortConnection(text);
		}

		internal string GetString(byte[] data, int offset, int count)
		{
			return DisconnectServer(data, offset, count);
		}
	}
}
