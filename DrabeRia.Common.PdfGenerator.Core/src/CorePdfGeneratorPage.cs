/*
 * Abstract base for one drawable PDF page. A subclass supplies the media and crop boxes, the
 * rotation, whether Y grows from the bottom, and the primitive drawing and measuring calls. On top
 * of these, the base class takes the page size from the crop box and mirrors Y for bottom-origin
 * backends. It also scales a background image to the page, draws box outlines and a debug grid
 * through DrawLine, and works out the offset implied by a shifted media or crop box for each
 * rotation.
 */
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace DrabeRia.Common.PdfGenerator.Core
{
    public abstract class CorePdfGeneratorPage : IDisposable
    {
        public abstract RectF MediaBox { get; }
        public abstract RectF CropBox { get; }
        public abstract bool CalculateYFromBottom { get; }
        public abstract CropBoxDrawOrigin CropBoxDrawOrigin { get; }
        public abstract int Rotation { get; }

        public abstract void DrawTextArea(RectF rect, RgbaColor color, FieldAlignment alignment, string text, float fontSize, string fontName, bool bold, float lineHeight, bool drawDebugElements = false);
        public abstract void DrawTextBox(RectF rect, RgbaColor color, FieldAlignment alignment, string text, float fontSize, string fontName, bool bold, bool drawDebugElements = false);
        public abstract void DrawOval(RectF rect, RgbaColor strokeColor);
        public abstract void DrawFilledOval(RectF rect, RgbaColor strokeColor, RgbaColor fillColor);
        public abstract void DrawLine(List<PointF> points, RgbaColor color, int thickness);
        public abstract void DrawImage(IImage image, RectF rect, FieldAlignment alignment, float scale = 1.0f);
        public abstract IImage LoadImage(Stream stream, FileExtension fileExtension);
        public abstract SizeF MeasureText(int maxWidth, string text, float fontSize, string fontName, bool bold, float lineHeight);
        public abstract void Dispose();

        /// <summary>
        /// Ratio of page size to background image width. At 90 or 270 degrees the image width lies
        /// along the page height. With a 595×842 crop box and an image 1190 wide, the scale is 0.5
        /// unrotated and about 0.708 when rotated.
        /// </summary>
        public float GetScale(int backgroundImageWidth)
        {
            if (Rotation == 270 || Rotation == 90)
            {
                return CropBox.H / backgroundImageWidth;
            }
            return CropBox.W / backgroundImageWidth;
        }

        /// <summary>
        /// When Y counts from the bottom, the rectangle's top edge is mirrored, so on an 842-high
        /// page Y 100 with H 50 becomes Y 692. X, width and height are unchanged, and a new
        /// rectangle is returned.
        /// </summary>
        public RectF ConvertRectangle(RectF rect)
        {
            RectF transformedRect = new RectF(rect.X, rect.Y, rect.W, rect.H);
            if (CalculateYFromBottom)
            {
                transformedRect.Y = Height - rect.Y - rect.H;
            }
            return transformedRect;
        }

        /// <summary>
        /// Same mirroring for a single point: Y 100 becomes 742 on an 842-high page.
        /// </summary>
        public PointF ConvertPoint(PointF point)
        {
            PointF transformedPoint = new PointF(point.X, point.Y);
            if (CalculateYFromBottom)
            {
                transformedPoint.Y = Height - point.Y;
            }
            return transformedPoint;
        }

        /// <summary>
        /// Draws the outline as one polyline whose fifth point repeats the first, closing the last
        /// edge. Points are passed as given, without ConvertPoint.
        /// </summary>
        public void DrawBox(RectF rect, RgbaColor color)
        {
            this.DrawLine(new List<PointF>(){
            new PointF(rect.X, rect.Y),
            new PointF(rect.X + rect.W, rect.Y),
            new PointF(rect.X + rect.W, rect.Y + rect.H),
            new PointF(rect.X, rect.Y + rect.H),
            new PointF(rect.X, rect.Y),
            }, color, 1);
        }

        public void DrawBackgroundGrid(int gridSize)
        {
            // A non-positive step would never advance the loops below, so nothing is drawn.
            if (gridSize <= 0)
            {
                return;
            }

            // Draw vertical lines
            for (int i = 0; i < Width; i += gridSize)
            {
                // Vertical lines start at X 0 and stop before Width.
                List<PointF> points = new List<PointF>();
                points.Add(new PointF(i, 0));
                points.Add(new PointF(i, Height));

                DrawLine(points, Constants.COLOR_DEBUG_GRID, 1);
            }

            // Draw horizontal lines
            for (float i = Height; i >= 0; i -= gridSize)
            {
                // Horizontal lines start at Height and step down, so they are spaced from the top
                // edge: Height 842 with step 100 gives lines at 842, 742, down to 42.
                List<PointF> points = new List<PointF>();
                points.Add(new PointF(0, i));
                points.Add(new PointF(Width, i));

                DrawLine(points, Constants.COLOR_DEBUG_GRID, 1);
            }
        }

        public float Width { get { return CropBox.W; } }
        public float Height { get { return CropBox.H; } }
        /// <summary>
        /// The media box origin takes precedence. The crop box origin is used only when the media
        /// box starts at 0,0, and with both at 0,0 the offset is 0,0. At rotation 0, a media box
        /// origin of (10, 20) gives (-10, -20). A crop box origin of (10, 20) gives (10, 20), or
        /// (-10, -20) under CropX2. At 90 and 270 degrees the axes swap, and the signs depend on
        /// CalculateYFromBottom.
        /// </summary>
        public PointF Offset
        {
            get
            {
                PointF offset = new PointF();

                if (MediaBox.Y > 0 || MediaBox.X > 0)
                {
                    if (Rotation == 90)
                    {
                        offset.X = MediaBox.Y * (CalculateYFromBottom ? -1 : 1);
                        offset.Y = MediaBox.X;
                    }
                    else if (Rotation == 180)
                    {
                        offset.X = MediaBox.X;
                        offset.Y = MediaBox.Y;
                    }
                    else if (Rotation == 270)
                    {
                        offset.X = MediaBox.Y * (CalculateYFromBottom ? 1 : -1);
                        offset.Y = MediaBox.X * (CalculateYFromBottom ? -1 : 1);
                    }
                    else
                    {
                        offset.X = -MediaBox.X;
                        offset.Y = -MediaBox.Y;
                    }
                }
                else if (CropBox.X > 0 || CropBox.Y > 0)
                {
                    // CropX2 negates both crop origin coordinates before the rotation cases below
                    // place them.
                    float adjPosX = CropBox.X * (CropBoxDrawOrigin == CropBoxDrawOrigin.CropX2 ? -1 : 1);
                    float adjPosY = CropBox.Y * (CropBoxDrawOrigin == CropBoxDrawOrigin.CropX2 ? -1 : 1);
                    if (Rotation == 90)
                    {
                        offset.X = adjPosY;
                        offset.Y = adjPosX * (CalculateYFromBottom ? -1 : 1);
                    }
                    else if (Rotation == 180)
                    {
                        offset.X = -adjPosX;
                        offset.Y = -adjPosY;
                    }
                    else if (Rotation == 270)
                    {
                        offset.X = adjPosY * (CalculateYFromBottom ? -1 : 1);
                        offset.Y = adjPosX * (CalculateYFromBottom ? 1 : -1);
                    }
                    else
                    {
                        offset.X = adjPosX;
                        offset.Y = adjPosY;
                    }
                }

                return offset;
            }
        }
    }
}
