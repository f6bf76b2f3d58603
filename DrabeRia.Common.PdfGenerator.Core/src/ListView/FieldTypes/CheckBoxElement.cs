/*
 * Draws a single checkbox of fixed size with a light grey border. When the constructor flag is
 * set, it also draws a dark three-point check mark inset 3 units from each side.
 */
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;

namespace DrabeRia.Common.PdfGenerator.Core.ListView.FieldTypes
{
    public class CheckBoxElement : BaseElement
    {
        private readonly bool isChecked;

        public CheckBoxElement(bool isChecked)
        {
            this.isChecked = isChecked;
        }

        public override int MarginTop => 4;

        public override void DrawElement(CorePdfGeneratorPage page, RectF rect)
        {
            page.DrawBox(page.ConvertRectangle(rect), ColorUtils.HexToRGBA("#ccc"));
            if (isChecked)
            {
                var checkColor = ColorUtils.HexToRGBA("#333");
                int lineThickness = 3;
                var width = rect.W - lineThickness * 2;
                var height = rect.H - lineThickness * 2;
                var x = rect.X + lineThickness;
                var y = rect.Y + lineThickness;
                // For a 20 by 20 rect at the origin, the inset area is 14 by 14 starting at (3,
                // 3), so the mark runs from (3, 11) through (9, 17) to (17, 3 + 14/6).
                page.DrawLine(new System.Collections.Generic.List<PointF> {
                        page.ConvertPoint(new PointF(x, y + height / 7 * 4)),
                        page.ConvertPoint(new PointF(x + width / 7 * 3, y + height)),
                        page.ConvertPoint(new PointF(x + width , y + height / 6))
                }, checkColor, 1);
            }
        }

        public override SizeF GetSize(CorePdfGeneratorPage page, int maxWidth)
        {
            // The size ignores maxWidth and the page, so the box never grows or shrinks with the
            // layout.
            return new SizeF(20, 20);
        }
    }
}
