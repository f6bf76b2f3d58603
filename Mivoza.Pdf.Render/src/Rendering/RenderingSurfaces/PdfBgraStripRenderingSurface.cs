/*
 * Holds a 32-bit-per-pixel image as row strips, four bytes per pixel when T is byte and one packed
 * int otherwise. ChangePlugin swaps the first and third byte of each byte pixel. For int pixels it
 * repacks each value so the top byte moves to the bottom and the other three reverse. With
 * TestStream set it also blends partly transparent pixels onto white and makes them opaque.
 * SplitSelection and ReadProcessedImageLine copy rows out and reorder only the copies.
 * CreateCompatibleSurface cuts a sub-rectangle into a new surface of the same type.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.JBig2.Segments;
using Mivoza.Pdf.Render.NetStandard;
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.ComponentModel;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	/// <include file="Documentation.xml" path="//Class [@name='PdfBgraStripRenderingSurface']/Doc/*" />
	public class PdfBgraStripRenderingSurface<T> : PdfStripRenderingSurface<T> where T : struct
    {
        #region Constructors

        /// <include file="Documentation.xml" path="//Constructor [@name='Constructor' and @declaring='Mivoza.Pdf.Rendering.RenderingSurfaces.PdfBgraStripRenderingSurface_T']/Doc/*" />
        public PdfBgraStripRenderingSurface(int width, int height) : this(0, 0, width, height) { }

        /// <include file="Documentation.xml" path="//Constructor [@name='Constructor' and @declaring='Mivoza.Pdf.Rendering.RenderingSurfaces.PdfBgraStripRenderingSurface_T']/Doc/*" />
        public PdfBgraStripRenderingSurface() : this(0, 0, 0, 0) { }

        /// <summary>
        /// A null bitmap makes the main constructor allocate storage itself.
        /// </summary>
        internal PdfBgraStripRenderingSurface(int x, int y, int width, int height) : this(null, x, y, width, height) { }

		[EditorBrowsable(EditorBrowsableState.Never)]
        internal PdfBgraStripRenderingSurface(T[][] bitmap, int x, int y, int width, int height) : base(bitmap, x, y, width, height)
        {
            // byte selects four array elements per pixel; any other T takes the int branch with
            // one element per pixel.
            if (typeof(T) == typeof(byte))
            {
                this.categoryDisposed = new RgbaStripSpanRenderer(this as PdfStripRenderingSurface<byte>);
                this.type = PdfRenderingSurfaceType.ArgbByte;
                this.pixelSize = 4;
            }
            else
            {
                categoryDisposed = new IntStripSpanRenderer(this as PdfStripRenderingSurface<int>);
                this.type = PdfRenderingSurfaceType.ArgbInt;
                this.pixelSize = 1;
            }
            // Storage is created only when no bitmap is supplied, and after pixelSize and the
            // renderer have been set.
            if (bitmap == null)
                this.DisconnectServer(x, y, width, height);
            this.hasAlphaChannel = true;
            this.channelCount = 4;
        }
        #endregion

        #region Internal Methods
        internal override void DisconnectServer(int x, int y, int width, int height)
        {
            base.DisconnectServer(x, y, width, height);
        }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(byte r, byte g, byte b, byte a)
        {
            if (typeof(T) == typeof(byte))
            {
                byte[][] strips = this.Bitmap as byte[][];

                int stripLength;
                byte[] line;
                int i, j;
                for (j = 0; j < strips.Length; j++)
                {
                    line = strips[j];
                    stripLength = line.Length;
                    // Each strip is filled in 4-byte groups of r, g, b, a, so its length has to be
                    // a multiple of 4.
                    for (i = 0; i < stripLength; i += 4)
                    {
                        line[i] = r;
                        line[i + 1] = g;
                        line[i + 2] = b;
                        line[i + 3] = a;
                    }
                }
            }
            else
            {
                int[][] strips = this.Bitmap as int[][];
                // Packs a, r, g, b from high byte to low: a=0x80, r=1, g=2, b=3 gives 0x80010203,
                // which is negative as an int.
                int argb = (a << 24) + (r << 16) + (g << 8) + (b);

                int strLength;
                int[] line;
                int i, j;
                for (j = 0; j < strips.Length; j++)
                {
					line = strips[j];
					strLength = line.Length;
					for (i = 0; i < strLength; i++)
					{
						line[i] = argb;
					}
                }
            }
        }

        internal override void ChangePlugin()
        {
            byte temp;
            byte[][] strips;
            int i;
            int j;
            if (typeof(T) == typeof(byte))
            {
                strips = this.Bitmap as byte[][];
                // With TestStream, the byte at offset 3 is the weight. A weight of 0 turns the
                // pixel into opaque white, 1 to 254 blends it onto white, and 255 only swaps
                // bytes.
                if (this.TestStream)
                {
                    byte r, g, b, a;
                    int k;
                    byte[] line;
                    for (j = 0; j < strips.Length; j++)
                    {
                        line = strips[j];
                        for (i = 0; i < line.Length; i += 4)
                        {
                            a = line[i + 3];
                            if (a < 255)
                            {
                                if (a == 0)
                                {
                                    line[i] = line[i + 1] = line[i + 2] = line[i + 3] = 255;
                                }
                                else
                                {
                                    b = line[i];
                                    g = line[i + 1];
                                    r = line[i + 2];

                                    // Each channel becomes (a*c + (256-a)*255) >> 8, so with
                                    // a=128, c=0 gives 127 and c=255 stays 255. The blended bytes
                                    // are written back with offsets 0 and 2 exchanged and alpha
                                    // set to 255.
                                    k = (0x100 - a) * 0xFF;
                                    b = (byte)((a * b + k) >> 8);
                                    g = (byte)((a * g + k) >> 8);
                                    r = (byte)((a * r + k) >> 8);

                                    line[i] = r;
                                    line[i + 1] = g;
                                    line[i + 2] = b;
                                    line[i + 3] = 255;
                                }
                            }
                            else
                            {
                                // Already opaque pixels still get bytes 0 and 2 swapped, so every
                                // pixel ends up in the same order.
                                temp = line[i + 2];
                                line[i + 2] = line[i];
                                line[i] = temp;
                            }
                        }
                    }
                }
                else
                {
                    // Without TestStream only bytes 0 and 2 are exchanged and alpha is kept:
                    // [10,20,30,255] becomes [30,20,10,255].
                    for (j = 0; j < strips.Length; j++)
                    {
                        byte[] line = strips[j];
                        for (i = 0; i < line.Length; i += 4)
                        {
                            temp = line[i + 2];
                            line[i + 2] = line[i];
                            line[i] = temp;
                        }
                    }
                }
            }
            else
            {
                int[][] isStrips = this.Bitmap as int[][];
                if (this.TestStream)
                {
                    byte r, g, b, a;
                    int k;
                    int[] line;
                    for (int j2 = 0; j2 < isStrips.Length; j2++)
                    {
                        line = isStrips[j2];
                        for (i = 0; i < line.Length; i++)
                        {
                            // Reads the int's bytes from high to low as a, b, g, r.
                            b = (byte)((line[i] >> 16) & 0xFF);
                            g = (byte)((line[i] >> 8) & 0xFF);
                            r = (byte)(line[i] & 0xFF);

                            a = (byte)(line[i] >> 24);

                            if (a < 255)
                            {
                                if (a == 0)
                                {
                                    // A zero alpha gives white, as in the byte path.
                                    r = g = b = 255;
                                }
                                else
                                {
                                    k = (0x100 - a) * 0xFF;
                                    b = (byte)((a * b + k) >> 8);
                                    g = (byte)((a * g + k) >> 8);
                                    r = (byte)((a * r + k) >> 8);
                                }
                            }

                            // Repacks r, g, b from high byte to low with 0xFF at the bottom.
                            // Example: 0x80112233 has a=128 and blends to b=136, g=144, r=153,
                            // giving 0x999088FF.
                            line[i] = (r << 24) + (g << 16) + (b << 8) + (255);
                        }
                    }
                }
                else
                {
                    byte r, g, b, a;
                    int[] line;
                    for (j = 0; j < isStrips.Length; j++)
                    {
                        line = isStrips[j];
                        for (i = 0; i < line.Length; i++)
                        {
                            a = (byte)((line[i] >> 24) & 0xFF);
                            b = (byte)((line[i] >> 16) & 0xFF);
                            g = (byte)((line[i] >> 8) & 0xFF);
                            r = (byte)(line[i] & 0xFF);

                            // Without TestStream the top byte moves to the bottom and the other
                            // three reverse: 0x80112233 becomes 0x33221180.
                            line[i] = (r << 24) + (g << 16) + (b << 8) + (a);
                        }
                    }
                }
            }
        }

        internal override bool ShowServer(int width, int height)
        {
            // True when there are at least height strips and the first strip holds width *
            // pixelSize elements; the other strips are assumed to match it.
            T[][] bitmap = this.Bitmap;
            T[] line;

            if (bitmap.Length < height) return false;

            line = bitmap[0];

            return (line.Length >= width * this.pixelSize);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
        {
            // The new surface allocates its own strips; data is copied only when copyData is set.
            var surface = new PdfBgraStripRenderingSurface<T>(x, y, width, height);
            if (copyData)
            {
                if (typeof(T) == typeof(byte))
                {
                    var bitmap = this.Bitmap as byte[][];
                    var surfaceBitmap = surface.Bitmap as byte[][];
                    for (var row = 0; row < height; ++row)
                    {
                        // Source indexes are relative to Bounds: strip y - Bounds.Y1 + row,
                        // starting at element (x - Bounds.X1) * 4. With Bounds.X1 = 0, x = 2 and
                        // width = 5, each row copies 20 bytes from byte 8.
                        Array.Copy(bitmap[(y - Bounds.Y1 + row)], (x - Bounds.X1) * 4, surfaceBitmap[row], 0, width * 4);
                    }
                }
                else
                {
                    var bitmap = this.Bitmap as int[][];
                    var surfaceBitmap = surface.Bitmap as int[][];
                    for (var row = 0; row < height; ++row)
                    {
                        Array.Copy(bitmap[(y - Bounds.Y1 + row)], (x - Bounds.X1), surfaceBitmap[row], 0, width);
                    }
                }
            }
            return surface;
        }

        internal override void SplitSelection(Stream stream, int[] offsets, int[] lengths)
        {
            // Rows are parentColor pixels of 4 bytes, and nodePosition rows are written. offsets
            // and lengths each receive one entry per row, so both need at least nodePosition
            // slots.
            int scanLength = this.parentColor * 4;

            byte temp;
            byte[] scanLine = new byte[scanLength];

            if (typeof(T) == typeof(byte))
            {
                byte[][] bitmap = this.Bitmap as byte[][];

                for (int i = 0; i < nodePosition; i++)
                {
                    Buffer.BlockCopy(bitmap[i], 0, scanLine, 0, scanLength);

                    // Swapping bytes 0 and 2 in the copy undoes the exchange ChangePlugin makes in
                    // byte strips, since a swap is its own inverse; alpha stays at offset 3.
                    for (int j = 0; j < scanLine.Length; j += 4)
                    {
                        temp = scanLine[j + 2];
                        scanLine[j + 2] = scanLine[j];
                        scanLine[j] = temp;
                    }
                    // The stream position before each write is stored as that row's offset, cast
                    // to int.
                    offsets[i] = (int)stream.Position;
                    stream.Write(scanLine, 0, scanLength);
                    lengths[i] = scanLength;
                }
            }
            else
            {
                int[][] strips = this.Bitmap as int[][];

                for (int i = 0; i < nodePosition; i++)
                {
                    // Buffer.BlockCopy copies the ints' raw memory, so the byte order seen here
                    // follows the machine's endianness.
                    Buffer.BlockCopy(strips[i], 0, scanLine, 0, scanLength);

                    // Rotates each group left by one, [p0,p1,p2,p3] to [p1,p2,p3,p0]. On a
                    // little-endian machine, an int that ChangePlugin packed as 0xRRGGBBAA is
                    // stored as AA,BB,GG,RR and comes out as BB,GG,RR,AA.
                    for (int j = 0; j < scanLine.Length; j += 4)
                    {
                        temp = scanLine[j];
                        scanLine[j] = scanLine[j + 1];
                        scanLine[j + 1] = scanLine[j + 2];
                        scanLine[j + 2] = scanLine[j + 3];
                        scanLine[j + 3] = temp;
                    }
                    offsets[i] = (int)stream.Position;
                    stream.Write(scanLine, 0, scanLength);
                    lengths[i] = scanLength;
                }
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
		{
			// Uses Bounds.Width, while SplitSelection uses parentColor; the two must agree or rows
			// will come out with different lengths.
			int lineWidth = this.Bounds.Width * 4;

			byte temp;
			if (typeof(T) == typeof(byte))
			{
				// Row y is read from strip y directly, with no Bounds.Y1 adjustment, and buffer
				// must have lineWidth bytes free from offset.
				Buffer.BlockCopy((Bitmap as byte[][])[y], 0, buffer, offset, lineWidth);
				for (int i = offset; i < lineWidth + offset; i += 4)
				{
					// Same reorderings as SplitSelection: bytes 0 and 2 are swapped here, and each
					// group is rotated left by one in the int branch.
					temp = buffer[i + 2];
					buffer[i + 2] = buffer[i];
					buffer[i] = temp;
				}
			}
			else
			{
				Buffer.BlockCopy((Bitmap as int[][])[y], 0, buffer, offset, lineWidth);
				for (int i = offset; i < lineWidth + offset; i += 4)
				{
					temp = buffer[i];
					buffer[i] = buffer[i + 1];
					buffer[i + 1] = buffer[i + 2];
					buffer[i + 2] = buffer[i + 3];
					buffer[i + 3] = temp;
				}
			}
		}
		#endregion
	}
}
