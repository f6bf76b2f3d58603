/*
 * Defines the base for objects that turn a PdfVisualImage's decoded sample stream into bytes in a
 * caller's row buffer, and picks the subclass that fits an image's color space. QuoteResource is
 * called first. Callers then fill runs of pixels with CopyStream, or single pixels with
 * SplitControl, which goes through UpdateAspect. The bytes written per pixel depend on the
 * subclass and on isMask, which CopyAction exposes.
 */
using System;
using System.ComponentModel;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.Core.PixelProviders
{
    /// <summary>
    /// Computes colors from data stored in PdfVisualImage.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class PixelProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PixelProvider"/> class.
        /// </summary>
        /// <param name="image">The PdfVisualImage whose color it calculates.</param>
        protected PixelProvider(PdfVisualImage image)
        {
            this.image = image;
            // The base starts every provider unmasked; the subclasses or QuoteResource set the
            // mask flag afterwards.
            isMask = false;
        }

        /// <summary>
        /// Reports the mask flag; GrayPixelProvider uses it to write one byte per pixel instead of
        /// gray and alpha pairs.
        /// </summary>
        internal bool CopyAction => isMask;

        /// <summary>
        /// PdfImage whose data it provides.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfVisualImage Image { get => image; set => image = value; }

        /// <summary>
        /// The PdfVisualImage whose color it provides.
        /// </summary>
        protected PdfVisualImage image;
        /// <summary>
        /// Whether the image is an imagemask.
        /// </summary>
        protected bool isMask;

        /// <summary>
        /// Both entry points throw unless a subclass overrides them.
        /// </summary>
        internal virtual void UpdateAspect(int col, int row, byte[] row_buffer, int dst)
        {
            throw new NotImplementedException();
        }

        internal virtual void CopyStream(int x, int y, int count, byte[] row_buffer, int dst)
        {
            throw new NotImplementedException();
        }

        internal void SplitControl(int index, byte[] row_buffer, int dst)
        {
            // Turns a linear pixel index into a column and a row: index 23 in an image 10 pixels
            // wide is column 3, row 2.
            int col = index % image.Width;
            int row = index / image.Width;
            UpdateAspect(col, row, row_buffer, dst);
        }

        /// <summary>
        /// Creates the PixelProvider for the given image.
        /// </summary>
        /// <param name="image">The PdfVisualImage.</param>
        /// <param name="IsMask">Whether the image is an imagemask.</param>
        /// <returns>The PixelProvider for the image.</returns>
        internal static PixelProvider QuoteResource(PdfVisualImage image, bool IsMask)
        {
            PixelProvider pixelProvider = null;
            PdfColorSpaceType spaceType = PdfColorSpaceType.DeviceGray;

            // An image with no color space is treated as DeviceGray.
            if (image.ColorSpace != null)
            {
                spaceType = image.ColorSpace.Type;

                // An ICC space is replaced by its alternate space's type. If the alternate is also
                // ICC, the component count decides: 1 gives gray, 3 gives RGB and 4 gives CMYK.
                if (spaceType == PdfColorSpaceType.Icc)
                {
                    PdfIccColorSpace iccSpace = image.ColorSpace as PdfIccColorSpace;
                    spaceType = iccSpace.AlternateColorSpace.Type;

                    if (spaceType == PdfColorSpaceType.Icc)
                    {
                        switch (iccSpace.ColorComponents)
                        {
                            case 1:
                                spaceType = PdfColorSpaceType.DeviceGray;
                                break;
                            case 3:
                                spaceType = PdfColorSpaceType.DeviceRgb;
                                break;
                            case 4:
                                spaceType = PdfColorSpaceType.DeviceCmyk;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            switch (spaceType)
            {
                case PdfColorSpaceType.DeviceRgb:
                case PdfColorSpaceType.CalRgb:
                    pixelProvider = new RgbPixelProvider(image);
                    break;
                case PdfColorSpaceType.DeviceCmyk:
                    pixelProvider = new CmykPixelProvider(image);
                    break;
                case PdfColorSpaceType.DeviceGray:
                case PdfColorSpaceType.CalGray:
                    pixelProvider = new GrayPixelProvider(image, IsMask);
                    break;
                case PdfColorSpaceType.Indexed:
                    pixelProvider = new IndexedPixelProvider(image);
                    break;
                case PdfColorSpaceType.Separation:
                    pixelProvider = new SeparationPixelProvider(image);
                    break;
                case PdfColorSpaceType.DeviceN:
                    pixelProvider = new DeviceNPixelProvider(image);
                    break;
                // Lab samples go through the RGB provider, so their bytes are written as if they
                // were RGB.
                case PdfColorSpaceType.Lab:
                    pixelProvider = new RgbPixelProvider(image);
                    break;
                case PdfColorSpaceType.Icc:
                    break;
                default:
                    throw new NotImplementedException("PixelProvider: ColorSpace not supported");
            }

            // Sets the mask flag on every provider, not only on the gray one, which also receives
            // it in its constructor.
            pixelProvider.isMask = IsMask;

            return pixelProvider;
        }
    }
}
