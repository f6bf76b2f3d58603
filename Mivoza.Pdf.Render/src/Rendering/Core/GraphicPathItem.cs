/*
 * Defines the command codes a path item can carry, and the item itself: a command byte, a flat
 * array of x, y values and a link to the next item.
 */
using System.ComponentModel; 
using System.Runtime.CompilerServices; 
using System.Text; 

namespace Mivoza.Pdf.Rendering.Core
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GraphicPathItemCommand
    {
    public const byte Stop = 0;
    public const byte MoveTo = 1;
    public const byte LineTo = 2;
    public const byte CCurve = 3;
    public const byte VCurve = 4;
    public const byte YCurve = 5;
    public const byte Close = 6;
    /// <summary>
    /// EndPoly and Mask share the value 15.
    /// </summary>
    public const byte EndPoly = 15;
    public const byte Mask = 15;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GraphicPathItem
    {
    #region "Path flags"
    internal const int CommandStop = 0;
    internal const int CommandCurve3 = 0x10;
    internal const int CommandCurve4 = 0x20;
    internal const int CommandCurveN = 0x40;
    internal const int CommandCatrom = 0x80;
    internal const int CommandEndPoly = 0xF0;
    #endregion

    byte command;
    double[] points;
    GraphicPathItem next; 

    #region "Constructor"
    internal GraphicPathItem()
    {
    }

    internal GraphicPathItem(GraphicPathItem source)
    {
      command = source.command;
      // The point array is cloned but Next is not copied, so the copy starts unlinked; the source
      // must have a non-null point array.
      points = (double[])source.Points.Clone(); 
    }
    #endregion

    [EditorBrowsable(EditorBrowsableState.Never)]
    public byte ItemCommand { get { return command; } set { command = value; } } 

    [EditorBrowsable(EditorBrowsableState.Never)]
    public double[] Points { get { return points; } set { points = value; } } 

    [EditorBrowsable(EditorBrowsableState.Never)]
    public GraphicPathItem Next { get { return next; } set { next = value; } } 

    internal void QuoteResource(Mivoza.Pdf.Graphics.PdfMatrix matrix)
    {
      // A null point array is skipped rather than transformed.
      if (points != null)
      {
        double x;
        double y;
        // Applies x' = M11·x + M21·y + TX and y' = M12·x + M22·y + TY to each pair; a trailing odd
        // value is left as is. With M11 = M22 = 2, the other terms 0 and TX = 10, (1, 1) becomes
        // (12, 2).
        for (int i = 0; i < points.Length - 1; i += 2)
        {
          x = matrix.M11 * points[i] + matrix.M21 * points[i + 1] + matrix.TX;
          y = matrix.M12 * points[i] + matrix.M22 * points[i + 1] + matrix.TY;
          points[i] = x;
          points[i + 1] = y; 
        }
      } 
    }

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();
      for (int i = 0; i < points.Length; i++)
      {
        // Prints up to six decimals with no trailing zeros, so a LineTo at (1.5, 2) gives "1.5 2
        // 2".
        builder.AppendFormat("{0:0.######} ", points[i]); 
      }

      // The value 255 suppresses the command number.
      if (command != 255)
      {
        builder.Append(command); 
      }

      return builder.ToString(); 
    } 
  }
}
