/*
 * Stores an image as three bytes per pixel with no alpha, width*height*3 bytes in one array, and
 * converts between that layout and the four-byte spans used elsewhere in the renderer.
 * DisconnectServer, called from every constructor, sets up the size, array, color space and span
 * renderer. The pixel and span accessors reverse the three color bytes and either add a fourth
 * byte set to 0xff or drop it. Export paths either reorder a copy of each row, or swap the whole
 * array in place around encoding and swap it back afterwards.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Core.Objects;
using Mivoza.Pdf.Rendering.Core;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RgbSpanRenderer = Mivoza.Pdf.Render.NetStandard.RgbSpanRenderer;
using PdfGrayColorSpace = Mivoza.Pdf.Graphics.PdfGrayColorSpace;
using PdfRgbColorSpace = Mivoza.Pdf.Graphics.PdfRgbColorSpace;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    /// <summary>
    /// Provides a rendering surface with a BGR (Blue,Green,Red) color model.
    /// </summary>
    public class PdfBgrRenderingSurface : PdfByteRenderingSurface
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfBgrRenderingSurface"/> class.
        /// </summary>
        /// <param name="width">Bitmap width.</param>
        /// <param name="height">Bitmap height.</param>
        public PdfBgrRenderingSurface(int width, int height)
            : this(0, 0, width, height)
        {
            hasAlphaChannel = false;
        }

        public PdfBgrRenderingSurface()
        {
            DisconnectServer(0, 0, 0, 0);
        }

        internal PdfBgrRenderingSurface(int lastVariable, int valuesPosition, int variableCache, int variableLength)
        {
            DisconnectServer(lastVariable, valuesPosition, variableCache, variableLength);
        }

        /// <summary>
        /// Reinitializes the surface. parentColor and nodePosition take the width and height, a new
        /// zeroed array replaces any old pixels, and Bounds spans from (x, y) to (x+width,
        /// y+height). For example, a 10x4 surface at (2,3) gives a 120-byte array and Bounds
        /// (2,3)-(12,7). A new span renderer is bound to this surface on each call.
        /// </summary>
        internal override void DisconnectServer(int lastVariable, int valuesPosition, int variableCache, int variableLength)
        {
            parentColor = variableCache;
            nodePosition = variableLength;

            bitmap = new byte[variableCache * variableLength * 3];
            channelCount = 3;
            colorSpace = new PdfRgbColorSpace();
            type = PdfRenderingSurfaceType.BgrByte;

            Bounds = new BoundingBox(lastVariable, valuesPosition, lastVariable + parentColor, valuesPosition + nodePosition);

            categoryDisposed = new RgbSpanRenderer(this);
        }

        /// <summary>
        /// Returns a surface of the same size whose bitmap field is this surface's array, so pixels
        /// are shared rather than copied and a write through either appears in both. The array
        /// allocated by the new surface's constructor is dropped, and Bounds is taken from this
        /// surface, keeping its position.
        /// </summary>
        internal override PdfRenderingSurface SearchOutline()
        {
            PdfRenderingSurface a = new PdfBgrRenderingSurface(this.parentColor, this.nodePosition)
            {
                bitmap = this.bitmap,
                Bounds = this.Bounds
            };

            return a;
        }

        /// <summary>
        /// Swaps the first and third byte of every pixel in place; running it twice restores the
        /// original order.
        /// </summary>
        internal override void JoinSymbol()
        {
            byte value;

            for (int i = 0; i < bitmap.Length; i += 3)
            {
                value = bitmap[i];
                bitmap[i] = bitmap[i + 2];
                bitmap[i + 2] = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
        {
            // Builds a four-byte-per-pixel surface of the requested size. With copyData, it copies
            // the width by height region whose top-left is (x, y) in this surface, keeping the
            // three color bytes in stored order and setting the fourth to 0xff. For example, with
            // x=2 and y=1 on a surface 10 wide, destination pixel (0,0) reads source bytes
            // starting at 3*(1*10+2)=36.
            PdfBgraByteRenderingSurface surface = new PdfBgraByteRenderingSurface(x, y, width, height);

            if (copyData)
            {
                int index = 0;
                int index3 = 0;

                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        index3 = 3 * ((i + y) * parentColor + (j + x));

                        index = 4 * (i * width + j);

                        surface.Bitmap[index] = bitmap[index3];
                        surface.Bitmap[index + 1] = bitmap[index3 + 1];
                        surface.Bitmap[index + 2] = bitmap[index3 + 2];
                        surface.Bitmap[index + 3] = 0xff;
                    }
                }
            }

            return surface;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void Clear(byte r, byte g, byte b, byte a)
        {
            // Alpha is ignored because there is no alpha channel; the colour is stored in R,G,B
            // order, as drawing writes it, and JoinSymbol swaps it to B,G,R at the end.
            for (int i = 0; i < bitmap.Length; i += 3)
            {
                bitmap[i] = r;
                bitmap[i + 1] = g;
                bitmap[i + 2] = b;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetPixel(int x, int y, byte[] color, int colorOffset)
        {
            // Reads the pixel's three bytes in reverse order into color and sets the fourth byte
            // to 0xff, so color must hold colorOffset+4 bytes. The return value is channelCount,
            // which DisconnectServer sets to 3.
            int index = 3 * (y * parentColor + x);

            color[colorOffset] = bitmap[index + 2];
            color[colorOffset + 1] = bitmap[index + 1];
            color[colorOffset + 2] = bitmap[index];
            color[colorOffset + 3] = 0xff;

            return channelCount;
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetPixel(int x, int y, byte[] color, int colorOffset)
        {
            // Inverse of GetPixel: takes the first three bytes of color in reverse order, and the
            // fourth byte is not stored.
            int index = 3 * (y * parentColor + x);

            bitmap[index] = color[colorOffset + 2];
            bitmap[index + 1] = color[colorOffset + 1];
            bitmap[index + 2] = color[colorOffset];
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
        {
            // Expands width stored pixels starting at (x, y) into four-byte span entries,
            // reversing the three color bytes and adding 0xff. The span advances 4 bytes per pixel
            // while the bitmap advances 3. For example, width 2 at x=0, y=0 reads bitmap bytes 0-5
            // into span bytes 0-7.
            int index = 3 * (y * parentColor + x);

            for (int i = 0; i < width; i++)
            {
                span[spanOffset] = bitmap[index + 2];
                span[spanOffset + 1] = bitmap[index + 1];
                span[spanOffset + 2] = bitmap[index];
                span[spanOffset + 3] = 0xff;

                spanOffset += 4;
                index += 3;
            }
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
        {
            // Packs width four-byte span entries into stored pixels, reversing the first three
            // bytes and dropping the fourth.
            int index = 3 * (y * parentColor + x);

            while (width-- > 0)
            {
                bitmap[index] = span[spanOffset + 2];
                bitmap[index + 1] = span[spanOffset + 1];
                bitmap[index + 2] = span[spanOffset];

                spanOffset += 4;
                index += 3;
            }
        }

        internal override void AllocateAspect(Stream lastVariable)
        {
            // Writes exactly width*height*3 bytes, the size DisconnectServer allocates, whatever
            // the current array length.
            lastVariable.Write(bitmap, 0, parentColor * nodePosition * 3);
        }

        internal override bool ShowServer(int lastVariable, int valuesPosition)
        {
            // Returns true when a width by height image at three bytes per pixel fits in the
            // current array; for example, 10x10 needs 300 bytes.
            return lastVariable * valuesPosition * 3 <= bitmap.Length;
        }

        internal override void CopyCondition(object lastVariable)
        {
            // Replaces the pixel array with the given object, which must be a byte[] or the cast
            // throws. The sizes in parentColor, nodePosition and Bounds stay as they are.
            bitmap = (byte[])lastVariable;
        }

        internal override int SelectAssembly()
        {
            // Byte size of the pixel data from Bounds, at three bytes per pixel.
            return Bounds.Height * Bounds.Width * 3;
        }

        /// <summary>
        /// Writes each row with the first and third byte of every pixel swapped. It works on a
        /// per-row copy, so the bitmap is left unchanged.
        /// </summary>
        internal override void SplitSelection(Stream lastVariable, int[] valuesPosition, int[] variableCache)
        {
            int height = Bounds.Height;
            int length = Bounds.Width * 3;
            byte value;
            byte[] row = new byte[length];
            byte[] bitmap = Bitmap;

            for (int i = 0; i < height; i++)
            {
                Buffer.BlockCopy(bitmap, i * length, row, 0, length);

                for (int j = 0; j < row.Length; j += 3)
                {
                    value = row[j + 2];
                    row[j + 2] = row[j];
                    row[j] = value;
                }

                lastVariable.Write(row, 0, length);
            }
        }

        /// <summary>
        /// Encodes the whole bitmap into the stream with Deflate, or with LZW for any other
        /// compression value. The encoders read the array directly, so the pixel bytes are swapped
        /// in place before encoding and swapped back afterwards to restore the order the other
        /// methods expect.
        /// </summary>
        internal override void UnregisterPartition(Stream lastVariable, Mivoza.Pdf.Imaging.Tiff.TiffCompression valuesPosition, int[] variableCache, int[] variableLength)
        {
            byte[] bitmap = Bitmap;

            byte value;

            for (int i = 0; i < bitmap.Length; i += 3)
            {
                value = bitmap[i];
                bitmap[i] = bitmap[i + 2];
                bitmap[i + 2] = value;
            }


            if (valuesPosition == Mivoza.Pdf.Imaging.Tiff.TiffCompression.Deflate)
            {
                // After FlateEncode, the stream is placed at the start position plus the length it
                // reports, which is just past the encoded data.
                long position = lastVariable.Position;

                long length = Filter.FlateEncode(new MemoryStream(bitmap), lastVariable);

                lastVariable.Position = position + length;

            }
            else
            {
                MemoryStream s = new MemoryStream(bitmap);

                new LzwFilter(new PdfCosDictionary()).Encode(s, lastVariable);
            }


            // This second swap undoes the first, returning the bitmap to its stored order.
            for (int i = 0; i < bitmap.Length; i += 3)
            {
                value = bitmap[i];
                bitmap[i] = bitmap[i + 2];
                bitmap[i + 2] = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
        {
            // Copies row y, Width*3 bytes, into buffer at offset and swaps the first and third
            // byte of each pixel in the copy only.
            int width = Bounds.Width * 3;

            Buffer.BlockCopy(Bitmap, y * width, buffer, offset, width);

            byte value;

            for (int i = offset; i < width + offset; i += 3)
            {
                value = buffer[i + 2];
                buffer[i + 2] = buffer[i];
                buffer[i] = value;
            }
        }
    }
}
