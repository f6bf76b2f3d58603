using System;
using System.ComponentModel;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    /// <summary>
    /// Represents PDF rendering surface with RGBA int pixel format: each int holds R, G, B and A in
    /// memory order. Drawing happens in ARGB ints; red and blue change places once drawing ends.
    /// </summary>
    public class PdfRgbaIntRenderingSurface : PdfArgbIntRenderingSurface
    {
        public PdfRgbaIntRenderingSurface(int width, int height) : base(0, 0, width, height)
        {
            type = PdfRenderingSurfaceType.RgbaInt;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfRgbaIntRenderingSurface(int[] bitmap, int x, int y, int width, int height) : base(bitmap, x, y, width, height)
        {
            type = PdfRenderingSurfaceType.RgbaInt;
        }

        internal override void SortConnection()
        {
            base.SortConnection();
            for (int i = 0; i < bitmap.Length; i++)
            {
                uint v = (uint)bitmap[i];
                bitmap[i] = (int)((v & 0xFF00FF00u) | ((v >> 16) & 0xFFu) | ((v & 0xFFu) << 16));
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
        {
            Buffer.BlockCopy(bitmap, y * parentColor * 4, buffer, offset, parentColor * 4);
        }
    }
}
