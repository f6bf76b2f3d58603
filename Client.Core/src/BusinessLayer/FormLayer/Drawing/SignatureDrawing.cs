/*
 * Turns a stored signature string into scaled line shapes for display. GetDrawingLines splits the
 * value into entries, parses each one with CreateLineFromString and scales it with RescaleLine.
 * The LINQ chain is deferred, so parsing runs again each time the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using static Client.Core.Helpers.Colors;
using Client.Core.ServiceAccessLayer;

namespace Client.Core.BusinessLayer.FormLayer.Drawing
{
    public class SignatureDrawing
    {
        public static IEnumerable<Shape> GetDrawingLines(FieldView fieldView, float scaleRatio)
        {
            var extractedLines = new List<Shape>();
            if (!(fieldView.Value is SignatureValue signatureValue) || string.IsNullOrEmpty(signatureValue.Value))
            {
                return extractedLines;
            }

            // If we have a file don't extract the lines, we are still using the legacy signature parsing code
            if (signatureValue.FileId.HasValue)
            {
                return extractedLines;
            }

            // Each newline-separated entry is one segment. Blank entries, such as the one after a
            // trailing newline, are skipped.
            var rawLines = signatureValue.Value.Split('\n');
            return rawLines.Where(x => !String.IsNullOrEmpty(x)).Select(x => CreateLineFromString(x, fieldView.ForegroundColor)).Select(x => RescaleLine(x, scaleRatio));
        }

        public static Polyline CreateLineFromString(string pointString, Rgba color)
        {
            try
            {
                // Expects four space-separated integers x1 y1 x2 y2. Tokens beyond the fourth are
                // ignored, while too few or non-numeric tokens are logged and give an empty
                // Polyline.
                var points = pointString.Split(' ');
                var startX = Int32.Parse(points[0]);
                var startY = Int32.Parse(points[1]);
                var endX = Int32.Parse(points[2]);
                var endY = Int32.Parse(points[3]);
                return new Polyline()
                {
                    StrokeThickness = 2,
                    Stroke = color,
                    Points = new[] {new PointF(startX, startY), new PointF(endX, endY)}
                };
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return new Polyline();
            }
        }

        /// <summary>
        /// Multiplies both coordinates of every point by scaleFactor, so "10 20 30 40" at 0.5
        /// becomes (5,10) to (15,20). The stroke settings are carried over to a new Polyline.
        /// </summary>
        public static Polyline RescaleLine(Polyline line, float scaleFactor)
        {
            List<PointF> newPoints = new List<PointF>();

            foreach (var point in line.Points.Select(x => new PointF(x.X * scaleFactor, x.Y * scaleFactor)))
            {
                newPoints.Add(point);
            }

            return new Polyline()
            {
                StrokeThickness = line.StrokeThickness,
                Stroke = line.Stroke,
                Points = newPoints,
            };
        }
    }
}
