/*
 * Wraps a PdfGraphics target with helpers that draw lines, filled rectangles and aligned text with
 * an optional background band. The Graphics property must be set before any drawing call, because
 * every helper dereferences it. The text helpers turn a box and alignment choice into an anchor
 * point for DrawString and draw the background rectangle first, so the text is painted over it.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    class CommandEventArgs
    {
        /// <summary>
        /// Assigned through the Graphics property; a drawing call made while it is null fails on
        /// the first use.
        /// </summary>
        PdfGraphics graphics;
        internal CommandEventArgs()
        {
        }

        internal PdfGraphics Graphics
        {
            set
            {
                graphics = value;
            }
            get
            {
                return graphics;
            }
        }


        /// <summary>
        /// Every line uses a fixed pen width of 0.3, whatever the caller draws.
        /// </summary>
        internal void DrawLine(double x1, double y1, double x2, double y2, PdfColor color)
        {
            PdfPen pen = new PdfPen(color, 0.3f);
            graphics.DrawLine(pen, x1, y1, x2, y2);
        }

        internal void FillRectangle(double x, double y, double width, double height, PdfColor color)
        {
            // A zero width draws nothing; other widths, negative ones included, are passed
            // straight to DrawRectangle.
            if (width == 0)
            {
                return;
            }

            PdfBrush brush = new PdfBrush(color);
            graphics.DrawRectangle(null, brush, x, y, width, height);
        }

        /// <summary>
        /// Overload that fixes horizontal alignment to Center and forwards all other arguments.
        /// </summary>
        internal void DrawText(string text, PdfFont font, double x, double y, double width, double height, double backgroundWidth, PdfStringVerticalAlign verticalAlign, PdfColor textColor, PdfColor backgroundColor)
        {
            DrawText(text, font, x, y, width, height, backgroundWidth, PdfStringHorizontalAlign.Center, verticalAlign, textColor, backgroundColor);
        }

        /// <summary>
        /// The box x, y, width, height positions the text; backgroundWidth sizes a band of font
        /// height that is always centered on x + width / 2, whichever horizontal alignment is
        /// chosen.
        /// </summary>
        internal void DrawText(string text, PdfFont font, double x, double y, double width, double height, double backgroundWidth, PdfStringHorizontalAlign horizontalAlign, PdfStringVerticalAlign verticalAlign, PdfColor textColor, PdfColor backgroundColor)
        {
            PdfBrush textBrush = new PdfBrush(textColor);
            PdfBrush backgroundBrush = null;

            if (backgroundColor != null)
            {
                backgroundBrush = new PdfBrush(backgroundColor);
            }

            // The font size doubles as the height of the background band and as the basis for the
            // baseline offset.
            double fontSize = font.Size;

            PdfStringAppearanceOptions appearance = new PdfStringAppearanceOptions(font, null, textBrush);

            PdfStringLayoutOptions layout = new PdfStringLayoutOptions();
            layout.HorizontalAlign = horizontalAlign;
            layout.VerticalAlign = verticalAlign;

            //position horizontally
            switch (horizontalAlign)
            {
                // The anchor is the box center, which fits the Center alignment passed in layout;
                // for x = 10 and width = 100 it is 60.
                case PdfStringHorizontalAlign.Center:
                    layout.X = x + width / 2;
                    break;
                case PdfStringHorizontalAlign.Right:
                    // Right-aligned text is anchored at the right edge of the box.
                    layout.X = x + width;
                    break;
                case PdfStringHorizontalAlign.Left:
                default:
                    layout.X = x;
                    break;
            }

            //position vertically
            if (verticalAlign == default(PdfStringVerticalAlign))
            {
                //a background color of specified string
                graphics.DrawRectangle(null, backgroundBrush, x + width / 2 - backgroundWidth / 2, y, backgroundWidth, fontSize);

                // The zero value of PdfStringVerticalAlign anchors the text at the top y of the
                // box, with the band from y to y + fontSize.
                layout.Y = y;
            }

            if (verticalAlign == PdfStringVerticalAlign.Bottom)
            {
                //a background color of specified string
                graphics.DrawRectangle(null, backgroundBrush, x + width / 2 - backgroundWidth / 2, y + height - fontSize, backgroundWidth, fontSize);

                // With y = 0, height = 20 and fontSize = 10, the band spans 10 to 20 and the
                // baseline sits at 19.
                layout.Y = y + height - fontSize * 0.1;//in text y is "baseline" not bottom
            }

            if (verticalAlign == PdfStringVerticalAlign.Middle)
            {
                //a background color of specified string
                graphics.DrawRectangle(null, backgroundBrush, x + width / 2 - backgroundWidth / 2, y + height / 2 - fontSize / 2, backgroundWidth, fontSize);

                // The band is centered vertically on the same point the text is anchored to.
                layout.Y = y + height / 2;
            }

            // A verticalAlign matching none of the three branches leaves layout.Y at its default
            // and draws no background.
            graphics.DrawString(text, appearance, layout);
        }
    }
}
