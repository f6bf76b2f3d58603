using System;
using System.ComponentModel;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    /// <summary>
    /// Represents PDF rendering surface with RGBA byte pixel format: four bytes per pixel in the
    /// order R, G, B, A, the order the byte span renderer draws in.
    /// </summary>
    public class PdfRgbaByteRenderingSurface : PdfByteRenderingSurface
    {
        public PdfRgbaByteRenderingSurface(int width, int height) : this(0, 0, width, height)
        {
        }

        public PdfRgbaByteRenderingSurface()
        {
            // Builds an empty surface with zero width and height and an empty bitmap.
            DisconnectServer(0, 0, 0, 0);
        }

        internal PdfRgbaByteRenderingSurface(int x, int y, int width, int height)
        {
            DisconnectServer(x, y, width, height);
        }

        /// <summary>
        /// The bitmap is one flat row-major array with 4 bytes per pixel, so 10 by 5 pixels gives
        /// 200 bytes. Bounds start at x, y.
        /// </summary>
        internal override void DisconnectServer(int x, int y, int width, int height)
        {
            hasAlphaChannel = true;
            parentColor = width;
            nodePosition = height;
            bitmap = new byte[width * height * 4];
            channelCount = 4;
            colorSpace = new PdfRgbColorSpace();
            type = PdfRenderingSurfaceType.RgbaByte;
            Bounds = new BoundingBox(x, y, x + parentColor, y + nodePosition);
        }

        /// <summary>
        /// The new surface shares this surface's bitmap array in place of the one its constructor
        /// made, so writes through either surface are seen by both.
        /// </summary>
        internal override PdfRenderingSurface SearchOutline()
        {
            return new PdfRgbaByteRenderingSurface(parentColor, nodePosition)
            {
                bitmap = bitmap,
                Bounds = Bounds
            };
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
        {
            var compatibleSurface = new PdfRgbaByteRenderingSurface(x, y, width, height);
            if (copyData)
            {
                for (int i = 0; i < height; i++)
                {
                    // Source offset in bytes: with parentColor 100, Bounds at 0, 0, y = 2 and x =
                    // 3, row 0 starts at (200 + 3) * 4 = 812.
                    Buffer.BlockCopy(bitmap, ((y - Bounds.Y1 + i) * parentColor + x - Bounds.X1) * 4, compatibleSurface.bitmap, i * width * 4, width * 4);
                }
            }
            return compatibleSurface;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void Clear(byte red, byte green, byte blue, byte alpha)
        {
            for (int i = 0; i < bitmap.Length; i += 4)
            {
                bitmap[i] = red;
                bitmap[i + 1] = green;
                bitmap[i + 2] = blue;
                bitmap[i + 3] = alpha;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetPixel(int x, int y, byte[] color, int colorOffset)
        {
            // x and y are counted from the start of the bitmap, not from Bounds.X1 and Bounds.Y1.
            Buffer.BlockCopy(bitmap, (y * parentColor + x) * 4, color, colorOffset, 4);
            return channelCount;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetPixel(int x, int y, byte[] color, int colorOffset)
        {
            Buffer.BlockCopy(color, colorOffset, bitmap, (y * parentColor + x) * 4, 4);
        }

        internal override bool ShowServer(int width, int height)
        {
            // Only the total size is checked, not the row width.
            return width * height * 4 <= bitmap.Length;
        }

        internal override void CopyCondition(object data)
        {
            // The array is used as given. It must hold parentColor * nodePosition * 4 bytes for
            // the other methods to index it.
            bitmap = (byte[])data;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
        {
            Buffer.BlockCopy(bitmap, y * parentColor * 4, buffer, offset, parentColor * 4);
        }

        /// <summary>
        /// Gray and alpha copy of the surface, for gray targets; gray is the luma of R, G and B.
        /// </summary>
        internal GrayAlphaRenderingSurface GenerateDomain()
        {
            GrayAlphaRenderingSurface gray = new GrayAlphaRenderingSurface(Bounds.X1, Bounds.Y1, Bounds.Width, Bounds.Height);
            byte[] g = gray.Bitmap;
            // The gray bitmap has two bytes per pixel, gray then alpha, so i steps one pixel while
            // j steps four bytes.
            for (int i = 0, j = 0; i < parentColor * nodePosition; i++, j += 4)
            {
                // The cast truncates; for example R = 100, G = 0, B = 0 gives 29.9, stored as 29.
                g[2 * i] = (byte)((0.299 * bitmap[j]) + (0.587 * bitmap[j + 1]) + (0.114 * bitmap[j + 2]));
                g[2 * i + 1] = bitmap[j + 3];
            }
            return gray;
        }
    }
}
