/*
 * Provides a brush that fills with a colored tiling pattern whose single cell holds a hatch figure
 * drawn with a pen over an optional background. The cell size is fixed at construction (20 by 20
 * and style Cross by default), and Width and Height read it back from the pattern. Changing the
 * style, pen or background calls RedrawPattern. It resets the cell's graphics, then draws the
 * background rectangle and the figure chosen by the style, so the pattern follows the current
 * settings.
 */
using Mivoza.Pdf.Content;


namespace Mivoza.Pdf.Graphics
{
	public class PdfHatchBrush : PdfPatternBrush
    {
		private PdfHatchBrushStyle hatchStyle;
		private PdfPen hatchPen;
		private PdfBrush backgroundBrush;

		#region - Construction -

		public PdfHatchBrush() : this(20.0, 20.0)
        {

        }

		/// <summary>
		/// Builds a Cross brush first and then sets Style, which redraws the cell a second time
		/// when the style is not Cross.
		/// </summary>
		public PdfHatchBrush(PdfHatchBrushStyle style) : this()
		{
			Style = style;
		}

		public PdfHatchBrush(double width, double height) : this(width, height, PdfHatchBrushStyle.Cross)
        {
			
        }

		/// <summary>
		/// The fields are set before RedrawPattern because it reads the pen and background. The
		/// default pen is black and 1 wide, with no background.
		/// </summary>
		public PdfHatchBrush(double width, double height, PdfHatchBrushStyle style) : base(new PdfPatternColor(new PdfPatternColorSpace(new PdfColoredTilingPattern(width, height))))
        {
            hatchStyle = style;	
			hatchPen = new PdfPen(PdfRgbColor.Black, 1);
			backgroundBrush = null;
			RedrawPattern();
		}

		#endregion

		#region - Public -

		public PdfHatchBrushStyle Style
		{
			get { return hatchStyle; }
			set
			{
				// Assigning the current style skips the redraw. The pen and background setters
				// redraw on every assignment, including null.
				if(hatchStyle != value)
				{
					hatchStyle = value;
					RedrawPattern();
				}
			}
		}

		public PdfPen HatchColor
		{
			get { return hatchPen; }
			set
			{
				hatchPen = value;
				RedrawPattern();
			}
		}

		public PdfBrush HatchBackgroundColor
		{
			get { return backgroundBrush; }
			set
			{
				backgroundBrush = value;
				RedrawPattern();
			}
		}

		public double Width
		{
			get { return (((color.ColorSpace as PdfPatternColorSpace).Pattern) as PdfColoredTilingPattern).Width; }
		}

		public double Height
		{
			get { return (((color.ColorSpace as PdfPatternColorSpace).Pattern) as PdfColoredTilingPattern).Height; }
		}

        #endregion

		#region - Helper -

		/// <summary>
		/// The background is drawn before the figure so the hatch paints over it. A null pen leaves
		/// only the background, and a style missing from the switch draws no figure.
		/// </summary>
		private void RedrawPattern()
		{
			double width = Width;
			double height = Height;

			PdfGraphics pg = (((color.ColorSpace as PdfPatternColorSpace).Pattern) as PdfColoredTilingPattern).Graphics;
			pg.RebuildControl();
			pg.BuildBuilder.UnregisterDeployment();

            if (backgroundBrush != null)
            {
                pg.DrawRectangle(backgroundBrush, 0, 0, width, height);
            }
			
			if (hatchPen != null)
			{
				switch (hatchStyle)
				{
					case PdfHatchBrushStyle.Cross:
						{
                            DrawCross(pg, width, height);
                            break;
						}
					case PdfHatchBrushStyle.DiagonalCross:
						{
                            DrawDiagonalCross(pg, width, height);
                            break;
						}
					case PdfHatchBrushStyle.ForwardDiagonal:
						{
                            DrawForwardDiagonal(pg, width, height);
                            break;
						}
					case PdfHatchBrushStyle.BackwardDiagonal:
						{
                            DrawBackwardDiagonal(pg, width, height);
                            break;
						}
					case PdfHatchBrushStyle.Horizontal:
						{
                             DrawHorizontal(pg, width, height);
                             break;
						}
					case PdfHatchBrushStyle.Vertical:
						{
                            DrawVertical(pg, width, height);
                            break;
						}
					case PdfHatchBrushStyle.CheckerBoard:
						{
                            DrawCheckerBoard(pg, width, height);
                            break;
						}
					case PdfHatchBrushStyle.LargeDiamond:
						{
                            DrawDiamond(pg, 0, 0, width, height);
                            break;
						}
					case PdfHatchBrushStyle.SmallDiamond:
						{
                            // Small variants use a box inset by a quarter and half the size,
                            // centred in the cell: for 20 by 20 that is x=5, y=5, width 10, height
                            // 10.
                            DrawDiamond(pg, width / 4, height / 4, width / 2, height / 2);
                            break;
						}
					case PdfHatchBrushStyle.LargeDisc:
						{
                            DrawDisc(pg, 0, 0, width, height);
                            break;
						}
					case PdfHatchBrushStyle.SmallDisc:
						{
                            DrawDisc(pg, width / 4, height / 4, width / 2, height / 2);
                            break;
						}
					case PdfHatchBrushStyle.LargeCircle:
						{
                            DrawCircle(pg, 0, 0, width, height);
                            break;
						}
					case PdfHatchBrushStyle.SmallCircle:
						{
                            DrawCircle(pg, width / 4, height / 4, width / 2, height / 2);
                            break;
						}
				}
			}
		}

        private void DrawCross(PdfGraphics graphics, double width, double height)
        {
            graphics.DrawLine(hatchPen, width / 2, 0, width / 2, height);
            graphics.DrawLine(hatchPen, 0, height / 2, width, height / 2);
        }

        private void DrawDiagonalCross(PdfGraphics graphics, double width, double height)
        {
            graphics.DrawLine(hatchPen, 0, 0, width, height);
            graphics.DrawLine(hatchPen, 0, height, width, 0);
        }

        /// <summary>
        /// Draws three parallel lines. The middle one joins (0,height) and (width,0), and the outer
        /// two pass through (0,0) and (width,height), so the stroke's width around those corners is
        /// painted too and neighbouring tiles join up.
        /// </summary>
        private void DrawForwardDiagonal(PdfGraphics graphics, double width, double height)
        {
            graphics.DrawLine(hatchPen, -width, height, width, -height);
            graphics.DrawLine(hatchPen, 0, height, width, 0);
            graphics.DrawLine(hatchPen, 0, 2 * height, 2 * width, 0);
        }

        /// <summary>
        /// Mirror of the forward diagonal: the middle line joins (0,0) and (width,height), and the
        /// outer two pass through (0,height) and (width,0).
        /// </summary>
        private void DrawBackwardDiagonal(PdfGraphics graphics, double width, double height)
        {
            graphics.DrawLine(hatchPen, -width, 0, width, 2 * height);
            graphics.DrawLine(hatchPen, 0, 0, width, height);
            graphics.DrawLine(hatchPen, 0, -height, 2 * width, height);
        }

        private void DrawHorizontal(PdfGraphics graphics, double width, double height)
        {
            graphics.DrawLine(hatchPen, 0, height / 2, width, height / 2);
        }

        private void DrawVertical(PdfGraphics graphics, double width, double height)
        {
            graphics.DrawLine(hatchPen, width / 2, 0, width / 2, height);
        }

        /// <summary>
        /// Fills two opposite quarters with the pen's color; for a 20 by 20 cell these start at
        /// (0,0) and (10,10), each 10 by 10. A pattern color is wrapped in a pattern brush and any
        /// other color in a plain brush.
        /// </summary>
        private void DrawCheckerBoard(PdfGraphics graphics, double width, double height)
        {
            PdfBrush brush = null;
            PdfPatternColor pc = hatchPen.Color as PdfPatternColor;
            if (pc != null)
            {
                brush = new PdfPatternBrush(pc);
            }
            else
            {
                brush = new PdfBrush(hatchPen.Color);
            }

            graphics.DrawRectangle(brush, 0, 0, width / 2, height / 2);
            graphics.DrawRectangle(brush, width / 2, height / 2, width / 2, height / 2);
        }

        /// <summary>
        /// Fills a diamond whose points are the midpoints of the edges of the box at (x,y) with the
        /// given size, using a brush built from the pen's color.
        /// </summary>
        private void DrawDiamond(PdfGraphics graphics, double x, double y, double width, double height)
        {
            PdfBrush brush = null;
            PdfPatternColor pc = hatchPen.Color as PdfPatternColor;
            if (pc != null)
            {
                brush = new PdfPatternBrush(pc);
            }
            else
            {
                brush = new PdfBrush(hatchPen.Color);
            }

            PdfPath path = new PdfPath();
            path.StartSubpath(x, y + height / 2);
            path.AddLineTo(x + width / 2, y);
            path.AddLineTo(x + width, y + height / 2);
            path.AddLineTo(x + width / 2, y + height);
            path.CloseSubpath();            
            graphics.DrawPath(brush, path);
        }

        /// <summary>
        /// Fills the ellipse inside the box, whereas DrawCircle strokes the same ellipse with the
        /// pen.
        /// </summary>
        private void DrawDisc(PdfGraphics graphics, double x, double y, double width, double height)
        {
            PdfBrush brush = null;
            PdfPatternColor pc = hatchPen.Color as PdfPatternColor;
            if (pc != null)
            {
                brush = new PdfPatternBrush(pc);
            }
            else
            {
                brush = new PdfBrush(hatchPen.Color);
            }

            graphics.DrawEllipse(brush, x, y, width, height);
        }

        private void DrawCircle(PdfGraphics graphics, double x, double y, double width, double height)
        {
            graphics.DrawEllipse(hatchPen, x, y, width, height);
        }

        #endregion
    }
}
