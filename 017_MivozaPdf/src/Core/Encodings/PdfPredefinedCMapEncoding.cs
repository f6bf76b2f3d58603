using System.Collections.Generic;

namespace Mivoza.Pdf.Core.Encodings
{
	/// <summary>
	/// A predefined CMap read into a table: each code (a two-byte code in content strings)
	/// stands for the text the table gives it.
	/// </summary>
	internal class PdfPredefinedCMapEncoding : PdfEncoding
	{
		private Dictionary<int, string> codeToText;
		private Dictionary<char, int> charToCode;

		internal PdfPredefinedCMapEncoding()
		{
			codeToText = new Dictionary<int, string>();
			charToCode = new Dictionary<char, int>();
		}

		internal override void AllocateAspect(int code, string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			codeToText[code] = text;
			if (text.Length == 1 && !charToCode.ContainsKey(text[0]))
			{
				charToCode[text[0]] = code;
			}
		}

		internal override int ChangePlugin(char character)
		{
			int code;
			return charToCode.TryGetValue(character, out code) ? code : -1;
		}

		/// <summary>
		/// Returns null for a code the table does not hold.
		/// </summary>
		internal override char[] JoinSymbol(int code)
		{
			string text;
			return codeToText.TryGetValue(code, out text) ? text.ToCharArray() : null;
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
	}
}
