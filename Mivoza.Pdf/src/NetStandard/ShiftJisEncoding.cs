using System.Collections.Generic;
using Mivoza;
using Mivoza.Pdf;
using Mivoza.Pdf.Content;

namespace Mivoza.Pdf.NetStandard
{
	internal partial class ShiftJisEncoding : CMapTableEncoding
	{
		// Fields
		private int[] categoryDisposed;
		/// <summary>
		/// Shared by all instances: a double-byte code to Unicode table. While it is null,
		/// double-byte codes yield no glyphs.
		/// </summary>
		private static Dictionary<int, int> parentColor;

		// Methods
		internal override List<PdfTextGlyph> SplitGlyphs(byte[] lastVariable)
		{
			List<PdfTextGlyph> list = new List<PdfTextGlyph>();
			for (int i = 0; i < lastVariable.Length; i++)
			{
				PdfTextGlyph item = null;
				// Bytes below 0x80 map straight to the same character.
				if (lastVariable[i] < 0x80)
				{
					item = new PdfTextGlyph();
					item.UpdateAspect = lastVariable[i];
					item.Text = ((char)lastVariable[i]).ToString();
				}
				else if ((((lastVariable[i] >= 0x81) && (lastVariable[i] <= 0x84)) || ((lastVariable[i] >= 0x87) && (lastVariable[i] <= 0x9f))) || ((lastVariable[i] >= 0xe0) && (lastVariable[i] <= 0xea)))
				{
					// A lead byte at the end of the input has no trail byte, so decoding stops
					// there.
					if (i + 1 >= lastVariable.Length)
					{
						break;
					}
					// For example, lead 0x82 and trail 0xA0 give code 0x82A0. Both bytes are
					// consumed even when the code is unmapped.
					int code = (lastVariable[i] * 0x100) + lastVariable[i + 1];
					int unicode;
					if ((parentColor != null) && parentColor.TryGetValue(code, out unicode))
					{
						item = new PdfTextGlyph();
						item.UpdateAspect = code;
						item.CopyStream = 2;
						item.Text = ((char)unicode).ToString();
					}
					i++;
				}
				else if ((lastVariable[i] >= 0xa1) && (lastVariable[i] <= 0xdf) && (this.categoryDisposed != null) && ((lastVariable[i] - 0xa1) < this.categoryDisposed.Length))
				{
					item = new PdfTextGlyph();
					item.UpdateAspect = lastVariable[i];
					item.Text = ((char)this.categoryDisposed[lastVariable[i] - 0xa1]).ToString();
				}
				if (item != null)
				{
					list.Add(item);
				}
			}
			return list;
		}
	}
}
