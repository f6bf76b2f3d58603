/*
 * Renders a set of shapes as SVG, drawing each Polyline as separate line elements and skipping any
 * other Shape type. Shapes must be non-null, since it is enumerated directly.
 */
using static Client.Core.Helpers.Colors;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mobile.UI.Common;

namespace Mobile.UI.Components.SVG
{
    public class ShapeRenderer : ComponentBase
    {
        [Parameter]
        public IEnumerable<Shape> Shapes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "svg");

            foreach (Shape shape in Shapes)
            {
                if (shape is Polyline polyline)
                {
                    // The points are copied to a list once so they can be indexed. Each pair of
                    // neighbouring points becomes one line: three points A, B and C give A to B
                    // and B to C, while zero or one point draws nothing.
                    var points = polyline.Points.ToList();

                    for (int i = 1; i < points.Count; i++)
                    {
                        builder.OpenElement(1, "line");
                        builder.AddAttribute(2, "x1", points[i - 1].X.ToInvariantCultureString());
                        builder.AddAttribute(3, "y1", points[i - 1].Y.ToInvariantCultureString());
                        builder.AddAttribute(4, "x2", points[i].X.ToInvariantCultureString());
                        builder.AddAttribute(5, "y2", points[i].Y.ToInvariantCultureString());
                        // Every segment repeats the stroke colour, opacity and thickness of its
                        // polyline.
                        builder.AddAttribute(6, "stroke", "#" + RGBATo6DigitHex(polyline.Stroke));
                        builder.AddAttribute(7, "stroke-opacity", GetOpacity(polyline.Stroke).ToInvariantCultureString());
                        builder.AddAttribute(8, "stroke-width", polyline.StrokeThickness.ToInvariantCultureString());
                        builder.CloseElement();
                    }
                }
            }

            builder.CloseElement();
        }
    }
}
