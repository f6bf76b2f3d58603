/*
 * Holds a 2D affine transform as six numbers in PDF order [M11 M12 M21 M22 TX TY], where a point
 * maps as x' = M11*x + M21*y + TX and y' = M12*x + M22*y + TY. Translate, Rotate and Scale each
 * build a one-step matrix and fold it in through Multiply, and Invert rewrites the fields to the
 * inverse. Every mutating call changes this instance in place, so any holder of the same reference
 * sees the result. The Transform and InverseTransform methods read the six fields without changing
 * them.
 */
using System;
using System.ComponentModel;

namespace Mivoza.Pdf.Graphics
{
	public class PdfMatrix
	{
		/// <summary>
		/// Linear part of the transform: the image of the unit x vector is (M11, M12) and of the
		/// unit y vector is (M21, M22).
		/// </summary>
		private double matrixM11;
		private double matrixM12;
		private double matrixM21;
		private double matrixM22;
		/// <summary>
		/// Translation part, added after the linear part is applied.
		/// </summary>
		private double matrixOffsetX;
		private double matrixOffsetY;
		/// <summary>
		/// Identity matrix: points pass through unchanged.
		/// </summary>
		public PdfMatrix()
		{
			matrixM11 = 1.0;
			matrixM12 = 0.0;
			matrixM21 = 0.0;
			matrixM22 = 1.0;
			matrixOffsetX = 0.0;
			matrixOffsetY = 0.0;
		}

		public PdfMatrix(double m11, double m12, double m21, double m22, double tx, double ty)
		{
			matrixM11 = m11;
			matrixM12 = m12;
			matrixM21 = m21;
			matrixM22 = m22;
			matrixOffsetX = tx;
			matrixOffsetY = ty;
		}

		/// <summary>
		/// Reads the first six entries in the same order as the six-argument constructor; longer
		/// arrays have their extra entries ignored.
		/// </summary>
		internal PdfMatrix(double[] values)
		{
			matrixM11 = values[0];
			matrixM12 = values[1];
			matrixM21 = values[2];
			matrixM22 = values[3];
			matrixOffsetX = values[4];
			matrixOffsetY = values[5];
		}

		/// <summary>
		/// A null source leaves the identity set up by the chained default constructor.
		/// </summary>
		public PdfMatrix(PdfMatrix matrix) : this()
		{
			if (matrix != null)
			{
				matrixM11 = matrix.M11;
				matrixM12 = matrix.M12;
				matrixM21 = matrix.M21;
				matrixM22 = matrix.M22;
				matrixOffsetX = matrix.TX;
				matrixOffsetY = matrix.TY;
			}
		}

		public double M11
		{
			get
			{
				return matrixM11;
			}
			set
			{
				matrixM11 = value;
			}
		}

		public double M12
		{
			get
			{
				return matrixM12;
			}
			set
			{
				matrixM12 = value;
			}
		}


		public double M21
		{
			get
			{
				return matrixM21;
			}
			set
			{
				matrixM21 = value;
			}
		}

		public double M22
		{
			get
			{
				return matrixM22;
			}
			set
			{
				matrixM22 = value;
			}
		}

		public double TX
		{
			get
			{
				return matrixOffsetX;
			}
			set
			{
				matrixOffsetX = value;
			}
		}

		public double TY
		{
			get
			{
				return matrixOffsetY;
			}
			set
			{
				matrixOffsetY = value;
			}
		}

		/// <summary>
		/// Length of the image of the unit x vector; when one component is zero it skips the square
		/// root, e.g. M11=3, M12=4 gives 5.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public double XScale
		{
			get
			{
				if (matrixM12 == 0)
				{
					return matrixM11 > 0 ? matrixM11 : -matrixM11;
				}
				if (matrixM11 == 0)
				{
					return matrixM12 > 0 ? matrixM12 : -matrixM12;
				}
				return Math.Sqrt(matrixM11 * matrixM11 + matrixM12 * matrixM12);
			}
		}

		/// <summary>
		/// Length of the image of the unit y vector, computed the same way from M21 and M22.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public double YScale
		{
			get
			{
				if (matrixM21 == 0)
				{
					return matrixM22 > 0 ? matrixM22 : -matrixM22;
				}
				if (matrixM22 == 0)
				{
					return matrixM21 > 0 ? matrixM21 : -matrixM21;
				}
				return Math.Sqrt(matrixM21 * matrixM21 + matrixM22 * matrixM22);
			}
		}

		/// <summary>
		/// Square root of the absolute determinant, the geometric mean of the two axis scales;
		/// Scale(2, 8) gives sqrt(16) = 4.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public double Expansion
		{
			get
			{
				return Math.Sqrt(Math.Abs(matrixM11 * matrixM22 - matrixM12 * matrixM21));
			}
		}

		/// <summary>
		/// True when both off-diagonal terms are near zero (pure scale or flip), or both diagonal
		/// terms are near zero (a 90 or 270 degree turn with scale).
		/// </summary>
		internal bool IsAxisAligned
		{
			get
			{
				return (Math.Abs(matrixM12) < 2.220446049250313e-16 && Math.Abs(matrixM21) < 2.220446049250313e-16) ||
					(Math.Abs(matrixM11) < 2.220446049250313e-16 && Math.Abs(matrixM22) < 2.220446049250313e-16);
			}
		}

		/// <summary>
		/// Replaces this matrix with its inverse in place; a zero determinant gives infinities or
		/// NaN through double division rather than an exception.
		/// </summary>
		public void Invert()
		{
			// Holds 1/det, not the determinant itself.
			double determinant = 1.0 /
				(matrixM11 * matrixM22 - matrixM12 * matrixM21);
			double temp11 = matrixM22 * determinant;
			double temp12 = -matrixM12 * determinant;
			double temp21 = -matrixM21 * determinant;
			double temp22 = matrixM11 * determinant;
			// The new offsets are the old ones run through the new linear part and negated, so a
			// Translate(10, 5) matrix inverts to offsets (-10, -5).
			double offsetX = (-matrixOffsetX * temp11) - matrixOffsetY * temp21;
			double offsetY = (-matrixOffsetX * temp12) - matrixOffsetY * temp22;
			matrixM11 = temp11;
			matrixM12 = temp12;
			matrixM21 = temp21;
			matrixM22 = temp22;
			matrixOffsetX = offsetX;
			matrixOffsetY = offsetY;
		}

		/// <summary>
		/// Prepends the argument, the same as Multiply(matrix, false).
		/// </summary>
		public void Multiply(PdfMatrix matrix)
		{
			Multiply(matrix, false);
		}

		/// <summary>
		/// With append false the result is matrix × this, so the argument acts on points first and
		/// the current transform after; with append true it is this × matrix, so the argument acts
		/// last. Starting from identity, Translate(10, 5) then Scale(2, 2) maps (1, 1) to (12, 7):
		/// scaled first, then moved.
		/// </summary>
		public void Multiply(PdfMatrix matrix, bool append)
		{
			double temp11;
			double temp12;
			double temp21;
			double temp22;
			double offsetX;
			double offsetY;
			if (!append)
			{
				temp11 = matrixM11 * matrix.matrixM11 + matrixM21 * matrix.matrixM12;
				temp12 = matrixM12 * matrix.matrixM11 + matrixM22 * matrix.matrixM12;
				offsetX = matrixM11 * matrix.matrixOffsetX + matrixM21 * matrix.matrixOffsetY + matrixOffsetX;
				temp21 = matrixM11 * matrix.matrixM21 + matrixM21 * matrix.matrixM22;
				temp22 = matrixM12 * matrix.matrixM21 + matrixM22 * matrix.matrixM22;
				offsetY = matrixM12 * matrix.matrixOffsetX + matrixM22 * matrix.matrixOffsetY + matrixOffsetY;
			}
			else
			{
				temp11 = matrixM11 * matrix.matrixM11 + matrixM12 * matrix.matrixM21;
				temp12 = matrixM11 * matrix.matrixM12 + matrixM12 * matrix.matrixM22;
				temp21 = matrixM21 * matrix.matrixM11 + matrixM22 * matrix.matrixM21;
				temp22 = matrixM21 * matrix.matrixM12 + matrixM22 * matrix.matrixM22;
				offsetX = matrixOffsetX * matrix.matrixM11 + matrixOffsetY * matrix.matrixM21 + matrix.matrixOffsetX;
				offsetY = matrixOffsetX * matrix.matrixM12 + matrixOffsetY * matrix.matrixM22 + matrix.matrixOffsetY;
			}
			// Every product is computed into temporaries first because each one reads the old
			// fields.
			matrixM11 = temp11;
			matrixM12 = temp12;
			matrixM21 = temp21;
			matrixM22 = temp22;
			matrixOffsetX = offsetX;
			matrixOffsetY = offsetY;
		}

		public void Translate(double tx, double ty)
		{
			PdfMatrix matrix = new PdfMatrix(1.0, 0, 0, 1.0, tx, ty);
			Multiply(matrix, false);
		}

		/// <summary>
		/// The angle is in degrees; the unit x vector turns toward positive y, so 90 sends (1, 0)
		/// to about (0, 1).
		/// </summary>
		public void Rotate(double angle)
		{
			double cosAngle = Math.Cos(Math.PI * angle / 180.0);
			double sinAngle = Math.Sin(Math.PI * angle / 180.0);
			PdfMatrix matrix = new PdfMatrix(cosAngle, sinAngle, -sinAngle, cosAngle, 0.0, 0.0);
			Multiply(matrix, false);
		}

		public void Scale(double sx, double sy)
		{
			PdfMatrix matrix = new PdfMatrix(sx, 0, 0, sy, 0, 0);
			Multiply(matrix, false);
		}

		/// <summary>
		/// Moves each point object in place, so other references to the same PdfPoint see the new
		/// coordinates.
		/// </summary>
		public void TransformPoints(PdfPoint[] points)
		{
			for (int i = 0; i < points.Length; i++)
			{
				Transform(points[i]);
			}
		}

		/// <summary>
		/// Treats the array as interleaved x, y pairs; for an odd length such as 5 the loop visits
		/// indices 0 to 3 and leaves the last value as it was.
		/// </summary>
		public void TransformPoints(double[] points)
		{
			for (int i = 0; i < points.Length - 1; i += 2)
			{
				double x = matrixM11 * points[i] + matrixM21 * points[i + 1] + matrixOffsetX;
				double y = matrixM12 * points[i] + matrixM22 * points[i + 1] + matrixOffsetY;
				points[i] = x;
				points[i + 1] = y;
			}
		}

		/// <summary>
		/// Applies only the linear part, no translation, and stores new point objects in the array,
		/// leaving the original objects unchanged.
		/// </summary>
		public void TransformVectors(PdfPoint[] points)
		{
			for (int i = 0; i < points.Length; i++)
			{
				points[i] = TransformVector(points[i]);
			}
		}

		public PdfPoint TransformPoint(double x, double y)
		{
			PdfPoint point = new PdfPoint(x, y);
			Transform(point);
			return point;
		}

		/// <summary>
		/// Computes in double and narrows the result back to float.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void TransformPoint(ref float x, ref float y)
		{
			double newX = matrixM11 * x + matrixM21 * y + matrixOffsetX;
			double newY = matrixM12 * x + matrixM22 * y + matrixOffsetY;
			x = (float)newX;
			y = (float)newY;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void TransformPoint(ref double x, ref double y)
		{
			double newX = matrixM11 * x + matrixM21 * y + matrixOffsetX;
			double newY = matrixM12 * x + matrixM22 * y + matrixOffsetY;
			x = newX;
			y = newY;
		}

		/// <summary>
		/// True when each off-diagonal term is more than 1000 times smaller than the diagonal term
		/// in its row, e.g. M11 = 1 with M12 = 0.0005; a zero diagonal term always yields false.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsScaled()
		{
			return Math.Abs(M12 * 1000) < Math.Abs(M11) && Math.Abs(M21 * 1000) < Math.Abs(M22);
		}

		/// <summary>
		/// Mirror of IsScaled: the diagonal terms must be more than 1000 times smaller than the
		/// off-diagonal ones.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool Is90Rotated()
		{
			return Math.Abs(M11 * 1000) < Math.Abs(M12) && Math.Abs(M22 * 1000) < Math.Abs(M21);
		}

		public PdfPoint TransformPoint(PdfPoint point)
		{
			return TransformPoint(point.x, point.y);
		}

		public PdfPoint TransformVector(double x, double y)
		{
			var point = new PdfPoint();
			point.x = matrixM11 * x + matrixM21 * y;
			point.y = matrixM12 * x + matrixM22 * y;
			return point;
		}

		public PdfPoint TransformVector(PdfPoint point)
		{
			return TransformVector(point.X, point.Y);
		}

		public PdfPoint InverseTransformPoint(PdfPoint point)
		{
			return InverseTransformPoint(point.X, point.Y);
		}

		/// <summary>
		/// Solves for X by Cramer's rule, then back-substitutes for Y through whichever equation
		/// has a nonzero coefficient; the matrix itself is not changed, unlike Invert.
		/// </summary>
		public PdfPoint InverseTransformPoint(double x, double y)
		{
			PdfPoint point = new PdfPoint();
			point.X = (matrixM22 * (x - matrixOffsetX) - matrixM21 *
				(y - matrixOffsetY)) / (matrixM22 * matrixM11 -
				matrixM21 * matrixM12);
			// The x equation gives Y only when M21 is nonzero; otherwise the y equation divides by
			// M22 instead.
			if (matrixM21 != 0)
			{
				point.Y = (x - matrixOffsetX - matrixM11 * point.X) /
					matrixM21;
			}
			else
			{
				point.Y = (y - matrixOffsetY - matrixM12 * point.X) /
					matrixM22;
			}
			return point;
		}

		public void InverseTransformPoints(PdfPoint[] points)
		{
			for (int i = 0; i < points.Length; i++)
			{
				points[i] = InverseTransformPoint(points[i]);
			}
		}

		public static PdfMatrix TranslatedMatrix(double tx, double ty)
		{
			return new PdfMatrix(1.0, 0.0, 0.0, 1.0, tx, ty);
		}

		public static PdfMatrix RotatedMatrix(double angle)
		{
			double cosAngle = Math.Cos(Math.PI * angle / 180.0);
			double sinAngle = Math.Sin(Math.PI * angle / 180.0);
			return new PdfMatrix(cosAngle, sinAngle, -sinAngle, cosAngle, 0.0, 0.0);
		}

		public static PdfMatrix ScaledMatrix(double sx, double sy)
		{
			return new PdfMatrix(sx, 0, 0, sy, 0, 0);
		}

		/// <summary>
		/// Returns the bounding box of the four transformed corners as [minX, minY, maxX, maxY]; a
		/// 90 degree rotation turns (0, 0, 2, 1) into (-1, 0, 0, 2).
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public double[] TransformRectangle(double x1, double y1, double x2, double y2)
		{
			double[] rectangle = new double[] { x1, y1, x2, y2 };
			// When x1 is greater than x2, the corners are returned as given, without any
			// transform.
			if (x1 > x2)
			{
				return rectangle;
			}
			var point1 = TransformPoint(x1, y1);
			var point2 = TransformPoint(x1, y2);
			var point3 = TransformPoint(x2, y2);
			var point4 = TransformPoint(x2, y1);
			rectangle[0] = Math.Min(Math.Min(point1.X, point2.X), Math.Min(point3.X, point4.X));
			rectangle[1] = Math.Min(Math.Min(point1.Y, point2.Y), Math.Min(point3.Y, point4.Y));
			rectangle[2] = Math.Max(Math.Max(point1.X, point2.X), Math.Max(point3.X, point4.X));
			rectangle[3] = Math.Max(Math.Max(point1.Y, point2.Y), Math.Max(point3.Y, point4.Y));
			return rectangle;
		}

		internal double CorrectRotationAngle()
		{
			// Get the rotation angle using arcus tangens
			return Math.Atan2(matrixM12, matrixM11);
		}

		/// <summary>
		/// Builds a pure rotation with this matrix's x-axis angle, sends the vector (1, 1) through
		/// both that rotation and this matrix, and divides the results component by component.
		/// Scale(2, 3) has angle 0, so the rotation keeps (1, 1) and the result is (2, 3).
		/// </summary>
		internal PdfPoint GetTransformScale()
		{
			PdfPoint[] points = new[] { new PdfPoint(1, 1) };
			PdfPoint[] destPoints = new[] { new PdfPoint(1, 1) };
			double rotateAngle = CorrectRotationAngle() * 180.0 / Math.PI;
			PdfMatrix rotateMatrix = new PdfMatrix();
			// The angle is narrowed to float before the rotation is built.
			rotateMatrix.Rotate((float)rotateAngle);
			rotateMatrix.TransformVectors(points);
			TransformVectors(destPoints);
			PdfPoint p = new PdfPoint(1, 1);
			// A zero component of the rotated vector gives a ratio of 1 for that axis instead of a
			// division by zero.
			p.X = points[0].X == 0 ? 1 : Math.Abs(destPoints[0].X / points[0].X);
			p.Y = points[0].Y == 0 ? 1 : Math.Abs(destPoints[0].Y / points[0].Y);
			// A ratio of zero on one axis takes the other axis's value.
			if (p.Y == 0)
			{
				p.Y = p.X;
			}
			if (p.X == 0)
			{
				p.X = p.Y;
			}
			return p;
		}

		/// <summary>
		/// Lengths of the images of the unit x and unit y vectors, the same quantities as XScale
		/// and YScale.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfPoint GetScaleFactor()
		{
			PdfPoint[] horizontalPoints = new[] { new PdfPoint(1, 0) };
			TransformVectors(horizontalPoints);
			// get length of horizontal vector
			double horizontalLength = Math.Sqrt((horizontalPoints[0].X * horizontalPoints[0].X) + (horizontalPoints[0].Y * horizontalPoints[0].Y));
			// A length within 1e-7 of 1, as rotation round-off produces, is set to exactly 1.
			if (Math.Abs(1 - horizontalLength) < 0.0000001)
			{
				horizontalLength = 1;
			}
			PdfPoint[] verticalPoints = new[] { new PdfPoint(0, 1) };
			TransformVectors(verticalPoints);
			double verticalLength = Math.Sqrt((verticalPoints[0].X * verticalPoints[0].X) + (verticalPoints[0].Y * verticalPoints[0].Y));
			if (Math.Abs(1 - verticalLength) < 0.0000001)
			{
				verticalLength = 1;
			}
			return new PdfPoint(horizontalLength, verticalLength);
		}

		/// <summary>
		/// Writes the result into the given point object; both results are held in locals first so
		/// that y is computed from the original x.
		/// </summary>
		internal void Transform(PdfPoint point)
		{
			double x = point.x * matrixM11 + point.y * matrixM21 + matrixOffsetX;
			double y = point.x * matrixM12 + point.y * matrixM22 + matrixOffsetY;
			point.x = x;
			point.y = y;
		}
	}
}
