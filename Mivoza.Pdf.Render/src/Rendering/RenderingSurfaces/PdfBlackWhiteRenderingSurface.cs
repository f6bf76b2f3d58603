/*
 * Stores a one-bit-per-pixel image in a byte array whose rows are padded to whole bytes, at
 * (width+7)/8 bytes per row. DisconnectServer, called from every constructor, allocates that
 * array, sets a gray color space with one channel and resets the binarization filter to
 * Floyd-Steinberg dithering. Output reads the packed array directly: as raw bytes, row by row,
 * CCITT-encoded, or through a BlackWhiteBitmapStream.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.Core.Objects;
using Mivoza.Pdf.Rendering.Core;
using PdfBinarizationFilter = Mivoza.Pdf.Rendering.Imaging.PdfBinarizationFilter;
using PdfFloydSteinbergDitheringFilter = Mivoza.Pdf.Rendering.Imaging.PdfFloydSteinbergDitheringFilter;
using MenuTree = Mivoza.Pdf.Render.NetStandard.MenuTree;
using BlackWhiteBitmapStream = Mivoza.Pdf.Render.NetStandard.BlackWhiteBitmapStream;
using PdfRgbColorSpace = Mivoza.Pdf.Graphics.PdfRgbColorSpace;
using PdfGrayColorSpace = Mivoza.Pdf.Graphics.PdfGrayColorSpace;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    /// <summary>
    /// Provides a rendering surface with a black and white pixel format of one bit per pixel.
    /// </summary>
    public class PdfBlackWhiteRenderingSurface : PdfByteRenderingSurface
    {
        /// <summary>
        /// Backing field for BinarizationFilter. It is never null, because DisconnectServer sets a
        /// default and the setter rejects null.
        /// </summary>
        private PdfBinarizationFilter binarizationFilter;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfBlackWhiteRenderingSurface" /> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public PdfBlackWhiteRenderingSurface(int width, int height)
            : this(0, 0, width, height)
        {
        }

        public PdfBlackWhiteRenderingSurface()
        {
            DisconnectServer(0, 0, 0, 0);
        }

        internal PdfBlackWhiteRenderingSurface(int lastVariable, int valuesPosition, int variableCache, int variableLength)
        {
            DisconnectServer(lastVariable, valuesPosition, variableCache, variableLength);
        }

        /// <summary>
        /// Packed byte size from Bounds: (Width+7)/8 bytes per row times Height. For example, a
        /// 10x5 image gives 2*5 = 10 bytes.
        /// </summary>
        internal override long UnregisterToolbar
        {
            get
            {
                return (Bounds.Width + 7) / 8 * Bounds.Height;
            }
        }

        public PdfBinarizationFilter BinarizationFilter
        {
            get
            {
                return binarizationFilter;
            }
            // A null value throws ArgumentNullException. A filter set here is replaced by the
            // default the next time DisconnectServer runs.
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("BinarizationFilter");
                }

                binarizationFilter = value;
            }
        }

        /// <summary>
        /// Reinitializes size and storage. The new zeroed array uses (width+7)/8 bytes per row, so
        /// a width of 9 takes 2 bytes per row, and Bounds spans (x, y) to (x+width, y+height).
        /// </summary>
        internal override void DisconnectServer(int lastVariable, int valuesPosition, int variableCache, int variableLength)
        {
            hasAlphaChannel = false;

            binarizationFilter = new PdfFloydSteinbergDitheringFilter();

            parentColor = variableCache;
            nodePosition = variableLength;

            bitmap = new byte[((variableCache + 7) / 8) * variableLength];
            channelCount = 1;
            colorSpace = new PdfGrayColorSpace();
            type = PdfRenderingSurfaceType.BlackWhite;

            Bounds = new BoundingBox(lastVariable, valuesPosition, lastVariable + parentColor, valuesPosition + nodePosition);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
        {
            // The compatible surface is a two-channel NChannelRenderingSurface at the requested
            // position and size, and no pixel data is carried over.
            return new NChannelRenderingSurface(x, y, width, height, 2);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void Clear(byte r, byte g, byte b, byte a)
        {
            // Any nonzero r, g or b sets every byte to 255, with all bits on; only pure black
            // gives 0, and alpha is not considered. Since each byte covers eight pixels, the whole
            // image takes the one value.
            byte color = (byte)((r == 0 && b == 0 && g == 0) ? 0 : 255);

            for (int i = 0; i < bitmap.Length; i++)
            {
                bitmap[i] = color;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetPixel(int x, int y, byte[] color, int colorOffset)
        {
            return 0;
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetPixel(int x, int y, byte[] color, int colorOffset)
        {

        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
        {

        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
        {

        }

        internal override void AllocateAspect(Stream lastVariable)
        {
            // Writes the full packed array, padding bits included.
            lastVariable.Write(bitmap, 0, bitmap.Length);
        }


        internal override MenuTree DeployMenuItem()
        {
            // Returns a new BlackWhiteBitmapStream over this surface.
            return new BlackWhiteBitmapStream(this);
        }

        internal override bool ShowServer(int lastVariable, int valuesPosition)
        {
            // Checks whether a width by height image, packed at (width+7)/8 bytes per row, fits in
            // the current array; for example, 17x3 needs 9 bytes.
            return (((lastVariable + 7) / 8) * valuesPosition) <= bitmap.Length;
        }

        internal override void CopyCondition(object lastVariable)
        {
            // Replaces the packed array; the argument must be a byte[] or the cast throws, and the
            // stored size is left unchanged.
            bitmap = (byte[])lastVariable;
        }

        internal override int SelectAssembly()
        {
            return 0;
        }

        internal override void SplitSelection(Stream lastVariable, int[] valuesPosition, int[] variableCache)
        {
            // Wraps the packed array in a MemoryStream, CCITT-encodes it with the Bounds size, and
            // copies the encoded result to the output stream.
            MemoryStream stream = new MemoryStream(Bitmap);

            new CcittEncoder(Bounds.Width, Bounds.Height, stream, true).Encode().WriteTo(lastVariable);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
        {
            // Copies packed row y, (Width+7)/8 bytes, into buffer at offset without reordering any
            // bits or bytes.
            int width = (Bounds.Width + 7) / 8;

            Buffer.BlockCopy(Bitmap, y * width, buffer, offset, width);
        }

    }
}
