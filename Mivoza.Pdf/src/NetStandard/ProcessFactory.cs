/*
 * Writes PDF content-stream operators to a Stream and works out the geometry behind them. Most
 * helpers emit one operator each (graphics state, color, path building, painting, text, marked
 * content): numbers go through StoreCollection.RebuildPath, text goes through
 * StoreCollection.ConnectPage, and the order of those calls forms each operator. The shape
 * builders (rectangles, rounded rectangles, ellipses, arcs) compute corner and Bezier control
 * points, turn each one about the shape's origin with FindDialog, and then chain the m, l, c, y
 * and h helpers. A separate group clips a polygon to a rectangle in four passes, each feeding its
 * output to the next. No state is kept; results go to the caller's stream or come back as return
 * values.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Static helpers only; nothing here keeps data between calls.
    /// </summary>
    internal class ProcessFactory
    {
        /// <summary>
        /// Turns the point (userDataCollection, rootId) about the centre (categoryInstance,
        /// fontEnabled) by parentUrl degrees and returns the new point. The angle is read with the
        /// y difference negated and the new y is found by subtracting, so the turn is measured as
        /// in a y-down space. Example: centre (0,0), point (10,0), 90 degrees: Atan2(0,10) is 0,
        /// plus 90 gives 90, so the result is about (0,-10). A point on the centre has distance 0
        /// and comes back unchanged.
        /// </summary>
        internal static void FindDialog(double categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl, out double pathPosition, out double previousUri)
        {
            pathPosition = userDataCollection;
            previousUri = rootId;

            // Distance from centre to point; the turn keeps it and changes only the angle.
            var distance = Math.Sqrt((userDataCollection - categoryInstance) * (userDataCollection - categoryInstance) + (rootId - fontEnabled) * (rootId - fontEnabled));
            // Angle of the point seen from the centre, in degrees, using fontEnabled - rootId
            // rather than rootId - fontEnabled, which flips the y direction.
            var angle = Math.Atan2(fontEnabled - rootId, userDataCollection - categoryInstance) * 180 / Math.PI;
            angle += parentUrl;

            // Converts back to radians and places the point at the new angle on the same circle;
            // the minus in the y term undoes the flip made when the angle was read.
            pathPosition = categoryInstance + distance * Math.Cos(angle * Math.PI / 180);
            previousUri = fontEnabled - distance * Math.Sin(angle * Math.PI / 180);
        }

        /// <summary>
        /// Wraps the six values in a PdfMatrix and returns the angle its CorrectRotationAngle
        /// gives; the array is handed over as is, so its layout is whatever PdfMatrix expects.
        /// </summary>
        internal static double ConnectPage(double[] categoryInstance)
        {
            var matrix = new PdfMatrix(categoryInstance);

            return matrix.CorrectRotationAngle();
        }

        /// <summary>
        /// Builds a six-value matrix (a b c d e f, as for the PDF cm operator) that turns content
        /// by fontEnabled degrees and shifts the box categoryInstance (indices 0 to 3) so it starts
        /// at the origin. Any angle other than 0, 90, 180 or 270 leaves the result null, so callers
        /// must check for it. Example with box [0,0,100,200] and 90: x' = 200 - y and y' = x, so
        /// the box maps to x from 0 to 200 and y from 0 to 100.
        /// </summary>
        internal static double[] CloseAspect(double[] categoryInstance, int fontEnabled)
        {
            double[] matrix = null;

            switch (fontEnabled)
            {
                case 0:
                    // No turn: this only shifts the corner at indices 0 and 1 to the origin.
                    matrix = new double[] { 1, 0, 0, 1, -categoryInstance[0], -categoryInstance[1] };
                    break;
                case 90:
                    // Maps (x,y) to (categoryInstance[3] - y, x - categoryInstance[0]).
                    matrix = new double[] { 0, 1, -1, 0, categoryInstance[3], -categoryInstance[0] };
                    break;
                case 180:
                    // Maps (x,y) to (categoryInstance[2] - x, categoryInstance[3] - y), so the
                    // corner at indices 2 and 3 lands on the origin.
                    matrix = new double[] { -1, 0, 0, -1, categoryInstance[2], categoryInstance[3] };
                    break;
                case 270:
                    // Maps (x,y) to (y - categoryInstance[1], categoryInstance[2] - x).
                    matrix = new double[] { 0, -1, 1, 0, -categoryInstance[1], categoryInstance[2] };
                    break;
            }

            return matrix;
        }

        /// <summary>
        /// Returns true only when every point passes IsPointInRectangle, and an empty array returns
        /// true. Because &amp;&amp; short-circuits, the remaining points are not tested once one
        /// point fails.
        /// </summary>
        internal static bool ProcessView(PdfStandardRectangle categoryInstance, PdfPoint[] fontEnabled)
        {
            bool result = true;

            for (int counter = 0; counter < fontEnabled.Length; counter++)
            {
                result = result && categoryInstance.IsPointInRectangle(fontEnabled[counter]);
            }

            return result;
        }

        /// <summary>
        /// Reports whether CloneArrayArray on the rectangle returns any entries for these points;
        /// only the length of that result is used.
        /// </summary>
        internal static bool RebuildPath(PdfStandardRectangle categoryInstance, PdfPoint[] fontEnabled)
        {
            var result = categoryInstance.CloneArrayArray(fontEnabled);
            return result.Length > 0;
        }

        /// <summary>
        /// Clips the closed polygon fontEnabled to the rectangle whose lower bounds are
        /// categoryInstance[0] and upper bounds categoryInstance[1], one edge at a time in the
        /// Sutherland-Hodgman manner: Y upper, X upper, Y lower, X lower. Each pass reads the list
        /// the previous pass produced. Points exactly on an edge are kept. An empty input, or a
        /// polygon wholly beyond one bound, yields an empty array.
        /// </summary>
        internal static PdfPoint[] DisconnectBuilder(PdfPoint[] categoryInstance, PdfPoint[] fontEnabled)
        {
            // Copies the array into a list because the passes take and return lists.
            List<PdfPoint> points = CopyBuilder(categoryInstance[1].Y, new List<PdfPoint>(fontEnabled));
            points = CloneServer(categoryInstance[1].X, points);
            points = NavigateStub(categoryInstance[0].Y, points);
            points = DeployProject(categoryInstance[0].X, points);

            return points.ToArray();
        }

        /// <summary>
        /// Keeps the part of the polygon whose Y is at or below categoryInstance. Each vertex is
        /// paired with the next and the last with the first, so the shape is treated as closed. A
        /// vertex inside the limit is kept, and an edge that strictly crosses the limit adds its
        /// crossing point. Example with limit 10 and the square (0,0),(0,20),(10,20),(10,0): the
        /// result is (0,0),(0,10),(10,10),(10,0).
        /// </summary>
        static List<PdfPoint> CopyBuilder(double categoryInstance, List<PdfPoint> fontEnabled)
        {
            var resultPoints = new List<PdfPoint>();

            for (int counter = 0; counter < fontEnabled.Count; counter++)
            {
                PdfPoint currentPoint = fontEnabled[counter];
                // Wraps to the first point so the closing edge is tested as well.
                PdfPoint nextPoint = (counter == fontEnabled.Count - 1) ? fontEnabled[0] : fontEnabled[counter + 1];

                // A point lying exactly on the limit is kept, and the strict tests below add no
                // extra crossing for it.
                if (currentPoint.Y <= categoryInstance)
                {
                    resultPoints.Add(currentPoint);
                }

                // Both sides use strict comparisons, so an edge that only touches the limit adds
                // no point.
                if ((currentPoint.Y < categoryInstance && nextPoint.Y > categoryInstance) || (currentPoint.Y > categoryInstance && nextPoint.Y < categoryInstance))
                {
                    // A vertical edge has no finite slope, so its crossing is built directly
                    // instead of through LoadResource. Any other crossing edge has differing Y, so
                    // its slope is non-zero and LoadResource can divide by it.
                    if (currentPoint.X == nextPoint.X)
                    {
                        resultPoints.Add(new PdfPoint(currentPoint.X, categoryInstance));
                    }
                    else
                    {
                        PdfPoint point = LoadResource(categoryInstance, currentPoint, nextPoint);
                        resultPoints.Add(point);
                    }
                }
            }

            return resultPoints;
        }

        /// <summary>
        /// Same pass as CopyBuilder with X and Y swapped: keeps the part whose X is at or below
        /// categoryInstance and finds crossings through LoadMemory.
        /// </summary>
        static List<PdfPoint> CloneServer(double categoryInstance, List<PdfPoint> fontEnabled)
        {
            var resultPoints = new List<PdfPoint>();

            for (int counter = 0; counter < fontEnabled.Count; counter++)
            {
                PdfPoint currentPoint = fontEnabled[counter];
                PdfPoint nextPoint = (counter == fontEnabled.Count - 1) ? fontEnabled[0] : fontEnabled[counter + 1];

                if (currentPoint.X <= categoryInstance)
                {
                    resultPoints.Add(currentPoint);
                }

                if ((currentPoint.X < categoryInstance && nextPoint.X > categoryInstance) || (currentPoint.X > categoryInstance && nextPoint.X < categoryInstance))
                {
                    // A crossing edge here always has differing X, so LoadMemory never divides by
                    // zero; a horizontal edge gets its crossing directly at the same Y.
                    if (currentPoint.Y == nextPoint.Y)
                    {
                        resultPoints.Add(new PdfPoint(categoryInstance, currentPoint.Y));
                    }
                    else
                    {
                        PdfPoint point = LoadMemory(categoryInstance, currentPoint, nextPoint);
                        resultPoints.Add(point);
                    }
                }
            }

            return resultPoints;
        }

        /// <summary>
        /// Counterpart of CopyBuilder for the lower Y bound: keeps points whose Y is at or above
        /// categoryInstance, with the same two-sided strict crossing test.
        /// </summary>
        static List<PdfPoint> NavigateStub(double categoryInstance, List<PdfPoint> fontEnabled)
        {
            var resultPoints = new List<PdfPoint>();

            for (int counter = 0; counter < fontEnabled.Count; counter++)
            {
                PdfPoint currentPoint = fontEnabled[counter];
                PdfPoint nextPoint = (counter == fontEnabled.Count - 1) ? fontEnabled[0] : fontEnabled[counter + 1];

                if (currentPoint.Y >= categoryInstance)
                {
                    resultPoints.Add(currentPoint);
                }

                if ((currentPoint.Y > categoryInstance && nextPoint.Y < categoryInstance) || (currentPoint.Y < categoryInstance && nextPoint.Y > categoryInstance))
                {
                    if (currentPoint.X == nextPoint.X)
                    {
                        resultPoints.Add(new PdfPoint(currentPoint.X, categoryInstance));
                    }
                    else
                    {
                        PdfPoint point = LoadResource(categoryInstance, currentPoint, nextPoint);
                        resultPoints.Add(point);
                    }
                }
            }

            return resultPoints;
        }

        /// <summary>
        /// Counterpart of CloneServer for the lower X bound: keeps points whose X is at or above
        /// categoryInstance.
        /// </summary>
        static List<PdfPoint> DeployProject(double categoryInstance, List<PdfPoint> fontEnabled)
        {
            var resultPoints = new List<PdfPoint>();

            for (int counter = 0; counter < fontEnabled.Count; counter++)
            {
                PdfPoint currentPoint = fontEnabled[counter];
                PdfPoint nextPoint = (counter == fontEnabled.Count - 1) ? fontEnabled[0] : fontEnabled[counter + 1];

                if (currentPoint.X >= categoryInstance)
                {
                    resultPoints.Add(currentPoint);
                }

                if ((currentPoint.X < categoryInstance && nextPoint.X > categoryInstance) || (currentPoint.X > categoryInstance && nextPoint.X < categoryInstance))
                {
                    if (currentPoint.Y == nextPoint.Y)
                    {
                        resultPoints.Add(new PdfPoint(categoryInstance, currentPoint.Y));
                    }
                    else
                    {
                        PdfPoint point = LoadMemory(categoryInstance, currentPoint, nextPoint);
                        resultPoints.Add(point);
                    }
                }
            }

            return resultPoints;
        }

        /// <summary>
        /// Point where the line through the two points meets the vertical line X =
        /// categoryInstance, from the slope k and intercept b given by IncreaseAssembly. Example:
        /// (0,0) and (10,20) give k 2 and b 0, so X 4 gives Y 8.
        /// </summary>
        static PdfPoint LoadMemory(double categoryInstance, PdfPoint fontEnabled, PdfPoint userDataCollection)
        {
            double k;
            double b;

            IncreaseAssembly(fontEnabled, userDataCollection, out k, out b);

            return new PdfPoint
            {
                X = categoryInstance,
                Y = (k * categoryInstance) + b
            };
        }

        /// <summary>
        /// Point where the line through the two points meets the horizontal line Y =
        /// categoryInstance, solving Y = kX + b for X. Example: (0,0) and (10,20) with Y 10 give X
        /// 5. This needs a finite, non-zero k, which the callers ensure by handling vertical edges
        /// themselves.
        /// </summary>
        static PdfPoint LoadResource(double categoryInstance, PdfPoint fontEnabled, PdfPoint userDataCollection)
        {
            double k;
            double b;

            IncreaseAssembly(fontEnabled, userDataCollection, out k, out b);

            return new PdfPoint
            {
                X = (categoryInstance - b) / k,
                Y = categoryInstance
            };
        }

        /// <summary>
        /// Slope and Y intercept of the line through two points; b = (y1*x2 - y2*x1)/(x2 - x1)
        /// equals y1 - k*x1. Equal X values make both lines divide by zero, and the clip passes
        /// never send such a pair here.
        /// </summary>
        static void IncreaseAssembly(PdfPoint categoryInstance, PdfPoint fontEnabled, out double userDataCollection, out double rootId)
        {
            userDataCollection = (fontEnabled.Y - categoryInstance.Y) / (fontEnabled.X - categoryInstance.X);
            rootId = ((categoryInstance.Y * fontEnabled.X) - (fontEnabled.Y * categoryInstance.X)) / (fontEnabled.X - categoryInstance.X);
        }

        /// <summary>
        /// Approximates an elliptical arc inside the box at (categoryInstance, fontEnabled), of
        /// size userDataCollection by rootId, with cubic Bezier segments, starting at parentUrl
        /// degrees and sweeping pathPosition degrees. It returns eight values per segment: start
        /// point, two control points, end point. A sweep of up to 90 degrees in size uses one
        /// segment; larger sweeps are split evenly, so 200 degrees becomes ceil(200/90) = 3
        /// segments of about 66.7 degrees each. Each segment starts where the previous one ended.
        /// </summary>
        internal static double[] RemoveTextFile(double categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl, double pathPosition)
        {
            double fragmentAngle;
            int segmentCount;

            // A single Bezier segment follows an elliptic arc closely only up to about a quarter
            // turn, hence the 90 degree limit.
            if (Math.Abs(pathPosition) <= 90f)
            {
                fragmentAngle = pathPosition;
                segmentCount = 1;
            }
            else
            {
                // Ceiling keeps every piece at or under 90 degrees; the sign stays in
                // fragmentAngle, so a negative sweep gives negative pieces.
                segmentCount = (int)Math.Ceiling(Math.Abs(pathPosition) / 90);
                fragmentAngle = pathPosition / segmentCount;
            }

            double[] result = new double[segmentCount * 8];

            double rx = userDataCollection / 2;
            double ry = rootId / 2;

            // Half the piece angle in radians: dividing by 360 rather than 180 halves it.
            double halfAngle = (fragmentAngle * Math.PI) / 360;
            // Control-arm length as a fraction of the radius: 4/3 times (1 - cos h) / sin h, which
            // equals 4/3 times the tangent of a quarter of the piece angle. For a 90 degree piece
            // this is about 0.5523. The absolute value drops the sign, so the branches below
            // choose the direction.
            double t = Math.Abs((1.3333333333333333 * (1 - Math.Cos(halfAngle))) / Math.Sin(halfAngle));

            for (int counter = 0; counter < segmentCount; counter++)
            {
                double xProgress = categoryInstance + (userDataCollection / 2);
                double yProgress = fontEnabled + (rootId / 2);

                // Start and end angles of this piece in radians; piece counter ends at the angle
                // where piece counter + 1 starts, so the segments join.
                double rad1 = ((parentUrl + (counter * fragmentAngle)) * Math.PI) / 180;
                double rad2 = ((parentUrl + ((counter + 1) * fragmentAngle)) * Math.PI) / 180;

                double cosAngle1 = Math.Cos(rad1);
                double cosAngle2 = Math.Cos(rad2);
                double sinAngle1 = Math.Sin(rad1);
                double sinAngle2 = Math.Sin(rad2);

                // For a positive sweep the control arms point toward growing angle, along the
                // tangent (-sin, -cos) of the point (cos, -sin); for a negative sweep they point
                // the other way.
                if (fragmentAngle > 0)
                {
                    // Y is subtracted from the centre, so growing angles move toward smaller Y.
                    result[8 * counter] = xProgress + (rx * cosAngle1);
                    result[(8 * counter) + 1] = yProgress - (ry * sinAngle1);

                    result[(8 * counter) + 2] = xProgress + (rx * (cosAngle1 - (t * sinAngle1)));
                    result[(8 * counter) + 3] = yProgress - (ry * (sinAngle1 + (t * cosAngle1)));

                    result[(8 * counter) + 4] = xProgress + (rx * (cosAngle2 + (t * sinAngle2)));
                    result[(8 * counter) + 5] = yProgress - (ry * (sinAngle2 - (t * cosAngle2)));

                    result[(8 * counter) + 6] = xProgress + (rx * cosAngle2);
                    result[(8 * counter) + 7] = yProgress - (ry * sinAngle2);
                }
                else
                {
                    result[8 * counter] = xProgress + (rx * cosAngle1);
                    result[(8 * counter) + 1] = yProgress - (ry * sinAngle1);

                    result[(8 * counter) + 2] = xProgress + (rx * (cosAngle1 + (t * sinAngle1)));
                    result[(8 * counter) + 3] = yProgress - (ry * (sinAngle1 - (t * cosAngle1)));

                    result[(8 * counter) + 4] = xProgress + (rx * (cosAngle2 - (t * sinAngle2)));
                    result[(8 * counter) + 5] = yProgress - (ry * (sinAngle2 + (t * cosAngle2)));

                    result[(8 * counter) + 6] = xProgress + (rx * cosAngle2);
                    result[(8 * counter) + 7] = yProgress - (ry * sinAngle2);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes a translation, then a turn and a vertical flip, chosen by pathPosition (0, 90,
        /// 180, 270 or -90); any other value writes nothing. Each angle moves the origin to a
        /// different pair of the coordinate arguments: (fontEnabled, parentUrl), (fontEnabled,
        /// userDataCollection), (rootId, userDataCollection) or (rootId, parentUrl). Each later cm
        /// applies inside the space set by the earlier one, so the translation must come first.
        /// </summary>
        internal static void CleanEmulator(Stream categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl, int pathPosition)
        {
            if (pathPosition == 0)
            {
                // The text "1 0 0 1 ", then the two offsets, then cm together form a single
                // translation matrix.
                StoreCollection.ConnectPage(categoryInstance, "1 0 0 1 ");
                StoreCollection.RebuildPath(categoryInstance, new double[] { fontEnabled, parentUrl });
                StoreCollection.ConnectPage(categoryInstance, "cm\n");
                // 1 0 0 -1 flips the y axis inside the translated space.
                StoreCollection.ConnectPage(categoryInstance, "1 0 0 -1 0 0 cm\n");
            }

            if (pathPosition == 90)
            {
                StoreCollection.ConnectPage(categoryInstance, "1 0 0 1 ");
                StoreCollection.RebuildPath(categoryInstance, new double[] { fontEnabled, userDataCollection });
                StoreCollection.ConnectPage(categoryInstance, "cm\n");
                // Quarter turn in the PDF a b c d layout, followed by the same y flip.
                StoreCollection.ConnectPage(categoryInstance, "0 1 -1 0 0 0 cm\n");
                StoreCollection.ConnectPage(categoryInstance, "1 0 0 -1 0 0 cm\n");
            }

            if (pathPosition == 180)
            {
                StoreCollection.ConnectPage(categoryInstance, "1 0 0 1 ");
                StoreCollection.RebuildPath(categoryInstance, new double[] { rootId, userDataCollection });
                StoreCollection.ConnectPage(categoryInstance, "cm\n");
                // -1 0 0 1 mirrors x only; it equals a half turn (-1 0 0 -1) combined with the y
                // flip, so no separate flip is written.
                StoreCollection.ConnectPage(categoryInstance, "-1 0 0 1 0 0 cm\n");
            }

            // -90 is handled as the same angle as 270.
            if (pathPosition == 270 || pathPosition == -90)
            {
                StoreCollection.ConnectPage(categoryInstance, "1 0 0 1 ");
                StoreCollection.RebuildPath(categoryInstance, new double[] { rootId, parentUrl });
                StoreCollection.ConnectPage(categoryInstance, "cm\n");
                StoreCollection.ConnectPage(categoryInstance, "0 -1 1 0 0 0 cm\n");
                StoreCollection.ConnectPage(categoryInstance, "1 0 0 -1 0 0 cm\n");
            }
        }

        /// <summary>
        /// Sets the line width: operand, then the w operator.
        /// </summary>
        internal static void PrintProject(Stream categoryInstance, double fontEnabled)
        {
            StoreCollection.RebuildPath(categoryInstance, new double[] { fontEnabled });
            StoreCollection.ConnectPage(categoryInstance, "w\n");
        }

        /// <summary>
        /// Sets the miter limit with the M operator.
        /// </summary>
        internal static void NavigateAspect(Stream categoryInstance, double fontEnabled)
        {
            StoreCollection.RebuildPath(categoryInstance, new double[] { fontEnabled });
            StoreCollection.ConnectPage(categoryInstance, "M\n");
        }

        /// <summary>
        /// Sets the line cap style with J; the int is passed as a double to the number writer.
        /// </summary>
        internal static void QuoteDialog(Stream categoryInstance, int fontEnabled)
        {
            StoreCollection.RebuildPath(categoryInstance, new double[] { fontEnabled });
            StoreCollection.ConnectPage(categoryInstance, "J\n");
        }

        /// <summary>
        /// Sets the line join style with j.
        /// </summary>
        internal static void RebuildDrive(Stream categoryInstance, int fontEnabled)
        {
            StoreCollection.RebuildPath(categoryInstance, new double[] { fontEnabled });
            StoreCollection.ConnectPage(categoryInstance, "j\n");
        }

        /// <summary>
        /// Sets the dash pattern with d: the array fontEnabled inside brackets, then the phase
        /// userDataCollection. A null array writes [] 0 d, which is a solid line, and the phase is
        /// then ignored.
        /// </summary>
        internal static void HideDialog(Stream categoryInstance, double[] fontEnabled, double userDataCollection)
        {
            if (fontEnabled == null)
            {
                StoreCollection.ConnectPage(categoryInstance, "[] 0 d\n");
            }
            else
            {
                StoreCollection.ConnectPage(categoryInstance, "[");
                StoreCollection.RebuildPath(categoryInstance, fontEnabled);
                StoreCollection.ConnectPage(categoryInstance, "] ");
                StoreCollection.RebuildPath(categoryInstance, new double[] { userDataCollection });
                StoreCollection.ConnectPage(categoryInstance, "d\n");
            }
        }

        /// <summary>
        /// Writes the six values as a matrix and concatenates it onto the current transform with
        /// cm.
        /// </summary>
        internal static void SortFunction(Stream categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl, double pathPosition, double previousUri)
        {
            StoreCollection.RebuildPath(categoryInstance, new double[] { fontEnabled, userDataCollection, rootId, parentUrl, pathPosition, previousUri });
            StoreCollection.ConnectPage(categoryInstance, "cm\n");
        }

        /// <summary>
        /// Applies the named graphics state parameters with gs; the name is written as given, so it
        /// must already be in PDF name form.
        /// </summary>
        internal static void ShowBuilder(Stream categoryInstance, string fontEnabled)
        {
            StoreCollection.ConnectPage(categoryInstance, fontEnabled);
            StoreCollection.ConnectPage(categoryInstance, " gs\n");
        }

        /// <summary>
        /// Saves the graphics state with q; each q needs a matching Q from InsertProject, or later
        /// restores pair with the wrong save.
        /// </summary>
        internal static void CloseRegistry(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "q\n");
        }

        /// <summary>
        /// Restores the graphics state most recently saved by q.
        /// </summary>
        internal static void InsertProject(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "Q\n");
        }

        /// <summary>
        /// Makes the current path a clip with the nonzero rule (W) and ends it without painting
        /// (n); the path must already be built before this call.
        /// </summary>
        internal static void ChangeProject(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "W\nn\n");
        }

        /// <summary>
        /// Same as ChangeProject but with the even-odd rule (W*).
        /// </summary>
        internal static void CheckTreeNode(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "W*\nn\n");
        }

        /// <summary>
        /// Sets the stroking color space with CS; the name is written verbatim.
        /// </summary>
        internal static void DetachNetwork(Stream categoryInstance, string fontEnabled)
        {
            StoreCollection.ConnectPage(categoryInstance, fontEnabled);
            StoreCollection.ConnectPage(categoryInstance, " CS\n");
        }

        /// <summary>
        /// Sets the non-stroking color space with cs.
        /// </summary>
        internal static void QuotePciture(Stream categoryInstance, string fontEnabled)
        {
            StoreCollection.ConnectPage(categoryInstance, fontEnabled);
            StoreCollection.ConnectPage(categoryInstance, " cs\n");
        }

        /// <summary>
        /// Writes the color components, then the operator text taken from the color space's
        /// HideDialog member, so the color space decides which operator ends the line. The two int
        /// arguments go to the RebuildPath overload together with the values.
        /// </summary>
        internal static void ChangeBitmap(Stream categoryInstance, PdfColorSpace fontEnabled, double[] userDataCollection, int rootId, int parentUrl)
        {
            StoreCollection.RebuildPath(categoryInstance, userDataCollection, rootId, parentUrl);
            StoreCollection.ConnectPage(categoryInstance, fontEnabled.HideDialog + "\n");
        }

        /// <summary>
        /// Sets a stroking color with SCN. Components come first and the name second, the order the
        /// operator expects; each part is skipped when null, so with both null only SCN is written.
        /// </summary>
        internal static void AllocatePlugin(Stream categoryInstance, PdfColorSpace fontEnabled, string userDataCollection, double[] rootId, int parentUrl, int pathPosition)
        {
            if (rootId != null)
            {
                StoreCollection.RebuildPath(categoryInstance, rootId, parentUrl, pathPosition);
            }

            if (userDataCollection != null)
            {
                StoreCollection.ConnectPage(categoryInstance, userDataCollection + " ");
            }

            StoreCollection.ConnectPage(categoryInstance, "SCN\n");
        }

        /// <summary>
        /// Like ChangeBitmap, but ends with the color space's SortFunction text.
        /// </summary>
        internal static void NavigateAction(Stream categoryInstance, PdfColorSpace fontEnabled, double[] userDataCollection, int rootId, int parentUrl)
        {
            StoreCollection.RebuildPath(categoryInstance, userDataCollection, rootId, parentUrl);
            StoreCollection.ConnectPage(categoryInstance, fontEnabled.SortFunction + "\n");
        }

        /// <summary>
        /// Non-stroking counterpart of AllocatePlugin, ending with scn.
        /// </summary>
        internal static void AddBookmark(Stream categoryInstance, PdfColorSpace fontEnabled, string userDataCollection, double[] rootId, int parentUrl, int pathPosition)
        {
            if (rootId != null)
            {
                StoreCollection.RebuildPath(categoryInstance, rootId, parentUrl, pathPosition);
            }

            if (userDataCollection != null)
            {
                StoreCollection.ConnectPage(categoryInstance, userDataCollection + " ");
            }

            StoreCollection.ConnectPage(categoryInstance, "scn\n");
        }

        /// <summary>
        /// Strokes the current path with S.
        /// </summary>
        internal static void LoadNetwork(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "S\n");
        }

        /// <summary>
        /// Fills the current path with the nonzero rule (f).
        /// </summary>
        internal static void ChangeBookmark(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "f\n");
        }

        /// <summary>
        /// Fills with the even-odd rule (f*).
        /// </summary>
        internal static void NavigateContext(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "f*\n");
        }

        /// <summary>
        /// Fills with the nonzero rule and then strokes, using B.
        /// </summary>
        internal static void AllocateTemplate(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "B\n");
        }

        /// <summary>
        /// Fills with the even-odd rule and strokes, using B*.
        /// </summary>
        internal static void BatchBuildFile(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "B*\n");
        }

        /// <summary>
        /// Ends the path with n and paints nothing; after W or W* this is the step that makes the
        /// clip take effect.
        /// </summary>
        internal static void CloseBitmap(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "n\n");
        }

        /// <summary>
        /// Paints the named shading with sh.
        /// </summary>
        internal static void SearchTemplate(Stream categoryInstance, string fontEnabled)
        {
            StoreCollection.ConnectPage(categoryInstance, fontEnabled);
            StoreCollection.ConnectPage(categoryInstance, " sh\n");
        }

        /// <summary>
        /// Closes the current subpath with h, adding a straight line back to its start point.
        /// </summary>
        internal static void ReduceDrive(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "h\n");
        }

        /// <summary>
        /// Starts a new subpath at (fontEnabled, userDataCollection) with m.
        /// </summary>
        internal static void ListTemplate(Stream categoryInstance, double fontEnabled, double userDataCollection)
        {
            StoreCollection.RebuildPath(categoryInstance, new double[] { fontEnabled, userDataCollection });
            StoreCollection.ConnectPage(categoryInstance, "m\n");
        }

        /// <summary>
        /// Adds a straight line to the given point with l.
        /// </summary>
        internal static void ReplaceSymbol(Stream categoryInstance, double fontEnabled, double userDataCollection)
        {
            StoreCollection.RebuildPath(categoryInstance, new double[] { fontEnabled, userDataCollection });
            StoreCollection.ConnectPage(categoryInstance, "l\n");
        }

        /// <summary>
        /// Adds a cubic Bezier curve with c: two control points, then the end point.
        /// </summary>
        internal static void ShowMethod(Stream categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl, double pathPosition, double previousUri)
        {
            StoreCollection.RebuildPath(categoryInstance, new double[] { fontEnabled, userDataCollection, rootId, parentUrl, pathPosition, previousUri });
            StoreCollection.ConnectPage(categoryInstance, "c\n");
        }

        /// <summary>
        /// Adds a curve with v, where the current point serves as the first control point; the
        /// arguments are the second control point and the end point.
        /// </summary>
        internal static void SplitMenu(Stream categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl)
        {
            StoreCollection.RebuildPath(categoryInstance, new double[] { fontEnabled, userDataCollection, rootId, parentUrl });
            StoreCollection.ConnectPage(categoryInstance, "v\n");
        }

        /// <summary>
        /// Adds a curve with y, where the end point also serves as the second control point; the
        /// arguments are the first control point and the end point.
        /// </summary>
        internal static void RebuildXmlFile(Stream categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl)
        {
            StoreCollection.RebuildPath(categoryInstance, new double[] { fontEnabled, userDataCollection, rootId, parentUrl });
            StoreCollection.ConnectPage(categoryInstance, "y\n");
        }

        /// <summary>
        /// Adds a single line from the first point to the second as a new subpath; nothing is
        /// painted.
        /// </summary>
        internal static void DeleteReference(Stream categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl)
        {
            ListTemplate(categoryInstance, fontEnabled, userDataCollection);
            ReplaceSymbol(categoryInstance, rootId, parentUrl);
        }

        /// <summary>
        /// Adds a rectangle as a closed subpath, with corner (fontEnabled, userDataCollection),
        /// width rootId and height parentUrl, turned by pathPosition degrees about that corner. The
        /// first corner is the centre of the turn, so it is used unturned. Example: a width of 10
        /// at the origin turned 90 degrees moves the corner (10,0) to about (0,-10).
        /// </summary>
        internal static void FormatAssistant(Stream categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl, double pathPosition)
        {
            double x2;
            double y2;
            FindDialog(fontEnabled, userDataCollection, fontEnabled + rootId, userDataCollection, pathPosition, out x2, out y2);

            double x3;
            double y3;
            FindDialog(fontEnabled, userDataCollection, fontEnabled + rootId, userDataCollection + parentUrl, pathPosition, out x3, out y3);

            double x4;
            double y4;
            FindDialog(fontEnabled, userDataCollection, fontEnabled, userDataCollection + parentUrl, pathPosition, out x4, out y4);

            ListTemplate(categoryInstance, fontEnabled, userDataCollection);
            ReplaceSymbol(categoryInstance, x2, y2);
            ReplaceSymbol(categoryInstance, x3, y3);
            ReplaceSymbol(categoryInstance, x4, y4);

            // h closes the last side back to the first corner.
            ReduceDrive(categoryInstance);
        }

        /// <summary>
        /// Adds a rounded rectangle with corner (fontEnabled, userDataCollection), width rootId and
        /// height parentUrl. Its corners are cut back by pathPosition/2 along x and previousUri/2
        /// along y, and the whole shape is turned by optionsLength degrees about the first corner.
        /// Each rounded corner is one y curve whose only free control point is the sharp corner.
        /// The path ends where it started but is not closed with h.
        /// </summary>
        internal static void DisconnectCondition(Stream categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl, double pathPosition, double previousUri, double optionsLength)
        {
            var x1 = fontEnabled;
            var y1 = userDataCollection;
            var x2 = fontEnabled + rootId;
            var y2 = userDataCollection;
            var x3 = fontEnabled + rootId;
            var y3 = userDataCollection + parentUrl;
            var x4 = fontEnabled;
            var y4 = userDataCollection + parentUrl;

            // The cut points are taken from the unturned corners, so they must be computed before
            // the corners below are turned in place.
            var xLeftOffset = x1 + (pathPosition / 2);
            var yLeftOffset = y1;
            var xLeftCornerOffset = x2 - pathPosition / 2;
            var yLeftCornerOffset = y2;
            var xRightCornerOffset = x2;
            var yRightCornerOffset = y2 + previousUri / 2;
            var xRightOffset = x3;
            var yRightOffset = y3 - previousUri / 2;
            var xRightCornerOffset2 = x3 - pathPosition / 2;
            var yRightCornerOffset2 = y3;
            var xLeftOffset2 = x4 + pathPosition / 2;
            var yLeftOffset2 = y4;
            var xLeftCornerOffset2 = x4;
            var yLeftCornerOffset2 = y4 - previousUri / 2;
            var xLeftCornerOffset3 = x1;
            var yLeftCornerOffset3 = y1 + previousUri / 2;

            // Each call turns its point in place; x1, y1 is the centre of the turn and needs no
            // call.
            FindDialog(fontEnabled, userDataCollection, x2, y2, optionsLength, out x2, out y2);
            FindDialog(fontEnabled, userDataCollection, x3, y3, optionsLength, out x3, out y3);
            FindDialog(fontEnabled, userDataCollection, x4, y4, optionsLength, out x4, out y4);
            FindDialog(fontEnabled, userDataCollection, xLeftOffset, yLeftOffset, optionsLength, out xLeftOffset, out yLeftOffset);
            FindDialog(fontEnabled, userDataCollection, xLeftCornerOffset, yLeftCornerOffset, optionsLength, out xLeftCornerOffset, out yLeftCornerOffset);
            FindDialog(fontEnabled, userDataCollection, xRightCornerOffset, yRightCornerOffset, optionsLength, out xRightCornerOffset, out yRightCornerOffset);
            FindDialog(fontEnabled, userDataCollection, xRightOffset, yRightOffset, optionsLength, out xRightOffset, out yRightOffset);
            FindDialog(fontEnabled, userDataCollection, xRightCornerOffset2, yRightCornerOffset2, optionsLength, out xRightCornerOffset2, out yRightCornerOffset2);
            FindDialog(fontEnabled, userDataCollection, xLeftOffset2, yLeftOffset2, optionsLength, out xLeftOffset2, out yLeftOffset2);
            FindDialog(fontEnabled, userDataCollection, xLeftCornerOffset2, yLeftCornerOffset2, optionsLength, out xLeftCornerOffset2, out yLeftCornerOffset2);
            FindDialog(fontEnabled, userDataCollection, xLeftCornerOffset3, yLeftCornerOffset3, optionsLength, out xLeftCornerOffset3, out yLeftCornerOffset3);

            // Order around the shape: along the edge at y, curve, up the side at x + width, curve,
            // along the edge at y + height, curve, down the side at x, and a last curve back onto
            // the start point.
            ListTemplate(categoryInstance, xLeftOffset, yLeftOffset);
            ReplaceSymbol(categoryInstance, xLeftCornerOffset, yLeftCornerOffset);
            RebuildXmlFile(categoryInstance, x2, y2, xRightCornerOffset, yRightCornerOffset);
            ReplaceSymbol(categoryInstance, xRightOffset, yRightOffset);
            RebuildXmlFile(categoryInstance, x3, y3, xRightCornerOffset2, yRightCornerOffset2);
            ReplaceSymbol(categoryInstance, xLeftOffset2, yLeftOffset2);
            RebuildXmlFile(categoryInstance, x4, y4, xLeftCornerOffset2, yLeftCornerOffset2);
            ReplaceSymbol(categoryInstance, xLeftCornerOffset3, yLeftCornerOffset3);
            RebuildXmlFile(categoryInstance, x1, y1, xLeftOffset, yLeftOffset);
        }

        /// <summary>
        /// Same rounded rectangle as DisconnectCondition, but each corner is a c curve whose two
        /// control points sit 0.55 of the way from the tangent points toward the sharp corner,
        /// which comes close to a true quarter ellipse. pathPosition and previousUri are the corner
        /// sizes in x and y, halved into radii; optionsLength is the turn in degrees about
        /// (fontEnabled, userDataCollection).
        /// </summary>
        internal static void HidePackage(Stream categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl, double pathPosition, double previousUri, double optionsLength)
        {
            // 0.55 is close to 4/3 times tan(22.5 degrees), about 0.5523, the arm length that
            // makes a cubic follow a quarter circle.
            var cornerMagicConstant = 0.55;

            var xHalfWidth = pathPosition / 2;
            var yHalfHeight = previousUri / 2;

            var x1 = fontEnabled + xHalfWidth;
            var y1 = userDataCollection;

            var x2 = fontEnabled + rootId - xHalfWidth;
            var y2 = userDataCollection;

            // Each a or b point lies between a tangent point and the sharp corner it rounds, 0.55
            // of the radius from the tangent point.
            var x2a = x2 + (cornerMagicConstant * xHalfWidth);
            var y2a = userDataCollection;

            var x3 = fontEnabled + rootId;
            var y3 = userDataCollection + yHalfHeight;

            var x3a = x3;
            var y3a = userDataCollection + yHalfHeight - (cornerMagicConstant * yHalfHeight);

            var x4 = fontEnabled + rootId;
            var y4 = userDataCollection + parentUrl - yHalfHeight;

            var x4a = x4;
            var y4a = y4 + (cornerMagicConstant * yHalfHeight);

            var x4b = fontEnabled + rootId - xHalfWidth + (cornerMagicConstant * xHalfWidth);
            var y4b = userDataCollection + parentUrl;

            var x5 = fontEnabled + rootId - xHalfWidth;
            var y5 = userDataCollection + parentUrl;

            var x6 = fontEnabled + xHalfWidth;
            var y6 = userDataCollection + parentUrl;

            var x6a = x6 - (xHalfWidth * cornerMagicConstant);
            var y6a = userDataCollection + parentUrl;

            var x7 = fontEnabled;
            var y7 = userDataCollection + parentUrl - yHalfHeight;

            var x7a = x7;
            var y7a = userDataCollection + parentUrl - yHalfHeight + (cornerMagicConstant * yHalfHeight);

            var x8 = fontEnabled;
            var y8 = userDataCollection + yHalfHeight;

            var x8a = x8;
            var y8a = userDataCollection + yHalfHeight - (cornerMagicConstant * yHalfHeight);

            var x1a = fontEnabled + xHalfWidth - (cornerMagicConstant * xHalfWidth);
            var y1a = userDataCollection;

            // The original corner (fontEnabled, userDataCollection) is the centre of every turn.
            FindDialog(fontEnabled, userDataCollection, x1, y1, optionsLength, out x1, out y1);
            FindDialog(fontEnabled, userDataCollection, x2, y2, optionsLength, out x2, out y2);
            FindDialog(fontEnabled, userDataCollection, x2a, y2a, optionsLength, out x2a, out y2a);
            FindDialog(fontEnabled, userDataCollection, x3, y3, optionsLength, out x3, out y3);
            FindDialog(fontEnabled, userDataCollection, x3a, y3a, optionsLength, out x3a, out y3a);
            FindDialog(fontEnabled, userDataCollection, x4, y4, optionsLength, out x4, out y4);
            FindDialog(fontEnabled, userDataCollection, x4a, y4a, optionsLength, out x4a, out y4a);
            FindDialog(fontEnabled, userDataCollection, x4b, y4b, optionsLength, out x4b, out y4b);
            FindDialog(fontEnabled, userDataCollection, x5, y5, optionsLength, out x5, out y5);
            FindDialog(fontEnabled, userDataCollection, x6, y6, optionsLength, out x6, out y6);
            FindDialog(fontEnabled, userDataCollection, x6a, y6a, optionsLength, out x6a, out y6a);
            FindDialog(fontEnabled, userDataCollection, x7, y7, optionsLength, out x7, out y7);
            FindDialog(fontEnabled, userDataCollection, x7a, y7a, optionsLength, out x7a, out y7a);
            FindDialog(fontEnabled, userDataCollection, x8, y8, optionsLength, out x8, out y8);
            FindDialog(fontEnabled, userDataCollection, x8a, y8a, optionsLength, out x8a, out y8a);
            FindDialog(fontEnabled, userDataCollection, x1a, y1a, optionsLength, out x1a, out y1a);

            // Starts on the edge at y just past the first corner, then runs line, curve for each
            // corner in turn, and ends back on the start point without h.
            ListTemplate(categoryInstance, x1, y1);
            ReplaceSymbol(categoryInstance, x2, y2);
            ShowMethod(categoryInstance, x2a, y2a, x3a, y3a, x3, y3);
            ReplaceSymbol(categoryInstance, x4, y4);
            ShowMethod(categoryInstance, x4a, y4a, x4b, y4b, x5, y5);
            ReplaceSymbol(categoryInstance, x6, y6);
            ShowMethod(categoryInstance, x6a, y6a, x7a, y7a, x7, y7);
            ReplaceSymbol(categoryInstance, x8, y8);
            ShowMethod(categoryInstance, x8a, y8a, x1a, y1a, x1, y1);
        }

        /// <summary>
        /// Adds a closed polygon from a flat list x0, y0, x1, y1, and so on: the first pair starts
        /// the subpath, each later pair adds a line, and h closes it. The array needs an even count
        /// of at least two values; a single pair gives a one-point subpath closed on itself.
        /// </summary>
        internal static void SearchNetwork(Stream categoryInstance, double[] fontEnabled)
        {
            ListTemplate(categoryInstance, fontEnabled[0], fontEnabled[1]);

            for (int counter = 2; counter < fontEnabled.Length; counter += 2)
            {
                ReplaceSymbol(categoryInstance, fontEnabled[counter], fontEnabled[counter + 1]);
            }

            ReduceDrive(categoryInstance);
        }

        /// <summary>
        /// Adds each polygon as its own closed subpath of the same path, so the fill rule chosen
        /// later decides how overlapping polygons combine.
        /// </summary>
        internal static void ExtractTextFile(Stream categoryInstance, double[][] fontEnabled)
        {
            for (int counter = 0; counter < fontEnabled.Length; counter++)
            {
                SearchNetwork(categoryInstance, fontEnabled[counter]);
            }
        }


        /// <summary>
        /// Adds an ellipse filling the box at (fontEnabled, userDataCollection), of size rootId by
        /// parentUrl, as four c curves with arm factor 0.55, turned by pathPosition degrees about
        /// the box corner rather than its centre. It starts at the middle of the side at x + width,
        /// passes through the middles of the edges at y + height, x and y, and ends back at the
        /// start without h.
        /// </summary>
        internal static void AttachPane(Stream categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl, double pathPosition)
        {
            var cornerMagicConstant = 0.55;

            var xHalfWidth = rootId / 2;
            var yHalfHeight = parentUrl / 2;

            // Start point; the last curve ends at x5a, y5a, which is this same point before
            // turning.
            var x1 = fontEnabled + rootId;
            var y1 = userDataCollection + yHalfHeight;

            var x1a = x1;
            var y1a = userDataCollection + yHalfHeight + (cornerMagicConstant * yHalfHeight);

            var x2a = fontEnabled + xHalfWidth + (cornerMagicConstant * xHalfWidth);
            var y2a = userDataCollection + parentUrl;

            var x2 = fontEnabled + xHalfWidth;
            var y2 = userDataCollection + parentUrl;

            var x2b = fontEnabled + xHalfWidth - (cornerMagicConstant * xHalfWidth);
            var y2b = userDataCollection + parentUrl;

            // x3, y3 is the second control point of the second curve; x3a, y3a is that curve's end
            // at the middle of the side at x.
            var x3 = fontEnabled;
            var y3 = userDataCollection + yHalfHeight + (cornerMagicConstant * yHalfHeight);

            var x3a = x3;
            var y3a = userDataCollection + yHalfHeight;

            var x3b = fontEnabled;
            var y3b = userDataCollection + yHalfHeight - (cornerMagicConstant * yHalfHeight);

            var x4a = fontEnabled + xHalfWidth - (cornerMagicConstant * xHalfWidth);
            var y4a = userDataCollection;

            var x4 = fontEnabled + xHalfWidth;
            var y4 = userDataCollection;

            var x4b = fontEnabled + xHalfWidth + (cornerMagicConstant * xHalfWidth);
            var y4b = userDataCollection;

            var x5 = fontEnabled + rootId;
            var y5 = userDataCollection + yHalfHeight - (cornerMagicConstant * yHalfHeight);

            var x5a = x5;
            var y5a = userDataCollection + yHalfHeight;

            // The box corner is the centre of every turn.
            FindDialog(fontEnabled, userDataCollection, x1, y1, pathPosition, out x1, out y1);
            FindDialog(fontEnabled, userDataCollection, x1a, y1a, pathPosition, out x1a, out y1a);
            FindDialog(fontEnabled, userDataCollection, x2a, y2a, pathPosition, out x2a, out y2a);
            FindDialog(fontEnabled, userDataCollection, x2, y2, pathPosition, out x2, out y2);
            FindDialog(fontEnabled, userDataCollection, x2b, y2b, pathPosition, out x2b, out y2b);
            FindDialog(fontEnabled, userDataCollection, x3, y3, pathPosition, out x3, out y3);
            FindDialog(fontEnabled, userDataCollection, x3a, y3a, pathPosition, out x3a, out y3a);
            FindDialog(fontEnabled, userDataCollection, x3b, y3b, pathPosition, out x3b, out y3b);
            FindDialog(fontEnabled, userDataCollection, x4a, y4a, pathPosition, out x4a, out y4a);
            FindDialog(fontEnabled, userDataCollection, x4, y4, pathPosition, out x4, out y4);
            FindDialog(fontEnabled, userDataCollection, x4b, y4b, pathPosition, out x4b, out y4b);
            FindDialog(fontEnabled, userDataCollection, x5, y5, pathPosition, out x5, out y5);
            FindDialog(fontEnabled, userDataCollection, x5a, y5a, pathPosition, out x5a, out y5a);

            ListTemplate(categoryInstance, x1, y1);
            ShowMethod(categoryInstance, x1a, y1a, x2a, y2a, x2, y2);
            ShowMethod(categoryInstance, x2b, y2b, x3, y3, x3a, y3a);
            ShowMethod(categoryInstance, x3b, y3b, x4a, y4a, x4, y4);
            ShowMethod(categoryInstance, x4b, y4b, x5, y5, x5a, y5a);
        }

        /// <summary>
        /// Adds an elliptical arc built as in RemoveTextFile (box fontEnabled, userDataCollection,
        /// rootId, parentUrl; start pathPosition and sweep previousUri, in degrees), turns every
        /// point by optionsLength degrees about the box corner, and writes it. outputDisposed picks
        /// the shape: 0 writes an open arc, 1 a pie slice from the centre, 2 a chord closed by a
        /// straight line.
        /// </summary>
        internal static void OrderOptions(Stream categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl, double pathPosition, double previousUri, double optionsLength, int outputDisposed)
        {
            double fragmentAngle;
            int segmentCount;

            if (Math.Abs(previousUri) <= 90f)
            {
                fragmentAngle = previousUri;
                segmentCount = 1;
            }
            else
            {
                segmentCount = (int)Math.Ceiling(Math.Abs(previousUri) / 90);
                fragmentAngle = previousUri / segmentCount;
            }

            double xHalfWidth = rootId / 2;
            double yHalfHeight = parentUrl / 2;

            double halfAngle = (fragmentAngle * Math.PI) / 360;
            double magicConstant = Math.Abs(((1.3333333333333333) * (1 - Math.Cos(halfAngle))) / Math.Sin(halfAngle));

            // Only the first segment writes the start of the path; later segments continue from
            // the end of the previous curve.
            var onceFlag = true;
            for (int counter = 0; counter < segmentCount; counter++)
            {
                // Ellipse centre; it is recomputed on each pass because FindDialog below
                // overwrites it with the turned value.
                double xProgress = fontEnabled + rootId / 2;
                double yProgress = userDataCollection + parentUrl / 2;

                double rad1 = ((pathPosition + (counter * fragmentAngle)) * Math.PI) / 180;
                double rad2 = ((pathPosition + ((counter + 1) * fragmentAngle)) * Math.PI) / 180;

                double cosAngle1 = Math.Cos(rad1);
                double cosAngle2 = Math.Cos(rad2);
                double sinAngle1 = Math.Sin(rad1);
                double sinAngle2 = Math.Sin(rad2);

                double[] res = null;
                if (fragmentAngle > 0)
                {
                    res = new double[]
                    {
                        xProgress + (xHalfWidth * cosAngle1),
                        yProgress - (yHalfHeight * sinAngle1),
                        xProgress + (xHalfWidth * (cosAngle1 - (magicConstant * sinAngle1))),
                        yProgress - (yHalfHeight * (sinAngle1 + (magicConstant * cosAngle1))),
                        xProgress + (xHalfWidth * (cosAngle2 + (magicConstant * sinAngle2))),
                        yProgress - (yHalfHeight * (sinAngle2 - (magicConstant * cosAngle2))),
                        xProgress + (xHalfWidth * cosAngle2),
                        yProgress - (yHalfHeight * sinAngle2)
                    };
                }
                else
                {
                    res = new double[]
                    {
                        xProgress + (xHalfWidth * cosAngle1),
                        yProgress - (yHalfHeight * sinAngle1),
                        xProgress + (xHalfWidth * (cosAngle1 + (magicConstant * sinAngle1))),
                        yProgress - (yHalfHeight * (sinAngle1 - (magicConstant * cosAngle1))),
                        xProgress + (xHalfWidth * (cosAngle2 - (magicConstant * sinAngle2))),
                        yProgress - (yHalfHeight * (sinAngle2 + (magicConstant * cosAngle2))),
                        xProgress + (xHalfWidth * cosAngle2),
                        yProgress - (yHalfHeight * sinAngle2)
                    };
                }

                // The centre and all four points are turned about the box corner before they are
                // written.
                FindDialog(fontEnabled, userDataCollection, xProgress, yProgress, optionsLength, out xProgress, out yProgress);
                FindDialog(fontEnabled, userDataCollection, res[0], res[1], optionsLength, out res[0], out res[1]);
                FindDialog(fontEnabled, userDataCollection, res[2], res[3], optionsLength, out res[2], out res[3]);
                FindDialog(fontEnabled, userDataCollection, res[4], res[5], optionsLength, out res[4], out res[5]);
                FindDialog(fontEnabled, userDataCollection, res[6], res[7], optionsLength, out res[6], out res[7]);

                if (onceFlag)
                {
                    // Modes 0 and 2 start at the arc's first point; mode 1 starts at the centre
                    // and draws a line to that point. Other values write no start, so the curves
                    // follow from whatever point is current.
                    switch (outputDisposed)
                    {
                        case 0:
                        case 2:
                            ListTemplate(categoryInstance, res[0], res[1]);
                            break;
                        case 1:
                            ListTemplate(categoryInstance, xProgress, yProgress);
                            ReplaceSymbol(categoryInstance, res[0], res[1]);
                            break;
                    }

                    onceFlag = false;
                }

                ShowMethod(categoryInstance, res[2], res[3], res[4], res[5], res[6], res[7]);
            }

            // h closes the pie back to the centre, or the chord back to the arc start; mode 0
            // leaves the arc open.
            if (outputDisposed == 1 || outputDisposed == 2)
            {
                ReduceDrive(categoryInstance);
            }
        }

        /// <summary>
        /// Starts a subpath at the first point and adds one cubic curve defined by the next three
        /// points; the subpath is not closed.
        /// </summary>
        internal static void IncreaseNetwork(Stream categoryInstance, double fontEnabled, double userDataCollection, double rootId, double parentUrl, double pathPosition, double previousUri, double optionsLength, double outputDisposed)
        {
            ListTemplate(categoryInstance, fontEnabled, userDataCollection);
            ShowMethod(categoryInstance, rootId, parentUrl, pathPosition, previousUri, optionsLength, outputDisposed);
        }

        /// <summary>
        /// Adds a closed shape from a flat array: one start pair, then six values for each c curve,
        /// then h. The length must be 2 plus a multiple of 6.
        /// </summary>
        internal static void GenerateDeployment(Stream categoryInstance, double[] fontEnabled)
        {
            ListTemplate(categoryInstance, fontEnabled[0], fontEnabled[1]);
            for (int counter = 2; counter < fontEnabled.Length; counter += 6)
            {
                ShowMethod(categoryInstance, fontEnabled[counter], fontEnabled[counter + 1], fontEnabled[counter + 2],
                                                    fontEnabled[counter + 3], fontEnabled[counter + 4], fontEnabled[counter + 5]);
            }

            ReduceDrive(categoryInstance);
        }

        /// <summary>
        /// Paints the XObject named fontEnabled inside q and Q, placed at (userDataCollection,
        /// rootId) and turned by previousUri degrees. The second cm scales by optionsLength *
        /// childId across and -outputDisposed * syncObjectToken down, so -1 in either int mirrors
        /// that axis. Which ints are -1 picks the origin among the corners of a parentUrl by
        /// pathPosition box in the turned frame: neither gives (0, pathPosition), only
        /// syncObjectToken gives (0,0), only childId gives (parentUrl, pathPosition), and both give
        /// (parentUrl, 0).
        /// </summary>
        internal static void DisposeDatabase(Stream categoryInstance, string fontEnabled, double userDataCollection, double rootId, double parentUrl, double pathPosition, double previousUri, double optionsLength, double outputDisposed, int syncObjectToken, int childId)
        {
            // The angle is negated before use. The FindDialog calls below pass -previousUri, the
            // original angle, because FindDialog turns the other way, so they land on the same
            // point the cm rotation gives.
            previousUri = -previousUri;
            var angleInRadian = Math.Sin((Math.PI * previousUri) / 180);
            var cosAngle = Math.Cos((Math.PI * previousUri) / 180);
            // Default origin: the point (0, pathPosition) of the turned frame, moved pathPosition
            // along the turned y axis.
            var x = userDataCollection - pathPosition * angleInRadian;
            var y = rootId + pathPosition * cosAngle;

            if (syncObjectToken == -1 && childId == -1)
            {
                FindDialog(userDataCollection, rootId, userDataCollection + parentUrl, rootId, -previousUri, out x, out y);
            }
            else if (syncObjectToken == -1)
            {
                x = userDataCollection;
                y = rootId;
            }
            else if (childId == -1)
            {
                FindDialog(userDataCollection, rootId, userDataCollection + parentUrl, rootId + pathPosition, -previousUri, out x, out y);
            }

            StoreCollection.ConnectPage(categoryInstance, "q\n");
            // Rotation matrix cos, sin, -sin, cos, with the chosen origin as the translation.
            StoreCollection.RebuildPath(categoryInstance, new double[] { cosAngle, angleInRadian, -angleInRadian, cosAngle, x, y });
            StoreCollection.ConnectPage(categoryInstance, "cm\n");
            // With syncObjectToken at 1 the y scale is negative, so the content is flipped
            // vertically; -1 cancels that flip.
            StoreCollection.RebuildPath(categoryInstance, new double[] { optionsLength * childId, 0, 0, -outputDisposed * syncObjectToken, 0, 0 });
            StoreCollection.ConnectPage(categoryInstance, "cm\n");
            // Do paints the XObject, and Q restores the state saved above, so neither cm lasts
            // beyond this call.
            StoreCollection.ConnectPage(categoryInstance, (fontEnabled + " Do\n" + "Q\n"));
        }

        /// <summary>
        /// Writes one complete text object: BT with matrix and rendering mode, the font, the raw TJ
        /// array bytes, then ET. The order matters because TJ is only valid between BT and ET.
        /// </summary>
        internal static void SplitTemplate(Stream categoryInstance, byte[] fontEnabled, string userDataCollection, double rootId, int parentUrl, double pathPosition, double previousUri, double optionsLength)
        {
            DeleteGroup(categoryInstance, parentUrl, pathPosition, previousUri, optionsLength);
            DeployDockingPane(categoryInstance, userDataCollection, rootId);
            PublishDisk(categoryInstance, fontEnabled);
            Search(categoryInstance);
        }

        /// <summary>
        /// Opens a text object with BT, sets the text matrix to a y flip followed by a turn of
        /// parentUrl degrees (negated first) with origin (userDataCollection, rootId), and sets
        /// rendering mode fontEnabled with Tr. The text object stays open; Search writes the
        /// matching ET.
        /// </summary>
        internal static void DeleteGroup(Stream categoryInstance, int fontEnabled, double userDataCollection, double rootId, double parentUrl)
        {
            parentUrl = -parentUrl;
            var angleInRadian = Math.Sin((Math.PI * parentUrl) / 180);
            var cosAngle = Math.Cos((Math.PI * parentUrl) / 180);

            StoreCollection.ConnectPage(categoryInstance, "BT\n");
            // cos, sin, sin, -cos is the flip 1 0 0 -1 multiplied by the rotation cos, sin, -sin,
            // cos, with the flip applied first.
            StoreCollection.RebuildPath(categoryInstance, new double[] { cosAngle, angleInRadian, angleInRadian, -cosAngle, userDataCollection, rootId });
            StoreCollection.ConnectPage(categoryInstance, "Tm\n");
            StoreCollection.ConnectPage(categoryInstance, fontEnabled + " Tr\n");
        }

        /// <summary>
        /// Sets the text rendering mode with Tr, writing the value as a long through
        /// DisconnectBuilder rather than as a double.
        /// </summary>
        internal static void AllocateNode(Stream categoryInstance, int fontEnabled)
        {
            StoreCollection.DisconnectBuilder(categoryInstance, new[] { (long)fontEnabled });

            StoreCollection.ConnectPage(categoryInstance, "Tr\n");
        }

        /// <summary>
        /// Shows text with TJ. The bytes go to the stream unchanged, so they must already hold the
        /// array's inner content, strings and numbers, in PDF syntax.
        /// </summary>
        internal static void PublishDisk(Stream categoryInstance, byte[] fontEnabled)
        {
            categoryInstance.WriteByte(91);
            categoryInstance.Write(fontEnabled, 0, fontEnabled.Length);
            StoreCollection.ConnectPage(categoryInstance, "] TJ\n");
        }

        /// <summary>
        /// Sets word spacing with Tw.
        /// </summary>
        internal static void BuildProject(Stream categoryInstance, double fontEnabled)
        {
            StoreCollection.RebuildPath(categoryInstance, new[] { fontEnabled });
            StoreCollection.ConnectPage(categoryInstance, "Tw\n");
        }

        /// <summary>
        /// Moves to the start of the next line, offset by the two values, with Td.
        /// </summary>
        internal static void DisposeTemplate(Stream categoryInstance, double fontEnabled, double userDataCollection)
        {
            StoreCollection.RebuildPath(categoryInstance, new[] { fontEnabled, userDataCollection });
            StoreCollection.ConnectPage(categoryInstance, "Td\n");
        }

        /// <summary>
        /// Selects font resource fontEnabled at size userDataCollection with Tf; the name is
        /// written as given, followed by a space.
        /// </summary>
        internal static void DeployDockingPane(Stream categoryInstance, string fontEnabled, double userDataCollection)
        {
            StoreCollection.ConnectPage(categoryInstance, fontEnabled + " ");
            StoreCollection.RebuildPath(categoryInstance, new[] { userDataCollection });
            StoreCollection.ConnectPage(categoryInstance, "Tf\n");
        }

        /// <summary>
        /// Ends the text object opened by BT.
        /// </summary>
        internal static void Search(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "ET\n");
        }

        /// <summary>
        /// Sets character spacing with Tc.
        /// </summary>
        internal static void ClearPlugin(Stream categoryInstance, double fontEnabled)
        {
            StoreCollection.RebuildPath(categoryInstance, new[] { fontEnabled });
            StoreCollection.ConnectPage(categoryInstance, "Tc\n");
        }

        /// <summary>
        /// Sets horizontal text scaling with Tz, given in percent.
        /// </summary>
        internal static void DisableToolbar(Stream categoryInstance, double fontEnabled)
        {
            StoreCollection.RebuildPath(categoryInstance, new[] { fontEnabled });
            StoreCollection.ConnectPage(categoryInstance, "Tz\n");
        }

        /// <summary>
        /// Opens a marked-content sequence with BMC. The tag goes through RegistryInfo.RebuildPath
        /// with a flag that says whether it already starts with a slash; a later EMC from
        /// CheckBitmap must close the sequence.
        /// </summary>
        internal static void BuildToolbox(Stream categoryInstance, string fontEnabled)
        {
            var nameReference = RegistryInfo.RebuildPath(fontEnabled, fontEnabled.StartsWith("/"));
            StoreCollection.ConnectPage(categoryInstance, nameReference + " BMC\n");
        }

        /// <summary>
        /// Opens a marked-content sequence with BDC and an inline property dictionary: the tag, a
        /// space, the dictionary saved through a DirectoryDictionary writer on the same stream,
        /// then BDC, so the dictionary's bytes sit between the tag and the operator.
        /// </summary>
        internal static void BuildToolbox(Stream categoryInstance, string fontEnabled, PdfCosDictionary userDataCollection)
        {
            var nameReference = RegistryInfo.RebuildPath(fontEnabled, fontEnabled.StartsWith("/"));
            StoreCollection.ConnectPage(categoryInstance, nameReference + " ");
            var writer = new DirectoryDictionary(0, categoryInstance, new DomainResolver(), false);
            userDataCollection.Save(writer, 0);
            StoreCollection.ConnectPage(categoryInstance, " BDC\n");
        }

        /// <summary>
        /// Opens optional-content marked content: the /OC tag with the property name fontEnabled,
        /// which must already be in name form, then BDC.
        /// </summary>
        internal static void SplitPane(Stream categoryInstance, string fontEnabled)
        {
            StoreCollection.ConnectPage(categoryInstance, "/OC " + fontEnabled + " BDC\n");
        }

        /// <summary>
        /// Ends the innermost BMC or BDC sequence.
        /// </summary>
        internal static void CheckBitmap(Stream categoryInstance)
        {
            StoreCollection.ConnectPage(categoryInstance, "EMC\n");
        }
    }
}
