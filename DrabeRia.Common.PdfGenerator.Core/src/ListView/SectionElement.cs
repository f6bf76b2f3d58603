/*
 * Draws a section heading as a blue vertical bar along the left edge with the title text beside
 * it.
 */
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;

namespace DrabeRia.Common.PdfGenerator.Core.ListView
{
    public class SectionElement : BaseElement
    {
        private readonly string name;
        private readonly bool bold;
        private readonly string fontName = "helvetica";
        private readonly int fontSize = 16;
        private readonly int lineHeight = 18;
        private readonly int lineThickness = 4;
        private readonly int lineSpacing = 4;

        public SectionElement(string name)
        {
            // A null, empty or whitespace name is shown as "Unnamed Section", so the heading is
            // never blank.
            this.name = !string.IsNullOrWhiteSpace(name) ? name : "Unnamed Section";
        }

        public override int MarginTop => 10;

        public override void DrawElement(CorePdfGeneratorPage page, RectF rect)
        {
            // The bar is drawn at x plus half its thickness (4 / 2 = 2) and spans the full rect
            // height.
            page.DrawLine(new System.Collections.Generic.List<PointF> {
                page.ConvertPoint(new PointF(rect.X + lineThickness / 2, rect.Y)),
                page.ConvertPoint(new PointF(rect.X + lineThickness / 2, rect.Y + rect.H))
            }, ColorUtils.HexToRGBA("#0b99c2"), lineThickness);

            // Text starts 8 units right of rect.X, the 4-unit bar plus the 4-unit gap, and loses
            // the same 8 units of width.
            RectF textRect = new RectF(rect.X + lineSpacing + lineThickness, rect.Y, rect.W - lineSpacing - lineThickness, rect.H);
            page.DrawTextArea(page.ConvertRectangle(textRect),
                ColorUtils.HexToRGBA("#333"), FieldAlignment.Left, this.name, fontSize, fontName, bold, lineHeight);
        }

        public override SizeF GetSize(CorePdfGeneratorPage page, int maxWidth)
        {
            SizeF textSize = page.MeasureText(maxWidth, name, fontSize, fontName, bold, lineHeight);

            // The returned width adds those 8 units to the text measured at maxWidth; the height
            // is the text height alone.
            return new SizeF(textSize.W + lineThickness + lineSpacing, textSize.H);
        }
    }
}
