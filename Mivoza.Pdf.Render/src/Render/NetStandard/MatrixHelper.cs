/*
 * Matrix helpers that build a PdfMatrix from a six-number array, measure its uniform scale, test
 * whether it keeps rectangles axis-aligned, and map a rectangle through it to new bounds.
 */
using System;
using System.Linq;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Render.NetStandard
{
	class MatrixHelper
	{
		private const double Tolerance = 2.220446049250313e-16;

		/// <summary>
		/// Square root of the absolute determinant, which is the geometric mean of the axis scales.
		/// Example: scaling x by 2 and y by 3 gives sqrt(6) ≈ 2.449.
		/// </summary>
		internal static double GetScale(PdfMatrix matrix)
		{
			return Math.Sqrt(Math.Abs(
				matrix.M11 * matrix.M22 - matrix.M12 * matrix.M21));
		}

		/// <summary>
		/// True when both off-diagonal terms or both diagonal terms are near zero, so rectangle
		/// edges stay parallel to the axes.
		/// </summary>
		internal static bool IsRectilinear(PdfMatrix matrix)
		{
			return (Math.Abs(matrix.M12) < Tolerance &&
				Math.Abs(matrix.M21) < Tolerance) ||
					(Math.Abs(matrix.M11) < Tolerance &&
						Math.Abs(matrix.M22) < Tolerance);
		}

		/// <summary>
		/// Elements 0 to 5 are passed to the matrix constructor in that order.
		/// </summary>
		internal static PdfMatrix FromArray(PdfCosArray array)
		{
			double elementValue1 = array.GetElementAsNumber(0);
			double elementValue2 = array.GetElementAsNumber(1);
			double elementValue3 = array.GetElementAsNumber(2);
			double elementValue4 = array.GetElementAsNumber(3);
			double elementValue5 = array.GetElementAsNumber(4);
			double elementValue6 = array.GetElementAsNumber(5);

			return new PdfMatrix(elementValue1, elementValue2, elementValue3,
				elementValue4, elementValue5, elementValue6);
		}

		/// <summary>
		/// rect holds x1, y1, x2, y2 and is overwritten in place.
		/// </summary>
		internal static void TransformRectangle(PdfMatrix matrix, double[] rect)
		{
			// With no off-diagonal terms, two corners are enough. A negative scale swaps them
			// first so the result keeps x1 <= x2 when the input did. Example: [0, 0, 10, 5] with
			// M11 = -1 becomes [10, 0, 0, 5], which maps to x = -10 and x = 0.
			if (Math.Abs(matrix.M12) < Tolerance &&
				Math.Abs(matrix.M21) < Tolerance)
			{
				if (matrix.M11 < 0)
				{
					var tmp = rect[0];
					rect[0] = rect[2];
					rect[2] = tmp;
				}

				if (matrix.M22 < 0)
				{
					var tmp = rect[1];
					rect[1] = rect[3];
					rect[3] = tmp;
				}

				var p1 = matrix.TransformPoint(rect[0], rect[1]);
				var p2 = matrix.TransformPoint(rect[2], rect[3]);

				rect[0] = p1.X;
				rect[1] = p1.Y;
				rect[2] = p2.X;
				rect[3] = p2.Y;
			}
			else
			{
				// Otherwise all four corners are mapped and their bounding box is taken, which
				// covers rotation and shear.
				var points = new PdfPoint[] {
						new PdfPoint(rect[0], rect[1]),
							new PdfPoint(rect[0], rect[3]),
								new PdfPoint(rect[2], rect[3]),
									new PdfPoint(rect[2], rect[1])
									};

				matrix.TransformPoints(points);

				rect[0] = Math.Min(Math.Min(points[0].X, points[1].X),
					Math.Min(points[2].X, points[3].X));

				rect[1] = Math.Min(Math.Min(points[0].Y, points[1].Y),
					Math.Min(points[2].Y, points[3].Y));

				rect[2] = Math.Max(Math.Max(points[0].X, points[1].X),
					Math.Max(points[2].X, points[3].X));

				rect[3] = Math.Max(Math.Max(points[0].Y, points[1].Y),
					Math.Max(points[2].Y, points[3].Y));
			}
		}
	}
}
