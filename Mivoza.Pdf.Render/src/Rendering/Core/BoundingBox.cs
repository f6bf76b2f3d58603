using System;

namespace Mivoza.Pdf.Rendering.Core
{
	/// <summary>
	/// Integer device box; X2 and Y2 are exclusive, so Width is X2 - X1.
	/// </summary>
	public class BoundingBox
	{
		public int X1;
		public int Y1;
		public int X2;
		public int Y2;

		public BoundingBox()
		{
		}

		public BoundingBox(int x1, int y1, int x2, int y2)
		{
			X1 = x1;
			Y1 = y1;
			X2 = x2;
			Y2 = y2;
		}

		/// <summary>
		/// Device coordinates are widened to whole pixels: the lower corner is floored and the
		/// upper corner ceiled, ignoring rounding noise below 1e-6.
		/// </summary>
		public BoundingBox(double x1, double y1, double x2, double y2)
			: this((int)Math.Floor(x1 + 1e-6), (int)Math.Floor(y1 + 1e-6), (int)Math.Ceiling(x2 - 1e-6), (int)Math.Ceiling(y2 - 1e-6))
		{
		}

		public BoundingBox(BoundingBox box)
			: this(box.X1, box.Y1, box.X2, box.Y2)
		{
		}

		public int Width
		{
			get { return X2 - X1; }
		}

		public int Height
		{
			get { return Y2 - Y1; }
		}

		public static BoundingBox Intersect(BoundingBox a, BoundingBox b)
		{
			BoundingBox result = new BoundingBox();
			Intersect(a, b, ref result);
			return result;
		}

		/// <summary>
		/// Boxes that do not overlap give an empty box (X2 = X1, Y2 = Y1).
		/// </summary>
		public static void Intersect(BoundingBox a, BoundingBox b, ref BoundingBox result)
		{
			int x1 = Math.Max(a.X1, b.X1);
			int y1 = Math.Max(a.Y1, b.Y1);
			int x2 = Math.Max(x1, Math.Min(a.X2, b.X2));
			int y2 = Math.Max(y1, Math.Min(a.Y2, b.Y2));
			result = new BoundingBox(x1, y1, x2, y2);
		}

		/// <summary>
		/// A null box stands for nothing yet, so the union is the other box.
		/// </summary>
		public static BoundingBox Union(BoundingBox a, BoundingBox b)
		{
			if (a == null)
			{
				return b == null ? null : new BoundingBox(b);
			}
			if (b == null)
			{
				return new BoundingBox(a);
			}
			return new BoundingBox(Math.Min(a.X1, b.X1), Math.Min(a.Y1, b.Y1), Math.Max(a.X2, b.X2), Math.Max(a.Y2, b.Y2));
		}
	}
}
