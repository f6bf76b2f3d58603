namespace Mivoza.Pdf.NetStandard
{
	using System.Collections.Generic;
	using Mivoza.Pdf.Graphics;

	internal class BookmarkSet : PdfFontMetrics
	{
		private Dictionary<int, double> logList;
		private double rootCancel;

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
			logList = new Dictionary<int, double>();
		}

		internal Dictionary<int, double> ToggleDatabase
		{
			get
			{
				return logList;
			}
			set
			{
				logList = value;
			}
		}

		internal double ClearTreeNode
		{
			get
			{
				return rootCancel;
			}
			set
			{
				rootCancel = value;
			}
		}

		internal override int ShowServer(int unicodeValue)
		{
			double charWidth = 0d;
			if (!logList.TryGetValue(unicodeValue, out charWidth))
			{
				charWidth = rootCancel;
			}

			return (int)charWidth;
		}
	}
}
