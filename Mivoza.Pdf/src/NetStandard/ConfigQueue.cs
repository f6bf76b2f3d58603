/*
 * Font metrics that keep widths in a 256-entry int array indexed directly by code.
 */
namespace Mivoza.Pdf.NetStandard
{
	using Mivoza.Pdf.Graphics;

	internal class ConfigQueue : PdfFontMetrics
	{
		private int[] widths;

		internal ConfigQueue(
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
			widths = new int[256];
		}

		internal int[] Widths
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

		internal override int ShowServer(int unicodeValue)
		{
			int charWidth = 0;
			// Codes outside the array, such as -1 or 300, give width 0 rather than throwing;
			// assigning a different array through Widths changes this range to that array's
			// length.
			if (unicodeValue >= 0 && unicodeValue < widths.Length)
			{
				charWidth = widths[unicodeValue];
			}

			return charWidth;
		}
	}
}
