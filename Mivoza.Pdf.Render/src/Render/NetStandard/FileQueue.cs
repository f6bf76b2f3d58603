/*
 * Static helpers for PDF affine matrices: one estimates a single scale factor from the
 * determinant, one tests whether a matrix only scales or swaps axes, one builds a matrix from a
 * six-number COS array, and one maps a bounding box through a matrix in place. They share no
 * state.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;
using System;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class FileQueue
    {
        public FileQueue()
        {
            
        }

        /// <summary>
        /// The square root of the absolute determinant is the mean of the two axis scales. For
        /// example, M11=2 and M22=8 with no shear give sqrt(16)=4.
        /// </summary>
        internal static double LoadMenu(PdfMatrix matrix)
        {
            return Math.Sqrt(Math.Abs(matrix.M11 * matrix.M22 - matrix.M12 * matrix.M21));
        }

        internal static bool ChangeTemplate(PdfMatrix matrix)
        {
            // True when both off-diagonal terms are below double epsilon (pure scale or flip), or
            // when both diagonal terms are (a 90-degree axis swap).
            return Math.Abs(matrix.M12) < 2.220446049250313E-16 && Math.Abs(matrix.M21) < 2.220446049250313E-16 ||
                   (Math.Abs(matrix.M11) < 2.220446049250313E-16 && Math.Abs(matrix.M22) < 2.220446049250313E-16);
        }

        internal static PdfMatrix ViewLine(PdfCosArray array)
        {
            // The first six elements are read in order as M11, M12, M21, M22, dx, dy.
            double M11 = array.GetElementAsNumber(0);
            double M12 = array.GetElementAsNumber(1);
            double M21 = array.GetElementAsNumber(2);
            double M22 = array.GetElementAsNumber(3);
            double dx = array.GetElementAsNumber(4);
            double dy = array.GetElementAsNumber(5);
            return new PdfMatrix(M11, M12, M21, M22, dx, dy);
        }

        internal static void UnregisterStream(PdfMatrix matrix, double[] bounds)
        {
            // bounds holds x0, y0, x1, y1. With no rotation or shear, mapping two corners
            // suffices. Swapping edges first for a negative scale keeps min before max: M11=-1
            // with x 0..10 becomes 10..0, which maps to -10..0.
            if (Math.Abs(matrix.M12) < 2.220446049250313E-16 && Math.Abs(matrix.M21) < 2.220446049250313E-16)
            {
                if (matrix.M11 < 0.0)
                {
                    double num = bounds[0];
                    bounds[0] = bounds[2];
                    bounds[2] = num;
                }
                if (matrix.M22 < 0.0)
                {
                    double num = bounds[1];
                    bounds[1] = bounds[3];
                    bounds[3] = num;
                }
                PdfPoint pdfPoint1 = matrix.TransformPoint(bounds[0], bounds[1]);
                PdfPoint pdfPoint2 = matrix.TransformPoint(bounds[2], bounds[3]);
                bounds[0] = pdfPoint1.X;
                bounds[1] = pdfPoint1.Y;
                bounds[2] = pdfPoint2.X;
                bounds[3] = pdfPoint2.Y;
            }
            else
            {
                // Under rotation or shear, all four corners are mapped and their enclosing
                // axis-aligned box is kept, which may be larger than the rotated rectangle.
                PdfPoint[] pdfPointArray = new PdfPoint[4]
                {
                    new PdfPoint(bounds[0], bounds[1]),
                    new PdfPoint(bounds[0], bounds[3]),
                    new PdfPoint(bounds[2], bounds[3]),
                    new PdfPoint(bounds[2], bounds[1])
                };
                matrix.TransformPoints(pdfPointArray);
                bounds[0] = Math.Min(Math.Min(pdfPointArray[0].X, pdfPointArray[1].X), Math.Min(pdfPointArray[2].X, pdfPointArray[3].X));
                bounds[1] = Math.Min(Math.Min(pdfPointArray[0].Y, pdfPointArray[1].Y), Math.Min(pdfPointArray[2].Y, pdfPointArray[3].Y));
                bounds[2] = Math.Max(Math.Max(pdfPointArray[0].X, pdfPointArray[1].X), Math.Max(pdfPointArray[2].X, pdfPointArray[3].X));
                bounds[3] = Math.Max(Math.Max(pdfPointArray[0].Y, pdfPointArray[1].Y), Math.Max(pdfPointArray[2].Y, pdfPointArray[3].Y));
            }
        }
    }
}
