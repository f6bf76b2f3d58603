/*
 * Builds the vector shapes that draw a checked checkbox inside the field's padded box, choosing
 * the shape from the field's display type. An unchecked field or an unrecognised display type
 * yields an empty list.
 */
using System.Collections.Generic;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using static Client.Core.Helpers.Colors;
using Client.Core.ServiceAccessLayer;

namespace Client.Core.BusinessLayer.FormLayer.Drawing
{
    public class CheckboxDrawing
    {
        public static IEnumerable<Shape> GetDrawingLines(FieldOnPageView fieldView)
        {
            var lines = new List<Shape>();
            if (!fieldView.IsChecked)
                return lines;
            const int strokeWidth = 2;
            float paddingLeft = fieldView.Padding.Left;
            float paddingTop = fieldView.Padding.Top;
            float paddedWidth = fieldView.Position.W - fieldView.Padding.Left - fieldView.Padding.Right;
            float paddedHeight = fieldView.Position.H - fieldView.Padding.Top - fieldView.Padding.Bottom;

            // Line shapes are inset by half the stroke width and shrunk by a full stroke, so the
            // 2-unit stroke stays inside the padded box.
            float startX = (strokeWidth / 2f) + paddingLeft;
            float startY = (strokeWidth / 2f) + paddingTop;
            float width = paddedWidth - strokeWidth;
            float height = paddedHeight - strokeWidth;

            switch (fieldView.DisplayType) // 1 - checkmark, 2 - X, 3 - square border, 4 - circle border, 5 - circle
            {
                case 1:
                    var c = new Polyline
                    {
                        StrokeThickness = strokeWidth,
                        Stroke = fieldView.ForegroundColor
                    };
                    // The tick starts 4/7 of the way down the left edge, runs to the bottom at 3/7
                    // across, then rises to 1/6 below the top at the right edge. For a 70x70 area
                    // the points sit at (0,40), (30,70) and (70,11.67) from the start point.
                    c.Points = new[]
                    {
                        new PointF( startX, startY + ((height / 7) * 4)),
                        new PointF( startX + ((width / 7) * 3), startY + height),
                        new PointF( startX + width, startY + (height / 6))
                    };
                    lines.Add(c);
                    break;
                // Two corner-to-corner diagonals form the X.
                case 2:
                    lines.Add(new Polyline
                    {
                        StrokeThickness = strokeWidth,
                        Stroke = fieldView.ForegroundColor,
                        Points = new[] {new PointF( startX, startY),new PointF( startX + width, startY + height) }
                    });
                    lines.Add(new Polyline
                    {
                        StrokeThickness = strokeWidth,
                        Stroke = fieldView.ForegroundColor,
                        Points = new[] { new PointF( startX + width, startY), new PointF(startX, startY + height) }
                    });
                    break;
                // Display types 3 and 4 draw the same stroked ellipse over the whole padded box,
                // without the half-stroke inset used by the lines.
                case 3:
                case 4:
                    lines.Add(new Ellipse
                    {
                        StrokeThickness = strokeWidth,
                        Stroke = fieldView.ForegroundColor,
                        RenderSize = new RectF(paddingLeft,paddingTop, paddedWidth, paddedHeight)
                    });
                    break;
                // A filled ellipse with no stroke.
                case 5:
                    lines.Add(new Ellipse
                    {
                        Fill = fieldView.ForegroundColor,
                        RenderSize = new RectF(paddingLeft, paddingTop, paddedWidth, paddedHeight)
                    });
                    break;
            }

            return lines;
        }
    }
}
