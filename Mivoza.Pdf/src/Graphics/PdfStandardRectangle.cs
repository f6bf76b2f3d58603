/*
 * A rectangle kept directly as a four-number COS array in the order lower-left x, lower-left y,
 * upper-right x, upper-right y, so every setter writes through to that array. The internal
 * constructors swap corners so that lower-left never exceeds upper-right, but the LL, UR and Array
 * setters store values as given. Width and Height are derived from the corners, and their setters
 * move only the upper-right corner.
 */
using System;
using System.Globalization;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	public class PdfStandardRectangle
	{
		private PdfCosArray array;
		/// <summary>
		/// All four values are zero, which makes IsEmpty true.
		/// </summary>
		public PdfStandardRectangle()
		{
			array = new PdfCosArray(new double[] { 0.0, 0.0, 0.0, 0.0 });
		}

		/// <summary>
		/// Goes through the normalizing array constructor, so (10, 0, 5, 8) becomes (5, 0, 10, 8).
		/// </summary>
		public PdfStandardRectangle(double llx, double lly, double urx, double ury)
		 : this(new[] { llx, lly, urx, ury })
		{
		}

		/// <summary>
		/// The corners are stored as given, without any swap.
		/// </summary>
		public PdfStandardRectangle(PdfPoint ll, PdfPoint ur) : this()
		{
			LL = ll;
			UR = ur;
		}

		/// <summary>
		/// Copies through the LL and UR getters, so the new rectangle gets its own COS array.
		/// </summary>
		public PdfStandardRectangle(PdfStandardRectangle rectangle) : this()
		{
			if (rectangle == null)
			{
				throw new ArgumentNullException("rectangle");
			}
			LL = rectangle.LL;
			UR = rectangle.UR;
		}

		/// <summary>
		/// The values are read once before any swap; the swaps are done on the given COS array
		/// itself, which is then kept as it is, not copied.
		/// </summary>
		internal PdfStandardRectangle(PdfCosArray array)
		{
			double[] values = array.ReplaceContext();
			if (values[0] > values[2])
			{
				PdfCosObject item = array[0];
				array[0] = array[2];
				array[2] = item;
			}
			if (values[1] > values[3])
			{
				PdfCosObject item = array[1];
				array[1] = array[3];
				array[3] = item;
			}
			this.array = array;
		}

		/// <summary>
		/// Swaps within the caller's array, which is then passed to the new COS array.
		/// </summary>
		internal PdfStandardRectangle(double[] values)
		{
			if (values[0] > values[2])
			{
				double temp = values[0];
				values[0] = values[2];
				values[2] = temp;
			}
			if (values[1] > values[3])
			{
				double temp = values[1];
				values[1] = values[3];
				values[3] = temp;
			}
			array = new PdfCosArray(values);
		}

		internal PdfCosArray Array
		{
			get
			{
				return array;
			}
			set
			{
				array = value;
			}
		}

		public double LLX
		{
			get
			{
				return array.GetElementAsNumber(0);
			}
			internal set
			{
				array[0] = new PdfCosNumber(value);
			}
		}
		public double LLY
		{
			get
			{
				return array.GetElementAsNumber(1);
			}
			internal set
			{
				array[1] = new PdfCosNumber(value);
			}
		}
		public PdfPoint LL
		{
			get
			{
				return new PdfPoint(array.GetElementAsNumber(0), array.GetElementAsNumber(1));
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("LL");
				}
				array[0] = new PdfCosNumber(value.X);
				array[1] = new PdfCosNumber(value.Y);
			}
		}

		public double URX
		{
			get
			{
				return array.GetElementAsNumber(2);
			}
			internal set
			{
				array[2] = new PdfCosNumber(value);
			}
		}
		public double URY
		{
			get
			{
				return array.GetElementAsNumber(3);
			}
			internal set
			{
				array[3] = new PdfCosNumber(value);
			}
		}

		public PdfPoint UR
		{
			get
			{
				return new PdfPoint(array.GetElementAsNumber(2), array.GetElementAsNumber(3));
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("UR");
				}
				array[2] = new PdfCosNumber(value.X);
				array[3] = new PdfCosNumber(value.Y);
			}
		}

		public double Width
		{
			get
			{
				return URX - LLX;
			}
			// A negative width throws; otherwise URX becomes LLX plus the width, so LLX stays
			// where it is.
			internal set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("Width cannot be less than zero.");
				}
				URX = LLX + value;
			}
		}
		public double Height
		{
			get
			{
				return URY - LLY;
			}
			internal set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("Height cannot be less than zero.");
				}
				URY = LLY + value;
			}
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "[LLX:{0:0.######} LLY:{1:0.######} URX:{2:0.######} URY:{3:0.######} W:{4:0.######} H:{5:0.######} ]", LLX, LLY, URX, URY, Width, Height);
		}

		public bool IsPointInRectangle(PdfPoint point)
		{
			if (point == null)
			{
				throw new ArgumentNullException("point");
			}
			return IsPointInRectangle(point.X, point.Y);
		}

		/// <summary>
		/// All edges count as inside, so a point lying on URX or URY returns true.
		/// </summary>
		public bool IsPointInRectangle(double x, double y)
		{
			return x >= LLX && x <= URX && y >= LLY && y <= URY;
		}

		internal double[] GetValues()
		{
			return array.ReplaceContext();
		}

		/// <summary>
		/// True when there is no array or all four coordinates are zero.
		/// </summary>
		internal bool IsEmpty
		{
			get
			{
				if (array == null)
				{
					return true;
				}
				return LLX == 0 && LLY == 0 && URX == 0 && URY == 0;
			}
		}

		/// <summary>
		/// Passes the lower-left and upper-right corners, with the given points, to
		/// PdfOperatorWriter.ClipPolygon and returns whatever it produces.
		/// </summary>
		internal PdfPoint[] CloneArrayArray(PdfPoint[] points)
		{
			return PdfOperatorWriter.ClipPolygon(
				new PdfPoint[]{
					new PdfPoint(LLX, LLY),
					new PdfPoint(URX, URY)
				}, points);
		}
	}
}
