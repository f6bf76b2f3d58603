using System;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Imaging.Tiff;
using Mivoza.Pdf.Render.NetStandard;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    /// <summary>
    /// Base class of the pixel surfaces the renderer draws into. parentColor and nodePosition hold
    /// the pixel width and height; Bounds places the surface on the page image. The span renderer in
    /// categoryDisposed writes drawing operations into the pixel storage of the subclass.
    /// </summary>
    public abstract class PdfRenderingSurface : IImageDataProvider
    {
        internal int parentColor;
        internal int nodePosition;

        /// <exclude/>
        protected int channelCount;

        /// <exclude/>
        protected PdfColorSpace colorSpace;

        /// <exclude/>
        protected bool hasAlphaChannel;

        /// <exclude/>
        protected PdfRenderingSurfaceType type;

        internal SpanRenderer categoryDisposed;

        /// <summary>
        /// The surface a wrapper surface draws into; null for a surface that holds its own pixels.
        /// </summary>
        internal PdfRenderingSurface baseSurface;

        private BoundingBox bounds = new BoundingBox();

        /// <summary>
        /// Set when the pixels were written by a platform back end in premultiplied BGRA, so that
        /// ConvertFromBgra has work to do.
        /// </summary>
        internal virtual bool TestStream { get; set; }

        /// <exclude/>
        protected PdfRenderingSurface()
        {
        }

        /// <summary>
        /// Gets or sets the position of the surface on the page image.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BoundingBox Bounds
        {
            get { return bounds; }
            set { bounds = value; }
        }

        public int X
        {
            get { return bounds.X1; }
        }

        public int Y
        {
            get { return bounds.Y1; }
        }

        public int Width
        {
            get { return parentColor; }
        }

        public int Height
        {
            get { return nodePosition; }
        }

        public PdfColorSpace ColorSpace
        {
            get { return colorSpace; }
        }

        public PdfRenderingSurfaceType Type
        {
            get { return type; }
        }

        public bool HasAlphaChannel
        {
            get { return hasAlphaChannel; }
        }

        /// <summary>
        /// Number of bytes one pixel takes in GetPixel/GetSpan buffers.
        /// </summary>
        internal int SearchServer
        {
            get { return channelCount; }
        }

        internal int SortPciture
        {
            get { return channelCount; }
        }

        /// <summary>
        /// The surface drawing goes to; a wrapper surface returns the surface it wraps.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual PdfRenderingSurface BaseSurface
        {
            get { return baseSurface ?? this; }
        }

        /// <summary>
        /// Byte length of the image ReadProcessedImageLine delivers, row by row.
        /// </summary>
        internal virtual long UnregisterToolbar
        {
            get { return (long)Bounds.Width * Bounds.Height * channelCount; }
        }

        /// <summary>
        /// Sets the pixel size of the surface, reallocating its storage at the origin.
        /// </summary>
        public void SetSize(int width, int height)
        {
            DisconnectServer(0, 0, width, height);
        }

        /// <summary>
        /// Moves the surface on the page image, keeping its size.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetLocation(int x, int y)
        {
            Bounds = new BoundingBox(x, y, x + parentColor, y + nodePosition);
        }

        /// <summary>
        /// Hands the span renderer of this surface, set to draw with the given ARGB colour.
        /// </summary>
        internal SpanRenderer DisableForm(int argb)
        {
            categoryDisposed.SetColor(argb);
            return categoryDisposed;
        }

        /// <summary>
        /// Allocates storage for a width x height surface placed at x, y.
        /// </summary>
        internal virtual void DisconnectServer(int x, int y, int width, int height)
        {
            parentColor = width;
            nodePosition = height;
            Bounds = new BoundingBox(x, y, x + width, y + height);
        }

        /// <summary>
        /// Whether the storage can hold a width x height image.
        /// </summary>
        internal virtual bool ShowServer(int width, int height)
        {
            return width <= parentColor && height <= nodePosition;
        }

        /// <summary>
        /// Replaces the pixel storage with the given array.
        /// </summary>
        internal virtual void CopyCondition(object data)
        {
        }

        /// <summary>
        /// Called once drawing has finished, so the surface can bring its pixels to the output format.
        /// </summary>
        internal virtual void ChangePlugin()
        {
        }

        /// <summary>
        /// A copy sharing the pixel storage of this surface.
        /// </summary>
        internal virtual PdfRenderingSurface SearchOutline()
        {
            return (PdfRenderingSurface)MemberwiseClone();
        }

        /// <summary>
        /// Writes the raw pixels, row after row.
        /// </summary>
        internal virtual void AllocateAspect(Stream stream)
        {
            byte[] row = new byte[parentColor * channelCount];
            for (int y = 0; y < nodePosition; y++)
            {
                ReadProcessedImageLine(y, row, 0, row.Length);
                stream.Write(row, 0, row.Length);
            }
        }

        /// <summary>
        /// Creates the surface a transparency group is drawn into.
        /// </summary>
        internal virtual PdfRenderingSurface DeployClient(int left, int top, int right, int bottom)
        {
            return new PdfArgbIntRenderingSurface(left, top, right, bottom);
        }

        /// <summary>
        /// Creates the mask surface a soft mask is drawn into.
        /// </summary>
        internal virtual IMaskRenderingSurface CloseActivator(int left, int top, int right, int bottom)
        {
            return new PdfGray8RenderingSurface(left, top, right, bottom);
        }

        /// <summary>
        /// Storage layout: 0 for one array, 1 for one array per row (strip surfaces).
        /// </summary>
        internal virtual int FormatDrive()
        {
            return 0;
        }

        /// <summary>
        /// Byte count of the raw pixels SplitSelection writes.
        /// </summary>
        internal virtual int SelectAssembly()
        {
            return (int)UnregisterToolbar;
        }

        /// <summary>
        /// Writes the raw pixels as TIFF strips.
        /// </summary>
        internal virtual void SplitSelection(Stream stream, int[] offsets, int[] lengths)
        {
            AllocateAspect(stream);
        }

        /// <summary>
        /// Writes the pixels as compressed TIFF strips.
        /// </summary>
        internal virtual void UnregisterPartition(Stream stream, TiffCompression compression, int[] offsets, int[] lengths)
        {
            SplitSelection(stream, offsets, lengths);
        }

        /// <summary>
        /// Readable stream over the packed bits of a black-and-white surface.
        /// </summary>
        internal virtual MenuTree DeployMenuItem()
        {
            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfRenderingSurface ShallowClone()
        {
            return SearchOutline();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
        {
            PdfRenderingSurface surface = DeployClient(x, y, width, height);
            if (copyData)
            {
                byte[] span = new byte[width * Math.Max(channelCount, 4)];
                for (int i = 0; i < height; i++)
                {
                    GetSpan(x - Bounds.X1, y - Bounds.Y1 + i, width, span, 0);
                    surface.SetSpan(0, i, width, span, 0);
                }
            }
            return surface;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height)
        {
            return CreateCompatibleSurface(x, y, width, height, false);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void Clear(byte red, byte green, byte blue, byte alpha)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void Clear(int color)
        {
            Clear((byte)(color >> 16), (byte)(color >> 8), (byte)color, (byte)(color >> 24));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual int GetPixel(int x, int y, byte[] color, int colorOffset)
        {
            return 0;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void SetPixel(int x, int y, byte[] color, int colorOffset)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
        {
            for (int i = 0; i < width; i++)
            {
                GetPixel(x + i, y, span, spanOffset + i * channelCount);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
        {
            for (int i = 0; i < width; i++)
            {
                SetPixel(x + i, y, span, spanOffset + i * channelCount);
            }
        }

        /// <summary>
        /// Pixel n counted row by row from the top left.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int GetNthPixel(int n, byte[] color, int colorOffset)
        {
            return GetPixel(n % parentColor, n / parentColor, color, colorOffset);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetNthPixel(int n, byte[] color, int colorOffset)
        {
            SetPixel(n % parentColor, n / parentColor, color, colorOffset);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetNthPixels(int n, int count, byte[] colors, int colorOffset)
        {
            for (int i = 0; i < count; i++)
            {
                GetNthPixel(n + i, colors, colorOffset + i * channelCount);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetNthPixels(int n, int count, byte[] colors, int colorOffset)
        {
            for (int i = 0; i < count; i++)
            {
                SetNthPixel(n + i, colors, colorOffset + i * channelCount);
            }
        }

        /// <summary>
        /// Copies row y of the image in the encoder's layout into buffer from offset on.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
        {
            GetSpan(0, y, parentColor, buffer, offset);
        }

        /// <summary>
        /// Adjusts the transparency of the surface.
        /// </summary>
        /// <param name="alpha">Alpha value between 0 - 255.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void AdjustAlpha(byte alpha)
        {
        }

        /// <summary>
        /// Sets the specified color value for all non-transparent pixels.
        /// </summary>
        /// <param name="argb">The color value.</param>
        public virtual void SetColorForOpaquePixels(int argb)
        {
        }

        /// <summary>
        /// Sets the specified color value, in the native pixel format, for all non-transparent pixels.
        /// </summary>
        /// <param name="argb">The color value.</param>
        public virtual void SetColorForOpaquePixelsInNativeFormat(int argb)
        {
            SetColorForOpaquePixels(argb);
        }

        /// <summary>
        /// Converts BGRA pixel layout to platform specific layout.
        /// </summary>
        public virtual void ConvertFromBgra()
        {
        }

        /// <summary>
        /// Convert to soft mask.
        /// </summary>
        /// <param name="luminosity">if set to <c>true</c> convert to luminosity.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual IMaskRenderingSurface ConvertToSoftMask(bool luminosity)
        {
            PdfGray8RenderingSurface mask = new PdfGray8RenderingSurface(X, Y, Width, Height);
            byte[] pixel = new byte[Math.Max(channelCount, 4)];
            for (int y = 0; y < nodePosition; y++)
            {
                for (int x = 0; x < parentColor; x++)
                {
                    GetPixel(x, y, pixel, 0);
                    mask.Bitmap[y * parentColor + x] = luminosity ? (byte)((pixel[0] + pixel[1] + pixel[2]) / 3) : pixel[channelCount - 1];
                }
            }
            return mask;
        }
    }
}
