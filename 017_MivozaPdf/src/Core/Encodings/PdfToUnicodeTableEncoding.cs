using System.Collections.Generic;

namespace Mivoza.Pdf.Core.Encodings
{
	/// <summary>
	/// The map of a font's /ToUnicode CMap: the text of each code, and for each code the number
	/// of bytes it takes in a string (one or two), as the CMap's source codes give it.
	/// </summary>
	internal class PdfToUnicodeTableEncoding : PdfEncoding
	{
		private Dictionary<int, string> codeToText;
		private Dictionary<int, int> codeLengths;

		internal PdfToUnicodeTableEncoding()
		{
			codeToText = new Dictionary<int, string>();
			codeLengths = new Dictionary<int, int>();
		}

		internal override void AllocateAspect(int code, string text)
		{
			if (text != null)
			{
				codeToText[code] = text;
			}
		}

		/// <summary>
		/// Returns null for a code the map does not hold.
		/// </summary>
		internal override char[] JoinSymbol(int code)
		{
			string text;
			return codeToText.TryGetValue(code, out text) ? text.ToCharArray() : null;
		}

		internal override int ChangePlugin(char character)
		{
			foreach (KeyValuePair<int, string> entry in codeToText)
			{
				if (entry.Value.Length == 1 && entry.Value[0] == character)
				{
					return entry.Key;
				}
			}
			return -1;
		}

		internal void SetCodeLength(int code, int length)
		{
			codeLengths[code] = length;
		}

		internal bool IsOneByteCode(int code)
		{
			int length;
			return codeLengths.TryGetValue(code, out length) && length == 1;
		}

		internal bool IsTwoByteCode(int code)
		{
			int length;
			return codeLengths.TryGetValue(code, out length) && length == 2;
		}
	}
}
