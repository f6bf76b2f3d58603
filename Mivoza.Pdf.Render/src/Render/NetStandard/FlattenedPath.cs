using System;
using System.Collections.Generic;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// A path flattened to polylines: curves become line segments fine enough for the device
    /// scale (expansion) they are drawn at. Each polyline holds x, y pairs; Closed tells whether
    /// its subpath was closed.
    /// </summary>
    internal class FlattenedPath
    {
        /// <summary>
        /// Kept in step with Closed: entry i of each describes the same subpath.
        /// </summary>
        internal List<double[]> Polylines = new List<double[]>();
        internal List<bool> Closed = new List<bool>();

        private double scale;
        private List<double> current;
        private double startX;
        private double startY;
        private double lastX;
        private double lastY;

        internal FlattenedPath(double expansion)
        {
            scale = expansion;
        }

        /// <summary>
        /// Flattens the items from start on; with transform set the points are first mapped by
        /// matrix, otherwise they stay in user space.
        /// </summary>
        internal void Flatten(GraphicPathItem start, PdfMatrix matrix, bool transform)
        {
            for (GraphicPathItem item = start; item != null; item = item.Next)
            {
                double[] points = item.Points;
                if (transform && points != null && points.Length > 0)
                {
                    // Works on a copy so the path item's own points stay in user space.
                    points = (double[])points.Clone();
                    for (int i = 0; i + 1 < points.Length; i += 2)
                    {
                        PdfPoint p = matrix.TransformPoint(points[i], points[i + 1]);
                        points[i] = p.X;
                        points[i + 1] = p.Y;
                    }
                }
                switch (item.ItemCommand & GraphicPathItemCommand.Mask)
                {
                    case GraphicPathItemCommand.MoveTo:
                        // A new subpath ends the pending one as open. A MoveTo with no segments
                        // after it adds no polyline.
                        Flush(false);
                        startX = lastX = points[0];
                        startY = lastY = points[1];
                        break;
                    case GraphicPathItemCommand.LineTo:
                        LineTo(points[0], points[1]);
                        break;
                    case GraphicPathItemCommand.CCurve:
                        CurveTo(points[0], points[1], points[2], points[3], points[4], points[5]);
                        break;
                    case GraphicPathItemCommand.VCurve:
                        // VCurve takes the current point as its first control point.
                        CurveTo(lastX, lastY, points[0], points[1], points[2], points[3]);
                        break;
                    case GraphicPathItemCommand.YCurve:
                        // YCurve takes its endpoint as the second control point.
                        CurveTo(points[0], points[1], points[2], points[3], points[2], points[3]);
                        break;
                    case GraphicPathItemCommand.Close:
                        Flush(true);
                        // After a close, the next segment starts from the subpath start.
                        lastX = startX;
                        lastY = startY;
                        break;
                }
            }
            // Emits a trailing subpath that was never closed.
            Flush(false);
        }

        private void LineTo(double x, double y)
        {
            if (current == null)
            {
                // Each polyline begins with the point its first segment starts from.
                current = new List<double> { lastX, lastY };
            }
            current.Add(x);
            current.Add(y);
            lastX = x;
            lastY = y;
        }

        private void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            double x0 = lastX;
            double y0 = lastY;
            double length = Distance(x0, y0, x1, y1) + Distance(x1, y1, x2, y2) + Distance(x2, y2, x3, y3);
            // Steps grow with the square root of the control polygon length at device scale,
            // clamped to 1..256. Length 100 at scale 1 gives sqrt(100) * 1.5 = 15 steps, and a
            // zero-length curve still gives one.
            int steps = Math.Max(1, Math.Min(256, (int)Math.Ceiling(Math.Sqrt(length * scale) * 1.5)));
            // Starts at i = 1 because t = 0 is the current point, already in the polyline. At i =
            // steps, t is exactly 1, so the curve ends on its endpoint.
            for (int i = 1; i <= steps; i++)
            {
                double t = (double)i / steps;
                double u = 1 - t;
                // Cubic Bernstein weights, which always sum to 1.
                double a = u * u * u, b = 3 * u * u * t, c = 3 * u * t * t, d = t * t * t;
                LineTo(a * x0 + b * x1 + c * x2 + d * x3, a * y0 + b * y1 + c * y2 + d * y3);
            }
        }

        private static double Distance(double x0, double y0, double x1, double y1)
        {
            return Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
        }

        private void Flush(bool closed)
        {
            // A close with no segments still records a one-point closed polyline at the current
            // point.
            if (current == null && closed)
            {
                current = new List<double> { lastX, lastY };
            }
            if (current != null)
            {
                Polylines.Add(current.ToArray());
                Closed.Add(closed);
                current = null;
            }
        }
    }
}
