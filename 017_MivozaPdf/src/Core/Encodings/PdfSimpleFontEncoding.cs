using System.Collections.Generic;

namespace Mivoza.Pdf.Core.Encodings
{
	/// <summary>
	/// A single-byte font encoding: each code 0 to 255 stands for one character string (one
	/// character, or more after a Differences entry that names a ligature).
	/// </summary>
	internal class PdfSimpleFontEncoding : PdfEncoding
	{
		private string[] codeToText;
		private Dictionary<char, int> charToCode;

		internal PdfSimpleFontEncoding(string characters)
		{
			codeToText = new string[256];
			charToCode = new Dictionary<char, int>();
			for (int i = 0; i < 256; i++)
			{
				codeToText[i] = characters[i].ToString();
			}
			// Scanned downwards so that a character defined twice keeps its lower code.
			for (int i = 255; i >= 0; i--)
			{
				charToCode[characters[i]] = i;
			}
		}

		/// <summary>
		/// Maps the code to the text, replacing what the base encoding gave it.
		/// </summary>
		internal override void AllocateAspect(int code, string text)
		{
			if (code < 0 || code > 255 || string.IsNullOrEmpty(text))
			{
				return;
			}
			codeToText[code] = text;
			if (text.Length == 1)
			{
				charToCode[text[0]] = code;
			}
		}

		internal override int ChangePlugin(char character)
		{
			int code;
			return charToCode.TryGetValue(character, out code) ? code : -1;
		}

		internal override char[] JoinSymbol(int code)
		{
			if (code < 0 || code > 255)
			{
				return null;
			}
			return codeToText[code].ToCharArray();
		}

		/// <summary>
		/// A character the encoding lacks becomes a space.
		/// </summary>
		internal override byte[] SortConnection(string text)
		{
			if (text == null)
			{
				return null;
			}
			byte[] bytes = new byte[text.Length];
			SortConnection(text, bytes, 0);
			return bytes;
		}

		internal override int SortConnection(string text, byte[] bytes, int index)
		{
			if (string.IsNullOrEmpty(text))
			{
				return 0;
			}
			int count = System.Math.Min(text.Length, bytes.Length - index);
			for (int i = 0; i < count; i++)
			{
				int code = ChangePlugin(text[i]);
				bytes[index + i] = (byte)(code >= 0 ? code : 0x20);
			}
			return count;
		}

		internal override string DisconnectServer(byte[] bytes, int index, int count)
		{
			if (bytes == null)
			{
				return null;
			}
			System.Text.StringBuilder text = new System.Text.StringBuilder(count);
			for (int i = index; i < index + count; i++)
			{
				text.Append(codeToText[bytes[i]]);
			}
			return text.ToString();
		}

		internal override bool ShowServer(string text)
		{
			if (text != null)
			{
				for (int i = 0; i < text.Length; i++)
				{
					if (ChangePlugin(text[i]) == -1)
					{
						return false;
					}
				}
			}
			return true;
		}

		internal string GetString(byte[] bytes, int index, int count)
		{
			return DisconnectServer(bytes, index, count);
		}
	}
}
