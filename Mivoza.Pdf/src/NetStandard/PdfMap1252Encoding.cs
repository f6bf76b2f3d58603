/*
 * Font metrics backed by a 256-entry width array indexed directly by character code, which can be
 * replaced through Widths.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
	internal class PdfMap1252Encoding : PdfFontMetrics
	{
		private int[] fontProperties;

		internal PdfMap1252Encoding(string fontName, double ascent, double descent, double leading, double capHeight, double xHeight, double stemV, double stemH, double maxWidth, double avgWidth, double[] fontBBox)
			: base(fontName, ascent, descent, leading, capHeight, xHeight, stemV, stemH, maxWidth, avgWidth, fontBBox)
		{
			this.fontProperties = new int[256];
		}

		internal int[] Widths
		{
			get
			{
				return this.fontProperties;
			}
			set
			{
				this.fontProperties = value;
			}
		}

		/// <summary>
		/// Codes below 0, or at or beyond the array's length, return 0 rather than throwing, so a
		/// replaced array of any length is bounded by its own Length.
		/// </summary>
		internal override int ShowServer(int code)
		{
			int result = 0;
			if (code >= 0)
			{
				if (code < this.fontProperties.Length)
				{
					result = this.fontProperties[code];
				}
			}
			return result;
		}
	}
}
