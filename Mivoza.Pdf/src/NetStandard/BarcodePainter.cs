using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard {
    class BarcodePainter {
        PdfGraphics graphics;

        internal BarcodePainter() {
        }

        internal PdfGraphics Graphics {
            get {
                return graphics;
            }
            set {
                graphics = value;
            }
        }

        internal void DrawLine(double startX, double startY, double stopX, double stopY, PdfColor color) {
            // Lines are always drawn with a fixed pen width of 0.3, whatever the bar size.
            var pen = new PdfPen(color, 0.3f);
            graphics.DrawLine(pen, startX, startY, stopX, stopY);
        }

        internal void FillRectangle(double x, double y, double boxWidth, double boxHeight, PdfColor color) {
            // Zero-width bars are skipped; any other width, negative included, is drawn.
            if (boxWidth == 0) {
                return;
            }
            var brush = new PdfBrush(color);
            // A null pen draws the fill only, with no outline.
            graphics.DrawRectangle(null, brush, x, y, boxWidth, boxHeight, 0);
        }

        internal void DrawText(string text, PdfFont font, double x, double y, double boxWidth, double boxHeight, double padding, PdfStringVerticalAlign verticalAlign, PdfColor fontColor, PdfColor backColor) {
            // This overload always centres the text horizontally.
            this.DrawText(text, font, x, y, boxWidth, boxHeight, padding, PdfStringHorizontalAlign.Center, verticalAlign, fontColor, backColor);
        }

        internal void DrawText(string text, PdfFont font, double x, double y, double boxWidth, double boxHeight, double padding, PdfStringHorizontalAlign horizontalAlign, PdfStringVerticalAlign verticalAlign, PdfColor fontColor, PdfColor backColor) {
            var fontBrush = new PdfBrush(fontColor);
            PdfBrush backBrush = null;
            if (backColor != null) {
                backBrush = new PdfBrush(backColor);
            }
            // The font size is used as the height of the background band behind the text.
            double distance = font.Size;
            var stringAppearance = new PdfStringAppearanceOptions(font, null, fontBrush);
            var stringLayout = new PdfStringLayoutOptions();
            stringLayout.HorizontalAlign = horizontalAlign;
            stringLayout.VerticalAlign = verticalAlign;
            // X is the anchor point for the chosen alignment: the box middle for Center and the
            // right edge for Right.
            switch (horizontalAlign) {
                case PdfStringHorizontalAlign.Center:
                    stringLayout.X = x + (boxWidth / 2);
                    break;
                case PdfStringHorizontalAlign.Right:
                    stringLayout.X = x + boxWidth;
                    break;
                case PdfStringHorizontalAlign.Left:
                default:
                    stringLayout.X = x;
                    break;
            }
            // Only Top and Bottom draw a background band and set Y. The band is padding wide and
            // centred on the box middle whatever the horizontal alignment. It is drawn before the
            // text so the text lies on top.
            if (verticalAlign == PdfStringVerticalAlign.Top) {
                this.graphics.DrawRectangle(null, backBrush, x + (boxWidth / 2) - padding / 2, y, padding, distance, 0);
                stringLayout.Y = y;
            }
            if (verticalAlign == PdfStringVerticalAlign.Bottom) {
                this.graphics.DrawRectangle(null, backBrush, x + (boxWidth / 2) - padding / 2, y + boxHeight - distance, padding, distance, 0);
                // Example: boxHeight 30 and font size 10 give a band from y+20 to y+30, with the
                // text Y at y+29.
                stringLayout.Y = y + boxHeight - distance * 0.1;
            }
            this.graphics.DrawString(text, stringAppearance, stringLayout);
        }
    }
}
