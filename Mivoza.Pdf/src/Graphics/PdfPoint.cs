/*
 * A mutable x, y pair; the fields are internal so that PdfMatrix can update them in place.
 */
using System;
using System.Globalization;

namespace Mivoza.Pdf.Graphics
{
	public class PdfPoint
	{
		internal double x;
		internal double y;

		public PdfPoint()
		{
			x = 0.0f;
			y = 0.0f;
		}

		public PdfPoint(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		public PdfPoint(PdfPoint point)
		{
			if (point == null)
			{
				throw new ArgumentNullException("point");
			}
			x = point.x;
			y = point.y;
		}

		public double X
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}

		public double Y
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}

		/// <summary>
		/// Uses invariant culture with up to eight decimals, so (1.5, 2) prints as "X: 1.5; Y: 2".
		/// </summary>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "X: {0:0.########}; Y: {1:0.########}", x, y);
		}
	}
}
