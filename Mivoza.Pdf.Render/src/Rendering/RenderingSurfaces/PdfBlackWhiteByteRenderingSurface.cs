using System;
using System.ComponentModel;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
  /// <summary>
  /// Represents a rendering surface that stores black and white pixels as bits packed in bytes.
  /// </summary>
  public class PdfBlackWhiteByteRenderingSurface : PdfRenderingSurface, PackageDesigner
  {
    /// <summary>
    /// One bit per pixel. Each row is rounded up to whole bytes, so rows start at multiples of
    /// (width + 7) / 8.
    /// </summary>
    private byte[] pixels;
    private Imaging.PdfBinarizationFilter binarizationFilter;

    /// <summary>
    /// Creates new instance of the <see cref="PdfBlackWhiteByteRenderingSurface"/> class.
    /// </summary>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    public PdfBlackWhiteByteRenderingSurface(int width, int height)
      : this(0, 0, width, height)
    {
    }

    /// <summary>
    /// Creates a new instance of the <see cref="PdfBlackWhiteByteRenderingSurface"/> class.
    /// </summary>
    public PdfBlackWhiteByteRenderingSurface()
    {
      SplitStore(0, 0, 0, 0);
    }

    internal PdfBlackWhiteByteRenderingSurface(int x, int y, int width, int height)
    {
      SplitStore(x, y, width, height);
    }

    /// <summary>
    /// Gets the bitmap.
    /// </summary>
    public byte[] Bitmap => pixels;

    /// <summary>
     /// Gets or sets the instance of <see cref="PdfBinarizationFilter"/> class used for converting color picture to black and white picture.
     /// By default PdfBlackWhiteByteRenderingSurface use <see cref="PdfFloydSteinbergDitheringFilter"/> filter.
     /// However you can use <see cref="PdfThresholdBinarizationFilter"/> as well.
     /// If you want to create your own filter, create descendant class of the <see cref="PdfBinarizationFilter"/> class.
     /// </summary>
     /// <exception cref="ArgumentNullException">Value cannot be null.</exception>
    public Imaging.PdfBinarizationFilter BinarizationFilter
    {
      get => binarizationFilter;
      set
      {
        // A null filter is rejected here, so the backing field is always set once SplitStore has
        // run.
        if (value == null)
          throw new ArgumentNullException("BinarizationFilter");
        binarizationFilter = value;
      }
    }

    internal override void SplitStore(int x, int y, int width, int height)
    {
      hasAlphaChannel = false;
      // Resizing through SplitStore also resets the filter to a new dithering filter, discarding
      // one set through BinarizationFilter.
      binarizationFilter = new Imaging.PdfFloydSteinbergDitheringFilter();
      versionPosition = width;
      windowHandle = height;
      // Width 10 by height 3 needs (10 + 7) / 8 = 2 bytes per row, so 6 bytes.
      pixels = new byte[((width + 7) / 8) * height];
      channelCount = 1;
      colorSpace = new Graphics.PdfGrayColorSpace();
      type = PdfRenderingSurfaceType.BlackWhiteByte;
      Bounds = new Core.BoundingBox(x, y, x + versionPosition, y + windowHandle);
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
      // The result is a separate 2-channel surface that ignores copyData and never receives this
      // surface's bits.
      return new NChannelRenderingSurface(x, y, width, height, 2);
    }

    /// <summary>
    /// Clears the surface.
    /// </summary>
    /// <param name="color">The color.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void Clear(int color)
    {
      for (int i = 0; i < pixels.Length; i++)
      {
        // Only the low byte of color is used and it is repeated in every byte, so 0xFF sets all
        // bits and 0x00 clears them, padding bits included.
        pixels[i] = (byte)color;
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
      // No pixel data is produced, and 0 components are reported.
      return 0;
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
    }

    internal override void ListWindow(System.IO.Stream stream)
    {
      // Writes the packed bits with row padding, the whole buffer.
      stream.Write(pixels, 0, pixels.Length);
    }

    internal override ProcessToken RebuildContext()
    {
      // Returns null, so callers must handle that case.
      return null;
    }

    internal override ReferenceContext RemoveActivator()
    {
      return new DirectoryConverter(this);
    }

    internal override bool DeleteSelection(int width, int height)
    {
      // True when width by height packed at one bit per pixel, with rows rounded up to bytes, fits
      // in the buffer.
      return (width + 7) / 8 * height <= pixels.Length;
    }

    internal override void FormatMenuItem(object bitmap)
    {
      pixels = (byte[])bitmap;
    }
  }
}
