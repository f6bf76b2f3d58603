/*
 * Font metrics that map character codes to widths through a replaceable dictionary, with a
 * settable default for codes the dictionary lacks.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
	internal class PdfCidFontMetrics : PdfFontMetrics
	{
		private Dictionary<int, double> widths;

		private double defaultWidth;

		internal PdfCidFontMetrics(string fontName, double ascent, double descent, double leading, double capHeight, double xHeight, double stemV, double stemH, double avgWidth, double maxWidth, double[] fontBBox)
			: base(fontName, ascent, descent, leading, capHeight, xHeight, stemV, stemH, avgWidth, maxWidth, fontBBox)
		{
			this.widths = new Dictionary<int, double>();
		}

		internal Dictionary<int, double> Widths
		{
			get
			{
				return this.widths;
			}
			set
			{
				this.widths = value;
			}
		}

		internal double DefaultWidth
		{
			get
			{
				return this.defaultWidth;
			}
			set
			{
				this.defaultWidth = value;
			}
		}

		/// <summary>
		/// Looks the code up in the widths dictionary and falls back to DefaultWidth, which is 0
		/// until set; the double is truncated toward zero, so 499.9 returns 499.
		/// </summary>
		internal override int ShowServer(int code)
		{
			double width = 0.0;
			if (!this.widths.TryGetValue(code, out width))
			{
				width = this.defaultWidth;
			}
			return (int)width;
		}
	}
}
