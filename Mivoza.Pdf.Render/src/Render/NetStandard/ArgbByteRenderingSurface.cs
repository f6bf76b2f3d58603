/*
 * Holds a page bitmap as four bytes per pixel with an alpha channel, keeping width in parentColor
 * and height in nodePosition. DisconnectServer sizes the array and bounds, and each constructor
 * goes through it. JoinSymbol and ReadProcessedImageLine rotate the bytes within each pixel in
 * opposite directions, and AllocateAspect rotates them again while writing rows to a stream.
 * SearchOutline and CopyCondition let surfaces share or swap the same byte array.
 */
using System;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Byte ARGB Rendering surface.
    /// </summary>
    internal class ArgbByteRenderingSurface : PdfByteRenderingSurface
    {
        internal ArgbByteRenderingSurface(int width , int height) : this(0 , 0 , width , height)
        {
        }

        internal ArgbByteRenderingSurface()
        {
            DisconnectServer(0 , 0 , 0 , 0);
        }

        internal ArgbByteRenderingSurface(int x , int y , int width , int height)
        {
            DisconnectServer(x , y , width , height);
        }

        /// <summary>
        /// Allocates width*height*4 zeroed bytes and sets Bounds to span (x, y) to (x+width,
        /// y+height), so a 3x2 surface at (5, 7) gets 24 bytes and bounds (5, 7)-(8, 9).
        /// </summary>
        internal override void DisconnectServer(int x , int y , int width , int height)
        {
            hasAlphaChannel = true;
            parentColor = width;
            nodePosition = height;
            bitmap = new byte[width * height * 4];
            channelCount = 4;
            colorSpace = new PdfRgbColorSpace();
            type = PdfRenderingSurfaceType.ArgbByte;
            Bounds = new BoundingBox(x , y , x + parentColor ,
                y + nodePosition);
        }

        /// <summary>
        /// The new surface allocates its own array, which is then replaced by this one's, so writes
        /// through either surface show in both.
        /// </summary>
        internal override PdfRenderingSurface SearchOutline()
        {
            return new ArgbByteRenderingSurface(parentColor , nodePosition)
            {
                bitmap = bitmap,
                Bounds = Bounds
            };
        }

        /// <summary>
        /// First rotates each pixel one byte to the right, moving the last byte to the front: bytes
        /// [p, q, r, s] become [s, p, q, r].
        /// </summary>
        internal override void JoinSymbol()
        {
            byte temp;
            for (int i = 0; i < bitmap.Length; i += 4)
            {
                temp = bitmap[ i + 3 ];
                bitmap[ i + 3 ] = bitmap[ i + 2 ];
                bitmap[ i + 2 ] = bitmap[ i + 1 ];
                bitmap[ i + 1 ] = bitmap[ i ];
                bitmap[ i ] = temp;
            }

            // When TestStream is set, byte 0 is treated as alpha and the pixel is blended onto
            // opaque white. For example, alpha 128 with channel 0 gives (128*0 + 128*255) >> 8 =
            // 127.
            if (!TestStream) return;
            for (int j = 0; j < bitmap.Length; j += 4)
            {
                var alpha = bitmap[ j ];

                if (alpha >= 255) continue;

                // A fully transparent pixel becomes opaque white.
                if (alpha == 0)
                {
                    bitmap[ j ] = bitmap[ j + 1 ] = bitmap[ j + 2 ] = bitmap[ j + 3 ] = 255;
                }
                else
                {
                    int r = bitmap[ j + 1 ];
                    int g = bitmap[ j + 2 ];
                    int b = bitmap[ j + 3 ];

                    int bg = (256 - alpha) * 255;
                    r = (byte) (((alpha * r) + bg) >> 8);
                    g = (byte) (((alpha * g) + bg) >> 8);
                    b = (byte) (((alpha * b) + bg) >> 8);

                    bitmap[ j ] = 255;
                    bitmap[ j + 1 ] = (byte) r;
                    bitmap[ j + 2 ] = (byte) g;
                    bitmap[ j + 3 ] = (byte) b;
                }
            }
        }

        /// <summary>
        /// Row i is read from this bitmap relative to Bounds.X1 and Bounds.Y1. With X1=10, Y1=20
        /// and width 100, a request at (15, 22) starts row 0 at byte ((2*100)+5)*4 = 820. The
        /// region must lie inside this surface.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override PdfRenderingSurface CreateCompatibleSurface(int x , int y , int width , int height ,
            bool copyData)
        {
            var compatibleSurface = new ArgbByteRenderingSurface(x , y , width , height);
            if (!copyData) return compatibleSurface;
            for (int i = 0; i < height; i++)
            {
                Array.Copy(bitmap , ( ( ( y - Bounds.Y1 + i ) * parentColor ) + x - Bounds.X1 ) * 4 ,
                    compatibleSurface.bitmap , i * width * 4 , width * 4);
            }

            return compatibleSurface;
        }

        /// <summary>
        /// Writes the four arguments into bytes 0 to 3 of every pixel, in argument order.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void Clear(byte red , byte green , byte blue , byte alpha)
        {
            for (int i = 0; i < bitmap.Length; i += 4)
            {
                bitmap[ i ] = red;
                bitmap[ i + 1 ] = green;
                bitmap[ i + 2 ] = blue;
                bitmap[ i + 3 ] = alpha;
            }
        }

        /// <summary>
        /// Writes one row at a time through a 4*width byte buffer, moving each pixel's first byte
        /// to the end.
        /// </summary>
        internal override void AllocateAspect(Stream stream)
        {
            int start = 0;
            var buffer = new byte[4 * parentColor];
            for (int y = 0; y < nodePosition; y++)
            {
                start = 4 * y * parentColor;
                for (int x = 0; x < parentColor; x++)
                {
                    buffer[ 4 * x ] = bitmap[ start + 1 ]; //r
                    buffer[ ( 4 * x ) + 1 ] = bitmap[ start + 2 ]; //g
                    buffer[ ( 4 * x ) + 2 ] = bitmap[ start + 3 ]; //b
                    buffer[ ( 4 * x ) + 3 ] = bitmap[ start ]; //a

                    start += 4;
                }

                stream.Write(buffer , 0 , buffer.Length);
            }
        }

        /// <summary>
        /// True when the current array holds at least width*height pixels of four bytes.
        /// </summary>
        internal override bool ShowServer(int width , int height)
        {
            return width * height * 4 <= bitmap.Length;
        }

        /// <summary>
        /// The argument must be a byte array, or the cast throws.
        /// </summary>
        internal override void CopyCondition(object data)
        {
            bitmap = (byte[]) data;
        }


        /// <summary>
        /// Copies row y, with a stride of Bounds.Width*4, into buffer at offset. It then rotates
        /// each pixel one byte left, which undoes JoinSymbol's rotation.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ReadProcessedImageLine(int y , byte[] buffer , int offset , int count)
        {
            int pixelsWidth = Bounds.Width * 4;
            Buffer.BlockCopy(Bitmap , y * pixelsWidth , buffer , offset , pixelsWidth);
            byte temp;
            for (int i = offset; i < pixelsWidth + offset; i += 4)
            {
                temp = buffer[ i ];
                buffer[ i ] = buffer[ i + 1 ];
                buffer[ i + 1 ] = buffer[ i + 2 ];
                buffer[ i + 2 ] = buffer[ i + 3 ];
                buffer[ i + 3 ] = temp;
            }
        }
    }
}
