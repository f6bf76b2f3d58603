/*
 * Holds one path from a content stream: its items, fill mode, pen, brush and clipping flag, all
 * assigned through internal setters after construction. VisualBounds scans every point of every
 * item for the extremes and, when a pen is present, widens the box by half the pen width on each
 * side; ToString lists the items one per line.
 */
using System.Text;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content;

public class PdfPathVisualObject : PdfVisualObject
{
    /// <summary>
    /// Must be set before VisualBounds or ToString is read, since both dereference it without a
    /// null check.
    /// </summary>
    private PdfPathItemCollection? pathItems;
    private PdfFillMode fillMode;
    private PdfPen? pen;
    private PdfBrush? brush;
    private bool isClippingPath;

    internal PdfPathVisualObject(PdfContentStreamContainer container) : base(container)
    {
    }

    public PdfPathItemCollection? PathItems
    {
        get => pathItems;
        internal set => pathItems = value;
    }

    public PdfFillMode FillMode
    {
        get => fillMode;
        internal set => fillMode = value;
    }

    public PdfPen? Pen
    {
        get => pen;
        internal set => pen = value;
    }

    public PdfBrush? Brush
    {
        get => brush;
        internal set => brush = value;
    }

    public bool IsClippingPath
    {
        get => isClippingPath;
        internal set => isClippingPath = value;
    }

    public override PdfVisualRectangle VisualBounds
    {
        get
        {
            // Extremes start at the opposite limits so that the first point seen replaces all four
            // values.
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            // An empty path, or a single item with no points, yields a zero box at the origin
            // instead of the unreplaced limits.
            if (pathItems!.Count == 0 || (pathItems.Count == 1 && pathItems[0].Points == null))
            {
                double zero = 0.0;
                maxY = zero;
                maxX = zero;
                minY = zero;
                minX = zero;
            }
            else
            {
                for (int i = 0; i < pathItems.Count; i++)
                {
                    PdfPoint[]? points = pathItems[i].Points;
                    // Items without points add nothing to the box.
                    if (points != null)
                    {
                        for (int j = 0; j < points.Length; j++)
                        {
                            if (minX > points[j].X)
                            {
                                minX = points[j].X;
                            }
                            if (minY > points[j].Y)
                            {
                                minY = points[j].Y;
                            }
                            if (maxX < points[j].X)
                            {
                                maxX = points[j].X;
                            }
                            if (maxY < points[j].Y)
                            {
                                maxY = points[j].Y;
                            }
                        }
                    }
                }
            }

            // The stroke extends half its width beyond the outline. Example: points (0,0) and
            // (10,5) with pen width 2 give min (-1,-1) and max (11,6), so the rectangle starts at
            // (-1,-1) with size 12 by 7.
            if (pen != null)
            {
                minX -= pen.Width / 2.0;
                minY -= pen.Width / 2.0;
                maxX += pen.Width / 2.0;
                maxY += pen.Width / 2.0;
            }

            return new PdfVisualRectangle(minX, minY, maxX - minX, maxY - minY);
        }
    }

    public override string ToString()
    {
        StringBuilder stringBuilder = new();
        for (int i = 0; i < pathItems!.Count; i++)
        {
            // Every item, including the last, is followed by CR LF.
            stringBuilder.Append(pathItems[i].ToString() + "\r\n");
        }

        return stringBuilder.ToString();
    }
}
