/*
 * Font metrics that look up widths by code in a dictionary and fall back to DefaultWidth for any
 * code without an entry.
 */
namespace Mivoza.Pdf.NetStandard
{
	using System.Collections.Generic;
	using Mivoza.Pdf.Graphics;

	internal class BookmarkSet : PdfFontMetrics
	{
		private Dictionary<int, double> widths;
		private double defaultWidth;

		internal BookmarkSet(
			string fontFamily,
			double fontAscent,
			double fontDescent,
			double fontLeading,
			double fontCapHeight,
			double fontXHeight,
			double fontStemV,
			double fontStemH,
			double fontAvgWidth,
			double fontMaxWidth,
			double[] fontBBox) : base(
				fontFamily,
				fontAscent,
				fontDescent,
				fontLeading,
				fontCapHeight,
				fontXHeight,
				fontStemV,
				fontStemH,
				fontAvgWidth,
				fontMaxWidth,
				fontBBox)
		{
			widths = new Dictionary<int, double>();
		}

		internal Dictionary<int, double> Widths
		{
			get
			{
				return widths;
			}
			set
			{
				widths = value;
			}
		}

		internal double DefaultWidth
		{
			get
			{
				return defaultWidth;
			}
			set
			{
				defaultWidth = value;
			}
		}

		/// <summary>
		/// The width is truncated toward zero when cast to int, so 556.7 becomes 556; a missing
		/// code gives DefaultWidth, which is 0 unless it has been set.
		/// </summary>
		internal override int ShowServer(int unicodeValue)
		{
			double charWidth = 0d;
			if (!widths.TryGetValue(unicodeValue, out charWidth))
			{
				charWidth = defaultWidth;
			}

			return (int)charWidth;
		}
	}
}
