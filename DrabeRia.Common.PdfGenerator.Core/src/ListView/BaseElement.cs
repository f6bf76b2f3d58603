/*
 * Abstract base for list-view elements: subclasses measure themselves for a maximum width in
 * GetSize and paint into a rectangle in DrawElement. Begin and End are no-op hooks, and the layout
 * hints default to level 1, vertical direction, no left border and zero top margin.
 */
using System.Threading.Tasks;
using DrabeRia.Common.PdfGenerator.Core.Models;

namespace DrabeRia.Common.PdfGenerator.Core.ListView
{
    public abstract class BaseElement
    {
        public abstract SizeF GetSize(CorePdfGeneratorPage page, int maxWidth);
        public abstract void DrawElement(CorePdfGeneratorPage page, RectF rect);
        public virtual int NestedLevel { get; set; } = 1;

        public Direction LayoutDirection { get; set; } = Direction.Vertical;

        public virtual bool LeftBorder { get; set; }
        public virtual int MarginTop { get; set; }

        public virtual Task Begin(CorePdfGeneratorPage page)
        {
            return Task.CompletedTask;
        }

        public virtual void End(CorePdfGeneratorPage page)
        {
        }
    }
}
