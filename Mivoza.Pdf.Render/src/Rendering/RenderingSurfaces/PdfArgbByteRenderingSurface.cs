using System;
using System.ComponentModel;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
  /// <summary>
  /// Represents a rendering surface that stores the pixels as bytes in ARGB order.
  /// </summary>
  public class PdfArgbByteRenderingSurface : PdfRenderingSurface, PackageDesigner
  {
    /// <summary>
    /// Four bytes per pixel, rows packed with no padding: the pixel at (x, y) starts at byte 4 * (y
    /// * width + x), stored as A, R, G, B.
    /// </summary>
    private byte[] pixels;

    /// <summary>
    /// Creates a new instance of the <see cref="PdfArgbByteRenderingSurface"/> class.
    /// </summary>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    public PdfArgbByteRenderingSurface(int width, int height)
      : this(0, 0, width, height)
    {
    }

    /// <summary>
    /// Creates a new instance of the <see cref="PdfArgbByteRenderingSurface"/> class.
    /// </summary>
    public PdfArgbByteRenderingSurface()
    {
      SplitStore(0, 0, 0, 0);
    }

    internal PdfArgbByteRenderingSurface(int x, int y, int width, int height)
    {
      SplitStore(x, y, width, height);
    }

    /// <summary>
    /// Gets the bitmap.
    /// </summary>
    public byte[] Bitmap => pixels;

    /// <summary>
    /// Sets every size-dependent field, so each constructor reaches a complete state only through
    /// this call. A 0 by 0 surface gets an empty buffer, and Clear and ListWindow then do nothing.
    /// </summary>
    internal override void SplitStore(int x, int y, int width, int height)
    {
      hasAlphaChannel = true;
      versionPosition = width;
      windowHandle = height;
      // Width 100 by height 50 gives 100 * 50 * 4 = 20000 bytes.
      pixels = new byte[width * height * 4];
      channelCount = 4;
      colorSpace = new Graphics.PdfRgbColorSpace();
      type = PdfRenderingSurfaceType.ArgbByte;
      // Bounds place the surface in parent coordinates, so (x, y) is the top-left corner and the
      // far corner is exclusive.
      Bounds = new Core.BoundingBox(x, y, x + versionPosition, y + windowHandle);
    }

    internal override PdfRenderingSurface OpenEmulator()
    {
      // The new surface shares this pixel array, so writes through either one show in both. Width
      // and height stay 0 unless set elsewhere.
      PdfArgbByteRenderingSurface argbByteRenderingSurface = new PdfArgbByteRenderingSurface(0, 0)
      {
        pixels = pixels
      };
      return argbByteRenderingSurface;
    }

    /// <summary>
    /// Creates a compatible surface.
    /// </summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    /// <param name="copyData">Indicates whether to copy data to the new instance.</param>
    /// <returns>Instance of <see cref="PdfRenderingSurface"/> class.</returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
    {
      PdfArgbByteRenderingSurface renderingSurface = new PdfArgbByteRenderingSurface(x, y, width, height);
      if (copyData)
      {
        for (int i = 0; i < height; i++)
        {
          // Source rows are indexed relative to this surface's Bounds origin. The requested region
          // must lie inside this surface or Array.Copy throws. Example: Bounds at (10, 10), width
          // 100, copying from x = 12, y = 15 starts row 0 at byte ((5 * 100) + 2) * 4 = 2008.
          Array.Copy(pixels, ((y - Bounds.Y1 + i) * versionPosition + (x - Bounds.X1)) * 4, renderingSurface.pixels, i * width * 4, width * 4);
        }
      }
      return renderingSurface;
    }

    /// <summary>
    /// Clears the surface.
    /// </summary>
    /// <param name="color">The color.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void Clear(int color)
    {
      // color is packed as 0xAARRGGBB, so 0xFF102030 writes the bytes FF 10 20 30 to every pixel.
      byte a = (byte)((color >> 24) & 0xFF);
      byte r = (byte)((color >> 16) & 0xFF);
      byte g = (byte)((color >> 8) & 0xFF);
      byte b = (byte)(color & 0xFF);
      for (int i = 0; i < pixels.Length; i += 4)
      {
        pixels[i] = a;
        pixels[i + 1] = r;
        pixels[i + 2] = g;
        pixels[i + 3] = b;
      }
    }

    /// <summary>
    /// Get a pixel.
    /// </summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    /// <param name="color">The array of color components.</param>
    /// <param name="colorOffset">The offset value.</param>
    /// <returns>The number of color components.</returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override int GetPixel(int x, int y, byte[] color, int colorOffset)
    {
      // Callers exchange pixels as R, G, B, A. Storage puts alpha first, so each read rotates it
      // to the end. x and y are local to this surface, not to Bounds.
      var offset = 4 * (y * versionPosition + x);
      color[colorOffset] = pixels[offset + 1];
      color[colorOffset + 1] = pixels[offset + 2];
      color[colorOffset + 2] = pixels[offset + 3];
      color[colorOffset + 3] = pixels[offset];

      return channelCount;
    }

    /// <summary>
    /// Sets a pixel.
    /// </summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    /// <param name="color">The array of color components.</param>
    /// <param name="colorOffset">The offset value.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void SetPixel(int x, int y, byte[] color, int colorOffset)
    {
      // The inverse of GetPixel: caller alpha at colorOffset + 3 goes to stored byte 0.
      var offset = 4 * (y * versionPosition + x);
      pixels[offset] = color[colorOffset + 3];
      pixels[offset + 1] = color[colorOffset];
      pixels[offset + 2] = color[colorOffset + 1];
      pixels[offset + 3] = color[colorOffset + 2];
    }

    /// <summary>
    /// Get a line.
    /// </summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    /// <param name="width">The width.</param>
    /// <param name="span">The array of color components.</param>
    /// <param name="spanOffset">The offset value.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
    {
      // Reads width consecutive pixels without checking the row end, so x + width must not pass
      // the surface width.
      int offset = 4 * (y * versionPosition + x);
      for (int i = 0; i < width; i++)
      {
        span[spanOffset] = pixels[offset + 1];
        span[spanOffset + 1] = pixels[offset + 2];
        span[spanOffset + 2] = pixels[offset + 3];
        span[spanOffset + 3] = pixels[offset];

        spanOffset += 4;
        offset += 4;
      }
    }

    /// <summary>
    /// Sets a line.
    /// </summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    /// <param name="width">The width.</param>
    /// <param name="span">The array of color components.</param>
    /// <param name="spanOffset">The offset value.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
    {
      int offset = 4 * (y * versionPosition + x);
      // A width of zero or less writes nothing.
      while (width-- > 0)
      {
        pixels[offset] = span[spanOffset + 3];
        pixels[offset + 1] = span[spanOffset];
        pixels[offset + 2] = span[spanOffset + 1];
        pixels[offset + 3] = span[spanOffset + 2];
        spanOffset += 4;
        offset += 4;
      }
    }

    /// <summary>
    /// Output is R, G, B, A per pixel, row by row, one row buffer reused for all rows. It is not
    /// the stored A, R, G, B layout.
    /// </summary>
    internal override void ListWindow(System.IO.Stream stream)
    {
      int offset = 0;
      byte[] row = new byte[4 * versionPosition];
      for (int i = 0; i < windowHandle; i++)
      {
        offset = 4 * i * versionPosition;
        for (int j = 0; j < versionPosition; j++)
        {
          row[4 * j] = pixels[offset + 1];
          row[4 * j + 1] = pixels[offset + 2];
          row[4 * j + 2] = pixels[offset + 3];
          row[4 * j + 3] = pixels[offset];

          offset += 4;
        }
        stream.Write(row, 0, row.Length);
      }
    }

    internal override ProcessToken RebuildContext()
    {
      return new ConfigAttribute(this);
    }

    internal override ReferenceContext RemoveActivator()
    {
      return new ConfigAttribute(this);
    }

    internal override bool DeleteSelection(int width, int height)
    {
      // True when a width by height image fits in the current buffer at 4 bytes per pixel, which
      // allows a larger buffer.
      return width * height * 4 <= pixels.Length;
    }

    internal override void FormatMenuItem(object bitmap)
    {
      // Replaces the storage without changing width, height or Bounds, so the new array must match
      // the layout and size they describe.
      pixels = (byte[])bitmap;
    }
  }
}
