/*
 * Wraps a byte-backed or int-backed ARGB surface, chosen by the type argument T, and forwards most
 * work to it through baseSurface. The constructor picks the concrete surface, copies its type and
 * channel count, and caches its pixel array in variableLength so Bitmap can return it typed as
 * T[]. DisconnectServer refreshes that cache after the base surface is resized. The export paths,
 * SplitSelection and ReadProcessedImageLine, copy one row at a time and reorder the bytes of each
 * four-byte pixel in the copy, leaving the stored pixels unchanged.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Core.Objects;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Graphics;
using PackageLayout = Mivoza.Pdf.Render.NetStandard.RgbSpanRenderer;
using ActivityService = Mivoza.Pdf.Render.NetStandard.ArgbByteRenderingSurface;
using AssistantToken = Mivoza.Pdf.Render.NetStandard.ArgbIntRenderingSurface;
using MenuTree = Mivoza.Pdf.Render.NetStandard.MenuTree;
using MenuItemInfo = Mivoza.Pdf.Render.NetStandard.BlackWhiteBitmapStream;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    /// <summary>
    /// Provides a rendering surface with an ARGB color model.
    /// </summary>
    public class PdfArgbRenderingSurface<T> : PdfRenderingSurface
        where T : struct
    {
        /// <summary>
        /// Holds the base surface's pixel array, a byte[] or int[] to match T, as an object so one
        /// field can serve both cases; Bitmap casts it back to T[].
        /// </summary>
        private object variableLength;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfArgbRenderingSurface<T>" /> class.
        /// </summary>
        /// <param name="width">Bitmap width.</param>
        /// <param name="height">Bitmap height.</param>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        public PdfArgbRenderingSurface(int width, int height)
            : this(0, 0, width, height)
        {
        }

        /// <summary>
        /// Creates a zero-sized surface at the origin, which DisconnectServer can size later.
        /// </summary>
        public PdfArgbRenderingSurface()
            : this(0, 0, 0, 0)
        {

        }

        /// <summary>
        /// Chains with no caller-supplied pixel array.
        /// </summary>
        internal PdfArgbRenderingSurface(int position, int y, int width, int height)
            : this(null, position, y, width, height)
        {

        }

        /// <summary>
        /// T selects the concrete surface, and any T other than byte or int throws
        /// ArgumentOutOfRangeException. The bitmap argument is passed only to the int surface.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal PdfArgbRenderingSurface(T[] bitmap, int x, int y, int width, int height)
        {
            hasAlphaChannel = true;

            if (typeof(T) == typeof(byte))
            {
                baseSurface = new ActivityService(x, y, width, height);

                this.variableLength = (baseSurface as ActivityService).Bitmap;
            }
            else if (typeof(T) == typeof(int))
            {
                int[] b = bitmap as int[];

                baseSurface = new PdfArgbIntRenderingSurface(b, x, y, width, height);

                this.variableLength = (baseSurface as PdfArgbIntRenderingSurface).Bitmap;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Surface type can be only byte or int");
            }

            // Type and channel count come from the chosen base surface, while parentColor and
            // nodePosition keep the width and height.
            type = baseSurface.Type;
            channelCount = baseSurface.SortPciture;
            parentColor = width;
            nodePosition = height;

        }

        public T[] Bitmap
        {
            get
            {
                return variableLength as T[];
            }
        }

        /// <summary>
        /// The flag lives on the base surface; this property only forwards it.
        /// </summary>
        internal override bool TestStream
        {
            get
            {
                return baseSurface.TestStream;
            }
            set
            {
                baseSurface.TestStream = value;
            }
        }

        /// <summary>
        /// Stores the new width and height and has the base surface reinitialize at the given
        /// position and size. It then re-reads the base surface's Bitmap, so this wrapper's Bitmap
        /// returns the array held after the call rather than the earlier one.
        /// </summary>
        internal override void DisconnectServer(int lastVariable, int valuesPosition, int variableCache, int variableLength)
        {
            parentColor = variableCache;
            nodePosition = variableLength;

            baseSurface.DisconnectServer(lastVariable, valuesPosition, variableCache, variableLength);

            if (typeof(T) == typeof(byte))
            {
                this.variableLength = (baseSurface as ActivityService).Bitmap;
            }
            else if (typeof(T) == typeof(int))
            {
                this.variableLength = (baseSurface as PdfArgbIntRenderingSurface).Bitmap;
            }
        }

        internal override MenuTree DeployMenuItem()
        {
            return baseSurface.DeployMenuItem();
        }

        /// <summary>
        /// Delegates the size-fits check to the base surface.
        /// </summary>
        internal override bool ShowServer(int lastVariable, int valuesPosition)
        {
            return baseSurface.ShowServer(lastVariable, valuesPosition);
        }


        /// <summary>
        /// Converts rendering surface to rendering surface that can be used for mask. 
        /// If rendereing surface has grayscale color space, converts color values to soft mask values and returns byte color channel rendering surface with single color channel
        /// If rendereing surface has other color space, assumes that color contain red, green, blue and alpha channels and returns byte color channel rendering surface with 4 color channels.
        /// </summary>
        /// <param name="luminosity">Luminosity flag</param>
        /// <returns>Returns mask rendering surface.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override IMaskRenderingSurface ConvertToSoftMask(bool luminosity)
        {
            return baseSurface.ConvertToSoftMask(luminosity);
        }

        /// <summary>
        /// Writes the pixels to the stream row by row in a reordered byte layout. Each row of
        /// width*4 bytes is first copied into a scratch buffer, so the bitmap itself is not
        /// modified. Buffer.BlockCopy offsets are in bytes even for the int[] source, so i*count
        /// addresses row i in both branches.
        /// </summary>
        internal override void SplitSelection(Stream lastVariable, int[] valuesPosition, int[] variableCache)
        {
            int width = Bounds.Width;
            int height = Bounds.Height;
            int count = width * 4;
            byte value;
            byte[] row = new byte[count];

            if (typeof(T) == typeof(byte))
            {
                byte[] bitmap = Bitmap as byte[];

                for (int i = 0; i < height; i++)
                {
                    Buffer.BlockCopy(bitmap, i * count, row, 0, count);

                    // Rotates each pixel left by one byte, so b0,b1,b2,b3 becomes b1,b2,b3,b0 and
                    // the first byte moves to the end.
                    for (int j = 0; j < count; j += 4)
                    {
                        value = row[j];
                        row[j] = row[j + 1];
                        row[j + 1] = row[j + 2];
                        row[j + 2] = row[j + 3];
                        row[j + 3] = value;
                    }

                    lastVariable.Write(row, 0, count);
                }
            }
            else
            {
                int[] bitmap = Bitmap as int[];

                for (int i = 0; i < height; i++)
                {
                    Buffer.BlockCopy(bitmap, i * count, row, 0, count);

                    // For int storage, the raw in-memory bytes of each int are reordered by
                    // swapping the first and third byte, so b0,b1,b2,b3 becomes b2,b1,b0,b3.
                    for (int j = 0; j < row.Length; j += 4)
                    {
                        value = row[j + 2];
                        row[j + 2] = row[j];
                        row[j] = value;
                    }

                    lastVariable.Write(row, 0, count);
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
        {
            // Copies row y, Bounds.Width*4 bytes, into buffer at offset and applies the same
            // per-pixel reordering as SplitSelection, in the caller's buffer only. The buffer must
            // hold offset+Width*4 bytes. For example, width 3 gives 12 bytes, read from byte 12*y
            // of the bitmap.
            int width4 = Bounds.Width * 4;
            byte value;

            if (typeof(T) == typeof(byte))
            {
                Buffer.BlockCopy(Bitmap as byte[], y * width4, buffer, offset, width4);

                for (int i = offset; i < width4 + offset; i += 4)
                {
                    value = buffer[i];
                    buffer[i] = buffer[i + 1];
                    buffer[i + 1] = buffer[i + 2];
                    buffer[i + 2] = buffer[i + 3];
                    buffer[i + 3] = value;
                }
            }
            else
            {
                Buffer.BlockCopy(Bitmap as int[], y * width4, buffer, offset, width4);

                for (int i = offset; i < width4 + offset; i += 4)
                {
                    value = buffer[i + 2];
                    buffer[i + 2] = buffer[i];
                    buffer[i] = value;
                }
            }
        }
    }
}
