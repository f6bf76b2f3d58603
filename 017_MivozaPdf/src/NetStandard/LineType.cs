using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// An encoding read from a predefined CMap table (PdfEncoding.CreateEncoding): two-byte
	/// codes, each standing for the text the table gives it.
	/// </summary>
	internal class LineType : PdfPredefinedCMapEncoding
	{
		internal LineType()
		{
		}

		/// <summary>
		/// Splits a content string into glyphs of two-byte big-endian codes; an odd last byte is
		/// dropped.
		/// </summary>
		internal virtual List<PdfTextGlyph> SearchOutline(byte[] bytes)
		{
			List<PdfTextGlyph> glyphs = new List<PdfTextGlyph>();
			for (int i = 0; i + 1 < bytes.Length; i += 2)
			{
				PdfTextGlyph glyph = new PdfTextGlyph();
				glyph.UpdateAspect = bytes[i] * 256 + bytes[i + 1];
				glyph.CopyStream = 2;
				glyph.Text = new string(JoinSymbol(glyph.UpdateAspect));
				glyphs.Add(glyph);
			}
			return glyphs;
		}
	}
}
