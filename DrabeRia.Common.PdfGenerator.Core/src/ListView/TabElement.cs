/*
 * Draws a tab title in helvetica size 20 with a 2-unit grey rule across the full width near the
 * bottom of its rect.
 */
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;

namespace DrabeRia.Common.PdfGenerator.Core.ListView
{
    public class TabElement : BaseElement
    {
        private readonly string name;
        private readonly bool bold;
        /// <summary>
        /// Always reports nesting level 0.
        /// </summary>
        public override int NestedLevel => 0;
        private readonly string fontName = "helvetica";
        private readonly int fontSize = 20;
        private readonly int lineHeight = 22;
        private readonly int lineMarginTop = 6;
        private readonly int lineThickness = 2;


        public TabElement(string name)
        {
            this.name = name;
        }

        public override int MarginTop => 16;

        public override void DrawElement(CorePdfGeneratorPage page, RectF rect)
        {
            page.DrawTextArea(page.ConvertRectangle(rect),
                ColorUtils.HexToRGBA("#333"), FieldAlignment.Left, this.name, fontSize, fontName, bold, lineHeight);
            // The rule's y is rect.Y + rect.H - 2, and it runs from rect.X to rect.X + rect.W.
            page.DrawLine(new System.Collections.Generic.List<PointF> {
                page.ConvertPoint(new PointF(rect.X, rect.Y + rect.H - lineThickness)),
                page.ConvertPoint(new PointF(rect.X + rect.W, rect.Y + rect.H - lineThickness))
            }, ColorUtils.HexToRGBA("#555"), lineThickness);
        }

        public override SizeF GetSize(CorePdfGeneratorPage page, int maxWidth)
        {
            SizeF textSize = page.MeasureText(maxWidth, name, fontSize, fontName, bold, lineHeight);

            // The tab always takes the full maxWidth. Its height is the text height plus the
            // 6-unit gap and the 2-unit rule, so a title measured at 22 gives 30.
            return new SizeF(maxWidth, textSize.H + lineMarginTop + lineThickness);
        }
    }
}
