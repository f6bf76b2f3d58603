using System.Collections.Generic;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Text layout helpers of the text engine and the text box widget. PdfTextLayoutHelper holds
	/// the same helpers under other names; these members hand on to it.
	/// </summary>
	internal static class TextLayoutHelper
	{
		/// <summary>
		/// Splits text into the lines that fit the layout's width in font.
		/// </summary>
		internal static List<string> SearchPartition(string text, PdfFont font, PdfStringLayoutOptions layout)
		{
			return PdfTextLayoutHelper.CopyBytes(text, font, layout);
		}

		/// <summary>
		/// 0 when every character is at most 255, otherwise the script class of the text
		/// (1 other, 2 Hangul, 3 CJK ideographs, 4 kana).
		/// </summary>
		internal static int RebuildControl(string text)
		{
			return PdfTextLayoutHelper.TestForScripts(text);
		}
	}
}
