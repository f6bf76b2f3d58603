/*
 * Declares shape data (stroke, fill, polyline points, ellipse bounds) and fits a size of fixed
 * width-to-height ratio inside a maximum box.
 */
using System.Collections.Generic;
using static Client.Core.Helpers.Colors;

namespace Client.Core.Helpers;

public class Shape
{
    public float StrokeThickness { get; set; }
    public Rgba Stroke { get; set; }
    public Rgba Fill { get; set; }
}

public class Polyline : Shape
{
    public IEnumerable<PointF> Points { get; set; }
}

public class Ellipse : Shape
{
    public RectF RenderSize { get; set; }
}

public class Drawing
{
    public static PointF CalculateMaxSizeWithAspectRatio(float maxWidth, float maxHeight, float aspectRatio)
    {
        var proposedWidth = maxWidth;
        var proposedHeight = proposedWidth / aspectRatio;
        // The width-first fit overflowed, so height becomes the limit: max 100x100 at ratio 0.5
        // first gives 100x200, then 50x100.
        if (proposedHeight > maxHeight)
        {
            proposedWidth = maxHeight * aspectRatio;
            proposedHeight = maxHeight;
        }
        return new PointF(proposedWidth, proposedHeight);
    }
}
