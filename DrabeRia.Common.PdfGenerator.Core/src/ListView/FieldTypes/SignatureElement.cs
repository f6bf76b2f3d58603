/*
 * Draws a hand-drawn signature from a list of line segments inside a grey-bordered box. The
 * segment coordinate space comes from the crop dimensions, falling back to 500 by 200. GetSize
 * fits that space to the layout, and DrawElement scales every point by one factor taken from the
 * width so the drawing keeps its proportions.
 */
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrabeRia.Common.PdfGenerator.Core.ListView.FieldTypes
{
    public class SignatureElement : BaseElement
    {
        private readonly List<DrawingSegment> segments;
        private readonly int width;
        private readonly int height;

        private readonly int maxSignatureWidth = 400;
        private readonly int maxSignatureHeight = 200;

        public SignatureElement(List<DrawingSegment> segments, BackgroundCropDimension backgroundCropDimensions)
        {
            this.segments = segments;
            this.width = backgroundCropDimensions?.W ?? 500;
            this.height = backgroundCropDimensions?.H ?? 200;
        }

        public override int MarginTop => 4;

        public override void DrawElement(CorePdfGeneratorPage page, RectF rect)
        {
            page.DrawBox(page.ConvertRectangle(rect), ColorUtils.HexToRGBA("#ccc"));

            // Both axes use this width ratio, so y values are not fitted to rect.H on their own.
            float scale = rect.W / width;
            float xOffset = rect.X;
            float yOffset = rect.Y;
            RgbaColor color = ColorUtils.HexToRGBA("#000");
            List<PointF> points = new List<PointF>();
            foreach (DrawingSegment segmentPoints in segments)
            {
                var scaledX1 = segmentPoints.X1 * scale;
                var scaledY1 = segmentPoints.Y1 * scale;
                var scaledX2 = segmentPoints.X2 * scale;
                var scaledY2 = segmentPoints.Y2 * scale;

                // Consecutive segments are gathered into one polyline. The first segment seeds it
                // with both ends. A segment whose scaled start equals the last stored point adds
                // only its end. Any other segment flushes the current polyline with DrawLine and
                // starts a new one.
                if (points.Count == 0)
                {
                    points.Add(page.ConvertPoint(new PointF(xOffset + scaledX1, yOffset + scaledY1)));
                    points.Add(page.ConvertPoint(new PointF(xOffset + scaledX2, yOffset + scaledY2)));
                }
                else
                {
                    var lastPoint = points.Last();
                    if (lastPoint.X == scaledX1 && lastPoint.Y == scaledY1)
                    {
                        points.Add(page.ConvertPoint(new PointF(xOffset + scaledX2, yOffset + scaledY2)));
                    }
                    else
                    {
                        page.DrawLine(points, color, 1);

                        points = new List<PointF>();
                        points.Add(page.ConvertPoint(new PointF(xOffset + scaledX1, yOffset + scaledY1)));
                        points.Add(page.ConvertPoint(new PointF(xOffset + scaledX2, yOffset + scaledY2)));
                    }
                }
            }

            // The last polyline is still pending after the loop and is drawn here; with no
            // segments, only the box is drawn.
            if (points.Count > 0)
            {
                page.DrawLine(points, color, 1);
            }
        }

        public override SizeF GetSize(CorePdfGeneratorPage page, int maxWidth)
        {
            // A null or empty list measures as zero size. Otherwise one factor fits the space
            // within min(maxWidth, 400) wide and 200 high: 500 by 200 with maxWidth 600 gives
            // min(0.8, 1) = 0.8, so 400 by 160.
            if (segments != null && segments.Count() > 0)
            {
                float maxImagesSizePortionWidth = (float)Math.Min(maxWidth, maxSignatureWidth) / (float)width;
                float maxImagesSizePortionHeight = (float)maxSignatureHeight / (float)height;
                float maxImagesSizePortion = Math.Min((float)maxImagesSizePortionWidth, (float)maxImagesSizePortionHeight);

                return new SizeF(width * maxImagesSizePortion, height * maxImagesSizePortion);
            }
            else
            {
                return new SizeF();
            }
        }
    }
}
