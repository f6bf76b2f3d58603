/*
 * Renders a vertical list of labelled checkboxes and ticks those whose trimmed value appears in a
 * semicolon-separated selection string. GetSize and DrawElement walk the items with the same row
 * rule. The height reported for layout therefore matches what is drawn whenever the drawing rect
 * is as wide as maxWidth.
 */
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace DrabeRia.Common.PdfGenerator.Core.ListView.FieldTypes
{
    public class CheckBoxGroupElement : BaseElement
    {
        private readonly IList<ItemDto> items;
        private readonly string[] selectedValues;
        private readonly bool bold;
        private int checkBoxWidth = 14;
        private int checkBoxRightMargin = 6;
        private int itemMarginTop = 4;
        private readonly string fontName = "helvetica";
        private readonly int fontSize = 12;
        private readonly int lineHeight = 14;
        

        public CheckBoxGroupElement(IList<ItemDto> items, string value)
        {
            this.items = items;
            // A null or empty value selects nothing; otherwise "a; b;;c" becomes a, b and c, with
            // empty pieces dropped and each piece trimmed. Matching against the trimmed item
            // values is exact and case-sensitive.
            selectedValues = string.IsNullOrEmpty(value)
                ? selectedValues = new string[0]
                : selectedValues = value.Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToArray();
        }

        public override int MarginTop => 6;

        public override void DrawElement(CorePdfGeneratorPage page, RectF rect)
        {
            float y = rect.Y;
            foreach (ItemDto item in items)
            {
                // Labels wrap within the width left after the 14-unit box and its 6-unit gap.
                SizeF textSize = page.MeasureText((int) rect.W - checkBoxRightMargin - checkBoxWidth, item.DisplayName, fontSize, fontName, bold, lineHeight);
                var height = System.Math.Max(textSize.H, checkBoxWidth);

                // Each row is as tall as the wrapped label or the box, whichever is larger, and
                // the box is centred vertically in it: a label measured 28 high puts the box at y
                // + (28 - 14) / 2 = y + 7.
                RectF checkBoxRect = new RectF(rect.X, y + (height - checkBoxWidth) / 2, checkBoxWidth, checkBoxWidth);
                page.DrawBox(page.ConvertRectangle(checkBoxRect), ColorUtils.HexToRGBA("#ccc"));
                if (selectedValues.Contains(item.Value.Trim()))
                {
                    var checkColor = ColorUtils.HexToRGBA("#333");
                    int lineThickness = 2;
                    var width = checkBoxRect.W - lineThickness * 2;
                    var height2 = checkBoxRect.H - lineThickness * 2;
                    var x = checkBoxRect.X + lineThickness;
                    var y2 = checkBoxRect.Y + lineThickness;
                    page.DrawLine(new System.Collections.Generic.List<PointF> {
                        page.ConvertPoint(new PointF(x, y2 + height2 / 7 * 4)),
                        page.ConvertPoint(new PointF(x + width / 7 * 3, y2 + height2)),
                        page.ConvertPoint(new PointF(x + width , y2 + height2 / 6))
                    }, checkColor, 1);
                }

                RectF textRect = new RectF(rect.X + checkBoxWidth + checkBoxRightMargin, y, textSize.W, textSize.H);
                page.DrawTextArea(page.ConvertRectangle(textRect),
                    ColorUtils.HexToRGBA("#333"), FieldAlignment.Left, item.DisplayName.Trim(), fontSize, fontName, bold, lineHeight);

                // Rows are separated by a 4-unit gap, and GetSize uses the same gap, so the next
                // row starts where layout expects it.
                y += height + itemMarginTop;
            }
        }

        public override SizeF GetSize(CorePdfGeneratorPage page, int maxWidth)
        {
            var height = 0f;
            foreach (ItemDto item in items)
            {
                // The gap is added before every row except the first, so three 14-high rows give
                // 14 + 4 + 14 + 4 + 14 = 50, and an empty item list gives height 0.
                if (height > 0)
                    height += itemMarginTop;

                SizeF textSize = page.MeasureText(maxWidth - checkBoxWidth - checkBoxRightMargin, item.DisplayName, fontSize, fontName, bold, lineHeight);
                height += System.Math.Max(textSize.H, checkBoxWidth);
            }

            return new SizeF(maxWidth, height);
        }
    }
}
