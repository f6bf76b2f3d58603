/*
 * Wraps either a byte-backed BGRA surface or an int-backed ARGB surface, chosen by the type
 * argument T, and forwards most calls to it through baseSurface. The chosen surface's pixel array
 * is cached in variableLength, typed back to T[] by Bitmap, and re-read after DisconnectServer
 * resizes the base surface. SplitSelection and ReadProcessedImageLine copy each row and reorder
 * every four-byte pixel in the copy, using a different reordering for byte and int storage and
 * leaving the stored pixels untouched.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Core.Objects;
using Mivoza.Pdf.Rendering.Core;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Mivoza.Pdf.Imaging.Tiff;
using PackageLayout = Mivoza.Pdf.Render.NetStandard.RgbSpanRenderer;
using ArgbIntRenderingSurface = Mivoza.Pdf.Render.NetStandard.ArgbIntRenderingSurface;
using MenuTree = Mivoza.Pdf.Render.NetStandard.MenuTree;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    /// <summary>
    /// Provides a rendering surface with an BGRA (Blue,Green,Red,Alpha) color model.
    /// </summary>
    public class PdfBgraRenderingSurface<T> : PdfRenderingSurface 
        where T : struct
    {
        /// <summary>
        /// Cached pixel array of the base surface, a byte[] or int[] to match T, kept as object so
        /// one field serves both.
        /// </summary>
        private object variableLength;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfBgraRenderingSurface<T>"/> class.
        /// </summary>
        /// <param name="width">Bitmap width.</param>
        /// <param name="height">Bitmap height.</param>
        public PdfBgraRenderingSurface(int width, int height)
            : this(0, 0, width, height)
        {
        }

        /// <summary>
        /// Creates a zero-sized surface at the origin.
        /// </summary>
        public PdfBgraRenderingSurface()
            : this(0, 0, 0, 0)
        {

        }

        internal PdfBgraRenderingSurface(int position, int y, int width, int height)
            : this(null, position, y, width, height)
        {

        }

        /// <summary>
        /// T picks the backing surface: byte uses PdfBgraByteRenderingSurface, and int uses
        /// ArgbIntRenderingSurface with the caller's array. Any other T throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal PdfBgraRenderingSurface(T[] bitmap, int x, int y, int width, int height)
        {
            hasAlphaChannel = true;

            if (typeof(T) == typeof(byte))
            {
                baseSurface = new PdfBgraByteRenderingSurface(x, y, width, height);

                this.variableLength = (baseSurface as PdfBgraByteRenderingSurface).Bitmap;
            }
            else if (typeof(T) == typeof(int))
            {
                int[] b = bitmap as int[];

                baseSurface = new ArgbIntRenderingSurface(b, x, y, width, height);

                this.variableLength = (baseSurface as ArgbIntRenderingSurface).Bitmap;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Surface type can be only byte or int");
            }

            // Type and channel count mirror the base surface, while parentColor and nodePosition
            // keep the width and height.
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
        /// The flag is stored on the base surface; this property only forwards it.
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
        /// Records the new size and lets the base surface reinitialize. It then re-reads the base
        /// surface's Bitmap, so this wrapper's Bitmap returns the array held after the call.
        /// </summary>
        internal override void DisconnectServer(int lastVariable, int valuesPosition, int variableCache, int variableLength)
        {
            parentColor = variableCache;
            nodePosition = variableLength;

            baseSurface.DisconnectServer(lastVariable, valuesPosition, variableCache, variableLength);

            if (typeof(T) == typeof(byte))
            {
                this.variableLength = (baseSurface as PdfBgraByteRenderingSurface).Bitmap;
            }
            else if (typeof(T) == typeof(int))
            {
                this.variableLength = (baseSurface as ArgbIntRenderingSurface).Bitmap;
            }

        }

        internal override MenuTree DeployMenuItem()
        {
            return baseSurface.DeployMenuItem();
        }

        internal override bool ShowServer(int lastVariable, int valuesPosition)
        {
            return baseSurface.ShowServer(lastVariable, valuesPosition);
        }

        /// <summary>
        /// Streams the pixels row by row through a Width*4-byte scratch row, so the bitmap is not
        /// changed. BlockCopy offsets are in bytes for the int[] source too, so i*length starts row
        /// i in either branch.
        /// </summary>
        internal override void SplitSelection(Stream lastVariable, int[] valuesPosition, int[] variableCache)
        {
            int width = Bounds.Width;
            int height = Bounds.Height;
            int length = width * 4;
            byte value;
            byte[] row = new byte[length];

            if (typeof(T) == typeof(byte))
            {
                byte[] bitmap = Bitmap as byte[];

                for (int i = 0; i < height; i++)
                {
                    Buffer.BlockCopy(bitmap, i * length, row, 0, length);

                    // For byte pixels, swaps the first and third byte, so b0,b1,b2,b3 becomes
                    // b2,b1,b0,b3.
                    for (int j = 0; j < row.Length; j += 4)
                    {
                        value = row[j + 2];
                        row[j + 2] = row[j];
                        row[j] = value;
                    }

                    lastVariable.Write(row, 0, length);
                }
            }
            else
            {
                int[] bitmap = Bitmap as int[];

                for (int i = 0; i < height; i++)
                {
                    Buffer.BlockCopy(bitmap, i * length, row, 0, length);

                    // For int pixels, rotates the raw bytes of each int left by one, so
                    // b0,b1,b2,b3 becomes b1,b2,b3,b0.
                    for (int j = 0; j < row.Length; j += 4)
                    {
                        value = row[j];
                        row[j] = row[j + 1];
                        row[j + 1] = row[j + 2];
                        row[j + 2] = row[j + 3];
                        row[j + 3] = value;
                    }

                    lastVariable.Write(row, 0, length);
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
        {
            // Copies row y, Width*4 bytes, into buffer at offset and reorders each pixel in the
            // copy as SplitSelection does for the same storage type.
            int width4 = Bounds.Width * 4;
            byte value;

            if (typeof(T) == typeof(byte))
            {
                Buffer.BlockCopy(Bitmap as byte[], y * width4, buffer, offset, width4);

                for (int i = offset; i < width4 + offset; i += 4)
                {
                    value = buffer[i + 2];
                    buffer[i + 2] = buffer[i];
                    buffer[i] = value;
                }
            }
            else
            {
                Buffer.BlockCopy(Bitmap as int[], y * width4, buffer, offset, width4);

                for (int i = offset; i < width4 + offset; i += 4)
                {
                    value = buffer[i];
                    buffer[i] = buffer[i + 1];
                    buffer[i + 1] = buffer[i + 2];
                    buffer[i + 2] = buffer[i + 3];
                    buffer[i + 3] = value;
                }
            }
        }
    }
}
