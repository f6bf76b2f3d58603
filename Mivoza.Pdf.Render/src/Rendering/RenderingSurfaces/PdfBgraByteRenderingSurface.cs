using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    /// <summary>
    /// Byte BGRA Rendering surface.
    /// </summary>
    public class PdfBgraByteRenderingSurface : PdfByteRenderingSurface
    {
        /// <summary>
        /// Initializes new instance of <see cref="PdfBgraByteRenderingSurface"/> class.
        /// </summary>
        /// <param name="width">The width of empty surface.</param>
        /// <param name="height">The height of empty surface.</param>
        public PdfBgraByteRenderingSurface(int width , int height) : this(0 , 0 , width , height)
        {
        }

        /// <summary>
        /// Initializes new instance of <see cref="PdfBgraByteRenderingSurface"/> class.
        /// </summary>
        public PdfBgraByteRenderingSurface()
        {
            DisconnectServer(0 , 0 , 0 , 0);
        }

        internal PdfBgraByteRenderingSurface(int x , int y , int width , int height)
        {
            DisconnectServer(x , y , width , height);
        }

        internal override void DisconnectServer(int x , int y , int width , int height)
        {
            hasAlphaChannel = true;
            parentColor = width;
            nodePosition = height;
            // The memory order is B, G, R, A, four bytes per pixel.
            bitmap = new byte[width * height * 4];
            channelCount = 4;
            colorSpace = new PdfRgbColorSpace();
            type = PdfRenderingSurfaceType.BgraByte;
            Bounds = new BoundingBox(x , y , x + parentColor ,
                y + nodePosition);
        }

        internal override PdfRenderingSurface SearchOutline()
        {
            return new PdfBgraByteRenderingSurface(parentColor , nodePosition)
            {
                bitmap = bitmap,
                Bounds = Bounds
            };
        }

        /// <summary>
        /// Sets the specified color value for all non-transparent pixels.
        /// </summary>
        /// <param name="argb">The color value.</param>
        public override void SetColorForOpaquePixelsInNativeFormat(int argb)
        {
            // Pulls out the low, middle and high colour bytes of argb, which gives B, G, R for
            // BGRA memory order. The alpha in argb is ignored.
            byte[] color = new byte[] {
                (byte) (argb & 0x000000ff),
                (byte) ((argb >> 8) & 0x000000ff),
                (byte) ((argb >> 16) & 0x000000ff)
            };
            for (int i = 0; i < parentColor * nodePosition * 4; i += 4)
            {
                // Only pixels with non-zero alpha are recoloured, and their own alpha byte is
                // kept.
                if (bitmap[ i + 3 ] != 0)
                    Buffer.BlockCopy(color , 0 , bitmap , i , 3);
            }
        }

        /// <summary>
        /// Converts BGRA pixel layout to platform specific layout and regenerates pixel colors values because of premultiplied format used by renderer.
        /// </summary>
        public override void ConvertFromBgra()
        {
            // Without TestStream, pixels are left exactly as they are.
            if (!TestStream) return;
            for (int i = 0; i < bitmap.Length; i += 4)
            {
                byte alpha = bitmap[ i + 3 ];

                if (alpha >= 255) continue;

                if (alpha == 0)
                {
                    // A transparent pixel becomes opaque white.
                    bitmap[ i ] = bitmap[ i + 1 ] = bitmap[ i + 2 ] = bitmap[ i + 3 ] = 255;
                }
                else
                {
                    int r = bitmap[ i ];
                    int g = bitmap[ i + 1 ];
                    int b = bitmap[ i + 2 ];

                    int bg = ( 256 - alpha ) * 255;
                    // For alpha = 128 and a channel of 100: (12800 + 32640) >> 8 = 177. The same
                    // weight applies to each of the three colour bytes.
                    r = (byte) ( ( ( alpha * r ) + bg ) >> 8 );
                    g = (byte) ( ( ( alpha * g ) + bg ) >> 8 );
                    b = (byte) ( ( ( alpha * b ) + bg ) >> 8 );

                    bitmap[ i ] = (byte) r;
                    bitmap[ i + 1 ] = (byte) g;
                    bitmap[ i + 2 ] = (byte) b;
                    bitmap[ i + 3 ] = 255;
                }
            }
        }

        internal override void JoinSymbol()
        {
            // Without TestStream, bytes 0 and 2 are only swapped, and alpha is untouched.
            if (!TestStream)
            {
                for (int i = 0; i < bitmap.Length; i += 4)
                {
                    byte temp = bitmap[ i ];
                    bitmap[ i ] = bitmap[ i + 2 ];
                    bitmap[ i + 2 ] = temp;
                }
                return;
            }
            for (int j = 0; j < bitmap.Length; j += 4)
            {
                var alpha = bitmap[ j + 3 ];

                // Opaque pixels still need the swap, so that every pixel leaves this method in the
                // same order.
                if (alpha >= 255)
                {
                    var k = bitmap[ j ];
                    bitmap[ j ] = bitmap[ j + 2 ];
                    bitmap[ j + 2 ] = k;
                    continue;
                }

                if (alpha == 0)
                {
                    bitmap[ j ] = bitmap[ j + 1 ] = bitmap[ j + 2 ] = bitmap[ j + 3 ] = 255;
                }
                else
                {
                    int r = bitmap[ j ];
                    int g = bitmap[ j + 1 ];
                    int b = bitmap[ j + 2 ];

                    var bg = ( 256 - alpha ) * 255;
                    r = (byte) ( ( ( alpha * r ) + bg ) >> 8 );
                    g = (byte) ( ( ( alpha * g ) + bg ) >> 8 );
                    b = (byte) ( ( ( alpha * b ) + bg ) >> 8 );

                    // The blended bytes are written back with bytes 0 and 2 swapped, matching the
                    // swap applied to opaque pixels.
                    bitmap[ j ] = (byte) b;
                    bitmap[ j + 1 ] = (byte) g;
                    bitmap[ j + 2 ] = (byte) r;
                    bitmap[ j + 3 ] = 255;
                }
            }
        }

        /// <summary>
        /// Create compatible rendering surface.
        /// </summary>
        /// <param name="x">X position.</param>
        /// <param name="y">Y position.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="copyData">Flag that indicates whether to copy data from current instance.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override PdfRenderingSurface CreateCompatibleSurface(int x , int y , int width , int height ,
            bool copyData)
        {
            var compatibleSurface = new PdfBgraByteRenderingSurface(x , y , width , height);
            if (copyData)
            {
                for (int i = 0; i < height; i++)
                {
                    // Offsets are in bytes (4 per pixel) and relative to Bounds. The region must
                    // lie inside this surface.
                    Array.Copy(bitmap , ( ( ( y - Bounds.Y1 + i ) * parentColor ) + x - Bounds.X1 ) * 4 ,
                        compatibleSurface.bitmap , i * width * 4 , width * 4);
                }
            }

            return compatibleSurface;
        }

        /// <summary>
        /// Fills whole rendering surface with specified color.
        /// </summary>
        /// <param name="red">Red component.</param>
        /// <param name="green">Green component.</param>
        /// <param name="blue">Blue component.</param>
        /// <param name="alpha">Alpha component.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void Clear(byte red , byte green , byte blue , byte alpha)
        {
            for (int i = 0; i < bitmap.Length; i += 4)
            {
                // Stores red at byte 0, which is the reverse of the B, G, R order that SetPixel
                // and GetPixel use.
                bitmap[ i ] = red;
                bitmap[ i + 1 ] = green;
                bitmap[ i + 2 ] = blue;
                bitmap[ i + 3 ] = alpha;
            }
        }

        /// <summary>
        /// Gets pixel value.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="color">Holder for r, g, b, a channels.</param>
        /// <param name="colorOffset">The offset.</param>
        /// <returns>Number of channels written from color offset parameter position.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetPixel(int x , int y , byte[] color , int colorOffset)
        {
            // The caller gets channels in r, g, b, a order, while memory holds b, g, r, a.
            int index = ( 4 * ( y * parentColor + x ) );
            color[ colorOffset ] = bitmap[ index + 2 ]; //r
            color[ colorOffset + 1 ] = bitmap[ index + 1 ]; //g
            color[ colorOffset + 2 ] = bitmap[ index ]; // b
            color[ colorOffset + 3 ] = bitmap[ index + 3 ]; // a 
            return channelCount;
        }

        /// <summary>
        /// Sets pixel value.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="color">Holder for r, g, b channels.</param>
        /// <param name="colorOffset">The offset.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetPixel(int x , int y , byte[] color , int colorOffset)
        {
            int index = ( 4 * ( y * parentColor + x ) );
            // Reverses the r, g, b, a input into B, G, R, A memory order.
            bitmap[ index ] = color[ colorOffset + 2 ];
            bitmap[ index + 1 ] = color[ colorOffset + 1 ];
            bitmap[ index + 2 ] = color[ colorOffset ];
            bitmap[ index + 3 ] = color[ colorOffset + 3 ];
        }

        /// <summary>
        /// Gets Span of bytes for specified area.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="width">The width.</param>
        /// <param name="span">Holder for span.</param>
        /// <param name="spanOffset">The span offset.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void GetSpan(int x , int y , int width , byte[] span , int spanOffset)
        {
            // Walks a single row. The span must hold 4 * width bytes from spanOffset onward.
            var index = ( 4 * ( y * parentColor + x ) );
            for (int i = 0; i < width; i++)
            {
                span[ spanOffset ] = bitmap[ index + 2 ]; //r
                span[ spanOffset + 1 ] = bitmap[ index + 1 ]; //g
                span[ spanOffset + 2 ] = bitmap[ index ]; // b
                span[ spanOffset + 3 ] = bitmap[ index + 3 ]; // a 
                spanOffset += 4;
                index += 4;
            }
        }

        /// <summary>
        /// Sets Span of bytes for specified area.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="width">The width.</param>
        /// <param name="span">Holder for span.</param>
        /// <param name="spanOffset">The span offset.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetSpan(int x , int y , int width , byte[] span , int spanOffset)
        {
            int index = ( 4 * ( y * parentColor + x ) );
            while (width-- > 0)
            {
                bitmap[ index ] = span[ spanOffset + 2 ];
                bitmap[ index + 1 ] = span[ spanOffset + 1 ];
                bitmap[ index + 2 ] = span[ spanOffset ];
                bitmap[ index + 3 ] = span[ spanOffset + 3 ];
                spanOffset += 4;
                index += 4;
            }
        }

        internal override void AllocateAspect(Stream stream)
        {
            int start = 0;
            // One reusable row buffer. Each row is written out in R, G, B, A order.
            var buffer = new byte[4 * parentColor];
            for (int y = 0; y < nodePosition; y++)
            {
                start = 4 * y * parentColor;
                for (int x = 0; x < parentColor; x++)
                {
                    buffer[ 4 * x ] = bitmap[ start + 2 ]; //r
                    buffer[ ( 4 * x ) + 1 ] = bitmap[ start + 1 ]; //g
                    buffer[ ( 4 * x ) + 2 ] = bitmap[ start ]; //b
                    buffer[ ( 4 * x ) + 3 ] = bitmap[ start + 3 ]; //a

                    start += 4;
                }

                stream.Write(buffer , 0 , buffer.Length);
            }
        }

        /// <summary>
        /// Convert to soft mask.
        /// </summary>
        /// <param name="luminosity">if set to <c>true</c> convert to luminosity.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override IMaskRenderingSurface ConvertToSoftMask(bool luminosity)
        {
            var surface = new PdfGray8RenderingSurface(X , Y , Width , Height);
            if (luminosity)
            {
                for (int i = 0; i < surface.Bitmap.Length; ++i)
                {
                    // Averages bytes 0 to 2. Since their sum does not depend on order, it is the
                    // same average of R, G and B.
                    surface.Bitmap[ i ] = (byte) ( ( bitmap[ 4 * i ] + bitmap[ 4 * i + 1 ] + bitmap[ 4 * i + 2 ] ) / 3 );
                }
            }
            else
            {
                for (int i = 0; i < surface.Bitmap.Length; ++i)
                {
                    // Byte 3 of each pixel is alpha in this layout.
                    surface.Bitmap[ i ] = bitmap[ 4 * i + 3 ]; // alpha - mask
                }
            }

            return surface;
        }

        internal override bool ShowServer(int width , int height)
        {
            // Capacity is counted in bytes, at four per pixel.
            return width * height * 4 <= bitmap.Length;
        }

        internal override void CopyCondition(object data)
        {
            bitmap = (byte[]) data;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ReadProcessedImageLine(int y , byte[] buffer , int offset , int count)
        {
            // Copies a whole row at Bounds.Width pixels. The count argument is not used.
            int pixelsWidth = Bounds.Width * 4;
            Buffer.BlockCopy(Bitmap , y * pixelsWidth , buffer , offset , pixelsWidth);
            byte temp;
            for (int i = offset; i < pixelsWidth + offset; i += 4)
            {
                // Swaps bytes 0 and 2, so the buffer row ends up in R, G, B, A order.
                temp = buffer[ i + 2 ];
                buffer[ i + 2 ] = buffer[ i ];
                buffer[ i ] = temp;
            }
        }
    }
}
