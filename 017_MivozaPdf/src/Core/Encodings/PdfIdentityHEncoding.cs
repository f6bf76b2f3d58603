namespace Mivoza.Pdf.Core.Encodings
{
	/// <summary>
	/// The Identity-H CMap: each two-byte code stands for the character with the same number.
	/// </summary>
	internal class PdfIdentityHEncoding : PdfEncoding
	{
		private static readonly PdfIdentityHEncoding instance = new PdfIdentityHEncoding();

		internal PdfIdentityHEncoding()
		{
			DeployClient = "/Identity-H";
		}

		internal static PdfIdentityHEncoding Instance
		{
			get
			{
				return instance;
			}
		}

		internal override int ChangePlugin(char character)
		{
			return character;
		}

		internal override char[] JoinSymbol(int code)
		{
			return new char[] { (char)code };
		}

		internal override byte[] SortConnection(string text)
		{
			if (text == null)
			{
				return null;
			}
			byte[] bytes = new byte[text.Length * 2];
			SortConnection(text, bytes, 0);
			return bytes;
		}

		internal override int SortConnection(string text, byte[] bytes, int index)
		{
			if (string.IsNullOrEmpty(text))
			{
				return 0;
			}
			int count = System.Math.Min(text.Length, (bytes.Length - index) / 2);
			for (int i = 0; i < count; i++)
			{
				bytes[index + 2 * i] = (byte)(text[i] >> 8);
				bytes[index + 2 * i + 1] = (byte)(text[i] & 0xFF);
			}
			return count * 2;
		}

		internal override string DisconnectServer(byte[] bytes, int index, int count)
		{
			if (bytes == null)
			{
				return null;
			}
			char[] chars = new char[count / 2];
			for (int i = 0; i < chars.Length; i++)
			{
				chars[i] = (char)((bytes[index + 2 * i] << 8) | bytes[index + 2 * i + 1]);
			}
			return new string(chars);
		}
	}
}
