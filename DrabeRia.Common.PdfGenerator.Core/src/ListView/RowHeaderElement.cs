/*
 * Draws a table row's 1-based number as bold 16-point Helvetica in light grey (#ccc). The
 * constructor switches the element to horizontal layout.
 */
using DrabeRia.Common.PdfGenerator.Core.Enums;
using DrabeRia.Common.PdfGenerator.Core.Models;
using DrabeRia.Common.PdfGenerator.Core.Utilities;

namespace DrabeRia.Common.PdfGenerator.Core.ListView
{
    public class RowHeaderElement: BaseElement
    {
        private readonly int rowNumber;

        private readonly int totalRows;

        public override int MarginTop => 10;

        private readonly string fontName = "helvetica";

        private readonly int fontSize = 16;

        private readonly int lineHeight = 16;

        private readonly bool bold = true;

        public RowHeaderElement(int rowNumber, int totalRows)
        {
            this.rowNumber = rowNumber;
            this.totalRows = totalRows;

            LayoutDirection = Direction.Horizontal;
        }

        public override void DrawElement(CorePdfGeneratorPage page, RectF rect)
        {
            page.DrawTextArea(page.ConvertRectangle(rect), ColorUtils.HexToRGBA("#ccc"),
                FieldAlignment.Left, rowNumber.ToString(), fontSize, fontName, bold, lineHeight, false);
        }

        public override SizeF GetSize(CorePdfGeneratorPage page, int maxWidth)
        {
            // Measures totalRows rather than rowNumber, so every header in a table gets the widest
            // number's width; e.g. with 12 rows, row 3 is sized for "12" plus 8 points of padding.
            var measure = page.MeasureText(maxWidth, totalRows.ToString(), fontSize, fontName, bold, lineHeight);

            return new SizeF(measure.W + 8f, measure.H);
        }
    }
}
