/*
 * Holds a path as a singly linked list of items from a first to a last node, built by absolute and
 * relative move, line and curve calls. Each append links the new node after the last one and
 * updates two counters. Relative calls read a tracked current point, which each move, line and
 * cubic sets to its end point. A one-shot offset is added only to the next relative move. Whole
 * paths can be linked onto the end, transformed in place, or measured.
 */
using System.ComponentModel;
using System.Text;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Rendering.Core
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GraphicPath
    {
    double offsetX;
    double offsetY;
    double currentX;
    double currentY; 
    GraphicPathItem firstItem;

    /// <summary>
    /// Number of items in the list.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public int OperatorCount;

    /// <summary>
    /// Counts coordinate values, not pairs: one MoveTo adds 2.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public int PointCount;

    GraphicPathItem lastItem;

    #region "Constructors"
    internal GraphicPath()
    {
      // Starts with a MoveTo at (0, 0), so the list is never empty.
      SplitControl(); 
    }

    internal GraphicPath(GraphicPathItem item)
    {
      firstItem = item;
      lastItem = item;
      offsetX = offsetY = currentX = currentY = 0;
      // The counts cover only the given item, and lastItem is that item itself, whatever its Next
      // holds.
      PointCount = item.Points.Length; 
      OperatorCount = 1; 
    }

    internal GraphicPath(GraphicPath source)
    {
      // Each item is cloned, so the copy shares no point arrays with the source; the offset and
      // current point start at zero rather than being copied.
      firstItem = new GraphicPathItem(source.firstItem);
      lastItem = firstItem;
      PointCount = firstItem.Points.Length; 
      OperatorCount = 1; 
      for (GraphicPathItem item = source.firstItem.Next; item != null; item = item.Next)
      {
        SplitQueue(new GraphicPathItem(item)); 
      } 
    }
    #endregion 

    #region "Properties"
    [EditorBrowsable(EditorBrowsableState.Never)]
    public GraphicPathItem Start { get { return firstItem; } } 

    internal GraphicPathItem CopyStream { get { return lastItem; } } 
    #endregion  

    internal void CopyAction(ref double minX, ref double minY, ref double maxX, ref double maxY)
    {
      // These sentinels stay when every item has an empty point array, leaving min above max.
      minX = 999999;
      minY = 999999;
      maxX = -999999;
      maxY = -999999;
      double[] points = null; 
      for (GraphicPathItem item = firstItem; item != null; item = item.Next)
      {
        points = item.Points; 
        for (int i = 0; i < points.Length; i += 2)
        {
          if (points[i] < minX)
          {
            minX = points[i]; 
          }

          if (points[i] > maxX)
          {
            maxX = points[i]; 
          }

          if (points[i + 1] < minY)
          {
            minY = points[i + 1]; 
          }

          if (points[i + 1] > maxY)
          {
            maxY = points[i + 1]; 
          }
        } 
      } 
    }

    internal void SplitControl()
    {
      firstItem = new GraphicPathItem();
      lastItem = firstItem;
      offsetX = offsetY = currentX = currentY = 0;
      firstItem.ItemCommand = GraphicPathItemCommand.MoveTo;
      firstItem.Points = new double[2]; 
      PointCount = 2; 
      OperatorCount = 1; 
    } 

    internal void QuoteResource(GraphicPath path)
    {
      // Links the other path's nodes rather than copying them, so both paths share those items
      // afterwards and later in-place changes show in both.
      lastItem.Next = path.Start; 
      lastItem = path.CopyStream; 
      PointCount += path.PointCount; 
      OperatorCount += path.OperatorCount; 
    } 

    internal void SplitQueue(GraphicPathItem item)
    {
      lastItem.Next = item; 
      lastItem = item; 
      PointCount += item.Points.Length; 
      OperatorCount++; 
    }

    /// <summary>
    /// Drops the first item only when another follows, so a one-item path keeps its single node.
    /// </summary>
    internal void PublishServer()
    {
      if (firstItem.Next != null)
      {
        PointCount -= firstItem.Points.Length; 
        OperatorCount--; 
        firstItem = firstItem.Next; 
      } 
    }

    /// <summary>
    /// Prepends a move without touching the current point.
    /// </summary>
    internal void ChangePlugin(double x, double y)
    {
      GraphicPathItem item = new GraphicPathItem();
      item.ItemCommand = GraphicPathItemCommand.MoveTo;
      item.Points = new double[] { x, y };
      item.Next = firstItem;
      firstItem = item;
      PointCount += 2; 
      OperatorCount++; 
    } 

    internal void JoinSymbol()
    {
      GraphicPathItem item = new GraphicPathItem();
      item.ItemCommand = GraphicPathItemCommand.Close;
      // A Close item adds no coordinates but still counts as one operator; the current point is
      // left unchanged.
      item.Points = new double[0];
      SplitQueue(item); 
    } 

    private void GetCurrentPoint(out double x, out double y)
    {
      x = currentX;
      y = currentY; 
    }

    internal void DisconnectServer(double x, double y)
    {
      // Consumed only by AllocateAspect, which adds it once and then clears it.
      offsetX = x;
      offsetY = y; 
    } 

    internal void SearchOutline(double x, double y)
    {
      GraphicPathItem item = new GraphicPathItem();
      item.ItemCommand = GraphicPathItemCommand.MoveTo;
      item.Points = new double[] { x, y };
      SplitQueue(item);
      currentX = x;
      currentY = y; 
    } 

    internal void AllocateAspect(double dx, double dy)
    {
      double x;
      double y;
      GetCurrentPoint(out x, out y);
      // With offset (5, 0), current point (10, 10) and delta (1, 1), this moves to (16, 11).
      SearchOutline(offsetX + x + dx, offsetY + y + dy);
      offsetX = offsetY = 0; 
    }

    internal void ShowServer(double x, double y)
    {
      GraphicPathItem item = new GraphicPathItem();
      item.ItemCommand = GraphicPathItemCommand.LineTo;
      item.Points = new double[] { x, y };
      SplitQueue(item);
      currentX = x;
      currentY = y; 
    } 

    internal void CopyCondition(double dx, double dy)
    {
      double x;
      double y;
      GetCurrentPoint(out x, out y);
      // Unlike AllocateAspect, this ignores the pending offset.
      ShowServer(x + dx, y + dy); 
    } 

    internal void TestStream(double x1, double y1, double x2, double y2, double x3, double y3)
    {
      GraphicPathItem item = new GraphicPathItem();
      item.ItemCommand = GraphicPathItemCommand.CCurve;
      item.Points = new double[] { x1, y1, x2, y2, x3, y3 };
      SplitQueue(item);
      currentX = x3;
      currentY = y3; 
    }

    internal void DeployMenuItem(double dx1, double dy1, double dx2, double dy2, double dx3, double dy3)
    {
      double x;
      double y;
      GetCurrentPoint(out x, out y);
      // Each delta is relative to the previous point: from (0, 0) with deltas (1, 0), (1, 0), (1,
      // 0) the points are (1, 0), (2, 0), (3, 0).
      TestStream(x + dx1, y + dy1, x + dx1 + dx2, y + dy1 + dy2, x + dx1 + dx2 + dx3, y + dy1 + dy2 + dy3); 
    } 

    internal void SplitSelection(double controlX, double controlY, double endX, double endY)
    {
      double startX = 0.0;
      double startY = 0.0; 
      // The start comes from the last item, not from the tracked current point; after any other
      // command it stays (0, 0).
      if (lastItem.ItemCommand == GraphicPathItemCommand.MoveTo || lastItem.ItemCommand == GraphicPathItemCommand.LineTo)
      {
        startX = lastItem.Points[0];
        startY = lastItem.Points[1]; 
      }
      else if (lastItem.ItemCommand == GraphicPathItemCommand.CCurve)
      {
        startX = lastItem.Points[4];
        startY = lastItem.Points[5]; 
      } 
      // Raises a quadratic to a cubic: each control lies two thirds of the way from an end toward
      // the quadratic control. From (0, 0) with control (3, 3) and end (6, 0), the cubic controls
      // are (2, 2) and (4, 2).
      double x1 = (startX + controlX * 2.0) / 3.0;
      double y1 = (startY + controlY * 2.0) / 3.0;
      double x2 = (endX + controlX * 2.0) / 3.0;
      double y2 = (endY + controlY * 2.0) / 3.0;
      TestStream(x1, y1, x2, y2, endX, endY); 
    } 

    internal void SelectAssembly(PdfMatrix matrix)
    {
      // Overwrites every item's coordinates in place; the current point and offset keep their
      // untransformed values.
      for (GraphicPathItem item = firstItem; item != null; item = item.Next)
      {
        item.QuoteResource(matrix); 
      }
    }

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();
      for (GraphicPathItem item = firstItem; item != null; item = item.Next)
      {
        // Each item's text is followed by a space, including the last.
        builder.Append(item.ToString() + " "); 
      }

      return builder.ToString(); 
    }
  }
}
