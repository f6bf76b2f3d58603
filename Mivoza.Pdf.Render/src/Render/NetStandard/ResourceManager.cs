/*
 * Computes the axis-aligned bounding box of a linked list of path items in device space. Each
 * point is mapped through a matrix, and the box is widened by any point outside it. The box can
 * optionally include the transformed origin and be padded for stroking. DoublePair is a plain
 * mutable holder for two doubles.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class PathBounds
	{
        public PathBounds() { }

        /// <summary>
        /// Takes the matrix, line width and miter limit from the graphics state, and never adds the
        /// origin.
        /// </summary>
        internal static double[] Compute(GraphicPathItem path, PdfGraphicsState state, bool includeStroke)
        {
            return Compute(path, state.CTM, state.LineWidth, state.MiterLimit, includeStroke, false);
        }

        internal static double[] Compute(GraphicPathItem path, PdfMatrix matrix, double lineWidth, double miterLimit, bool includeStroke, bool includeOrigin)
        {
            // The result is laid out as minX, minY, maxX, maxY. If path is null it stays all
            // zeros.
            double[] a = new double[4];
            PdfPoint pos = new PdfPoint();

            if (path != null)
            {
                pos.X = path.Points[0];
                pos.Y = path.Points[1];
                pos = matrix.TransformPoint(pos);
                a[0] = a[2] = pos.X;
                a[1] = a[3] = pos.Y;
            }

            if (includeOrigin)
            {
                pos.X = 0;
                pos.Y = 0;
                pos = matrix.TransformPoint(pos);
                a = Expand(a, pos);
            }

            while (path != null)
            {
                switch (path.ItemCommand)
                {
                    case GraphicPathItemCommand.MoveTo:
                    case GraphicPathItemCommand.LineTo:
                        pos.X = path.Points[0];
                        pos.Y = path.Points[1];
                        pos = matrix.TransformPoint(pos);
                        a = Expand(a, pos);
                        break;
                    // Cubic items hold three points in six values. Control points are included, so
                    // the box can be larger than the drawn curve.
                    case GraphicPathItemCommand.CurveTo:
                        pos.X = path.Points[0];
                        pos.Y = path.Points[1];
                        pos = matrix.TransformPoint(pos);
                        a = Expand(a, pos);
                        pos.X = path.Points[2];
                        pos.Y = path.Points[3];
                        pos = matrix.TransformPoint(pos);
                        a = Expand(a, pos);
                        pos.X = path.Points[4];
                        pos.Y = path.Points[5];
                        pos = matrix.TransformPoint(pos);
                        a = Expand(a, pos);
                        break;
                    // Quadratic and smooth items read two points from four values. Any other
                    // command adds nothing to the box.
                    case GraphicPathItemCommand.QuadraticCurveTo:
                    case GraphicPathItemCommand.SmoothCurveTo:
                        pos.X = path.Points[0];
                        pos.Y = path.Points[1];
                        pos = matrix.TransformPoint(pos);
                        a = Expand(a, pos);
                        pos.X = path.Points[2];
                        pos.Y = path.Points[3];
                        pos = matrix.TransformPoint(pos);
                        a = Expand(a, pos);
                        break;
                    default:
                        break;
                }

                path = path.Next;
            }

            if (includeStroke)
            {
                // Pads each side by half the larger of sin(miterLimit/2) and the line width. For
                // example, lineWidth 2 and miterLimit 10 give sin(5) ≈ -0.96, so the max is 2 and
                // each side grows by 1.
                double f = Math.Max(Math.Sin(miterLimit * 0.5), lineWidth) * 0.5;
                a[0] -= f;
                a[1] -= f;
                a[2] += f;
                a[3] += f;
            }

            return a;
        }

        /// <summary>
        /// Updates the array in place and returns the same instance.
        /// </summary>
        private static double[] Expand(double[] bounds, PdfPoint point)
        {
            if (point.X < bounds[0])
                bounds[0] = point.X;
            if (point.Y < bounds[1])
                bounds[1] = point.Y;

            if (point.X > bounds[2])
                bounds[2] = point.X;
            if (point.Y > bounds[3])
                bounds[3] = point.Y;

            return bounds;
        }
    }

    internal class DoublePair
    {
        private double first;
        private double second;

        internal DoublePair()
        {

        }

        internal DoublePair(double first, double second)
        {
            this.first = first;
            this.second = second;
        }

        internal double First
        {
            get { return first; }
            set { first = value; }
        }

        internal double Second
        {
            get { return second; }
            set { second = value; }
        }
    }
}
