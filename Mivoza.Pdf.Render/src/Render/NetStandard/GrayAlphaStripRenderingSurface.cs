/*
 * Stores a strip bitmap with two bytes per pixel: a gray value at offset j and an alpha byte at j
 * + 1, with each row in its own array of Bitmap. Colour inputs become gray by averaging red, green
 * and blue with integer division. Clear sets the alpha byte, SetColorForOpaquePixels tests it and
 * AdjustAlpha scales it.
 */
using System;
using System.ComponentModel;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard;

internal class GrayAlphaStripRenderingSurface : PdfStripRenderingSurface<byte>
{
    internal GrayAlphaStripRenderingSurface(int width, int height)
        : this(0, 0, width, height)
    {
    
    }

    internal GrayAlphaStripRenderingSurface()
        : this(0, 0, 0, 0)
    {
    
    }

    internal GrayAlphaStripRenderingSurface(int x, int y, int width, int height)
        : this((byte[][])null, x, y, width, height)
    {
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal GrayAlphaStripRenderingSurface(byte[][] bitmap, int x, int y, int width, int height)
        : base(bitmap, x, y, width, height)
    {
        // pixelSize is set to 2 before DisconnectServer runs, and the loops below step through
        // each row by this size or by a literal 2.
        type = PdfRenderingSurfaceType.Gray8;
        pixelSize = 2;
        if (bitmap == null)
        {
            DisconnectServer(x, y, width, height);
        }
        hasAlphaChannel = true;
        channelCount = 1;
        categoryDisposed = new GrayAlphaStripSpanRenderer(this);
    }

    internal override void DisconnectServer(int x, int y, int width, int height)
    {
        base.DisconnectServer(x, y, width, height);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void Clear(byte r, byte g, byte b, byte a)
    {
        // Integer division truncates, so r = 10, g = 20, b = 31 gives 61 / 3 = 20.
        byte value = (byte)((r + g + b) / 3);
        byte[][] array = Bitmap;
        foreach (byte[] array2 in array)
        {
            for (int j = 0; j < array2.Length; j += pixelSize)
            {
                array2[j] = value;
                array2[j + 1] = a;
            }
        }
    }

    public override void SetColorForOpaquePixels(int argb)
    {
        // Bits 24 to 31 of argb are not read. For 0x3060C0 the channels are 48, 96 and 192, which
        // average to 112.
        byte b = (byte)((argb >> 16) & 0xFF);
        byte b2 = (byte)((argb >> 8) & 0xFF);
        byte b3 = (byte)(argb & 0xFF);
        byte value = (byte)((b + b2 + b3) / 3);
        byte[][] array = Bitmap;
        foreach (byte[] array2 in array)
        {
            for (int j = 0; j < array2.Length; j += pixelSize)
            {
                // Only pixels with a nonzero alpha byte take the new gray, and their alpha stays
                // as it was.
                if (array2[j + 1] != 0)
                {
                    array2[j] = value;
                }
            }
        }
    }

    internal override void ChangePlugin()
    {
    }

    internal override bool ShowServer(int width, int height)
    {
        byte[][] array = Bitmap;
        if (array.Length < height)
        {
            return false;
        }
        // Only row 0 is measured against width * pixelSize; later rows are not checked.
        if (array[0].Length < width * pixelSize)
        {
            return false;
        }
        return true; 
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
    {
        GrayAlphaStripRenderingSurface pdfRavenStripRenderingSurface = new GrayAlphaStripRenderingSurface(x, y,
            width, height);        
        if (copyData)
        {
            byte[][] b = Bitmap;
            byte[][] n = pdfRavenStripRenderingSurface.Bitmap;
            for (int i = 0; i < height; i++)
            {
                    // Source indices are taken relative to this surface's Bounds. With Bounds.X1 =
                    // 100, Bounds.Y1 = 50, x = 110 and y = 60, copying starts at row 10, byte 20.
                    // It takes width * 2 bytes per row into the new surface from index 0.
                    Array.Copy(b[y - Bounds.Y1 + i], (x - Bounds.X1)*2, n[i], 0, width * 2);                
            }
        }
        return pdfRavenStripRenderingSurface;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void AdjustAlpha(byte alpha)
    {
        byte[][] array = Bitmap;
        foreach (byte[] array2 in array)
        {
            for (int j = 0; j < array2.Length; j += 2)
            {
                // Approximates a * alpha / 255 with a shift. For a = 255 and alpha = 128, (255 +
                // 32640) >> 8 = 128; for a = 255 and alpha = 255, 65280 >> 8 = 255.
                array2[j + 1] = (byte)((255 + (array2[j + 1] * alpha)) >> 8);
            }
        }
    }
}
