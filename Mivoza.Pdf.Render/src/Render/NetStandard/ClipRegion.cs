using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Clip region of one drawing state: bounds is the clip rectangle every draw call is
    /// limited to and initialBounds the rectangle the state started from; mask is the
    /// mask that shapes the clip inside the rectangle (soft mask and clip paths combined, null for a
    /// plain rectangle) and softMask the soft mask it was cut from. collecting is set
    /// while clip paths are being collected (text clipping): the next ones are added to the mask
    /// instead of cutting it further.
    /// </summary>
    internal class ClipRegion
    {
        internal BoundingBox bounds;
        internal BoundingBox initialBounds;
        internal IMaskRenderingSurface mask;
        internal IMaskRenderingSurface softMask;
        internal bool collecting;

        internal ClipRegion()
        {
        }

        internal ClipRegion(ClipRegion source)
        {
            bounds = new BoundingBox(source.bounds);
            initialBounds = new BoundingBox(source.initialBounds);
            mask = source.mask;
            softMask = source.softMask;
            collecting = source.collecting;
        }

        /// <summary>
        /// Sets the clip to mask within bounds. The mask was drawn through the previous clip, so it
        /// replaces it; while collecting (collect and collecting both set) it is added to the
        /// mask collected so far.
        /// </summary>
        internal void SetClip(IMaskRenderingSurface mask, BoundingBox bounds, bool collect)
        {
            if (collect && collecting && this.mask != null)
            {
                if (mask != null)
                {
                    this.mask = this.mask.Union(this.mask, mask);
                    this.bounds = BoundingBox.Union(this.bounds, bounds);
                }
                return;
            }
            this.bounds = bounds;
            this.mask = mask;
            collecting = collect;
        }

        /// <summary>
        /// Applies a soft mask: it is cut to the clip rectangle and combined with the clip mask.
        /// </summary>
        internal void ApplySoftMask(IMaskRenderingSurface mask)
        {
            this.softMask = mask;
            if (mask == null)
            {
                return;
            }
            IMaskRenderingSurface softMask = mask.Extract(bounds);
            this.mask = this.mask == null ? softMask : this.mask.Merge(softMask, bounds);
        }
    }

    /// <summary>
    /// Soft mask applied to the covers of a scanline: the mask surface and the rectangle (origin
    /// and width) its pixels are laid out over.
    /// </summary>
    internal class ScanlineMask
    {
        private IMaskRenderingSurface mask;
        private int x;
        private int y;
        private int width;
        private int height;

        internal ScanlineMask()
        {
        }

        internal void Set(IMaskRenderingSurface mask, int x, int y, int width, int height)
        {
            this.mask = mask;
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Scales count covers of row py from px on by the mask; pixels outside the mask rectangle
        /// get cover 0.
        /// </summary>
        internal void Apply(int px, int py, byte[] covers, int offset, int count)
        {
            if (py < y || py >= y + height)
            {
                System.Array.Clear(covers, offset, count);
                return;
            }
            byte[] line = mask.GetMaskLine(py, y);
            for (int i = 0; i < count; i++)
            {
                int cx = px + i;
                if (cx < x || cx >= x + width)
                {
                    covers[offset + i] = 0;
                    continue;
                }
                int m = line[mask.GetIndexForPixel(cx, py, x, y, width)];
                covers[offset + i] = (byte)((covers[offset + i] * m + 255) >> 8);
            }
        }
    }
}
