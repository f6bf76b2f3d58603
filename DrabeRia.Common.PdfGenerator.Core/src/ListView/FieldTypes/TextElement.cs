/*
 * Draws a plain dark text value in helvetica size 14 with 16-unit lines, measured against the
 * available width.
 */
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;

namespace DrabeRia.Common.PdfGenerator.Core.ListView.FieldTypes
{
    public class TextElement : BaseElement
    {
        private readonly string value;
        private readonly bool bold;
        private readonly string fontName = "helvetica";
        private readonly int fontSize = 14;
        private readonly int lineHeight = 16;

        public TextElement(string value)
        {
            this.value = value;
        }

        public override int MarginTop => 4;

        public override void DrawElement(CorePdfGeneratorPage page, RectF rect)
        {
            if (!string.IsNullOrEmpty(value))
            {
                page.DrawTextArea(page.ConvertRectangle(rect),
                    ColorUtils.HexToRGBA("#333"), FieldAlignment.Left, this.value, fontSize, fontName, bold, lineHeight);
            }
        }

        public override SizeF GetSize(CorePdfGeneratorPage page, int maxWidth)
        {
            // Measuring a space for a null or empty value keeps a blank line's height in the
            // layout, although nothing is drawn.
            return page.MeasureText(maxWidth, string.IsNullOrEmpty(value) ? " " : value, fontSize, fontName, bold, lineHeight);
        }
    }
}
