/*
 * Draws a table column's name as bold 12-point Helvetica in dark grey (#333), left-aligned with a
 * 14-point line height. GetSize measures the text with exactly the same font, size, weight and
 * line height that DrawElement uses, so the measured box matches the drawn text. ListViewBuilder
 * emits one before each cell of every table row.
 */
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;

namespace DrabeRia.Common.PdfGenerator.Core.ListView
{
    public class ColumnHeaderElement: BaseElement
    {
        private readonly string name;
        
        private readonly string fontName = "helvetica";

        private readonly int fontSize = 12;

        private readonly int lineHeight = 14;

        private readonly bool bold = true;

        public ColumnHeaderElement(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Reads always return 10, whatever value is assigned through the inherited setter.
        /// </summary>
        public override int MarginTop => 10;

        public override void DrawElement(CorePdfGeneratorPage page, RectF rect)
        {
            page.DrawTextArea(page.ConvertRectangle(rect), ColorUtils.HexToRGBA("#333"),
                FieldAlignment.Left, name, fontSize, fontName, bold, lineHeight, false);
        }

        public override SizeF GetSize(CorePdfGeneratorPage page, int maxWidth)
        {
            return page.MeasureText(maxWidth, name, fontSize, fontName, bold, lineHeight);
        }
    }
}
