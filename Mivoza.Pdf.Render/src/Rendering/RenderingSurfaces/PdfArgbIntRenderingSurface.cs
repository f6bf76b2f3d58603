using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    /// <summary>
    /// Represents PDF rendering surface with ARGB int pixel format.
    /// </summary>
    public class PdfArgbIntRenderingSurface : PdfIntRenderingSurface
    {
        /// <summary>
        /// Initializes new instance of <see cref="PdfArgbIntRenderingSurface"/> class.
        /// </summary>
        /// <param name="width">The width of empty surface.</param>
        /// <param name="height">The height of empty surface.</param>
        public PdfArgbIntRenderingSurface(int width , int height) : this(0 , 0 , width , height)
        {
        }

        /// <summary>
        /// Initializes new instance of <see cref="PdfArgbIntRenderingSurface"/> class.
        /// </summary>
        public PdfArgbIntRenderingSurface()
        {
            DisconnectServer(0 , 0 , 0 , 0);
        }

        internal PdfArgbIntRenderingSurface(int x , int y , int width , int height)
        {
            DisconnectServer(x , y , width , height);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfArgbIntRenderingSurface(int[] bitmap , int x , int y , int width , int height)
        {
            InitializeSurface(bitmap , x , y , width , height);
        }

        internal override void DisconnectServer(int x , int y , int width , int height)
        {
            // Allocates one int per pixel, so each pixel is packed as 0xAARRGGBB.
            InitializeSurface(new int[width * height] , x , y , width , height);
        }

        internal void InitializeSurface(int[] pixels , int x , int y , int width , int height)
        {
            hasAlphaChannel = true;
            parentColor = width;
            nodePosition = height;
            bitmap = pixels;
            // A null array is replaced by a fresh zeroed one. A non-null array is used as is,
            // without copying and without a length check.
            if (pixels == null)
            {
                bitmap = new int[width * height];
            }
            channelCount = 4;
            colorSpace = new PdfRgbColorSpace();
            type = PdfRenderingSurfaceType.ArgbInt;
            Bounds = new BoundingBox(x , y , x + parentColor ,
                y + nodePosition);
        }

        internal override PdfRenderingSurface SearchOutline()
        {
            return new PdfArgbIntRenderingSurface(parentColor , nodePosition)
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
            for (int i = 0; i < parentColor * nodePosition; i++)
            {
                // Pixels with zero alpha are skipped, so fully transparent areas stay transparent.
                if ((bitmap[ i ] & 0xff000000) == 0)
                    continue;

                // Keeps the alpha byte and replaces only the low 24 colour bits with those of
                // argb.
                bitmap[ i ] = (int) ( ( bitmap[ i ] & 0xff000000 ) + ( argb & 0x00ffffff ) );
            }
        }

        /// <summary>
        /// Adjusts the transparency of the surface.
        /// </summary>
        /// <param name="alpha">Alpha value between 0 - 255.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void AdjustAlpha(byte alpha)
        {
            byte a = 0;
            for (int i = 0; i < bitmap.Length; i++)
            {
                a = (byte) ( bitmap[ i ] >> 24 );
                // Scales the alpha by alpha / 256, rounding up slightly. For a = 255 and alpha =
                // 128: (255 + 32640) >> 8 = 128. An alpha of 255 leaves 255 unchanged.
                a = (byte) ( ( 255 + ( a * alpha ) ) >> 8 );
                // Colour bits are untouched, so only the coverage changes and no premultiplication
                // is applied.
                bitmap[ i ] = ( a << 24 ) + ( bitmap[ i ] & 16777215 );
            }
        }

        /// <summary>
        /// Converts BGRA pixel layout to platform specific layout and regenerates pixel colors values because of premultiplied format used by renderer.
        /// </summary>
        public override void ConvertFromBgra()
        {
            SortConnection();
        }

        internal override void SortConnection()
        {
            // Without TestStream, the conversion does nothing at all.
            if (!TestStream) return;
            for (int i = 0; i < bitmap.Length; i++)
            {
                // The cast to byte keeps the top eight bits even though int is signed.
                byte alpha = (byte) ( bitmap[ i ] >> 24 );

                if (alpha >= 255) continue;

                if (alpha == 0)
                {
                    // A transparent pixel becomes opaque white.
                    bitmap[ i ] = -1;
                }
                else
                {
                    int r = (byte) ( bitmap[ i ] >> 16 );
                    int g = (byte) ( bitmap[ i ] >> 8 );
                    int b = (byte) ( bitmap[ i ] );

                    // Same blend onto white as the byte surfaces. For alpha = 128 and a channel of
                    // 100, the result is 177.
                    int bg = ( 256 - alpha ) * 255;
                    r = (byte) ( ( ( alpha * r ) + bg ) >> 8 );
                    g = (byte) ( ( ( alpha * g ) + bg ) >> 8 );
                    b = (byte) ( ( ( alpha * b ) + bg ) >> 8 );

                    // -16777216 is 0xFF000000 as a signed int, so every blended pixel ends up
                    // opaque.
                    bitmap[ i ] = -16777216 + ( r << 16 ) + ( g << 8 ) + b;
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
            var compatibleSurface = new PdfArgbIntRenderingSurface(x , y , width , height);

            if (copyData)
            {
                // Data is copied only when the source array is at least as long as the new one.
                // Otherwise the new surface stays zeroed.
                if (bitmap.Length >= compatibleSurface.Bitmap.Length)
                {
                    for (int i = 0; i < height; i++)
                    {
                        // Offsets are counted in pixels, not bytes, because each int holds a whole
                        // pixel.
                        Array.Copy(bitmap , ( ( y - Bounds.Y1 + i ) * parentColor ) + ( x - Bounds.X1 ) ,
                            compatibleSurface.bitmap , i * width , width);
                    }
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
            // Packs the colour as 0xAARRGGBB. An alpha of 128 or more overflows into the sign bit,
            // which is expected for ARGB ints.
            int color =   ( alpha << 24 ) + ( red << 16 ) + ( green << 8 ) + blue;
            for (int i = 0; i < bitmap.Length; i++)
            {
                bitmap[ i ] = color;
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
            // There is no bounds check. x and y are indices into the array, not page coordinates
            // offset by Bounds.
            int v = bitmap[ y * parentColor + x ];
            color[ colorOffset ] = (byte) ( v >> 16 & 0xff ); //r
            color[ colorOffset + 1 ] = (byte) ( v >> 8 & 0xff ); //g
            color[ colorOffset + 2 ] = (byte) ( v & 0xff ); // b
            // The colour array receives r, g, b, a in that order, which SetPixel and SetSpan
            // expect back.
            color[ colorOffset + 3 ] = (byte) ( v >> 24 & 0xff ); //a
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
            // Reads the same r, g, b, a byte order that GetPixel writes.
            int v = ( color[ colorOffset + 3 ] << 24 ) + ( color[ colorOffset ] << 16 ) + ( color[ colorOffset + 1 ] << 8 ) + color[ colorOffset + 2 ];
            bitmap[ y * parentColor + x ] = v;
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
            for (int i = 0; i < width; i++)
            {
                // The span must hold 4 * width bytes from spanOffset onward.
                int v = bitmap[ y * parentColor + x + i ];
                span[ spanOffset ] = (byte) ( v >> 16 & 0xff ); //r
                span[ spanOffset + 1 ] = (byte) ( v >> 8 & 0xff ); //g
                span[ spanOffset + 2 ] = (byte) ( v & 0xff ); // b
                span[ spanOffset + 3 ] = (byte) ( v >> 24 & 0xff ); //a
                spanOffset += 4;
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
            int pos = 0;
            while (width-- > 0)
            {
                //Write span color values to the surface.
                SetPixel(x + pos , y , span , spanOffset + ( pos * 4 ));

                pos++;
            }
        }

        internal override void AllocateAspect(Stream stream)
        {
            // Writes in chunks of at most 8192 pixels (32768 bytes). For 10000 pixels, that is one
            // chunk of 8192 and then one of 1808.
            int bufferCount = Math.Min(8192 , bitmap.Length);
            int size = bitmap.Length;
            int start = 0;
            var buffer = new byte[4 * 8192];
            int process = 0;
            while (size > 0)
            {
                process = 0;
                for (int i = 0; i < bufferCount; i++)
                {
                    buffer[ 4 * process ] = (byte) ( bitmap[ start ] >> 16 & 0xff ); //r
                    buffer[ ( 4 * process ) + 1 ] = (byte) ( bitmap[ start ] >> 8 & 0xff ); //g
                    buffer[ ( 4 * process ) + 2 ] = (byte) ( bitmap[ start ] & 0xff ); //b
                    buffer[ ( 4 * process ) + 3 ] = (byte) ( bitmap[ start ] >> 24 & 0xff ); //a
                    start++;
                    process++;
                }
                // Only the bytes filled in this chunk are written, so a short final chunk leaves
                // no stale bytes in the output.
                stream.Write(buffer , 0 , process * 4);
                size -= bufferCount;
                bufferCount = Math.Min(8192 , size);
            }
        }

        internal override bool ShowServer(int width , int height)
        {
            // Capacity is counted in pixels, because each int holds one pixel.
            return width * height <= bitmap.Length;
        }

        internal override void CopyCondition(object data)
        {
            bitmap = (int[]) data;
        }

        /// <summary>
        /// Convert to soft mask.
        /// </summary>
        /// <param name="luminosity">if set to <c>true</c> convert to luminosity.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override IMaskRenderingSurface ConvertToSoftMask(bool luminosity)
        {
            // The mask has the same bounds as this surface, with one byte per pixel.
            var s = new PdfGray8RenderingSurface(X , Y , Width , Height);
            if (luminosity)
            {
                for (int i = 0; i < s.Bitmap.Length; i++)
                {
                    // Luminosity here is the plain average of R, G and B. For example, (30, 60,
                    // 90) gives 60.
                    s.Bitmap[ i ] = (byte) ( ( ( bitmap[ i ] >> 16 & 0xff ) + ( bitmap[ i ] >> 8 & 0xff ) + ( bitmap[ i ] & 0xff ) ) / 3 );
                }
            }
            else
            {
                for (int i = 0; i < s.Bitmap.Length; i++)
                {
                    // An alpha mask takes the top byte of each pixel.
                    s.Bitmap[ i ] = (byte) ( bitmap[ i ] >> 24 & 0xff );
                }
            }

            return s;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ReadProcessedImageLine(int y , byte[] buffer , int offset , int count)
        {
            // The row is treated as 4 * Width bytes of the int array's in-memory layout, so the
            // byte order follows the platform's endianness.
            int pixelsWidth = Bounds.Width * 4;
            Buffer.BlockCopy(Bitmap , y * pixelsWidth , buffer , offset , pixelsWidth);
            byte temp;
            for (int i = offset; i < pixelsWidth + offset; i += 4)
            {
                // Swaps bytes 0 and 2 of each pixel and leaves bytes 1 and 3 in place.
                temp = buffer[ i + 2 ];
                buffer[ i + 2 ] = buffer[ i ];
                buffer[ i ] = temp;
            }
        }
    }
}
