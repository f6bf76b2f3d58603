using System;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core.PixelProviders;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Maps device pixels back to image pixels through the inverse of the image matrix; image y
    /// runs upwards, so row 0 of the data is at the top of the unit square.
    /// </summary>
    internal class ImageInterpolator
    {
        private PdfMatrix inverse;

        internal ImageInterpolator(PdfMatrix inverse)
        {
            this.inverse = inverse;
        }

        internal void Map(double x, double y, out double column, out double row, int height)
        {
            PdfPoint p = inverse.TransformPoint(x, y);
            column = p.X;
            row = height - p.Y;
        }
    }

    /// <summary>
    /// Reconstruction filter of a filtered image source; one BilinearFilterKernel kernel.
    /// </summary>
    internal class ImageFilter
    {
        internal BilinearFilterKernel Filter;
        internal bool Normalize;

        internal void Set(BilinearFilterKernel filter, bool normalize)
        {
            Filter = filter;
            Normalize = normalize;
        }
    }

    /// <summary>
    /// Bilinear (tent) kernel of radius 1.
    /// </summary>
    internal class BilinearFilterKernel
    {
        internal double Weight(double distance)
        {
            distance = Math.Abs(distance);
            return distance < 1 ? 1 - distance : 0;
        }
    }

    /// <summary>
    /// Image source of the image rasterizer: gives the ARGB colour of device pixels of a span. The
    /// source samples its image through the ImageInterpolator in Interpolator, with the ImageFilter
    /// filter when it has one (downscaled or interpolated images), else the nearest pixel. Colours
    /// come from the pixel provider of the image, from a palette (decode: RGBA per index), or from
    /// 32-bit RGBA data; alpha is scaled by the constant alpha and, when a mask source is set, by
    /// the mask. A source made a mask (MakeMask) gives the gray value as alpha.
    /// </summary>
    internal abstract class ImageSpanSource
    {
        protected PdfVisualImage image;
        protected byte alpha;
        private ImageFilter filter;
        private byte[] palette;
        private bool rgba;
        private ImageSpanSource maskSource;
        private bool isMask;
        private PixelProvider provider;
        private byte[] data;
        private byte[] sample = new byte[8];
        private byte[] pixel = new byte[4];

        internal ImageInterpolator Interpolator;

        protected ImageSpanSource(PdfVisualImage image, ImageInterpolator interpolator, ImageFilter editor, byte[] palette, bool rgba, byte alpha, ImageSpanSource maskSource)
        {
            this.image = image;
            this.Interpolator = interpolator;
            this.filter = editor;
            this.palette = palette;
            this.rgba = rgba;
            this.alpha = alpha;
            this.maskSource = maskSource;
            if (palette == null && !rgba)
            {
                provider = PixelProvider.QuoteResource(image, false);
            }
            else
            {
                data = (image.ImageStream as PdfImageStream).Strips[0];
            }
        }

        internal PdfVisualImage Image
        {
            get { return image; }
        }

        /// <summary>
        /// Makes this source a mask: its gray value becomes the alpha of the pixels.
        /// </summary>
        internal void MakeMask()
        {
            isMask = true;
        }

        /// <summary>
        /// Colours of count device pixels from x, y into colors[0..count).
        /// </summary>
        internal void Generate(int x, int y, int count, int[] colors)
        {
            for (int i = 0; i < count; i++)
            {
                colors[i] = ColorAt(x + i + 0.5, y + 0.5);
            }
        }

        private int ColorAt(double x, double y)
        {
            double column;
            double row;
            Interpolator.Map(x, y, out column, out row, image.Height);
            int color;
            if (filter == null)
            {
                color = Pixel((int)Math.Floor(column), (int)Math.Floor(row));
            }
            else
            {
                // Weighted sum of the four pixels around the sample point.
                int c0 = (int)Math.Floor(column - 0.5);
                int r0 = (int)Math.Floor(row - 0.5);
                double a = 0, r = 0, g = 0, b = 0, total = 0;
                for (int j = 0; j < 2; j++)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        double w = filter.Filter.Weight(column - 0.5 - (c0 + i)) * filter.Filter.Weight(row - 0.5 - (r0 + j));
                        int p = Pixel(Math.Min(Math.Max(c0 + i, 0), image.Width - 1), Math.Min(Math.Max(r0 + j, 0), image.Height - 1));
                        a += w * ((p >> 24) & 0xff);
                        r += w * ((p >> 16) & 0xff);
                        g += w * ((p >> 8) & 0xff);
                        b += w * (p & 0xff);
                        total += w;
                    }
                }
                if (filter.Normalize && total > 0)
                {
                    a /= total; r /= total; g /= total; b /= total;
                }
                bool inside = column >= 0 && column < image.Width && row >= 0 && row < image.Height;
                color = inside ? ((int)(a + 0.5) << 24) | ((int)(r + 0.5) << 16) | ((int)(g + 0.5) << 8) | (int)(b + 0.5) : 0;
            }
            int pa = (color >> 24) & 0xff;
            if (isMask)
            {
                pa = pa * (((color >> 16) & 0xff) + ((color >> 8) & 0xff) + (color & 0xff)) / 765;
            }
            pa = (pa * alpha + 255) >> 8;
            if (maskSource != null)
            {
                pa = (pa * ((maskSource.ColorAt(x, y) >> 24) & 0xff) + 255) >> 8;
            }
            return (pa << 24) | (color & 0xffffff);
        }

        /// <summary>
        /// ARGB of one image pixel; pixels outside the image are transparent.
        /// </summary>
        private int Pixel(int column, int row)
        {
            if (column < 0 || row < 0 || column >= image.Width || row >= image.Height)
            {
                return 0;
            }
            if (rgba)
            {
                int offset = (row * image.Width + column) * 4;
                return (data[offset + 3] << 24) | (data[offset] << 16) | (data[offset + 1] << 8) | data[offset + 2];
            }
            if (palette != null)
            {
                int bpc = image.BitsPerComponent;
                int stride = (image.Width * bpc + 7) / 8;
                int bit = column * bpc;
                int index = (data[row * stride + (bit >> 3)] >> (8 - bpc - (bit & 7))) & ((1 << bpc) - 1);
                if (index * 4 + 3 >= palette.Length)
                {
                    return 0;
                }
                return (palette[index * 4 + 3] << 24) | (palette[index * 4] << 16) | (palette[index * 4 + 1] << 8) | palette[index * 4 + 2];
            }
            provider.UpdateAspect(column, row, sample, 0);
            int components = image.ColorSpace != null ? image.ColorSpace.ColorComponentCount : 1;
            switch (components)
            {
                case 3:
                    pixel[0] = sample[0]; pixel[1] = sample[1]; pixel[2] = sample[2];
                    break;
                case 4:
                    // Naive CMYK to RGB.
                    pixel[0] = (byte)(255 - Math.Min(255, sample[0] + sample[3]));
                    pixel[1] = (byte)(255 - Math.Min(255, sample[1] + sample[3]));
                    pixel[2] = (byte)(255 - Math.Min(255, sample[2] + sample[3]));
                    break;
                default:
                    pixel[0] = pixel[1] = pixel[2] = sample[0];
                    break;
            }
            return (sample[components] << 24) | (pixel[0] << 16) | (pixel[1] << 8) | pixel[2];
        }
    }

    /// <summary>Colour image, filtered.</summary>
    internal class FilteredColorImageSource : ImageSpanSource
    {
        internal FilteredColorImageSource(PdfVisualImage image, ImageInterpolator interpolator, byte alpha)
            : base(image, interpolator, FilterOf(), null, false, alpha, null)
        {
        }

        internal static ImageFilter FilterOf()
        {
            ImageFilter editor = new ImageFilter();
            editor.Set(new BilinearFilterKernel(), true);
            return editor;
        }
    }

    /// <summary>Colour image, nearest pixel.</summary>
    internal class NearestColorImageSource : ImageSpanSource
    {
        internal NearestColorImageSource(PdfVisualImage image, ImageInterpolator interpolator, byte alpha)
            : base(image, interpolator, null, null, false, alpha, null)
        {
        }
    }

    /// <summary>Image with a palette of 1, 2 or 4 bits per index, filtered.</summary>
    internal class FilteredPaletteImageSource : ImageSpanSource
    {
        internal FilteredPaletteImageSource(PdfVisualImage image, ImageInterpolator interpolator, ImageFilter editor, byte[] decode, byte alpha)
            : base(image, interpolator, editor, decode, false, alpha, null)
        {
        }
    }

    /// <summary>Image with a palette, nearest pixel.</summary>
    internal class NearestPaletteImageSource : ImageSpanSource
    {
        internal NearestPaletteImageSource(PdfVisualImage image, ImageInterpolator interpolator, byte[] decode, byte alpha)
            : base(image, interpolator, null, decode, false, alpha, null)
        {
        }
    }

    /// <summary>8-bit image (palette or gray), filtered.</summary>
    internal class Filtered8BitImageSource : ImageSpanSource
    {
        internal Filtered8BitImageSource(PdfVisualImage image, ImageInterpolator interpolator, ImageFilter editor, byte alpha)
            : base(image, interpolator, editor, image.Palette, false, alpha, null)
        {
        }
    }

    /// <summary>8-bit image (palette or gray), nearest pixel.</summary>
    internal class Nearest8BitImageSource : ImageSpanSource
    {
        internal Nearest8BitImageSource(PdfVisualImage image, ImageInterpolator interpolator, byte alpha)
            : base(image, interpolator, null, image.Palette, false, alpha, null)
        {
        }
    }

    /// <summary>32-bit RGBA image with an optional mask source, filtered.</summary>
    internal class FilteredRgbaImageSource : ImageSpanSource
    {
        internal FilteredRgbaImageSource(PdfVisualImage image, ImageInterpolator interpolator, byte alpha, ImageSpanSource maskSource)
            : base(image, interpolator, FilteredColorImageSource.FilterOf(), null, true, alpha, maskSource)
        {
        }
    }

    /// <summary>Bilevel image with a black and white palette, filtered.</summary>
    internal class FilteredBilevelImageSource : ImageSpanSource
    {
        internal FilteredBilevelImageSource(PdfVisualImage image, ImageInterpolator interpolator, ImageFilter editor, byte[] decode, byte alpha)
            : base(image, interpolator, editor, decode, false, alpha, null)
        {
        }
    }
}
