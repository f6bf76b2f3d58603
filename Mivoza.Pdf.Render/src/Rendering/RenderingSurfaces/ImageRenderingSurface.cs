using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.PixelProviders;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    /// <summary>
    /// A read-only surface backed by a PDF image. Pixels come from a PixelProvider rather than from
    /// a bitmap array.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ImageRenderingSurface : PdfRenderingSurface
    {
        private readonly bool isMask;
        private readonly PixelProvider pixelProvider;
        private readonly bool interpolate;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ImageRenderingSurface(PdfVisualImage image , bool isMask)
            : base()
        {
            this.isMask = isMask;
            colorSpace = image.ColorSpace;
            if (image.ColorSpace != null)
            {
                // For ICC images, the alternate colour space decides the channel count.
                if (image.ColorSpace.Type == PdfColorSpaceType.Icc)
                    colorSpace = ( image.ColorSpace as PdfIccColorSpace ).AlternateColorSpace;
            }
            parentColor = image.Width;
            nodePosition = image.Height;
            // With no colour space, the image is treated as a single channel.
            channelCount = ( colorSpace != null ? colorSpace.ColorComponentCount : 1 );
            if (!isMask)
            {
                // Non-mask images get one extra channel beyond the colour components.
                channelCount++;
            }
            Bounds = new BoundingBox(0 , 0 , parentColor , nodePosition);
            interpolate = image.Interpolate;
            pixelProvider = PixelProvider.QuoteResource(image , isMask);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public PixelProvider PixelProvider {
            get {
                return pixelProvider;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool Interpolate {
            get {
                return interpolate;
            }
        }

        internal override PdfRenderingSurface SearchOutline()
        {
            // Builds a new surface over the same image, so the provider is not shared.
            return new ImageRenderingSurface(pixelProvider.Image , isMask);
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
            // Single-channel sources, and sources without a colour space, get a single-channel
            // surface. The copyData argument is ignored in every branch.
            if (colorSpace == null || channelCount == 1)
            {
                return new SingleChannelRenderingSurface(x , y , width , height);
            }

            if (colorSpace.Type == PdfColorSpaceType.DeviceN)
            {
                // DeviceN sources get a surface with this surface's channel count.
                return new NChannelRenderingSurface(x , y , width , height , channelCount);
            }

            // All other colour spaces are rendered into ARGB ints.
            return new PdfArgbIntRenderingSurface(x , y , width , height);
        }

        /// <summary>
        /// Gets pixel value.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="color">Holder for color channels.</param>
        /// <param name="colorOffset">The offset.</param>
        /// <returns>Number of channels written from color offset parameter position.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetPixel(int x , int y , byte[] color , int colorOffset)
        {
            // The number of bytes written depends on the provider. The returned value is this
            // surface's channel count.
            pixelProvider.UpdateAspect(x , y , color , colorOffset);
            return channelCount;
        }

        /// <summary>
        /// Gets the span.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="width">The width.</param>
        /// <param name="span">The data.</param>
        /// <param name="spanOffset">The data offset.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void GetSpan(int x , int y , int width , byte[] span , int spanOffset)
        {
            pixelProvider.CopyStream(x , y , width , span , spanOffset);
        }

        internal override void AllocateAspect(Stream stream)
        {
            // Writes the image's encoded stream as stored, not decoded pixel rows.
            pixelProvider.Image.ImageStream.WriteTo(stream);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ImageRenderingSurface Copy()
        {
            // The copy wraps a new PdfVisualImage built from the provider's image, and passes the
            // provider's CopyAction in the isMask position.
            return new ImageRenderingSurface(new PdfVisualImage(pixelProvider.Image) , pixelProvider.CopyAction);
        }
    }
}
