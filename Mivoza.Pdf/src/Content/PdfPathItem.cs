/*
 * Holds one path-construction step, an operator type plus its points, and turns it back into PDF
 * content-stream syntax through ToString. The copy constructor builds a new array of new points,
 * so a copy can be changed without touching its source.
 */
namespace Mivoza.Pdf.Content
{
	public class PdfPathItem
	{
		private PdfPathItemType type;

		private Mivoza.Pdf.Graphics.PdfPoint[] points;

		public PdfPathItemType Type
		{
			get
			{
				return this.type;
			}
		}

		public Mivoza.Pdf.Graphics.PdfPoint[] Points
		{
			get
			{
				return this.points;
			}
			internal set
			{
				this.points = value;
			}
		}

		internal PdfPathItem(PdfPathItemType type)
		{
			this.type = type;
		}

		/// <summary>
		/// When the source has no points, the copy keeps a null array too.
		/// </summary>
		internal PdfPathItem(PdfPathItem item)
		{
			this.type = item.Type;
			if (item.Points != null)
			{
				this.points = new Mivoza.Pdf.Graphics.PdfPoint[item.Points.Length];
				for (int i = 0; i < this.points.Length; i++)
				{
					this.points[i] = new Mivoza.Pdf.Graphics.PdfPoint(item.Points[i].X, item.Points[i].Y);
				}
			}
		}

		/// <summary>
		/// Numbers use the invariant culture and up to six decimals with trailing zeros dropped, so
		/// (12.5, 3) as a MoveTo prints "12.5 3 m". Each case reads only as many points as its
		/// operator needs, and a type not listed here returns null.
		/// </summary>
		public override string ToString()
		{
			string result = null;
			switch (this.type)
			{
			case PdfPathItemType.MoveTo:
				result = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} m", new object[]
				{
					this.points[0].X,
					this.points[0].Y
				});
				break;
			case PdfPathItemType.LineTo:
				result = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} l", new object[]
				{
					this.points[0].X,
					this.points[0].Y
				});
				break;
			// The rectangle keeps two opposite corners but re needs width and height, so they are
			// derived: points (10, 20) and (40, 70) print "10 20 30 50 re".
			case PdfPathItemType.Rectangle:
				result = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######} re", new object[]
				{
					this.points[0].X,
					this.points[0].Y,
					this.points[1].X - this.points[0].X,
					this.points[1].Y - this.points[0].Y
				});
				break;
			case PdfPathItemType.CCurveTo:
				result = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######} {4:0.######} {5:0.######} c", new object[]
				{
					this.points[0].X,
					this.points[0].Y,
					this.points[1].X,
					this.points[1].Y,
					this.points[2].X,
					this.points[2].Y
				});
				break;
			case PdfPathItemType.VCurveTo:
				result = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######} v", new object[]
				{
					this.points[0].X,
					this.points[0].Y,
					this.points[1].X,
					this.points[1].Y
				});
				break;
			case PdfPathItemType.YCurveTo:
				result = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######} y", new object[]
				{
					this.points[0].X,
					this.points[0].Y,
					this.points[1].X,
					this.points[1].Y
				});
				break;
			case PdfPathItemType.CloseSubpath:
				result = "h";
				break;
			}
			return result;
		}
	}
}
