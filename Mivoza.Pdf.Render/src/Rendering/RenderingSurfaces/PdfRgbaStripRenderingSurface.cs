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
    /// Represents PDF rgba strip rendering surface. Length of Red, Green, Blue and Alpha variables have value of 8 bits.
    /// </summary>
    /// <typeparam name="T">Type of storage variables. Must be byte or int.</typeparam>
    public class PdfRgbaStripRenderingSurface<T> : PdfStripRenderingSurface<T> where T : struct
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfRgbaStripRenderingSurface{T}"/> class.
        /// </summary>
        /// <param name="width">The width of rendering surface.</param>
        /// <param name="height">The height of rendering surface.</param>
        public PdfRgbaStripRenderingSurface(int width, int height)
            : this(0, 0, width, height)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfRgbaStripRenderingSurface{T}"/> class.
        /// </summary>
        public PdfRgbaStripRenderingSurface()
            : this(0, 0, 0, 0)
        {
        }

        internal PdfRgbaStripRenderingSurface(int x, int y, int width, int height)
            : this(null, x, y, width, height)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        internal PdfRgbaStripRenderingSurface(T[][] bmp, int x, int y, int width, int height) : base(bmp, x, y, width, height)
        {
            if (typeof(T) == typeof(byte))
            {
                categoryDisposed = new RgbaStripSpanRenderer((object)this as PdfStripRenderingSurface<byte>);
                type = PdfRenderingSurfaceType.RgbaByte;
                pixelSize = 4;
            }
            else
            {
                categoryDisposed = new IntStripSpanRenderer((object)this as PdfStripRenderingSurface<int>);
                type = PdfRenderingSurfaceType.RgbaInt;
                pixelSize = 1;
            }
            if (bmp == null)
            {
                DisconnectServer(x, y, width, height);
            }
            hasAlphaChannel = true;
            channelCount = 4;
        }

        internal override void DisconnectServer(int x, int y, int width, int height)
        {
            base.DisconnectServer(x, y, width, height);
        }

        /// <exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void Clear(byte r, byte g, byte b, byte a)
        {
            if (typeof(T) == typeof(byte))
            {
                foreach (byte[] bm in (byte[][])(object)Bitmap)
                {
                    for (int i = 0; i < bm.Length; i += 4)
                    {
                        bm[i] = r;
                        bm[i + 1] = g;
                        bm[i + 2] = b;
                        bm[i + 3] = a;
                    }
                }
            }
            else
            {
                int c_rgba = (a << 24) + (r << 16) + (g << 8) + b;
                foreach (int[] bm in (int[][])(object)Bitmap)
                {
                    for (int i = 0; i < bm.Length; i++)
                    {
                        bm[i] = c_rgba;
                    }
                }
            }
        }

        internal override void ChangePlugin()
        {
            if (typeof(T) == typeof(byte))
            {
                if (TestStream)
                {
                    byte r, a, g, b;
                    int newTest;

                    foreach (byte[] bm in (byte[][])(object)Bitmap)
                    {
                        for (int i = 0; i < bm.Length; i += 4)
                        {
                            a = bm[i + 3];
                            switch (a)
                            {
#pragma warning disable RCS1236 // Use compound assignment.
                                case 255: break;
                                case 0:
                                    bm[i] = bm[i + 1] = bm[i + 2] = bm[i + 3] = 255;
                                    break;
                                default:
                                    r = bm[i];
                                    g = bm[i + 1];
                                    b = bm[i + 2];
                                    newTest = (256 - a) * 255;
                                    r = (byte)(a * r + newTest >> 8);
                                    g = (byte)(a * g + newTest >> 8);
                                    b = (byte)(a * b + newTest >> 8);
                                    bm[i] = r;
                                    bm[i + 1] = g;
                                    bm[i + 2] = b;
                                    bm[i + 3] = 255;
                                    break;
                            }
#pragma warning restore RCS1236 // Use compound assignment.
                        }
                    }
                }
            }
            else // typeof(T) == typeof(int)
            {
                byte r, a, g, b;
                int newTest;

                int[][] obitmap = (int[][])(object)Bitmap;

                if (TestStream)
                {
                    int i, j;
                    for (i = 0; i < obitmap.Length; i++)
                    {
                        int[] bm = obitmap[i];

                        for (j = 0; j < bm.Length; j++)
                        {
                            r = (byte)(bm[j] >> 16 & 0xFF);
                            g = (byte)(bm[j] >> 8 & 0xFF);
                            b = (byte)(bm[j] & 0xFF);
                            a = (byte)(bm[j] >> 24);
                            switch (a)
                            {
                                    // No Alpha
                                case 255: break;
                                    // Fully transparent.
                                case 0: r = g = b = a = 255; break;
                                default:
                                    {
                                        newTest = (256 - a) * 255;
                                        r = (byte)(a * r + newTest >> 8);
                                        g = (byte)(a * g + newTest >> 8);
                                        b = (byte)(a * b + newTest >> 8);
                                        break;
                                    }
                            }
                            bm[j] = (r << 24) + (g << 16) + (b << 8) + 255;
                        }
                    }
                }
                else
                { // To rgba.
#pragma warning disable RCS1236 // Use compound assignment.
                    for (int i = 0; i < obitmap.Length; i++)
                    {
                        int[] bm = obitmap[i];

                        for (int j = 0; j < bm.Length; j++)
                        {
                            a = (byte)(bm[j] >> 24 & 0xFF);
                            r = (byte)(bm[j] >> 16 & 0xFF);
                            g = (byte)(bm[j] >> 8 & 0xFF);
                            b = (byte)(bm[j] & 0xFF);
                            bm[j] = (r << 24) + (g << 16) + (b << 8) + a;
                        }
                    }
                }
#pragma warning restore RCS1236 // Use compound assignment.
            }
        }

        internal override bool ShowServer(int rectWidth, int rectHeight)
        {
            T[][] bitmap = Bitmap;
            return bitmap.Length >= rectHeight && bitmap[0].Length >= rectWidth
                   * pixelSize;
        }

        /// <exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height,
                                                                    bool copyData)
        {
            PdfRgbaStripRenderingSurface<T> mysbmp =
                new PdfRgbaStripRenderingSurface<T>(x, y, width, height);
            if (copyData)
            {
                if (typeof(T) == typeof(byte))
                {
                    byte[][] bm = (byte[][])(object)Bitmap, my = (byte[][])(object)mysbmp.Bitmap;
                    for (int i = 0; i < height; i++)
                    {
                        Array.Copy(bm[y - Bounds.Y1 + i], (x - Bounds.X1) * 4, my[i], 0, width * 4);
                    }
                }
                else
                {
                    int[][] bm = (int[][])(object)Bitmap, my = (int[][])(object)mysbmp.Bitmap;
                    for (int i = 0; i < height; i++)
                    {
                        Array.Copy(bm[y - Bounds.Y1 + i], x - Bounds.X1, my[i], 0, width);
                    }
                }
            }
            return mysbmp;
        }

        internal GrayAlphaStripRenderingSurface GenerateDomain()
        {
            GrayAlphaStripRenderingSurface gray = new GrayAlphaStripRenderingSurface(Bounds.X1, Bounds.Y1, Bounds.Width, Bounds.Height);
            // It's important to sure that pixel size of this is RgbaByte!
            byte[][] bt = (byte[][])(object)Bitmap;
            byte[][] g = gray.Bitmap;
            int width = parentColor, height = nodePosition;

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    // Changed for faster rendering purposes,
                    // Ignoring color correction.
                    // Assuming DeviceRGB colorspace.
                    g[i][2 * j] = (byte)((0.299 * bt[i][4 * j]) + (0.587 * bt[i][4 * j + 1]) + (0.114 * bt[i][4 * j + 2]));
                    g[i][2 * j + 1] = bt[i][4 * j + 3];
                }
            }
            return gray;
        }

        internal override void SplitSelection(Stream stream, int[] offsets, int[] sizes)
        {
            if (typeof(T) == typeof(byte))
            {
                byte[][] bm = (byte[][])(object)Bitmap;

                for (int i = 0; i < nodePosition; i++)
                {
                    offsets[i] = (int)stream.Position;
                    stream.Write(bm[i], 0, parentColor * 4);
                    sizes[i] = parentColor * 4;
                }
            }
            else
            {
                byte tmp;
                byte[] data = new byte[parentColor * 4];
                int[][] itmp = (int[][])(object)Bitmap;
                for (int i = 0; i < nodePosition; i++)
                {
                    Buffer.BlockCopy(itmp[i], 0, data, 0, parentColor * 4);
                    for (int j = 0; j < data.Length; j += 4)
                    {
                        tmp = data[j + 3];
                        //exchange alpha and red values, we need Argb full color representation. 
                        data[j + 3] = data[j];
                        data[j] = tmp;
                        //exchange blue and green values.
                        tmp = data[j + 1];
                        data[j + 1] = data[j + 2];
                        data[j + 2] = tmp;
                    }
                    offsets[i] = (int)stream.Position;
                    stream.Write(data, 0, parentColor * 4);
                    sizes[i] = parentColor * 4;
                }
            }
        }

        internal override void UnregisterPartition(Stream stream, Pdf.Imaging.Tiff.TiffCompression compression,
                                                   int[] offsets, int[] sizes)
        {
            // Just to avoid properties.
            int stride = Bounds.Width * 4;
            int height = Bounds.Height;

            if (typeof(T) == typeof(byte))
            {
                byte[][] bm = (byte[][])(object)Bitmap;
                if (compression == Pdf.Imaging.Tiff.TiffCompression.Deflate)
                {
                    for (int i = 0; i < height; i++)
                    {
                        // Sets current offset.
                        offsets[i] = (int)stream.Position;
                        // Write to the end.
                        long len = Pdf.Core.Filters.Filter.FlateEncode(new MemoryStream(bm[i], 0, stride), stream);
                        // Return back to the start of chunk.
                        stream.Position = offsets[i] + len;
                        // Set size.
                        sizes[i] = (int)len;
                    }
                }
                else
                {
                    for (int i = 0; i < height; i++)
                    {
                        offsets[i] = (int)stream.Position;
                        MemoryStream ms = new MemoryStream(bm[i], 0, stride);
                        new Pdf.Core.Filters.LzwFilter(new Pdf.Core.Cos.PdfCosDictionary()).Encode(ms, stream);
                        sizes[i] = (int)(stream.Position - offsets[i]);
                    }
                }
            }
            else
            {
                byte tmp;
                byte[] data = new byte[stride];

                int[][] itmp = (int[][])(object)Bitmap;
                if (compression == Pdf.Imaging.Tiff.TiffCompression.Deflate)
                {
                    for (int i = 0; i < height; i++)
                    {
                        offsets[i] = (int)stream.Position;

                        Buffer.BlockCopy(itmp[i], 0, data, 0, stride);

                        //exchange alpha and red values, we need Argb full color representation. 
                        for (int j = 0; j < data.Length; j += 4)
                        {
                            tmp = data[j + 3];
                            data[j + 3] = data[j];
                            data[j] = tmp;
                            //exchange blue and green values.
                            tmp = data[j + 1];
                            data[j + 1] = data[j + 2];
                            data[j + 2] = tmp;
                        }
                        long len = Pdf.Core.Filters.Filter.FlateEncode(new MemoryStream(data), stream);
                        // Return back to the start of chunk.
                        stream.Position = offsets[i] + len;
                        // Set size.
                        sizes[i] = (int)len;
                    }
                }
                else
                {
                    for (int i = 0; i < height; i++)
                    {
                        offsets[i] = (int)stream.Position;
                        Buffer.BlockCopy(itmp[i], 0, data, 0, stride);

                        //exchange alpha and red values, we need Argb full color representation. 
                        for (int j = 0; j < data.Length; j += 4)
                        {
                            tmp = data[j + 3];
                            data[j + 3] = data[j];
                            data[j] = tmp;
                            //exchange blue and green values.
                            tmp = data[j + 1];
                            data[j + 1] = data[j + 2];
                            data[j + 2] = tmp;
                        }
                        MemoryStream ms = new MemoryStream(data);
                        new Pdf.Core.Filters.LzwFilter(new Pdf.Core.Cos.PdfCosDictionary()).Encode(ms, stream);
                        sizes[i] = (int)(stream.Position - offsets[i]);
                    }
                }
            }
        }

        /// <exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
        {
            int length = Bounds.Width * 4;
            if (typeof(T) == typeof(byte))
            {
                Buffer.BlockCopy(((byte[][])(object)Bitmap)[y], 0, buffer, offset, length);
            }
            else
            {
                Buffer.BlockCopy(((int[][])(object)Bitmap)[y], 0, buffer, offset, length);
#pragma warning disable RCS1236 // Use compound assignment.
                byte tmp;
                for (int j = offset; j < length + offset; j += 4)
                {
                    tmp = buffer[j + 3];
                    //exchange alpha and red values, we need Argb full color representation. 
                    buffer[j + 3] = buffer[j];
                    buffer[j] = tmp;
                    //exchange blue and green values.
                    tmp = buffer[j + 1];
                    buffer[j + 1] = buffer[j + 2];
                    buffer[j + 2] = tmp;
                }
#pragma warning restore RCS1236 // Use compound assignment.
            }
        }
    }
}
#endif
#endif
