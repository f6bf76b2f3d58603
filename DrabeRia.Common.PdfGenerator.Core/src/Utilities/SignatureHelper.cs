/*
 * Converts signature strokes between a text form, one "x1 y1 x2 y2" line per segment, and
 * DrawingSegment objects, and reads the JSON form of a signature value that holds a file id.
 */
using DrabeRia.Common.PdfGenerator.Core.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrabeRia.Common.PdfGenerator.Core.Utilities
{
    public class SignatureHelper
    {
        public static IEnumerable<DrawingSegment> ValueToDrawingSegments(string value)
        {
            if (value != null && value.Length > 0)
            {
                // The query is deferred, so parsing reruns each time the result is enumerated;
                // lines without exactly four single-space-separated numbers, or with a negative
                // one, are dropped silently.
                return value
                    .Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Split(new[] { " " }, StringSplitOptions.None))
                    .Where(x => x.Length == 4 && ValidateDrawingSegmentCoordinates(x[0]) && ValidateDrawingSegmentCoordinates(x[1]) && ValidateDrawingSegmentCoordinates(x[2])
                    && ValidateDrawingSegmentCoordinates(x[3]))
                    .Select(x => new DrawingSegment(float.Parse(x[0]), float.Parse(x[1]), float.Parse(x[2]), float.Parse(x[3])));
            }
            else
            {
                return new List<DrawingSegment>();
            }
        }

        private static bool ValidateDrawingSegmentCoordinates(string point)
        {
            // Parses with the current culture, matching the float.Parse calls that follow.
            return float.TryParse(point, out float res) && res >= 0;
        }

        public static string DrawingSegmentsToValue(IEnumerable<DrawingSegment> segments)
        {
            if (segments != null && segments.Count() > 0)
            {
                // Joins segments with newlines, the form ValueToDrawingSegments reads back; "10.7
                // 20 30 40" comes back as "10 20 30 40" after a round trip.
                return segments
                    .Select(x => x.X1.ToString() + " " + x.Y1.ToString() + " " + x.X2.ToString() + " " + x.Y2.ToString())
                    .Aggregate((one, two) => one + "\n" + two);
            }
            else
            {
                return "";
            }
        }

        internal static SignatureJson GetSignatureValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SignatureJson>(value);
        }

        public class SignatureJson
        {
            public Guid FileId { get; set; }
        }
    }

    public class DrawingSegment
    {
        /// <summary>
        /// Truncates each float toward zero, so 10.7 becomes 10 and fractional precision from the
        /// text form is lost.
        /// </summary>
        public DrawingSegment(float x1, float y1, float x2, float y2)
        {
            X1 = (int)x1;
            Y1 = (int)y1;
            X2 = (int)x2;
            Y2 = (int)y2;
        }

        public DrawingSegment(int x1, int y1, int x2, int y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        public int X1 { get; private set; }

        public int Y1 { get; private set; }

        public int X2 { get; private set; }

        public int Y2 { get; private set; }
    }
}
