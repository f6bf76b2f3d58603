using System;
using System.ComponentModel;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
  /// <summary>
  /// Represents a rendering surface that stores the pixels as integers in BGRA order.
  /// </summary>
  public class PdfBgraIntRenderingSurface : PdfRenderingSurface, FunctionList
  {
    /// <summary>
    /// One int per pixel: bits 24-31 R, 16-23 G, 8-15 B, 0-7 A. An (x, y) pixel is at index y *
    /// width + x.
    /// </summary>
    private int[] pixels;

    /// <summary>
    /// Creates a new instance of the <see cref="PdfBgraIntRenderingSurface"/> class.
    /// </summary>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    public PdfBgraIntRenderingSurface(int width, int height)
      : this(0, 0, width, height)
    {
    }

    /// <summary>
    /// Creates a new instance of the <see cref="PdfBgraIntRenderingSurface"/> class.
    /// </summary>
    public PdfBgraIntRenderingSurface()
    {
      SplitStore(0, 0, 0, 0);
    }

    internal PdfBgraIntRenderingSurface(int x, int y, int width, int height)
    {
      SplitStore(x, y, width, height);
    }

    /// <summary>
    /// Adopts the given array as storage without copying. It must hold at least width * height
    /// entries.
    /// </summary>
    internal PdfBgraIntRenderingSurface(int[] bitmap, int x, int y, int width, int height)
    {
      ClearImage(bitmap, x, y, width, height);
    }

    /// <summary>
    /// Gets the bitmap.
    /// </summary>
    public int[] Bitmap => pixels;

    internal override void SplitStore(int x, int y, int width, int height)
    {
      ClearImage(null, x, y, width, height);
    }

    /// <summary>
    /// A null bitmap allocates a fresh width * height array; otherwise the caller's array becomes
    /// the storage as is.
    /// </summary>
    internal void ClearImage(int[] bitmap, int x, int y, int width, int height)
    {
      hasAlphaChannel = true;
      versionPosition = width;
      windowHandle = height;
      pixels = bitmap;
      if (bitmap == null)
      {
        pixels = new int[width * height];
      }
      channelCount = 4;
      colorSpace = new Graphics.PdfRgbColorSpace();
      type = PdfRenderingSurfaceType.BgraInt;
      Bounds = new Core.BoundingBox(x, y, x + versionPosition, y + windowHandle);
    }

    /// <summary>
    /// The clone shares this pixel array rather than copying it.
    /// </summary>
    internal override PdfRenderingSurface OpenEmulator()
    {
      PdfBgraIntRenderingSurface bgraIntRenderingSurface = new PdfBgraIntRenderingSurface(pixels, (int)Bounds.X1, (int)Bounds.Y1, versionPosition, windowHandle);
      return bgraIntRenderingSurface;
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
      PdfBgraIntRenderingSurface renderingSurface = new PdfBgraIntRenderingSurface(x, y, width, height);
      if (copyData)
      {
        for (int i = 0; i < height; i++)
        {
          // Offsets are in ints, not bytes, and are relative to the Bounds origin. The region must
          // fit inside this surface.
          Array.Copy(pixels, (y - Bounds.Y1 + i) * versionPosition + (x - Bounds.X1), renderingSurface.pixels, i * width, width);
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
      // Writes the raw int, so color must already be in the stored bit layout, not converted per
      // channel.
      for (int i = 0; i < pixels.Length; i++)
      {
        pixels[i] = color;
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
      var pixel = pixels[y * versionPosition + x];
      // Unpacks to R, G, B, A bytes. Example: 0x11223344 yields R 0x11, G 0x22, B 0x33, A 0x44.
      color[colorOffset] = (byte)((pixel >> 8) & 0xFF);
      color[colorOffset + 1] = (byte)((pixel >> 16) & 0xFF);
      color[colorOffset + 2] = (byte)((pixel >> 24) & 0xFF);
      color[colorOffset + 3] = (byte)(pixel & 0xFF);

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
      // Shifting R into the top byte can make the int negative. That only sets the sign bit, and
      // the same bits come back out in GetPixel.
      var pixel = (color[colorOffset + 2] << 24) + (color[colorOffset + 1] << 16) + (color[colorOffset] << 8) + color[colorOffset + 3];
      pixels[y * versionPosition + x] = pixel;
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
      for (int i = 0; i < width; i++)
      {
        GetPixel(x + i, y, span, spanOffset);
        spanOffset += 4;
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
      int i = 0;
      while (width-- > 0)
      {
        // Each pixel takes 4 bytes in span, so pixel i reads from spanOffset + 4 * i.
        SetPixel(x + i, y, span, spanOffset + (i * 4));
        i++;
      }
    }

    /// <summary>
    /// Converts in chunks of at most 8192 pixels into a 32768-byte buffer, exactly 4 bytes per
    /// pixel. Example: 10000 pixels write 8192 then 1808. An empty surface writes nothing.
    /// </summary>
    internal override void ListWindow(System.IO.Stream stream)
    {
      int count = Math.Min(8192, pixels.Length);
      int remaining = pixels.Length;
      int index = 0;
      int written = 0;
      byte[] buffer = new byte[32768];
      while (remaining > 0)
      {
        written = 0;
        for (int i = 0; i < count; i++)
        {
          buffer[4 * written] = (byte)((pixels[index] >> 8) & 0xFF);
          buffer[4 * written + 1] = (byte)((pixels[index] >> 16) & 0xFF);
          buffer[4 * written + 2] = (byte)((pixels[index] >> 24) & 0xFF);
          buffer[4 * written + 3] = (byte)(pixels[index] & 0xFF);
          index++;
          written++;
        }
        stream.Write(buffer, 0, written * 4);
        remaining -= count;
        count = Math.Min(8192, remaining);
      }
    }

    internal override ProcessToken RebuildContext()
    {
      return new Directory(this);
    }

    internal override ReferenceContext RemoveActivator()
    {
      return new Directory(this);
    }

    internal override bool DeleteSelection(int width, int height)
    {
      // The size check counts ints, one per pixel.
      return width * height <= pixels.Length;
    }

    internal override void FormatMenuItem(object bitmap)
    {
      // Replaces the storage without touching the dimensions, so the array length must match them.
      pixels = (int[])bitmap;
    }
  }
}
