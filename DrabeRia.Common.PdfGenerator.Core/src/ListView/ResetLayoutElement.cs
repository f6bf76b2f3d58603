/*
 * Draws nothing and measures zero in both directions; ListViewBuilder appends one after each table
 * row's cells.
 */
using DrabeRia.Common.PdfGenerator.Core.Models;

namespace DrabeRia.Common.PdfGenerator.Core.ListView
{
    public class ResetLayoutElement : BaseElement
    {
        public override void DrawElement(CorePdfGeneratorPage page, RectF rect)
        {
        }

        public override SizeF GetSize(CorePdfGeneratorPage page, int maxWidth)
        {
            return new SizeF();
        }
    }
}
