/*
 * Converts signature drawings between a sequence of line segments and a text value with one "x1 y1
 * x2 y2" line per segment, separated by "\n". Parsing keeps only well-formed lines and truncates
 * coordinates to integers; writing emits the integers back in the same layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Shared;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.ViewModels.Helpers
{
    public class SignatureHelpers
    {
        /// <summary>
        /// A null, empty or "{"-prefixed value yields an empty list. Otherwise each line must split
        /// into exactly four space-separated tokens, each a non-negative float, or it is silently
        /// dropped; e.g. "1 2 3" and "1 -2 3 4" are both skipped. The result is lazy, so the string
        /// is parsed again each time it is enumerated.
        /// </summary>
        public static IEnumerable<DrawingSegment> ValueToDrawingSegments(string value) 
        {
            if(!String.IsNullOrEmpty(value) && (value.IndexOf("{") != 0)) 
            {
                return value.Split(new [] {"\n"}, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split(new [] {" "}, StringSplitOptions.None)).Where(x => x.Length == 4 && ValidateDrawingSegmentCoordinates(x[0]) && ValidateDrawingSegmentCoordinates(x[1]) && ValidateDrawingSegmentCoordinates(x[2]) && ValidateDrawingSegmentCoordinates(x[3])).Select(x => new DrawingSegment(float.Parse(x[0]), float.Parse(x[1]), float.Parse(x[2]), float.Parse(x[3])));
            }
            return new List<DrawingSegment>();
        }

        private static bool ValidateDrawingSegmentCoordinates(string point) 
        {
            float p;
            // Parsing follows the current culture's number format.
            return float.TryParse(point, out p) && p >= 0;
        }

        public static string DrawingSegmentsToValue(IEnumerable<DrawingSegment> segments) 
        {
           if(segments != null && segments.Count() > 0) 
           {
               // Count() and Select enumerate segments separately, so a lazy input such as the
               // result of ValueToDrawingSegments is parsed twice.
               return segments.Select(x => x.X1 + " " + x.Y1 + " " + x.X2 + " " + x.Y2).Aggregate((one, two) => one + "\n" + two);

           }
           return "";
        }  
    }

    /// <summary>
    /// Coordinates are stored as ints; the float constructor truncates toward zero, e.g. 3.7
    /// becomes 3.
    /// </summary>
    public class DrawingSegment 
    {
        public int X1 { get; private set; }
        public int Y1 { get; private set; }
        public int X2 { get; private set; }
        public int Y2 { get; private set; }

        public DrawingSegment(float x1, float y1, float x2, float y2) 
        {
            X1 = (int) x1;
            Y1 = (int) y1;
            X2 = (int) x2;
            Y2 = (int) y2;
        }

        public  DrawingSegment(int x1, int y1, int x2, int y2) 
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }
    }
}
