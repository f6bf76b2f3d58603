/*
 * A smaller grey text line in helvetica size 12 with 14-unit lines, placed with a 2-unit top
 * margin.
 */
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;

namespace DrabeRia.Common.PdfGenerator.Core.ListView.FieldTypes
{
    public class SubTextElement : BaseElement
    {
        private readonly string value;
        private readonly bool bold;
        private readonly string fontName = "helvetica";
        private readonly int fontSize = 12;
        private readonly int lineHeight = 14;

        public SubTextElement(string value)
        {
            this.value = value;
        }

        public override int MarginTop => 2;

        public override void DrawElement(CorePdfGeneratorPage page, RectF rect)
        {
            if (!string.IsNullOrEmpty(value))
            {
                page.DrawTextArea(page.ConvertRectangle(rect),
                    ColorUtils.HexToRGBA("#555"), FieldAlignment.Left, this.value, fontSize, fontName, bold, lineHeight);
            }
        }

        public override SizeF GetSize(CorePdfGeneratorPage page, int maxWidth)
        {
            // A null or empty value is measured as a single space, so the element still reserves
            // one line of height even though DrawElement draws nothing.
            return page.MeasureText(maxWidth, string.IsNullOrEmpty(value) ? " " : value, fontSize, fontName, bold, lineHeight);
        }
    }
}
