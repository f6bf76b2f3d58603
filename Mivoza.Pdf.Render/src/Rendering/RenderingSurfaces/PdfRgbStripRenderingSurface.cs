#if !NO_RENDERING

#if !NO_NATIVE_TYPE_INFORMATION

using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Mivoza.Pdf.Render.NetStandard;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    /// <summary>
    /// Represents PDF rgb strip rendering surface. Length of Red, Green, Blue variables have value of 8 bits.
    /// </summary>
    public class PdfRgbStripRenderingSurface : PdfStripRenderingSurface<byte>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfRgbStripRenderingSurface"/> class.
        /// </summary>
        /// <param name="width">The width of rendering surface.</param>
        /// <param name="height">The height of rendering surface.</param>
        public PdfRgbStripRenderingSurface(int width, int height)
            : this(0, 0, width, height)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfRgbStripRenderingSurface"/> class.
        /// </summary>
        public PdfRgbStripRenderingSurface()
            : this(0, 0, 0, 0)
        {
        }

        internal PdfRgbStripRenderingSurface(int x, int y, int width, int height)
            : this(null, x, y, width, height)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        internal PdfRgbStripRenderingSurface(byte[][] bmp, int x, int y, int width, int height) : base(bmp, x, y, width, height)
        {

            type = PdfRenderingSurfaceType.RgbByte;
            pixelSize = 3;
            if (bmp == null)
            {
                DisconnectServer(x, y, width, height);
            }
            hasAlphaChannel = false;
            channelCount = 3;
            categoryDisposed = new RgbStripSpanRenderer(this);
        }

        internal override void DisconnectServer(int x, int y, int width, int height)
        {
            base.DisconnectServer(x, y, width, height);
        }

        /// <exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void Clear(byte r, byte g, byte b, byte a)
        {
            foreach (byte[] bm in Bitmap)
            {
                for (int i = 0; i < bm.Length; i += 3)
                {
                    bm[i] = r;
                    bm[i + 1] = g;
                    bm[i + 2] = b;
                }
            }
        }

#pragma warning disable RCS1163 // Unused parameter.
        internal override void ChangePlugin()
        {
            // Background has no alpha channel, so it has all alpha values as full.
        }
#pragma warning restore RCS1163 // Unused parameter.

        internal override bool ShowServer(int rectWidth, int rectHeight)
        {
            byte[][] bitmap = Bitmap;
            return bitmap.Length >= rectHeight && bitmap[0].Length >= rectWidth
                   * pixelSize;
        }

        /// <exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height,
                                                                    bool copyData)
        {
            PdfRgbaStripRenderingSurface<byte> mysbmp =
                new PdfRgbaStripRenderingSurface<byte>(x, y, width, height);
            if (copyData)
            {
                int j = 0, k = 0;
                byte[][] bm = Bitmap, mb = mysbmp.Bitmap;
                for (int i = 0; i < height; i++)
                {
                    for (int l = 0; l < width; l++)
                    {
                        j = 3 * (l + x);
                        k = 4 * l;
                        mb[i][k] = bm[i + y][j];
                        mb[i][k + 1] = bm[i + y][j + 1];
                        mb[i][k + 2] = bm[i + y][j + 2];
                        mb[i][k + 3] = 255;
                    }
                }
            }
            return mysbmp;
        }

        internal override void SplitSelection(Stream stream, int[] offsets, int[] sizes)
        {
            int width = Bounds.Width * 3, height = Bounds.Height;
            byte[][] bm = Bitmap;
            for (int i = 0; i < height; i++)
            {
                offsets[i] = (int)stream.Position;
                stream.Write(bm[i], 0, width);
                sizes[i] = width;
            }
        }

        internal override void UnregisterPartition(Stream stream, Pdf.Imaging.Tiff.TiffCompression compression, int[] offsets,
                                                   int[] sizes)
        {
            int stride = Bounds.Width;
            int height = Bounds.Height;
            byte[][] bm = Bitmap;
            if (compression == Pdf.Imaging.Tiff.TiffCompression.Deflate)
            {
                {
                    for (int i = 0; i < height; i++)
                    {
                        // Sets current offset.
                        offsets[i] = (int)stream.Position;
                        // Write to the end.
                        long len = Pdf.Core.Filters.Filter.FlateEncode(new MemoryStream(bm[i]), stream);
                        // Return back to the start of chunk.
                        stream.Position = offsets[i] + len;
                        // Set size.
                        sizes[i] = (int)len;
                    }
                }
            }
            else
            {
                for (int i = 0; i < height; i++)
                {
                    offsets[i] = (int)stream.Position;
                    MemoryStream ms = new MemoryStream(bm[i]);
                    new Pdf.Core.Filters.LzwFilter(new Pdf.Core.Cos.PdfCosDictionary()).Encode(ms, stream);
                    sizes[i] = (int)(stream.Position - offsets[i]);
                }
            }
        }

        /// <exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
        {
            Buffer.BlockCopy(Bitmap[y], 0, buffer, offset, Bounds.Width * 3);
        }
    }
}
#endif
#endif
