/*
 * Draws a transformed raster image, or a mask filled with a colour, into a PdfRenderingSurface.
 * ClearImage may snap the image matrix, picks nearest-neighbour or bilinear sampling, inverts the
 * matrix into 16.16 fixed-point steps and clips the target rectangle. It then calls one row entry
 * per destination row through a TemplateCollection delegate. The entries route the row by opacity,
 * or to the mask painters when a colour array is given. Each span painter walks destination pixels
 * left to right while stepping a fixed-point source position, and source positions outside the
 * image leave the destination untouched.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Holds only static helpers; ClearImage is the one member reachable outside the class, and the
    /// rest are row painters, their dispatchers and the shared fixed-point arithmetic.
    /// </summary>
    internal class ProjectService
    {
        /// <summary>
        /// Linear interpolation in 16.16 fixed point: moves idLength toward parentGenerator by
        /// previousKeywords/65536 of the gap. For 100, 200 and 32768 (one half) it gives 100 +
        /// (100*32768 &gt;&gt; 16) = 150. A fraction of 0 returns idLength unchanged, and with the
        /// fractions passed here (at most 65535) the result stops just short of parentGenerator.
        /// </summary>
        private static int LoadMenu(int idLength, int parentGenerator, int previousKeywords)
        {
            // The arithmetic shift floors, so a falling gap rounds toward the lower value: from
            // 200 to 100 at 1/65536 gives 200 + (-100 >> 16) = 199.
            return idLength + (((parentGenerator - idLength) * previousKeywords) >> 16);
        }

        /// <summary>
        /// Bilinear interpolation: top-left and top-right are blended by the x fraction,
        /// bottom-left and bottom-right likewise, and the two results by the y fraction. Corners 0,
        /// 100, 100, 200 at fractions 32768, 32768 give row values 50 and 150 and a final 100.
        /// </summary>
        private static int ChangeTemplate(int idLength, int parentGenerator, int previousKeywords, int childKeywords, int addressCollection, int versionPosition)
        {
            return LoadMenu(LoadMenu(idLength, parentGenerator, addressCollection), LoadMenu(previousKeywords, childKeywords, addressCollection), versionPosition);
        }

        /// <summary>
        /// Overload that writes the fetched pixel at the start of the buffer.
        /// </summary>
        private static void ViewLine(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, int childKeywords, int addressCollection, int versionPosition, byte[] windowHandle)
        {
            ViewLine(idLength, parentGenerator, previousKeywords, childKeywords, addressCollection, versionPosition, windowHandle, 0);
        }

        /// <summary>
        /// Reads the pixel at column addressCollection, row versionPosition of a surface
        /// parentGenerator wide and previousKeywords high into windowHandle from index
        /// handlerLength. Coordinates outside the image are clamped to the nearest edge. The
        /// bilinear painters can therefore ask for x+1 or y+1 at the last column or row and get the
        /// edge pixel again instead of reading past the image.
        /// </summary>
        private static void ViewLine(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, int childKeywords, int addressCollection, int versionPosition, byte[] windowHandle, int handlerLength)
        {
            if (addressCollection < 0)
            {
                addressCollection = 0;
            }
            if (versionPosition < 0)
            {
                versionPosition = 0;
            }
            // Checked after the clamp to zero, so with a width of 1 both x = -1 and x = 5 end up
            // at 0.
            if (addressCollection >= parentGenerator)
            {
                addressCollection = parentGenerator - 1;
            }
            if (versionPosition >= previousKeywords)
            {
                versionPosition = previousKeywords - 1;
            }
            // Row-major addressing: (x, y) in a surface of width w is index y*w + x, so (3, 2) in
            // a width of 10 is 23.
            idLength.GetNthPixel(versionPosition * parentGenerator + addressCollection, windowHandle, handlerLength);
        }

        /// <summary>
        /// Paints one destination row with bilinear sampling and an opacity valuesDisposed that
        /// FormatMenuItem sends only when it is positive and not 255. The row starts at device
        /// (parentGenerator, previousKeywords) and covers timerLength pixels. addressCollection and
        /// versionPosition are the 16.16 source position of the first pixel, and windowHandle and
        /// handlerLength are added to them after every pixel. The last component of each pixel acts
        /// as alpha, and 255 minus StubList.ReplaceBookmark of it and the opacity weights the
        /// existing destination.
        /// </summary>
        private static void UnregisterStream(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, int valuesDisposed, bool previousPropStore)
        {
            int component;
            int componentCount = idLength.SearchServer;
            // Corner buffers are sized by the destination's SearchServer, the byte count per pixel
            // used throughout, so image pixels are read with the destination's component count.
            byte[] topLeft = new byte[componentCount];
            byte[] topRight = new byte[componentCount];
            byte[] bottomLeft = new byte[componentCount];
            byte[] bottomRight = new byte[componentCount];
            byte[] pixel = new byte[componentCount];
            // Index of the first destination pixel relative to the surface's own origin: a surface
            // at (10, 20) with Width 100 maps device point (15, 22) to 2*100 + 5 = 205. Later
            // pixels are reached by incrementing this index, so a row must stay within the
            // surface's width.
            int offset = ((previousKeywords - idLength.Y) * idLength.Width) + (parentGenerator - idLength.X);
            int sourceWidth = childKeywords.Width;
            int sourceHeight = childKeywords.Height;
            // timerLength is consumed as the pixel counter; a count of zero or less draws nothing.
            while (timerLength-- > 0)
            {
                // The integer part of the 16.16 position picks the source pixel: 0x28000 is column
                // 2, with a fraction of 0x8000, one half, toward column 3.
                int sourceX = addressCollection >> 16;
                int sourceY = versionPosition >> 16;
                // Positions outside the image are skipped, but the destination index and source
                // position still advance, so later pixels in the row stay aligned.
                if (sourceX >= 0 && sourceX < sourceWidth && sourceY >= 0 && sourceY < sourceHeight)
                {
                    int fractionX = addressCollection & 65535;
                    int fractionY = versionPosition & 65535;
                    ViewLine(childKeywords, sourceWidth, sourceHeight, componentCount, sourceX, sourceY, topLeft);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, componentCount, sourceX + 1, sourceY, topRight);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, componentCount, sourceX, sourceY + 1, bottomLeft);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, componentCount, sourceX + 1, sourceY + 1, bottomRight);
                    // Alpha is interpolated first, from the last component, so the destination
                    // weight is known before the per-component loop.
                    int value = ChangeTemplate(topLeft[componentCount - 1], topRight[componentCount - 1], bottomLeft[componentCount - 1], bottomRight[componentCount - 1], fractionX, fractionY);
                    int inverseAlpha = 255 - StubList.ReplaceBookmark(value, valuesDisposed);
                    // The existing destination pixel is read so it can be kept in proportion to
                    // inverseAlpha.
                    idLength.GetNthPixel(offset, pixel, 0);
                    for (component = 0; component < componentCount; component++)
                    {
                        value = ChangeTemplate(topLeft[component], topRight[component], bottomLeft[component], bottomRight[component], fractionX, fractionY);
                        // The (byte) cast keeps only the low eight bits, so a sum above 255 wraps
                        // rather than saturating.
                        pixel[component] = (byte)(StubList.ReplaceBookmark(value, valuesDisposed) + StubList.ReplaceBookmark(pixel[component], inverseAlpha));
                    }
                    idLength.SetNthPixel(offset, pixel, 0);
                }
                // Advanced for every pixel, inside or outside the image.
                offset++;
                addressCollection += windowHandle;
                versionPosition += handlerLength;
            }
        }

        /// <summary>
        /// Bilinear painter with an opacity, for a two-component source (index 0 gray, index 1
        /// alpha) onto a four-component destination; ClearImage chooses it only for those component
        /// counts. The gray is written into the first three destination components and the alpha
        /// into the fourth. Each is added to the existing component, weighted by 255 minus
        /// StubList.ReplaceBookmark of the alpha and the opacity.
        /// </summary>
        private static void AddStore(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, int valuesDisposed, bool previousPropStore)
        {
            int componentCount = idLength.SearchServer;
            // Corner buffers hold two bytes because each source pixel has one gray and one alpha
            // byte, unlike the destination buffer.
            byte[] topLeft = new byte[2];
            byte[] topRight = new byte[2];
            byte[] bottomLeft = new byte[2];
            byte[] bottomRight = new byte[2];
            byte[] pixel = new byte[componentCount];
            int offset = ((previousKeywords - idLength.Y) * idLength.Width) + (parentGenerator - idLength.X);
            int sourceWidth = childKeywords.Width;
            int sourceHeight = childKeywords.Height;
            while (timerLength-- > 0)
            {
                int sourceX = addressCollection >> 16;
                int sourceY = versionPosition >> 16;
                if (sourceX >= 0 && sourceX < sourceWidth && sourceY >= 0 && sourceY < sourceHeight)
                {
                    int fractionX = addressCollection & 65535;
                    int fractionY = versionPosition & 65535;
                    ViewLine(childKeywords, sourceWidth, sourceHeight, 2, sourceX, sourceY, topLeft);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, 2, sourceX + 1, sourceY, topRight);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, 2, sourceX, sourceY + 1, bottomLeft);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, 2, sourceX + 1, sourceY + 1, bottomRight);
                    int alpha = ChangeTemplate(topLeft[1], topRight[1], bottomLeft[1], bottomRight[1], fractionX, fractionY);
                    int inverseAlpha = 255 - StubList.ReplaceBookmark(alpha, valuesDisposed);
                    idLength.GetNthPixel(offset, pixel, 0);
                    int gray = ChangeTemplate(topLeft[0], topRight[0], bottomLeft[0], bottomRight[0], fractionX, fractionY);
                    // The gray gets the opacity once and is reused for all three colour
                    // components.
                    gray = StubList.ReplaceBookmark(gray, valuesDisposed);
                    pixel[0] = (byte)(gray + StubList.ReplaceBookmark(pixel[0], inverseAlpha));
                    pixel[1] = (byte)(gray + StubList.ReplaceBookmark(pixel[1], inverseAlpha));
                    pixel[2] = (byte)(gray + StubList.ReplaceBookmark(pixel[2], inverseAlpha));
                    // The fourth component receives the source alpha instead of the gray.
                    pixel[3] = (byte)(StubList.ReplaceBookmark(alpha, valuesDisposed) + StubList.ReplaceBookmark(pixel[3], inverseAlpha));
                    idLength.SetNthPixel(offset, pixel, 0);
                }
                offset++;
                addressCollection += windowHandle;
                versionPosition += handlerLength;
            }
        }

        /// <summary>
        /// Nearest-neighbour version of UnregisterStream: each destination pixel takes the single
        /// source pixel under the integer part of the position. No fraction or edge clamping is
        /// needed, because the bounds check already keeps that pixel inside the image.
        /// </summary>
        private static void UnregisterResource(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, int valuesDisposed, bool previousPropStore)
        {
            int component;
            int componentCount = idLength.SearchServer;
            byte[] source = new byte[componentCount];
            byte[] pixel = new byte[componentCount];
            int offset = ((previousKeywords - idLength.Y) * idLength.Width) + (parentGenerator - idLength.X);
            int sourceWidth = childKeywords.Width;
            int sourceHeight = childKeywords.Height;
            while (timerLength-- > 0)
            {
                int sourceX = addressCollection >> 16;
                int sourceY = versionPosition >> 16;
                if (sourceX >= 0 && sourceX < sourceWidth && sourceY >= 0 && sourceY < sourceHeight)
                {
                    // Row-major index into the image, the same layout ViewLine uses.
                    childKeywords.GetNthPixel((sourceY * sourceWidth) + sourceX, source, 0);
                    // The last component acts as alpha, as in the bilinear painters.
                    int inverseAlpha = 255 - StubList.ReplaceBookmark(source[componentCount - 1], valuesDisposed);
                    idLength.GetNthPixel(offset, pixel, 0);
                    for (component = 0; component < componentCount; component++)
                    {
                        pixel[component] = (byte)(StubList.ReplaceBookmark(source[component], valuesDisposed) + StubList.ReplaceBookmark(pixel[component], inverseAlpha));
                    }
                    idLength.SetNthPixel(offset, pixel, 0);
                }
                offset++;
                addressCollection += windowHandle;
                versionPosition += handlerLength;
            }
        }

        /// <summary>
        /// Nearest-neighbour painter with an opacity, for a gray-plus-alpha source onto a
        /// four-component destination. It combines values as AddStore does but reads one source
        /// pixel instead of four. It is a different method from the StubList.ReplaceBookmark it
        /// calls.
        /// </summary>
        private static void ReplaceBookmark(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, int valuesDisposed, bool previousPropStore)
        {
            byte[] source = new byte[2];
            // Fixed at four bytes, matching the four-component destination this path is dispatched
            // for.
            byte[] pixel = new byte[4];
            int offset = ((previousKeywords - idLength.Y) * idLength.Width) + (parentGenerator - idLength.X);
            int width = childKeywords.Width;
            int height = childKeywords.Height;
            while (timerLength-- > 0)
            {
                int sourceX = addressCollection >> 16;
                int sourceY = versionPosition >> 16;
                if (sourceX >= 0 && sourceX < width && sourceY >= 0 && sourceY < height)
                {
                    childKeywords.GetNthPixel((sourceY * width) + sourceX, source, 0);
                    int inverseAlpha = 255 - StubList.ReplaceBookmark(source[1], valuesDisposed);
                    idLength.GetNthPixel(offset, pixel, 0);
                    int gray = StubList.ReplaceBookmark(source[0], valuesDisposed);
                    pixel[0] = (byte)(gray + StubList.ReplaceBookmark(pixel[0], inverseAlpha));
                    pixel[1] = (byte)(gray + StubList.ReplaceBookmark(pixel[1], inverseAlpha));
                    pixel[2] = (byte)(gray + StubList.ReplaceBookmark(pixel[2], inverseAlpha));
                    pixel[3] = (byte)(StubList.ReplaceBookmark(source[1], valuesDisposed) + StubList.ReplaceBookmark(pixel[3], inverseAlpha));
                    idLength.SetNthPixel(offset, pixel, 0);
                }
                offset++;
                addressCollection += windowHandle;
                versionPosition += handlerLength;
            }
        }

        /// <summary>
        /// Bilinear painter for full opacity, which FormatMenuItem sends here when the opacity is
        /// 255. Source values go in as interpolated, and StubList.ReplaceBookmark is applied only
        /// to the existing destination, with 255 minus the interpolated alpha.
        /// </summary>
        private static void QuoteActivity(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, bool valuesDisposed)
        {
            int component;
            int componentCount = idLength.SearchServer;
            byte[] topLeft = new byte[componentCount];
            byte[] topRight = new byte[componentCount];
            byte[] bottomLeft = new byte[componentCount];
            byte[] bottomRight = new byte[componentCount];
            byte[] pixel = new byte[componentCount];
            int offset = ((previousKeywords - idLength.Y) * idLength.Width) + (parentGenerator - idLength.X);
            int sourceWidth = childKeywords.Width;
            int sourceHeight = childKeywords.Height;
            while (timerLength-- > 0)
            {
                int sourceX = addressCollection >> 16;
                int sourceY = versionPosition >> 16;
                if (sourceX >= 0 && sourceX < sourceWidth && sourceY >= 0 && sourceY < sourceHeight)
                {
                    // The destination is read before sampling; the order is free because sampling
                    // reads only the image.
                    idLength.GetNthPixel(offset, pixel, 0);
                    int fractionX = addressCollection & 65535;
                    int fractionY = versionPosition & 65535;
                    ViewLine(childKeywords, sourceWidth, sourceHeight, componentCount, sourceX, sourceY, topLeft);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, componentCount, sourceX + 1, sourceY, topRight);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, componentCount, sourceX, sourceY + 1, bottomLeft);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, componentCount, sourceX + 1, sourceY + 1, bottomRight);
                    // With no opacity to apply, the interpolated last component is used directly:
                    // an alpha of 255 gives inverseAlpha 0.
                    int inverseAlpha = 255 - ChangeTemplate(topLeft[componentCount - 1], topRight[componentCount - 1], bottomLeft[componentCount - 1], bottomRight[componentCount - 1], fractionX, fractionY);
                    for (component = 0; component < componentCount; component++)
                    {
                        int value = ChangeTemplate(topLeft[component], topRight[component], bottomLeft[component], bottomRight[component], fractionX, fractionY);
                        pixel[component] = (byte)(value + StubList.ReplaceBookmark(pixel[component], inverseAlpha));
                    }
                    idLength.SetNthPixel(offset, pixel, 0);
                }
                offset++;
                addressCollection += windowHandle;
                versionPosition += handlerLength;
            }
        }

        /// <summary>
        /// Full-opacity bilinear painter for a gray-plus-alpha source onto a four-component
        /// destination. The interpolated gray fills the first three components and the interpolated
        /// alpha the fourth. Each is added to the existing component, weighted through
        /// StubList.ReplaceBookmark by 255 minus alpha.
        /// </summary>
        private static void DetachBitmap(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, bool valuesDisposed)
        {
            byte[] topLeft = new byte[2];
            byte[] topRight = new byte[2];
            byte[] bottomLeft = new byte[2];
            byte[] bottomRight = new byte[2];
            byte[] pixel = new byte[4];
            int offset = ((previousKeywords - idLength.Y) * idLength.Width) + (parentGenerator - idLength.X);
            int sourceWidth = childKeywords.Width;
            int sourceHeight = childKeywords.Height;
            while (timerLength-- > 0)
            {
                int sourceX = addressCollection >> 16;
                int sourceY = versionPosition >> 16;
                if (sourceX >= 0 && sourceX < sourceWidth && sourceY >= 0 && sourceY < sourceHeight)
                {
                    idLength.GetNthPixel(offset, pixel, 0);
                    int fractionX = addressCollection & 65535;
                    int fractionY = versionPosition & 65535;
                    ViewLine(childKeywords, sourceWidth, sourceHeight, 2, sourceX, sourceY, topLeft);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, 2, sourceX + 1, sourceY, topRight);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, 2, sourceX, sourceY + 1, bottomLeft);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, 2, sourceX + 1, sourceY + 1, bottomRight);
                    int alpha = ChangeTemplate(topLeft[1], topRight[1], bottomLeft[1], bottomRight[1], fractionX, fractionY);
                    int inverseAlpha = 255 - alpha;
                    int gray = ChangeTemplate(topLeft[0], topRight[0], bottomLeft[0], bottomRight[0], fractionX, fractionY);
                    pixel[0] = (byte)(gray + StubList.ReplaceBookmark(pixel[0], inverseAlpha));
                    pixel[1] = (byte)(gray + StubList.ReplaceBookmark(pixel[1], inverseAlpha));
                    pixel[2] = (byte)(gray + StubList.ReplaceBookmark(pixel[2], inverseAlpha));
                    pixel[3] = (byte)(alpha + StubList.ReplaceBookmark(pixel[3], inverseAlpha));
                    idLength.SetNthPixel(offset, pixel, 0);
                }
                offset++;
                addressCollection += windowHandle;
                versionPosition += handlerLength;
            }
        }

        /// <summary>
        /// Full-opacity nearest-neighbour painter that handles the row as one block: it reads
        /// timerLength pixels with GetSpan, changes them in the buffer, and writes them back with
        /// one SetSpan. Each pixel takes one of three cases from the source's last component. An
        /// alpha of 255 copies the source bytes, 0 leaves the buffer as read, and anything between
        /// combines source and existing bytes.
        /// </summary>
        private static void OpenTreeNode(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, bool valuesDisposed)
        {
            int component;
            int componentCount = idLength.SearchServer;
            byte[] source = new byte[childKeywords.SearchServer];
            // One slot of componentCount bytes per destination pixel; spanOffset steps through it.
            byte[] span = new byte[componentCount * timerLength];
            int spanOffset = 0;
            // GetSpan takes coordinates relative to the surface origin, the same subtraction the
            // other painters use for their offsets.
            idLength.GetSpan(parentGenerator - idLength.X, previousKeywords - idLength.Y, timerLength, span, 0);
            int remaining = timerLength;
            int sourceWidth = childKeywords.Width;
            int sourceHeight = childKeywords.Height;
            int value = 0;
            while (remaining-- > 0)
            {
                int sourceX = addressCollection >> 16;
                int sourceY = versionPosition >> 16;
                if (sourceX >= 0 && sourceX < sourceWidth && sourceY >= 0 && sourceY < sourceHeight)
                {
                    childKeywords.GetNthPixel((sourceY * sourceWidth) + sourceX, source, 0);
                    int inverseAlpha = 255 - source[componentCount - 1];
                    // inverseAlpha 0 means the source is opaque, so the existing bytes are
                    // overwritten with no arithmetic.
                    if (inverseAlpha == 0)
                    {
                        Array.Copy(source, 0, span, spanOffset, componentCount);
                    }
                    else if (inverseAlpha < 255)
                    {
                        // Reached only for partial alpha; at alpha 0 (inverseAlpha 255) neither
                        // branch runs and the bytes stay as GetSpan returned them.
                        for (component = 0; component < componentCount; component++)
                        {
                            value = source[component] + StubList.ReplaceBookmark(span[spanOffset + component], inverseAlpha);
                            span[spanOffset + component] = (byte)value;
                        }
                    }
                }
                // Advanced even for skipped pixels so each buffer slot stays tied to its
                // destination column.
                spanOffset += componentCount;
                addressCollection += windowHandle;
                versionPosition += handlerLength;
            }
            // The whole span is written back, and skipped pixels keep the values GetSpan returned.
            idLength.SetSpan(parentGenerator - idLength.X, previousKeywords - idLength.Y, timerLength, span, 0);
        }

        /// <summary>
        /// Full-opacity nearest-neighbour painter for gray-plus-alpha onto four components. The
        /// source gray (index 0) goes into the first three components and the source alpha (index
        /// 1) into the fourth. Each is added to the existing component, weighted by 255 minus that
        /// alpha.
        /// </summary>
        private static void OpenEmulator(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, bool valuesDisposed)
        {
            byte[] source = new byte[2];
            byte[] pixel = new byte[4];
            int offset = ((previousKeywords - idLength.Y) * idLength.Width) + (parentGenerator - idLength.X);
            int width = childKeywords.Width;
            int height = childKeywords.Height;
            while (timerLength-- > 0)
            {
                int sourceX = addressCollection >> 16;
                int sourceY = versionPosition >> 16;
                if (sourceX >= 0 && sourceX < width && sourceY >= 0 && sourceY < height)
                {
                    childKeywords.GetNthPixel((sourceY * width) + sourceX, source, 0);
                    int inverseAlpha = 255 - source[1];
                    idLength.GetNthPixel(offset, pixel, 0);
                    pixel[0] = (byte)(source[0] + StubList.ReplaceBookmark(pixel[0], inverseAlpha));
                    pixel[1] = (byte)(source[0] + StubList.ReplaceBookmark(pixel[1], inverseAlpha));
                    pixel[2] = (byte)(source[0] + StubList.ReplaceBookmark(pixel[2], inverseAlpha));
                    pixel[3] = (byte)(source[1] + StubList.ReplaceBookmark(pixel[3], inverseAlpha));
                    idLength.SetNthPixel(offset, pixel, 0);
                }
                offset++;
                addressCollection += windowHandle;
                versionPosition += handlerLength;
            }
        }

        /// <summary>
        /// Bilinear mask painter that fills with the colour in valuesDisposed, starting at index
        /// previousPropStore, one byte per destination component. The colour's last byte,
        /// maskAlpha, is combined with the interpolated mask sample through StubList.LoadMenu and
        /// StubList.ChangeTemplate to give coverage. Each colour component except the last is then
        /// merged into the destination with StubList.UnregisterResource at that coverage.
        /// </summary>
        private static void ListWindow(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, byte[] valuesDisposed, int previousPropStore, bool idCollection)
        {
            int componentCount = idLength.SearchServer;
            // Read once per row; the colour array must hold componentCount bytes from
            // previousPropStore or this index falls outside it.
            int maskAlpha = valuesDisposed[previousPropStore + componentCount - 1];
            byte[] samples = new byte[4];
            byte[] pixel = new byte[componentCount];
            int offset = ((previousKeywords - idLength.Y) * idLength.Width) + (parentGenerator - idLength.X);
            int sourceWidth = childKeywords.Width;
            int sourceHeight = childKeywords.Height;
            while (timerLength-- > 0)
            {
                int sourceX = addressCollection >> 16;
                int sourceY = versionPosition >> 16;
                if (sourceX >= 0 && sourceX < sourceWidth && sourceY >= 0 && sourceY < sourceHeight)
                {
                    idLength.GetNthPixel(offset, pixel, 0);
                    int fractionX = addressCollection & 65535;
                    int fractionY = versionPosition & 65535;
                    // The four corners land in slots 0 to 3 of one array through the offset
                    // overload, in the top-left, top-right, bottom-left, bottom-right order
                    // ChangeTemplate takes.
                    ViewLine(childKeywords, sourceWidth, sourceHeight, 1, sourceX, sourceY, samples, 0);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, 1, sourceX + 1, sourceY, samples, 1);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, 1, sourceX, sourceY + 1, samples, 2);
                    ViewLine(childKeywords, sourceWidth, sourceHeight, 1, sourceX + 1, sourceY + 1, samples, 3);
                    int coverage = StubList.ChangeTemplate(StubList.LoadMenu(ChangeTemplate(samples[0], samples[1], samples[2], samples[3], fractionX, fractionY)), maskAlpha);
                    int i;
                    // i is declared outside the loop so that afterwards it indexes the last
                    // component, which is handled separately below.
                    for (i = 0; i < componentCount - 1; i++)
                    {
                        pixel[i] = (byte)StubList.UnregisterResource(valuesDisposed[previousPropStore + i], pixel[i], coverage);
                    }
                    // The last destination component is merged toward 255 rather than toward the
                    // colour's last byte, which already went into coverage as maskAlpha.
                    pixel[i] = (byte)StubList.UnregisterResource(255, pixel[i], coverage);
                    idLength.SetNthPixel(offset, pixel, 0);
                }
                offset++;
                addressCollection += windowHandle;
                versionPosition += handlerLength;
            }
        }

        /// <summary>
        /// Nearest-neighbour mask painter with the same colour and coverage rules as ListWindow. It
        /// batches the destination row through GetNthPixels and SetNthPixels instead of reading and
        /// writing one pixel at a time.
        /// </summary>
        private static void DeleteSelection(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, byte[] valuesDisposed, int previousPropStore, bool idCollection)
        {
            int componentCount = idLength.SearchServer;
            int maskAlpha = valuesDisposed[previousPropStore + componentCount - 1];
            byte[] source = new byte[componentCount];
            // Holds the whole row; pixelOffset moves componentCount bytes per destination pixel,
            // skipped ones included.
            byte[] pixels = new byte[componentCount * timerLength];
            int pixelOffset = 0;
            int offset = ((previousKeywords - idLength.Y) * idLength.Width) + (parentGenerator - idLength.X);
            int sourceWidth = childKeywords.Width;
            int sourceHeight = childKeywords.Height;
            // Runs before the loop because the loop counts timerLength down past zero.
            idLength.GetNthPixels(offset, timerLength, pixels, 0);
            while (timerLength-- > 0)
            {
                int sourceX = addressCollection >> 16;
                int sourceY = versionPosition >> 16;
                if (sourceX >= 0 && sourceX < sourceWidth && sourceY >= 0 && sourceY < sourceHeight)
                {
                    childKeywords.GetNthPixel((sourceY * sourceWidth) + sourceX, source, 0);
                    // Only the first byte of the source pixel is used as the mask sample.
                    int coverage = StubList.ChangeTemplate(StubList.LoadMenu(source[0]), maskAlpha);
                    int i;
                    for (i = 0; i < componentCount - 1; i++)
                    {
                        pixels[pixelOffset + i] = (byte)StubList.UnregisterResource(valuesDisposed[previousPropStore + i], pixels[pixelOffset + i], coverage);
                    }
                    pixels[pixelOffset + i] = (byte)StubList.UnregisterResource(255, pixels[pixelOffset + i], coverage);
                }
                pixelOffset += componentCount;
                addressCollection += windowHandle;
                versionPosition += handlerLength;
            }
            // The pixel count comes from the buffer length because the loop has used up
            // timerLength: a row of 5 four-byte pixels gives 20 / 4 = 5.
            idLength.SetNthPixels(offset, pixels.Length / componentCount, pixels, 0);
        }

        /// <summary>
        /// Bilinear row entry for a general image. Opacity 255 goes to QuoteActivity, other
        /// positive values go to UnregisterStream, and zero or less draws nothing. Its parameters
        /// match the TemplateCollection call in ClearImage, where valuesDisposed is the opacity and
        /// previousPropStore the colour array, which is null whenever ClearImage picks this entry.
        /// </summary>
        private static void FormatMenuItem(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, int valuesDisposed, byte[] previousPropStore, int idCollection, bool colorCount)
        {
            if (valuesDisposed == 255)
            {
                QuoteActivity(idLength, parentGenerator, previousKeywords, childKeywords, addressCollection, versionPosition, windowHandle, handlerLength, timerLength, colorCount);
            }
            else if (valuesDisposed > 0)
            {
                UnregisterStream(idLength, parentGenerator, previousKeywords, childKeywords, addressCollection, versionPosition, windowHandle, handlerLength, timerLength, valuesDisposed, colorCount);
            }
        }

        /// <summary>
        /// Bilinear row entry for gray-plus-alpha onto four components. Like FormatMenuItem it
        /// splits by opacity, sending 255 to DetachBitmap and other positive values to AddStore.
        /// </summary>
        private static void SplitStore(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, int valuesDisposed, byte[] previousPropStore, int idCollection, bool colorCount)
        {
            if (valuesDisposed == 255)
            {
                DetachBitmap(idLength, parentGenerator, previousKeywords, childKeywords, addressCollection, versionPosition, windowHandle, handlerLength, timerLength, colorCount);
            }
            else if (valuesDisposed > 0)
            {
                AddStore(idLength, parentGenerator, previousKeywords, childKeywords, addressCollection, versionPosition, windowHandle, handlerLength, timerLength, valuesDisposed, colorCount);
            }
        }

        /// <summary>
        /// Nearest-neighbour row entry for a general image: 255 goes to the span-buffered
        /// OpenTreeNode, other positive opacities to UnregisterResource, and zero or less to
        /// nothing.
        /// </summary>
        private static void RebuildContext(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, int valuesDisposed, byte[] previousPropStore, int idCollection, bool colorCount)
        {
            if (valuesDisposed == 255)
            {
                OpenTreeNode(idLength, parentGenerator, previousKeywords, childKeywords, addressCollection, versionPosition, windowHandle, handlerLength, timerLength, colorCount);
            }
            else if (valuesDisposed > 0)
            {
                UnregisterResource(idLength, parentGenerator, previousKeywords, childKeywords, addressCollection, versionPosition, windowHandle, handlerLength, timerLength, valuesDisposed, colorCount);
            }
        }

        /// <summary>
        /// Nearest-neighbour row entry for gray-plus-alpha onto four components: OpenEmulator at
        /// 255, the private ReplaceBookmark for other positive opacities.
        /// </summary>
        private static void RemoveActivator(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, int valuesDisposed, byte[] previousPropStore, int idCollection, bool colorCount)
        {
            if (valuesDisposed == 255)
            {
                OpenEmulator(idLength, parentGenerator, previousKeywords, childKeywords, addressCollection, versionPosition, windowHandle, handlerLength, timerLength, colorCount);
            }
            else if (valuesDisposed > 0)
            {
                ReplaceBookmark(idLength, parentGenerator, previousKeywords, childKeywords, addressCollection, versionPosition, windowHandle, handlerLength, timerLength, valuesDisposed, colorCount);
            }
        }

        /// <summary>
        /// Bilinear mask row entry: forwards the colour array and its start index to ListWindow.
        /// </summary>
        private static void SearchServer(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, int valuesDisposed, byte[] previousPropStore, int idCollection, bool colorCount)
        {
            ListWindow(idLength, parentGenerator, previousKeywords, childKeywords, addressCollection, versionPosition, windowHandle, handlerLength, timerLength, previousPropStore, idCollection, colorCount);
        }

        /// <summary>
        /// Nearest-neighbour mask row entry, forwarding the colour array and its start index to
        /// DeleteSelection.
        /// </summary>
        private static void ExitDisk(PdfRenderingSurface idLength, int parentGenerator, int previousKeywords, PdfRenderingSurface childKeywords, int addressCollection, int versionPosition, int windowHandle, int handlerLength, int timerLength, int valuesDisposed, byte[] previousPropStore, int idCollection, bool colorCount)
        {
            DeleteSelection(idLength, parentGenerator, previousKeywords, childKeywords, addressCollection, versionPosition, windowHandle, handlerLength, timerLength, previousPropStore, idCollection, colorCount);
        }

        /// <summary>
        /// Draws idLength's image into parentGenerator through childKeywords, clipped to
        /// previousKeywords; the matrix maps the unit square onto device pixels. A non-null
        /// addressCollection is a fill colour, read from index versionPosition, and selects the
        /// mask painters. windowHandle is the opacity handed to each row, with 255 taking the
        /// full-opacity paths.
        /// </summary>
        internal static void ClearImage(GraphicImage idLength, PdfRenderingSurface parentGenerator, BoundingBox previousKeywords, PdfMatrix childKeywords, byte[] addressCollection, int versionPosition, int windowHandle)
        {
            // When FileQueue.ChangeTemplate accepts the matrix, scale and shear terms are rounded
            // away from zero and the translation floored, so edges land on whole device pixels.
            // For example 2.3 becomes 3, -2.3 becomes -3, and a translation of 4.7 becomes 4.
            if (FileQueue.ChangeTemplate(childKeywords))
            {
                childKeywords.M11 = ((!(childKeywords.M11 < 0.0)) ? Math.Ceiling(childKeywords.M11) : Math.Floor(childKeywords.M11));
                childKeywords.M12 = ((!(childKeywords.M12 < 0.0)) ? Math.Ceiling(childKeywords.M12) : Math.Floor(childKeywords.M12));
                childKeywords.M21 = ((!(childKeywords.M21 < 0.0)) ? Math.Ceiling(childKeywords.M21) : Math.Floor(childKeywords.M21));
                childKeywords.M22 = ((!(childKeywords.M22 < 0.0)) ? Math.Ceiling(childKeywords.M22) : Math.Floor(childKeywords.M22));
                childKeywords.TX = Math.Floor(childKeywords.TX);
                childKeywords.TY = Math.Floor(childKeywords.TY);
            }
            // True when the matrix only scales along the axes, with no shear or rotation; it is
            // computed after the snap, so it reflects the rounded values.
            bool isAxisAligned = childKeywords.M11 != 0.0 && childKeywords.M12 == 0.0 && childKeywords.M21 == 0.0 && childKeywords.M22 != 0.0;
            bool smooth = false;
            // Bilinear sampling is turned on when the predicate rejects the matrix. It is also
            // turned on when the image is enlarged, meaning the transformed x or y unit vector is
            // longer than the image's width or height in pixels.
            if (!FileQueue.ChangeTemplate(childKeywords))
            {
                smooth = true;
            }
            // An image 100 pixels wide drawn 150 device pixels wide gives a length of 150 > 100,
            // so smooth is set.
            if (Math.Sqrt(childKeywords.M11 * childKeywords.M11 + childKeywords.M12 * childKeywords.M12) > (double)idLength.Image.Width)
            {
                smooth = true;
            }
            if (Math.Sqrt(childKeywords.M21 * childKeywords.M21 + childKeywords.M22 * childKeywords.M22) > (double)idLength.Image.Height)
            {
                smooth = true;
            }
            // Without the image's Interpolate flag, enlargement beyond twice the size turns
            // smoothing back off. With width 100, a length of 150 stays smooth but 250 > 200
            // switches to nearest-neighbour. These checks come last, so they override the earlier
            // ones, including the predicate case.
            if (!idLength.Interpolate)
            {
                if (Math.Sqrt(childKeywords.M11 * childKeywords.M11 + childKeywords.M12 * childKeywords.M12) > (double)(idLength.Image.Width * 2))
                {
                    smooth = false;
                }
                if (Math.Sqrt(childKeywords.M21 * childKeywords.M21 + childKeywords.M22 * childKeywords.M22) > (double)(idLength.Image.Height * 2))
                {
                    smooth = false;
                }
            }
            // Device bounds of the unit square under the matrix, then clipped; BoundingBox
            // coordinates are integers, so left, top and the span sizes are whole pixels.
            double[] corners = childKeywords.TransformRectangle(0.0, 0.0, 1.0, 1.0);
            BoundingBox boundingBox = new BoundingBox(corners[0], corners[1], corners[2], corners[3]);
            boundingBox = BoundingBox.Intersect(boundingBox, previousKeywords);
            int left = boundingBox.X1;
            int top = boundingBox.Y1;
            int spanWidth = boundingBox.X2 - boundingBox.X1;
            // If spanHeight is zero or negative, the row loop below runs no rows.
            int spanHeight = boundingBox.Y2 - boundingBox.Y1;
            // pdfMatrix first relates image pixels to the unit square, scaling by 1/width and
            // -1/height and shifting by 1 in y so the vertical axis is flipped. It then applies
            // the image matrix, and after Invert it maps device positions to image pixel
            // positions.
            PdfMatrix pdfMatrix = new PdfMatrix();
            pdfMatrix.Scale(1.0 / (double)idLength.Image.Width, -1.0 / (double)idLength.Image.Height);
            pdfMatrix.Multiply(new PdfMatrix(1.0, 0.0, 0.0, 1.0, 0.0, 1.0), true);
            pdfMatrix.Multiply(childKeywords, true);
            pdfMatrix.Invert();
            // Matrix terms become 16.16 fixed-point steps: M11 = 0.5 gives 32768, half a source
            // pixel per device pixel. stepXX and stepXY are the source change per device column;
            // stepYX and stepYY are the change per device row.
            int stepXX = (int)(pdfMatrix.M11 * 65536.0);
            int stepXY = (int)(pdfMatrix.M12 * 65536.0);
            int stepYX = (int)(pdfMatrix.M21 * 65536.0);
            int stepYY = (int)(pdfMatrix.M22 * 65536.0);
            // Source position of the top-left destination pixel, plus half of each step so samples
            // are taken at pixel centres. With stepXX 65536, stepYX 0, left 3 and TX 0, sourceX is
            // 196608 + 32768, which is column 3 at fraction one half.
            int sourceX = (int)((stepXX * left + stepYX * top) + pdfMatrix.TX * 65536.0 + ((stepXX + stepYX) >> 1));
            int sourceY = (int)((stepXY * left + stepYY * top) + pdfMatrix.TY * 65536.0 + ((stepXY + stepYY) >> 1));
            TemplateCollection templateCollection = null;
            // A four-component destination with a two-component image takes the gray-plus-alpha
            // entries even when a colour array is given. Otherwise a null colour array selects the
            // image entries and a non-null one the mask entries. In each group, smooth chooses the
            // bilinear entry (SplitStore, FormatMenuItem, SearchServer) over the nearest-neighbour
            // one (RemoveActivator, RebuildContext, ExitDisk).
            templateCollection = ((parentGenerator.SearchServer == 4 && idLength.Image.SearchServer == 2) ? ((!smooth) ? new TemplateCollection(RemoveActivator) : new TemplateCollection(SplitStore)) : ((!smooth) ? ((addressCollection == null) ? new TemplateCollection(RebuildContext) : new TemplateCollection(ExitDisk)) : ((addressCollection == null) ? new TemplateCollection(FormatMenuItem) : new TemplateCollection(SearchServer))));
            PdfRenderingSurface image = idLength.Image;
            while (spanHeight-- > 0)
            {
                // Each call paints spanWidth pixels starting at (left, top), stepping the source
                // by (stepXX, stepXY) per pixel. windowHandle travels as the opacity, and
                // addressCollection with versionPosition as the colour.
                templateCollection(parentGenerator, left, top, image, sourceX, sourceY, stepXX, stepXY, spanWidth, windowHandle, addressCollection, versionPosition, isAxisAligned);
                top++;
                // Moving down one device row shifts the row's starting source position by the
                // per-row steps.
                sourceX += stepYX;
                sourceY += stepYY;
            }
        }
    }
}
