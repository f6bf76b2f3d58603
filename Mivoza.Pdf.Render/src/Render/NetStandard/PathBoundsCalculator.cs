/*
 * Computes an axis-aligned box in device space for a linked chain of path items, returned as
 * [minX, minY, maxX, maxY]. Each stored coordinate pair goes through the matrix and is folded into
 * the box by ExtendBounds. For curves the control points are included, so the box encloses the
 * control hull rather than the exact curve. An optional stroke margin then widens the box on all
 * four sides.
 */
using Mivoza.Pdf.Graphics; 
using Mivoza.Pdf.Rendering.Core; 

namespace Mivoza.Pdf.Render.NetStandard
{
  internal class PathBoundsCalculator
  {
    /// <summary>
    /// Takes the matrix, line width and miter limit from the state, and never includes the origin.
    /// </summary>
    internal static double[] GetDeviceBounds(GraphicPathItem item, PdfGraphicsState state, bool expand)
    {
      return GetDeviceBounds(item, state.CTM, state.LineWidth, state.MiterLimit, expand, false); 
    } 

    internal static double[] GetDeviceBounds(GraphicPathItem item, PdfMatrix matrix, double lineWidth, double miterLimit, bool expand, bool includeOrigin)
    {
      // With a null item the box stays at all zeros unless includeOrigin extends it.
      double[] bounds = new double[4];
      PdfPoint point = new PdfPoint();
      // Seeds the box with the first transformed point, so min and max start from a real value;
      // the first item must carry at least two coordinates.
      if (item != null)
      {
        point.X = item.Points[0];
        point.Y = item.Points[1];
        point = matrix.TransformPoint(point);
        bounds[0] = bounds[2] = point.X;
        bounds[1] = bounds[3] = point.Y; 
      } 

      if (includeOrigin)
      {
        point.X = 0;
        point.Y = 0;
        point = matrix.TransformPoint(point);
        bounds = ExtendBounds(bounds, point); 
      } 
      // Items with any other command, such as Close, add nothing to the box.
      for (; item != null; item = item.Next)
      {
        switch (item.ItemCommand)
        {
          case GraphicPathItemCommand.MoveTo:
          case GraphicPathItemCommand.LineTo:
            point.X = item.Points[0];
            point.Y = item.Points[1];
            point = matrix.TransformPoint(point);
            bounds = ExtendBounds(bounds, point);
            break;
          // A cubic stores two control points and the end point, six values in all.
          case GraphicPathItemCommand.CCurve:
            point.X = item.Points[0];
            point.Y = item.Points[1];
            point = matrix.TransformPoint(point);
            bounds = ExtendBounds(bounds, point);
            point.X = item.Points[2];
            point.Y = item.Points[3];
            point = matrix.TransformPoint(point);
            bounds = ExtendBounds(bounds, point);
            point.X = item.Points[4];
            point.Y = item.Points[5];
            point = matrix.TransformPoint(point);
            bounds = ExtendBounds(bounds, point); 
            break;
          // These forms store two points, four values.
          case GraphicPathItemCommand.VCurve:
          case GraphicPathItemCommand.YCurve:
            point.X = item.Points[0];
            point.Y = item.Points[1];
            point = matrix.TransformPoint(point);
            bounds = ExtendBounds(bounds, point);
            point.X = item.Points[2];
            point.Y = item.Points[3];
            point = matrix.TransformPoint(point);
            bounds = ExtendBounds(bounds, point);
            break; 
        } 
      } 

      if (expand)
      {
        // Half of the larger of sin(miterLimit / 2) and the line width; lineWidth 2 and miterLimit
        // 10 give sin(5) ≈ -0.96, so the margin is 2 * 0.5 = 1.
        double margin = System.Math.Max(System.Math.Sin(miterLimit * 0.5), lineWidth) * 0.5;
        bounds[0] -= margin;
        bounds[1] -= margin;
        bounds[2] += margin;
        bounds[3] += margin; 
      } 

      return bounds; 
    } 

    /// <summary>
    /// Widens the array in place and returns the same instance, so the reassignment at each call
    /// site copies nothing.
    /// </summary>
    private static double[] ExtendBounds(double[] bounds, PdfPoint point)
    {
      if (point.X < bounds[0])
      {
        bounds[0] = point.X; 
      }

      if (point.Y < bounds[1])
      {
        bounds[1] = point.Y; 
      }

      if (point.X > bounds[2])
      {
        bounds[2] = point.X; 
      }

      if (point.Y > bounds[3])
      {
        bounds[3] = point.Y; 
      }

      return bounds; 
    } 
  }
}
