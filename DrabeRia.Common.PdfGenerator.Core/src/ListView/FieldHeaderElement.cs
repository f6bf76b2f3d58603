/*
 * Draws a field's name as a bold 12-point Helvetica heading in dark grey (#333), left-aligned with
 * a 14-point line height. ListViewBuilder places one before each field's value elements and before
 * a table's rows. Measuring and drawing share the same text settings, so GetSize reports the area
 * DrawElement fills.
 */
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;

namespace DrabeRia.Common.PdfGenerator.Core.ListView
{
    public class FieldHeaderElement: BaseElement
    {
        private readonly string name;

        private readonly string fontName = "helvetica";

        private readonly int fontSize = 12;

        private readonly int lineHeight = 14;

        private readonly bool bold = true;

        public FieldHeaderElement(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Fixed at 10; any value assigned through the inherited setter is ignored when read.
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
