using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace Mivoza.Pdf.NetStandard
{
    internal class PdfOperatorWriter
    {
        public PdfOperatorWriter()
        {

        }

        /// <summary>
        /// Rotates the point (centerX, centerY) about the pivot (x, y) by angle degrees; despite
        /// the names, x and y are the pivot. The y axis points down, so the y difference is negated
        /// before Atan2 and the sine is subtracted on output. For example, pivot (0, 0), point (10,
        /// 0) and angle 90 give (0, -10).
        /// </summary>
        internal static void RotatePoint(double x, double y, double centerX, double centerY, double angle, out double outPointX, out double outPointY)
        {
            // These values are always overwritten below. They only give the out parameters a
            // definite value up front.
            outPointX = centerX;
            outPointY = centerY;

            // Distance from the pivot. It stays the same under rotation, so only the angle
            // changes.
            double radius = Math.Sqrt((centerX - x) * (centerX - x) + (centerY - y) * (centerY - y));

            // Current direction of the point seen from the pivot, in degrees, measured with y
            // pointing up.
            double preciseAngle = Math.Atan2(y - centerY, centerX - x) * 180 / Math.PI;

            preciseAngle += angle;

            outPointX = x + radius * Math.Cos(preciseAngle * Math.PI / 180);
            outPointY = y - radius * Math.Sin(preciseAngle * Math.PI / 180);
        }

        internal static double GetRotationAngle(double[] matrix)
        {
            PdfMatrix matrix1 = new PdfMatrix(matrix);
            return matrix1.CorrectRotationAngle();
        }

        /// <summary>
        /// Builds a matrix that maps a box given as matrix[0..3] back to the origin for a page
        /// rotation of 0, 90, 180 or 270. Any other angle returns null, so callers must pass one of
        /// those four values.
        /// </summary>
        internal static double[] BuildPageRotationMatrix(double[] matrix, int angle)
        {
            double[] newMatrix = null;

            switch (angle)
            {
                case 0:
                    newMatrix = new double[] { 1, 0, 0, 1, -matrix[0], -matrix[1] };
                    break;
                case 90:
                    newMatrix = new double[] { 0, 1, -1, 0, matrix[3], -matrix[0] };
                    break;
                case 180:
                    newMatrix = new double[] { -1, 0, 0, -1, matrix[2], matrix[3] };
                    break;
                case 270:
                    newMatrix = new double[] { 0, -1, 1, 0, -matrix[1], matrix[2] };
                    break;
            }

            return newMatrix;
        }

        /// <summary>
        /// True when every point lies in the rectangle. An empty array gives true.
        /// </summary>
        internal static bool AreAllPointsInRectangle(PdfStandardRectangle rectangle, PdfPoint[] points)
        {
            bool result = true;

            for (int i = 0; i < points.Length; i++)
            {
                // Once result is false, the && short-circuits, so the rectangle test is not called
                // for the remaining points.
                result = result && rectangle.IsPointInRectangle(points[i]);
            }

            return result;
        }

        internal static bool SearchPartition(PdfStandardRectangle rectangle, PdfPoint[] points)
        {
            return rectangle.CloneArrayArray(points).Length != 0;
        }

        /// <summary>
        /// Clips a polygon to an axis-aligned region, one boundary at a time. It uses
        /// regionPoints[1] as the upper limits and regionPoints[0] as the lower limits. Each pass
        /// keeps the vertices on the inner side and inserts the crossing point wherever an edge
        /// crosses that boundary.
        /// </summary>
        internal static PdfPoint[] ClipPolygon(PdfPoint[] regionPoints, PdfPoint[] polygonPoints)
        {
            // The four passes take each other's output in turn. An empty polygon gives an empty
            // result, and a polygon wholly outside any one boundary becomes empty at that pass.
            List<PdfPoint> list = ClipToMaxY(regionPoints[1].Y, polygonPoints.ToList());
            list = ClipToMaxX(regionPoints[1].X, list);
            list = ClipToMinY(regionPoints[0].Y, list);
            list = ClipToMinX(regionPoints[0].X, list);

            return list.ToArray();
        }

        /// <summary>
        /// Keeps the part of the polygon with Y &lt;= intersectValue. The last vertex pairs with
        /// the first, so the closing edge is also tested.
        /// </summary>
        private static List<PdfPoint> ClipToMaxY(double intersectValue, List<PdfPoint> polygonPoints)
        {
            List<PdfPoint> result = new List<PdfPoint>();

            int i = 0;
            while (i < polygonPoints.Count)
            {
                PdfPoint pt1 = polygonPoints[i];

                PdfPoint pt2 = i == polygonPoints.Count - 1 ? polygonPoints[0] : polygonPoints[i + 1];

                // A vertex lying exactly on the boundary is kept. Because the crossing test below
                // is strict, no duplicate point is added for it.
                if (pt1.Y <= intersectValue)
                {
                    result.Add(pt1);
                }

                // Only an edge that strictly crosses the line gets a new point. An edge that just
                // touches it or runs along it adds nothing.
                if ((pt1.Y < intersectValue && pt2.Y > intersectValue) || (pt1.Y > intersectValue && pt2.Y < intersectValue))
                {
                    // A vertical edge cannot be written as y = a*x + b, so its crossing is taken
                    // directly.
                    if (pt1.X == pt2.X)
                    {
                        result.Add(new PdfPoint(pt1.X, intersectValue));
                    }
                    else
                    {
                        PdfPoint item = PointAtY(intersectValue, pt1, pt2);

                        result.Add(item);
                    }
                }

                i++;
            }

            return result;
        }

        /// <summary>
        /// Keeps the part of the polygon with X &lt;= intersectValue. Same rules as the Y pass
        /// above.
        /// </summary>
        private static List<PdfPoint> ClipToMaxX(double intersectValue, List<PdfPoint> polygonPoints)
        {
            List<PdfPoint> result = new List<PdfPoint>();

            int i = 0;
            while (i < polygonPoints.Count)
            {
                PdfPoint pt1 = polygonPoints[i];

                PdfPoint pt2 = i == polygonPoints.Count - 1 ? polygonPoints[0] : polygonPoints[i + 1];

                if (pt1.X <= intersectValue)
                {
                    result.Add(pt1);
                }

                if ((pt1.X < intersectValue && pt2.X > intersectValue) || (pt1.X > intersectValue && pt2.X < intersectValue))
                {
                    // A horizontal edge crosses a vertical line at its own Y. Handling it here
                    // also keeps the slope form out of the case below.
                    if (pt1.Y == pt2.Y)
                    {
                        result.Add(new PdfPoint(intersectValue, pt1.Y));
                    }
                    else
                    {
                        PdfPoint item = PointAtX(intersectValue, pt1, pt2);

                        result.Add(item);
                    }
                }

                i++;
            }

            return result;
        }

        /// <summary>
        /// Keeps the part of the polygon with Y &gt;= intersectValue. This mirrors ClipToMaxY.
        /// </summary>
        private static List<PdfPoint> ClipToMinY(double intersectValue, List<PdfPoint> polygonPoints)
        {
            List<PdfPoint> result = new List<PdfPoint>();

            int i = 0;
            while (i < polygonPoints.Count)
            {
                PdfPoint pt1 = polygonPoints[i];

                PdfPoint pt2 = i == polygonPoints.Count - 1 ? polygonPoints[0] : polygonPoints[i + 1];

                if (pt1.Y >= intersectValue)
                {
                    result.Add(pt1);
                }

                if ((pt1.Y > intersectValue && pt2.Y < intersectValue) || (pt1.Y < intersectValue && pt2.Y > intersectValue))
                {
                    if (pt1.X == pt2.X)
                    {
                        result.Add(new PdfPoint(pt1.X, intersectValue));
                    }
                    else
                    {
                        PdfPoint item = PointAtY(intersectValue, pt1, pt2);

                        result.Add(item);
                    }
                }

                i++;
            }

            return result;
        }

        /// <summary>
        /// Keeps the part of the polygon with X &gt;= intersectValue. This mirrors ClipToMaxX.
        /// </summary>
        private static List<PdfPoint> ClipToMinX(double intersectValue, List<PdfPoint> polygonPoints)
        {
            List<PdfPoint> result = new List<PdfPoint>();

            for (int i = 0; i < polygonPoints.Count; i++)
            {
                PdfPoint pt1 = polygonPoints[i];

                PdfPoint pt2 = i == polygonPoints.Count - 1 ? polygonPoints[0] : polygonPoints[i + 1];

                if (pt1.X >= intersectValue)
                {
                    result.Add(pt1);
                }

                if ((pt1.X < intersectValue && pt2.X > intersectValue) || (pt1.X > intersectValue && pt2.X < intersectValue))
                {
                    if (pt1.Y == pt2.Y)
                    {
                        result.Add(new PdfPoint(intersectValue, pt1.Y));
                    }
                    else
                    {
                        PdfPoint item = PointAtX(intersectValue, pt1, pt2);

                        result.Add(item);
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// Point on the line through pt1 and pt2 at X = intersectValue. Callers reach it only when
        /// the X values differ, so the slope denominator is never zero.
        /// </summary>
        private static PdfPoint PointAtX(double intersectValue, PdfPoint pt1, PdfPoint pt2)
        {
            double a;
            double b;
            GetLineCoefficients(pt1, pt2, out a, out b);

            return new PdfPoint() { X = intersectValue, Y = a * intersectValue + b };
        }

        /// <summary>
        /// Point on the line through pt1 and pt2 at Y = intersectValue. Callers reach it only when
        /// the X values differ and the Y values strictly cross, so a is finite and non-zero.
        /// </summary>
        private static PdfPoint PointAtY(double intersectValue, PdfPoint pt1, PdfPoint pt2)
        {
            double a;
            double b;
            GetLineCoefficients(pt1, pt2, out a, out b);

            return new PdfPoint() { X = (intersectValue - b) / a, Y = intersectValue };
        }

        /// <summary>
        /// Line y = a*x + b through two points. For example, (0, 0) and (2, 4) give a = 2 and b =
        /// (0*2 - 4*0) / 2 = 0.
        /// </summary>
        private static void GetLineCoefficients(PdfPoint pt1, PdfPoint pt2, out double a, out double b)
        {
            a = (pt2.Y - pt1.Y) / (pt2.X - pt1.X);
            b = (pt1.Y * pt2.X - pt2.Y * pt1.X) / (pt2.X - pt1.X);
        }

        /// <summary>
        /// Approximates an elliptical arc with cubic Bezier segments. radiusX and radiusY are the
        /// full width and height, and centerX and centerY are the left and top of the bounding box,
        /// since the centre is offset by half the size. Angles are in degrees and the y axis points
        /// down.
        /// </summary>
        internal static double[] GetArcBezierPoints(double centerX, double centerY, double radiusX, double radiusY, double startAngle, double angle)
        {
            double angleChange;

            int n;

            // No segment may sweep more than 90 degrees, so the approximation stays close. For
            // example, angle 200 gives n = 3 and angleChange of about 66.67.
            if (Math.Abs(angle) <= 90)
            {
                angleChange = angle;
                n = 1;
            }
            else
            {
                n = (int)Math.Ceiling(Math.Abs(angle) / 90);
                angleChange = angle / n;
            }

            // The result holds 8 values per segment: start x,y, first control x,y, second control
            // x,y, end x,y.
            double[] bezierPoints = new double[8 * n];

            double rx = radiusX / 2;
            double ry = radiusY / 2;

            // Dividing by 360 rather than 180 gives half the segment angle in radians. (1 - cos h)
            // / sin h equals tan(h/2), so bLength is 4/3 * tan(segment/4). For a 90 degree segment
            // this is about 0.5523.
            double angleChangeRadians = (double)(angleChange * Math.PI / 360);
            double bLength = (double)Math.Abs(1.3333333333333333 * (1 - Math.Cos(angleChangeRadians)) / Math.Sin(angleChangeRadians));

            for (int i = 0; i < n; i++)
            {
                double cAX = centerX + radiusX / 2;
                double cAY = centerY + radiusY / 2;

                double theta1 = (double)((startAngle + i * angleChange) * Math.PI / 180);
                double theta2 = (double)((startAngle + (i + 1) * angleChange) * Math.PI / 180);

                double c1cos = (double)Math.Cos(theta1);
                double c2cos = (double)Math.Cos(theta2);

                double c1sin = (double)Math.Sin(theta1);
                double c2sin = (double)Math.Sin(theta2);

                // For a negative sweep the tangents point the other way, so the control offsets
                // swap sign.
                if (angleChange > 0)
                {
                    bezierPoints[8 * i] = cAX + rx * c1cos;
                    bezierPoints[8 * i + 1] = cAY - ry * c1sin;

                    bezierPoints[8 * i + 2] = cAX + rx * (c1cos - bLength * c1sin);
                    bezierPoints[8 * i + 3] = cAY - ry * (c1sin + bLength * c1cos);

                    bezierPoints[8 * i + 4] = cAX + rx * (c2cos + bLength * c2sin);
                    bezierPoints[8 * i + 5] = cAY - ry * (c2sin - bLength * c2cos);

                    bezierPoints[8 * i + 6] = cAX + rx * c2cos;
                    bezierPoints[8 * i + 7] = cAY - ry * c2sin;
                }
                else
                {
                    bezierPoints[8 * i] = cAX + rx * c1cos;
                    bezierPoints[8 * i + 1] = cAY - ry * c1sin;

                    bezierPoints[8 * i + 2] = cAX + rx * (c1cos + bLength * c1sin);
                    bezierPoints[8 * i + 3] = cAY - ry * (c1sin - bLength * c1cos);

                    bezierPoints[8 * i + 4] = cAX + rx * (c2cos - bLength * c2sin);
                    bezierPoints[8 * i + 5] = cAY - ry * (c2sin + bLength * c2cos);

                    bezierPoints[8 * i + 6] = cAX + rx * c2cos;
                    bezierPoints[8 * i + 7] = cAY - ry * c2sin;
                }
            }

            return bezierPoints;
        }

        /// <summary>
        /// Writes the cm operators that move the origin to the page corner matching the rotation
        /// and flip y, so later drawing can use y-down coordinates. -90 is treated like 270, and
        /// any other value writes nothing.
        /// </summary>
        internal static void WritePageRotationTransform(Stream stream, double left, double top, double right, double bottom, int rotation)
        {
            if (rotation == (int)PdfActivexPageRotation.Rotate0)
            {
                PdfTokenWriter.ConnectPage(stream, "1 0 0 1 ");
                PdfTokenWriter.WriteNumbers(stream, new double[] { left, bottom });
                PdfTokenWriter.ConnectPage(stream, "cm\n");
                PdfTokenWriter.ConnectPage(stream, "1 0 0 -1 0 0 cm\n");
            }

            if (rotation == (int)PdfActivexPageRotation.Rotate90)
            {
                PdfTokenWriter.ConnectPage(stream, "1 0 0 1 ");
                PdfTokenWriter.WriteNumbers(stream, new double[] { left, top });
                PdfTokenWriter.ConnectPage(stream, "cm\n");
                PdfTokenWriter.ConnectPage(stream, $"0 1 -1 0 0 0 cm\n");
                PdfTokenWriter.ConnectPage(stream, "1 0 0 -1 0 0 cm\n");
            }

            if (rotation == (int)PdfActivexPageRotation.Rotate180)
            {
                PdfTokenWriter.ConnectPage(stream, "1 0 0 1 ");
                PdfTokenWriter.WriteNumbers(stream, new double[] { right, top });
                PdfTokenWriter.ConnectPage(stream, "cm\n");
                PdfTokenWriter.ConnectPage(stream, $"-1 0 0 1 0 0 cm\n");
            }

            if (rotation == (int)PdfActivexPageRotation.Rotate270 || rotation == -90)
            {
                PdfTokenWriter.ConnectPage(stream, "1 0 0 1 ");
                PdfTokenWriter.WriteNumbers(stream, new double[] { right, bottom });
                PdfTokenWriter.ConnectPage(stream, "cm\n");
                PdfTokenWriter.ConnectPage(stream, "0 -1 1 0 0 0 cm\n");
                PdfTokenWriter.ConnectPage(stream, "1 0 0 -1 0 0 cm\n");
            }
        }

        internal static void WriteLineWidth(Stream stream, double lineWidth)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { lineWidth });
            PdfTokenWriter.ConnectPage(stream, "w\n");
        }

        internal static void WriteMiterLimit(Stream stream, double miterLimit)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { miterLimit });
            PdfTokenWriter.ConnectPage(stream, "M\n");
        }

        internal static void WriteLineCap(Stream stream, int lineCap)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { lineCap });
            PdfTokenWriter.ConnectPage(stream, "J\n");
        }

        internal static void WriteLineJoin(Stream stream, int lineJoin)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { lineJoin });
            PdfTokenWriter.ConnectPage(stream, "j\n");
        }

        internal static void WriteDashPattern(Stream stream, double[] pattern, double phase)
        {
            // A null pattern writes an empty dash array, which gives a solid line.
            if (pattern == null)
            {
                PdfTokenWriter.ConnectPage(stream, "[] 0 d\n");
            }
            else
            {
                PdfTokenWriter.ConnectPage(stream, "[");
                PdfTokenWriter.WriteNumbers(stream, pattern);

                PdfTokenWriter.ConnectPage(stream, "] ");
                PdfTokenWriter.WriteNumbers(stream, new double[] { phase });
                PdfTokenWriter.ConnectPage(stream, "d\n");
            }
        }

        internal static void ConcatMatrix(Stream stream, double x1, double y1, double x2, double y2, double x3, double y3)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { x1, y1, x2, y2, x3, y3 });
            PdfTokenWriter.ConnectPage(stream, "cm\n");
        }

        internal static void WriteGraphicsState(Stream stream, string name)
        {
            PdfTokenWriter.ConnectPage(stream, name);
            PdfTokenWriter.ConnectPage(stream, " gs\n");
        }

        internal static void SaveGraphicsState(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "q\n");
        }

        internal static void RestoreGraphicsState(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "Q\n");
        }

        internal static void Clip(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "W\nn\n");
        }

        internal static void ClipEvenOdd(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "W*\nn\n");
        }

        internal static void WriteStrokeColorSpace(Stream stream, string colorSpaceName)
        {
            PdfTokenWriter.ConnectPage(stream, colorSpaceName);
            PdfTokenWriter.ConnectPage(stream, " CS\n");
        }

        internal static void WriteFillColorSpace(Stream stream, string colorSpaceName)
        {
            PdfTokenWriter.ConnectPage(stream, colorSpaceName);
            PdfTokenWriter.ConnectPage(stream, " cs\n");
        }

        /// <summary>
        /// Sets the stroke colour using the colour-space operator. How many components are written
        /// depends on the two counts passed through.
        /// </summary>
        internal static void WriteStrokeColor(Stream stream, PdfColorSpace colorSpace, double[] color, int rgbComponentCount, int cmykComponentCount)
        {
            PdfTokenWriter.WriteNumbers(stream, color, rgbComponentCount, cmykComponentCount);
            PdfTokenWriter.ConnectPage(stream, colorSpace.TestStream + "\n");
        }

        /// <summary>
        /// Stroke colour for pattern or special colour spaces. The colour components and the
        /// pattern name are each optional, and the components come before the name as SCN expects.
        /// </summary>
        internal static void WriteStrokePatternColor(Stream stream, PdfColorSpace colorSpace, string patternName, double[] color, int rgbComponentCount, int cmykComponentCount)
        {
            if(color != null)
            {
                PdfTokenWriter.WriteNumbers(stream, color, rgbComponentCount, cmykComponentCount);
            }

            if (patternName != null)
            {
                PdfTokenWriter.ConnectPage(stream, $"{patternName} ");
            }

            PdfTokenWriter.ConnectPage(stream, "SCN\n");
        }

        /// <summary>
        /// Same as WriteStrokeColor, but for the fill colour.
        /// </summary>
        internal static void WriteFillColor(Stream stream, PdfColorSpace colorSpace, double[] color, int rgbComponentCount, int cmykComponentCount)
        {
            PdfTokenWriter.WriteNumbers(stream, color, rgbComponentCount, cmykComponentCount);
            PdfTokenWriter.ConnectPage(stream, colorSpace.DeployMenuItem + "\n");
        }

        /// <summary>
        /// Same as WriteStrokePatternColor, but for the fill colour (scn).
        /// </summary>
        internal static void WriteFillPatternColor(Stream stream, PdfColorSpace colorSpace, string patternName, double[] color, int rgbComponentCount, int cmykComponentCount)
        {
            if (color != null)
            {
                PdfTokenWriter.WriteNumbers(stream, color, rgbComponentCount, cmykComponentCount);
            }

            if (patternName != null)
            {
                PdfTokenWriter.ConnectPage(stream, $"{patternName} ");
            }

            PdfTokenWriter.ConnectPage(stream, "scn\n");
        }

        internal static void Stroke(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "S\n");
        }

        internal static void Fill(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "f\n");
        }

        internal static void FillEvenOdd(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "f*\n");
        }

        internal static void FillStroke(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "B\n");
        }

        internal static void FillStrokeEvenOdd(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "B*\n");
        }

        internal static void EndPath(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "n\n");
        }

        internal static void PaintShading(Stream stream, string name)
        {
            PdfTokenWriter.ConnectPage(stream, name);
            PdfTokenWriter.ConnectPage(stream, " sh\n");
        }

        internal static void ClosePath(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "h\n");
        }

        internal static void MoveTo(Stream stream, double x0, double y0)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { x0, y0 });
            PdfTokenWriter.ConnectPage(stream, "m\n");
        }

        internal static void LineTo(Stream stream, double x0, double y0)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { x0, y0 });
            PdfTokenWriter.ConnectPage(stream, "l\n");
        }

        internal static void CurveTo(Stream stream, double x1, double y1, double x2, double y2, double x3, double y3)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { x1, y1, x2, y2, x3, y3 });
            PdfTokenWriter.ConnectPage(stream, "c\n");
        }

        internal static void CurveToV(Stream stream, double x1, double y1, double x2, double y2)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { x1, y1, x2, y2 });
            PdfTokenWriter.ConnectPage(stream, "v\n");
        }

        internal static void CurveToY(Stream stream, double x1, double y1, double x3, double y3)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { x1, y1, x3, y3 });
            PdfTokenWriter.ConnectPage(stream, "y\n");
        }

        /// <summary>
        /// Starts a new subpath at (x0, y0) and draws one straight segment to (x1, y1).
        /// </summary>
        internal static void Line(Stream stream, double x0, double y0, double x1, double y1)
        {
            MoveTo(stream, x0, y0);
            LineTo(stream, x1, y1);
        }

        /// <summary>
        /// Rectangle rotated about its top-left corner. The corner is the pivot, so it is written
        /// unrotated, and h closes the fourth side.
        /// </summary>
        internal static void Rectangle(Stream stream, double left, double top, double width, double height, double angle)
        {
            double x1, y1;
            RotatePoint(left, top, left + width, top, angle, out x1, out y1);

            double x2, y2;
            RotatePoint(left, top, left + width, top + height, angle, out x2, out y2);

            double x3, y3;
            RotatePoint(left, top, left, top + height, angle, out x3, out y3);

            MoveTo(stream, left, top);
            LineTo(stream, x1, y1);
            LineTo(stream, x2, y2);
            LineTo(stream, x3, y3);

            ClosePath(stream);
        }

        /// <summary>
        /// Rounded rectangle rotated about (left, top). Each straight side is inset by half of rx
        /// or ry, and each corner is drawn with the y operator, which uses the sharp corner as its
        /// control point.
        /// </summary>
        internal static void RoundedRectangle(Stream stream, double left, double top, double width, double height, double rx, double ry, double shapeRotateAngle)
        {
            double x0 = left;
            double y0 = top;

            double x1 = left + width;
            double y1 = top;

            double x2 = left + width;
            double y2 = top + height;

            double x3 = left;
            double y3 = top + height;

            double xa1 = x0 + rx / 2;
            double ya1 = y0;

            double xa2 = x1 - rx / 2;
            double ya2 = y1;

            double xb1 = x1;
            double yb1 = y1 + ry / 2;

            double xb2 = x2;
            double yb2 = y2 - ry / 2;

            double xc1 = x2 - rx / 2;
            double yc1 = y2;

            double xc2 = x3 + rx / 2;
            double yc2 = y3;

            double xd1 = x3;
            double yd1 = y3 - ry / 2;

            double xd2 = x0;
            double yd2 = y0 + ry / 2;

            // Rotation happens after all points are derived from the unrotated box. x0 and y0 are
            // the pivot and stay unchanged.
            RotatePoint(left, top, x1, y1, shapeRotateAngle, out x1, out y1);
            RotatePoint(left, top, x2, y2, shapeRotateAngle, out x2, out y2);
            RotatePoint(left, top, x3, y3, shapeRotateAngle, out x3, out y3);

            RotatePoint(left, top, xa1, ya1, shapeRotateAngle, out xa1, out ya1);
            RotatePoint(left, top, xa2, ya2, shapeRotateAngle, out xa2, out ya2);

            RotatePoint(left, top, xb1, yb1, shapeRotateAngle, out xb1, out yb1);
            RotatePoint(left, top, xb2, yb2, shapeRotateAngle, out xb2, out yb2);

            RotatePoint(left, top, xc1, yc1, shapeRotateAngle, out xc1, out yc1);
            RotatePoint(left, top, xc2, yc2, shapeRotateAngle, out xc2, out yc2);

            RotatePoint(left, top, xd1, yd1, shapeRotateAngle, out xd1, out yd1);
            RotatePoint(left, top, xd2, yd2, shapeRotateAngle, out xd2, out yd2);

            MoveTo(stream, xa1, ya1);
            LineTo(stream, xa2, ya2);

            CurveToY(stream, x1, y1, xb1, yb1);
            LineTo(stream, xb2, yb2);

            CurveToY(stream, x2, y2, xc1, yc1);
            LineTo(stream, xc2, yc2);

            CurveToY(stream, x3, y3, xd1, yd1);
            LineTo(stream, xd2, yd2);

            // The last corner curve ends back at the first point, so the outline closes without an
            // h.
            CurveToY(stream, x0, y0, xa1, ya1);
        }

        /// <summary>
        /// Rounded rectangle whose corners are cubic curves with corner radii rx/2 and ry/2. 0.55
        /// is close to the quarter-circle Bezier constant, so each corner's control points sit 55%
        /// of the radius from its ends.
        /// </summary>
        internal static void BezierRoundedRectangle(Stream stream, double left, double top, double width, double height, double rx, double ry, double shapeRotateAngle)
        {
            double bezier = 0.55;

            double dx = rx / 2;
            double dy = ry / 2;

            double x1 = left + dx;
            double y1 = top;

            double x2 = left + width - dx;
            double y2 = top;

            double xa1 = left + width - dx + bezier * dx;
            double ya1 = top;

            double x3 = left + width;
            double y3 = top + dy - bezier * dy;

            double x4 = left + width;
            double y4 = top + dy;

            double x5 = left + width;
            double y5 = top + height - dy;

            double xa2 = x5;
            double ya2 = y5 + bezier * dy;

            double xb1 = left + width - dx + bezier * dx;
            double yb1 = top + height;

            double x6 = left + width - dx;
            double y6 = top + height;

            double x7 = left + dx;
            double y7 = top + height;

            double xb2 = x7 - bezier * dx;
            double yb2 = y7;

            double x8 = left;
            double y8 = top + height - dy + bezier * dy;

            double x9 = left;
            double y9 = top + height - dy;


            double xc1 = left;
            double yc1 = top + dy;

            double xc2 = left;
            double yc2 = top + dy - bezier * dy;

            double xd1 = left + dx - bezier * dx;
            double yd1 = top;

            double xd2 = left + dx;
            double yd2 = top;

            // All points are rotated about (left, top) after being laid out on the unrotated box.
            // The order here does not matter, but the path order below does.
            RotatePoint(left, top, x1, y1, shapeRotateAngle, out x1, out y1);
            RotatePoint(left, top, x2, y2, shapeRotateAngle, out x2, out y2);
            RotatePoint(left, top, xa1, ya1, shapeRotateAngle, out xa1, out ya1);
            RotatePoint(left, top, x3, y3, shapeRotateAngle, out x3, out y3);
            RotatePoint(left, top, x4, y4, shapeRotateAngle, out x4, out y4);
            RotatePoint(left, top, x5, y5, shapeRotateAngle, out x5, out y5);
            RotatePoint(left, top, xa2, ya2, shapeRotateAngle, out xa2, out ya2);
            RotatePoint(left, top, xb1, yb1, shapeRotateAngle, out xb1, out yb1);
            RotatePoint(left, top, x6, y6, shapeRotateAngle, out x6, out y6);
            RotatePoint(left, top, x7, y7, shapeRotateAngle, out x7, out y7);
            RotatePoint(left, top, xb2, yb2, shapeRotateAngle, out xb2, out yb2);
            RotatePoint(left, top, x8, y8, shapeRotateAngle, out x8, out y8);
            RotatePoint(left, top, x9, y9, shapeRotateAngle, out x9, out y9);
            RotatePoint(left, top, xc1, yc1, shapeRotateAngle, out xc1, out yc1);
            RotatePoint(left, top, xc2, yc2, shapeRotateAngle, out xc2, out yc2);
            RotatePoint(left, top, xd1, yd1, shapeRotateAngle, out xd1, out yd1);
            RotatePoint(left, top, xd2, yd2, shapeRotateAngle, out xd2, out yd2);


            // Path order: top edge, top-right corner, right edge, bottom-right, bottom edge,
            // bottom-left, left edge, top-left. The last curve ends where the path started.
            MoveTo(stream, x1, y1);
            LineTo(stream, x2, y2);
            CurveTo(stream, xa1, ya1, x3, y3, x4, y4);
            LineTo(stream, x5, y5);
            CurveTo(stream, xa2, ya2, xb1, yb1, x6, y6);
            LineTo(stream, x7, y7);
            CurveTo(stream, xb2, yb2, x8, y8, x9, y9);
            LineTo(stream, xc1, yc1);
            CurveTo(stream, xc2, yc2, xd1, yd1, xd2, yd2);
        }

        /// <summary>
        /// polygonPoints is a flat x,y list with an even length of at least 2. The first pair
        /// starts the subpath, and h closes it back to that start.
        /// </summary>
        internal static void Polygon(Stream stream, double[] polygonPoints)
        {
            MoveTo(stream, polygonPoints[0], polygonPoints[1]);

            for (int i = 2; i < polygonPoints.Length; i += 2)
            {
                LineTo(stream, polygonPoints[i], polygonPoints[i + 1]);
            }

            ClosePath(stream);
        }

        /// <summary>
        /// Each polygon becomes its own closed subpath in the same path, so fill rules apply across
        /// all of them.
        /// </summary>
        internal static void Polygons(Stream stream, double[][] polygonsPoints)
        {
            for (int i = 0; i < polygonsPoints.Length; i++)
            {
                Polygon(stream, polygonsPoints[i]);
            }
        }

        /// <summary>
        /// Full ellipse filling the box, made of four quarter curves starting at the middle of the
        /// right side. 0.55 is close to the quarter-circle Bezier constant, and all points are
        /// rotated about (left, top).
        /// </summary>
        internal static void Ellipse(Stream stream, double left, double top, double width, double height, double shapeRotateAngle)
        {
            double bezier = 0.55;

            double dx = width / 2;
            double dy = height / 2;

            double x1 = left + width;
            double y1 = top + dy;

            double x2 = left + width;
            double y2 = top + dy + bezier * dy;

            double x3 = left + dx + bezier * dx;
            double y3 = top + height;

            double x4 = left + dx;
            double y4 = top + height;

            double x5 = left + dx - bezier * dx;
            double y5 = top + height;

            double x6 = left;
            double y6 = top + dy + bezier * dy;

            double x7 = left;
            double y7 = top + dy;

            double x8 = left;
            double y8 = top + dy - bezier * dy;

            double x9 = left + dx - bezier * dx;
            double y9 = top;

            double x10 = left + dx;
            double y10 = top;

            double x11 = left + dx + bezier * dx;
            double y11 = top;

            double x12 = left + width;
            double y12 = top + dy - bezier * dy;

            double x13 = left + width;
            double y13 = top + dy;

            RotatePoint(left, top, x1, y1, shapeRotateAngle, out x1, out y1);
            RotatePoint(left, top, x2, y2, shapeRotateAngle, out x2, out y2);
            RotatePoint(left, top, x3, y3, shapeRotateAngle, out x3, out y3);
            RotatePoint(left, top, x4, y4, shapeRotateAngle, out x4, out y4);
            RotatePoint(left, top, x5, y5, shapeRotateAngle, out x5, out y5);
            RotatePoint(left, top, x6, y6, shapeRotateAngle, out x6, out y6);
            RotatePoint(left, top, x7, y7, shapeRotateAngle, out x7, out y7);
            RotatePoint(left, top, x8, y8, shapeRotateAngle, out x8, out y8);
            RotatePoint(left, top, x9, y9, shapeRotateAngle, out x9, out y9);
            RotatePoint(left, top, x10, y10, shapeRotateAngle, out x10, out y10);
            RotatePoint(left, top, x11, y11, shapeRotateAngle, out x11, out y11);
            RotatePoint(left, top, x12, y12, shapeRotateAngle, out x12, out y12);
            RotatePoint(left, top, x13, y13, shapeRotateAngle, out x13, out y13);

            // The path is not closed with h here. The fourth curve ends exactly at the start
            // point.
            MoveTo(stream, x1, y1);
            CurveTo(stream, x2, y2, x3, y3, x4, y4);
            CurveTo(stream, x5, y5, x6, y6, x7, y7);
            CurveTo(stream, x8, y8, x9, y9, x10, y10);
            CurveTo(stream, x11, y11, x12, y12, x13, y13);
        }

        /// <summary>
        /// Elliptical arc in the box. Here rx is the start angle and ry is the sweep, both in
        /// degrees, and segments are split at 90 degrees as in GetArcBezierPoints. The fill mode decides
        /// whether the path is a pie or an open arc.
        /// </summary>
        internal static void Arc(Stream stream, double left, double top, double width, double height, double rx, double ry, double shapeRotateAngle, int fill, bool hasBorder)
        {
            double angleChange;

            int n;

            if (Math.Abs(ry) <= 90)
            {
                angleChange = ry;
                n = 1;
            }
            else
            {
                n = (int)Math.Ceiling(Math.Abs(ry) / 90);
                angleChange = ry / n;
            }

            double[] bezierPoints = null;

            double dx = width / 2;
            double dy = height / 2;

            double angleChangeRadians = (double)(angleChange * Math.PI / 360);
            double bLength = (double)Math.Abs(1.3333333333333333 * (1 - Math.Cos(angleChangeRadians)) / Math.Sin(angleChangeRadians));

            bool isFirst = true;

            for (int i = 0; i < n; i++)
            {
                double cAX = left + width / 2;
                double cAY = top + height / 2;

                double theta1 = (double)((rx + i * angleChange) * Math.PI / 180);
                double theta2 = (double)((rx + (i + 1) * angleChange) * Math.PI / 180);

                double c1cos = (double)Math.Cos(theta1);
                double c2cos = (double)Math.Cos(theta2);

                double c1sin = (double)Math.Sin(theta1);
                double c2sin = (double)Math.Sin(theta2);

                if (angleChange > 0)
                {
                    bezierPoints = new double[]
                    {
                        cAX + dx * c1cos,
                        cAY - dy * c1sin,

                        cAX + dx * (c1cos - bLength * c1sin),
                        cAY - dy * (c1sin + bLength * c1cos),

                        cAX + dx * (c2cos + bLength * c2sin),
                        cAY - dy * (c2sin - bLength * c2cos),

                        cAX + dx * c2cos,
                        cAY - dy * c2sin
                    };
                }
                else
                {
                    bezierPoints = new double[]
                    {
                        cAX + dx * c1cos,
                        cAY - dy * c1sin,

                        cAX + dx * (c1cos + bLength * c1sin),
                        cAY - dy * (c1sin - bLength * c1cos),

                        cAX + dx * (c2cos - bLength * c2sin),
                        cAY - dy * (c2sin + bLength * c2cos),

                        cAX + dx * c2cos,
                        cAY - dy * c2sin
                    };
                }

                // The centre is rotated too, because a pie shape starts from it.
                RotatePoint(left, top, cAX, cAY, shapeRotateAngle, out cAX, out cAY);
                RotatePoint(left, top, bezierPoints[0], bezierPoints[1], shapeRotateAngle, out bezierPoints[0], out bezierPoints[1]);
                RotatePoint(left, top, bezierPoints[2], bezierPoints[3], shapeRotateAngle, out bezierPoints[2], out bezierPoints[3]);
                RotatePoint(left, top, bezierPoints[4], bezierPoints[5], shapeRotateAngle, out bezierPoints[4], out bezierPoints[5]);
                RotatePoint(left, top, bezierPoints[6], bezierPoints[7], shapeRotateAngle, out bezierPoints[6], out bezierPoints[7]);

                // The start of the path is written only once, before the first segment. Later
                // segments continue from the previous end point.
                if (isFirst)
                {
                    switch (fill)
                    {
                        case (int)PdfGraphicsFill.Solid:
                        case (int)PdfGraphicsFill.Background:
                        case (int)PdfGraphicsFill.Gradient:
                            // For a gradient with a border, the arc joins the current path with a
                            // line instead of starting a new subpath. This assumes a current point
                            // already exists.
                            if (fill == (int)PdfGraphicsFill.Gradient && hasBorder)
                            {
                                LineTo(stream, bezierPoints[0], bezierPoints[1]);
                            }
                            else
                            {
                                MoveTo(stream, bezierPoints[0], bezierPoints[1]);
                            }
                            break;
                        // No fill draws a pie: move to the centre, then a line to where the arc
                        // starts.
                        case (int)PdfGraphicsFill.None:
                            MoveTo(stream, cAX, cAY);
                            LineTo(stream, bezierPoints[0], bezierPoints[1]);
                            break;
                    }

                    isFirst = false;
                }

                CurveTo(stream, bezierPoints[2], bezierPoints[3], bezierPoints[4], bezierPoints[5], bezierPoints[6], bezierPoints[7]);
            }

            // These modes close the path back to its start, which draws the pie's second straight
            // side. Solid fill, and a gradient without a border, are left open.
            if (fill == (int)PdfGraphicsFill.None || fill == (int)PdfGraphicsFill.Background || (fill == (int)PdfGraphicsFill.Gradient && hasBorder))
            {
                ClosePath(stream);
            }
        }

        /// <summary>
        /// Writes the same arc as Arc, but backwards from its end to its start. This lets it
        /// continue an existing path when hasFill is set.
        /// </summary>
        internal static void ReverseArc(Stream stream, double left, double top, double width, double height, double rx, double ry, double shapeRotateAngle, bool hasFill)
        {
            double angleChange;

            int n;

            if (Math.Abs(ry) <= 90)
            {
                angleChange = ry;
                n = 1;
            }
            else
            {
                n = (int)Math.Ceiling(Math.Abs(ry) / 90);
                angleChange = ry / n;
            }

            double[] bezierPoints = null;

            double dx = width / 2;
            double dy = height / 2;

            double angleChangeRadians = (double)(angleChange * Math.PI / 360);
            double bLength = (double)Math.Abs(1.3333333333333333 * (1 - Math.Cos(angleChangeRadians)) / Math.Sin(angleChangeRadians));

            List<double> polygonPoints = new List<double>();

            bool isFirst = true;

            for (int i = 0; i < n; i++)
            {
                double cAX = left + width / 2;
                double cAY = top + height / 2;

                double theta1 = (double)((rx + i * angleChange) * Math.PI / 180);
                double theta2 = (double)((rx + (i + 1) * angleChange) * Math.PI / 180);

                double c1cos = (double)Math.Cos(theta1);
                double c2cos = (double)Math.Cos(theta2);

                double c1sin = (double)Math.Sin(theta1);
                double c2sin = (double)Math.Sin(theta2);

                if (angleChange > 0)
                {
                    bezierPoints = new double[]
                    {
                        cAX + dx * c1cos,
                        cAY - dy * c1sin,

                        cAX + dx * (c1cos - bLength * c1sin),
                        cAY - dy * (c1sin + bLength * c1cos),

                        cAX + dx * (c2cos + bLength * c2sin),
                        cAY - dy * (c2sin - bLength * c2cos),

                        cAX + dx * c2cos,
                        cAY - dy * c2sin
                    };
                }
                else
                {
                    bezierPoints = new double[]
                    {
                        cAX + dx * c1cos,
                        cAY - dy * c1sin,

                        cAX + dx * (c1cos + bLength * c1sin),
                        cAY - dy * (c1sin - bLength * c1cos),

                        cAX + dx * (c2cos - bLength * c2sin),
                        cAY - dy * (c2sin + bLength * c2cos),

                        cAX + dx * c2cos,
                        cAY - dy * c2sin
                    };
                }

                RotatePoint(left, top, cAX, cAY, shapeRotateAngle, out cAX, out cAY);
                RotatePoint(left, top, bezierPoints[0], bezierPoints[1], shapeRotateAngle, out bezierPoints[0], out bezierPoints[1]);
                RotatePoint(left, top, bezierPoints[2], bezierPoints[3], shapeRotateAngle, out bezierPoints[2], out bezierPoints[3]);
                RotatePoint(left, top, bezierPoints[4], bezierPoints[5], shapeRotateAngle, out bezierPoints[4], out bezierPoints[5]);
                RotatePoint(left, top, bezierPoints[6], bezierPoints[7], shapeRotateAngle, out bezierPoints[6], out bezierPoints[7]);

                if (isFirst)
                {
                    // Pairs are stored y first. Reversing the whole list later turns each pair
                    // back into x,y while also reversing the point order.
                    polygonPoints.Add(bezierPoints[1]);
                    polygonPoints.Add(bezierPoints[0]);
                    isFirst = false;
                }

                polygonPoints.Add(bezierPoints[3]);
                polygonPoints.Add(bezierPoints[2]);

                polygonPoints.Add(bezierPoints[5]);
                polygonPoints.Add(bezierPoints[4]);

                polygonPoints.Add(bezierPoints[7]);
                polygonPoints.Add(bezierPoints[6]);
            }

            if (hasFill)
            {
                // These are the arc's end point, which becomes the first point after reversing.
                // When hasFill is set it is dropped, and the first curve starts from the current
                // point.
                polygonPoints.RemoveRange(polygonPoints.Count - 2, 2);
            }

            polygonPoints.Reverse();

            int j = 0;

            // Without fill, the path moves to the arc's end point first, then draws the curves
            // back to the start.
            if (!hasFill)
            {               
                MoveTo(stream, polygonPoints[j++], polygonPoints[j++]);
            }

            // After the optional move, the count of remaining values is a multiple of 6: two
            // controls and an end point for each curve.
            while (j < polygonPoints.Count)
            {
                CurveTo(stream, polygonPoints[j], polygonPoints[j + 1], polygonPoints[j + 2], polygonPoints[j + 3], polygonPoints[j + 4], polygonPoints[j + 5]);
                j += 6;
            }
        }

        internal static void ReplaceContext(Stream stream, double x1, double y1, double x2, double y2, double x3, double y3, double shapeRotateAngle, double fill)
        {
            MoveTo(stream, x1, y1);
            CurveTo(stream, x2, y2, x3, y3, shapeRotateAngle, fill);
        }

        /// <summary>
        /// Layout is one x,y start pair followed by groups of 6 values, one group per cubic curve.
        /// h closes the path.
        /// </summary>
        internal static void ClosedCurvePath(Stream stream, double[] polygonPoints)
        {
            MoveTo(stream, polygonPoints[0], polygonPoints[1]);

            for (int i = 2; i < polygonPoints.Length; i += 6)
            {
                CurveTo(stream,
                    polygonPoints[i],
                    polygonPoints[i + 1],
                    polygonPoints[i + 2],
                    polygonPoints[i + 3],
                    polygonPoints[i + 4],
                    polygonPoints[i + 5]);
            }

            ClosePath(stream);
        }

        /// <summary>
        /// Draws an image XObject inside q/Q, so the matrix and colour changes do not leak into
        /// later content. vFlip and hFlip are expected to be 1 or -1, and they multiply the scale.
        /// </summary>
        internal static void DrawImage(Stream stream, string imageName, double left, double top, double width, double height, double imageRotateAngle, double scaleX, double scaleY, int vFlip, int hFlip, bool hasFlip)
        {
            // The angle is negated for the y-down page. The default translation is the rotated
            // bottom-left corner, which is where the image's unit square starts.
            imageRotateAngle = -imageRotateAngle;

            double sin = Math.Sin(Math.PI * imageRotateAngle / 180);
            double cos = Math.Cos(Math.PI * imageRotateAngle / 180);

            double tx = left - height * sin;
            double ty = top + height * cos;

            // When flipped, the image's origin has to move to the corner that ends up at its
            // start. With both flips this is the rotated top-right corner, with only vFlip it is
            // the top-left, and with only hFlip it is the bottom-right.
            if (hFlip == -1 && vFlip == -1)
            {
                RotatePoint(left, top, left + width, top, -imageRotateAngle, out tx, out ty);
            }
            else if (vFlip == -1)
            {
                tx = left;
                ty = top;
            }
            else if (hFlip == -1)
            {
                RotatePoint(left, top, left + width, top + height, -imageRotateAngle, out tx, out ty);
            }

            PdfTokenWriter.ConnectPage(stream, $"q\n");

            // Sets black gray fill and stroke colours, which then apply while the image is drawn.
            if (hasFlip)
            {
                WriteFillColorSpace(stream, "/DeviceGray");
                WriteFillColor(stream, new PdfGrayColorSpace(), new double[] { 0d }, 0, 1);

                WriteStrokeColorSpace(stream, "/DeviceGray");
                WriteStrokeColor(stream, new PdfGrayColorSpace(), new double[] { 0d }, 0, 1);
            }

            PdfTokenWriter.WriteNumbers(stream, new double[] { cos, sin, -sin, cos, tx, ty });
            PdfTokenWriter.ConnectPage(stream, "cm\n");

            // Negating scaleY maps the image's upward y onto the y-down page. The flips then
            // reverse an axis again when they are -1.
            PdfTokenWriter.WriteNumbers(stream, new double[] { scaleX * hFlip, 0, 0, -scaleY * vFlip, 0, 0 });
            PdfTokenWriter.ConnectPage(stream, "cm\n");

            PdfTokenWriter.ConnectPage(stream, $"{imageName} Do\nQ\n");
        }

        /// <summary>
        /// Writes one complete text object: matrix and state, font, the glyph array, then ET. The
        /// order matters, because Tf and TJ are only valid after BT.
        /// </summary>
        internal static void WriteTextObject(Stream stream, byte[] buffer, string fontName, double fontSize, int renderMode, double ty, double characterSpacing, double wordSpacing, double horizontalScaling)
        {
            BeginTextObject(stream, renderMode, ty, characterSpacing, wordSpacing, horizontalScaling);
            WriteFont(stream, fontName, fontSize);
            ShowTextArray(stream, buffer);
            EndText(stream);
        }

        /// <summary>
        /// Starts a text object, and each argument is used as follows. horizontalScaling is the
        /// rotation in degrees, characterSpacing and wordSpacing are the x and y translation, and
        /// ty becomes the Tc value.
        /// </summary>
        internal static void BeginTextObject(Stream stream, int renderMode, double ty, double characterSpacing, double wordSpacing, double horizontalScaling)
        {
            horizontalScaling = -horizontalScaling;

            double sin = Math.Sin(Math.PI * horizontalScaling / 180);
            double cos = Math.Cos(Math.PI * horizontalScaling / 180);

            PdfTokenWriter.ConnectPage(stream, "BT\n");
            // The -cos term flips y, so glyphs come out upright under the y-down page matrix.
            PdfTokenWriter.WriteNumbers(stream, new double[] { cos, sin, sin, -cos, characterSpacing, wordSpacing });

            PdfTokenWriter.ConnectPage(stream, "Tm\n");

            PdfTokenWriter.ConnectPage(stream, $"{renderMode.ToString()} Tr\n");

            WriteCharacterSpacing(stream, ty);
        }

        internal static void WriteTextRenderMode(Stream stream, int renderMode)
        {
            PdfTokenWriter.WriteIntegers(stream, new long[] { renderMode });
            PdfTokenWriter.ConnectPage(stream, "Tr\n");
        }

        /// <summary>
        /// 0x5B is '['. buffer must already hold the encoded TJ array contents, because it is
        /// written as is.
        /// </summary>
        internal static void ShowTextArray(Stream stream, byte[] buffer)
        {
            stream.WriteByte((byte)0x5B);
            stream.Write(buffer, 0, buffer.Length);
            PdfTokenWriter.ConnectPage(stream, "] TJ\n");
        }

        internal static void WriteWordSpacing(Stream stream, double wordSpacing)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { wordSpacing });
            PdfTokenWriter.ConnectPage(stream, "Tw\n");
        }

        internal static void MoveText(Stream stream, double tx, double ty)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { tx, ty });
            PdfTokenWriter.ConnectPage(stream, "Td\n");
        }

        internal static void WriteFont(Stream stream, string fontName, double fontSize)
        {
            PdfTokenWriter.ConnectPage(stream, $"{fontName} ");
            PdfTokenWriter.WriteNumbers(stream, new double[] { fontSize });

            PdfTokenWriter.ConnectPage(stream, "Tf\n");
        }

        internal static void EndText(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "ET\n");
        }

        internal static void WriteCharacterSpacing(Stream stream, double characterSpacing)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { characterSpacing });
            PdfTokenWriter.ConnectPage(stream, "Tc\n");
        }

        internal static void WriteHorizontalScaling(Stream stream, double hScaling)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { hScaling });
            PdfTokenWriter.ConnectPage(stream, "Tz\n");
        }

        /// <summary>
        /// Normalises the tag to a name, with a flag saying whether it already starts with '/',
        /// before opening a marked-content sequence.
        /// </summary>
        internal static void BeginMarkedContent(Stream stream, string tag)
        {
            string normalTag = PdfSyntaxHelper.EscapeName(tag, tag.StartsWith("/"));

            PdfTokenWriter.ConnectPage(stream, $"{normalTag} BMC\n");
        }

        /// <summary>
        /// Marked content with properties: the dictionary is written inline between the tag and
        /// BDC.
        /// </summary>
        internal static void BeginMarkedContent(Stream stream, string tag, PdfCosDictionary cosDictionary)
        {
            string normalTag = PdfSyntaxHelper.EscapeName(tag, tag.StartsWith("/"));

            PdfTokenWriter.ConnectPage(stream, $"{normalTag} ");

            PdfSaveContext writer = new PdfSaveContext(0, stream, new PassThroughSecurityHandler(), false);
            
            cosDictionary.Save(writer, 0);

            PdfTokenWriter.ConnectPage(stream, $" BDC\n");
        }

        /// <summary>
        /// Optional content section. resourceIdentifier must name an entry in the page's
        /// properties.
        /// </summary>
        internal static void BeginOptionalContent(Stream stream, string resourceIdentifier)
        {
            PdfTokenWriter.ConnectPage(stream, $"/OC {resourceIdentifier} BDC\n");
        }

        /// <summary>
        /// Closes the most recent BMC or BDC. Calls must pair up with those.
        /// </summary>
        internal static void EndMarkedContent(Stream stream)
        {
            PdfTokenWriter.ConnectPage(stream, "EMC\n");
        }
    }
}
