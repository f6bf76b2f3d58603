/*
 * Composites one rendering surface onto another, clipped to the overlap of their bounds and
 * processed one horizontal row at a time. Each entry point computes the clipped rectangle, fetches
 * a source row with GetSpan, and passes it to a dispatcher. The dispatcher picks a routine by
 * bytes per pixel (SearchServer) and by constant alpha, coverage mask or blend mode. The chosen
 * routine reads the target row or pixel, mixes in the source and writes the result back with
 * SetSpan or SetPixel. Coordinates passed down are in the space shared by the surfaces, and each
 * surface's X and Y are subtracted to get local positions. Callers supply a scratch byte array
 * that many routines fill with the target row, so it must hold at least one row of target pixels.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using System;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Holds no fields; every method is static, and all state lives in the surfaces and arrays
    /// passed in.
    /// </summary>
    internal class PartitionCollection
    {
        /// <summary>
        /// Blends source onto target with one constant alpha over the overlap of both bounds. The
        /// span is sized for source pixels and reused for every row. Each row is passed on with
        /// target.SearchServer as its channel count, so both surfaces must use the same bytes per
        /// pixel for the row to line up.
        /// </summary>
        internal static void LoadMenu(PdfRenderingSurface target, PdfRenderingSurface source, int alpha, byte[] buffer)
        {
            int x, y, width, height;
            BoundingBox common = BoundingBox.Intersect(target.Bounds, source.Bounds);
            x = common.X1;
            y = common.Y1;
            width = common.X2 - common.X1;
            height = common.Y2 - common.Y1;

            if (0 == (width | height))
                return;

            byte[] span = new byte[width * source.SearchServer];

            // Testing height-- runs the body exactly height times, moving y down one row per pass.
            while (0 < height--)
            {
                // GetSpan takes surface-local coordinates, hence the subtraction of source.X and
                // source.Y.
                source.GetSpan(x - source.X, y - source.Y, width, span, 0);
                PartitionCollection.ReplaceBookmark(target, x, y, span, 0, target.SearchServer, width, alpha, buffer);
                y += 1;
            }
        }

        /// <summary>
        /// Draws source shifted by (offsetX, offsetY) onto target. For example, source bounds 0..10
        /// shifted by 5 become 5..15; against target bounds 0..12 the common range is 5..12, giving
        /// width 7. If the target has a color space, each source row becomes a coverage mask for
        /// the fill color in buffer. Otherwise the row is composited as opaque image data.
        /// </summary>
        internal static void ChangeTemplate(PdfRenderingSurface target, PdfRenderingSurface source, int offsetX, int offsetY, byte[] buffer)
        {
            int x, y, width, height;
            // The offsets are applied to this new box rather than to source.Bounds itself.
            BoundingBox common = new BoundingBox(source.Bounds);
            common.X1 += offsetX;
            common.Y1 += offsetY;
            common.X2 += offsetX;
            common.Y2 += offsetY;
            common = BoundingBox.Intersect(common, target.Bounds);
            x = common.X1;
            y = common.Y1;
            width = common.X2 - common.X1;
            height = common.Y2 - common.Y1;

            if (width == 0 || height == 0)
                return;

            byte[] span = new byte[width * source.SearchServer];

            while (0 < height--)
            {
                // Subtracting the offsets undoes the shift: with source.X 0 and offsetX 5, target
                // column 5 reads source column 0.
                source.GetSpan(x - source.X - offsetX, y - source.Y - offsetY, width, span, 0);

                // UnregisterStream reads one mask byte per pixel, so only the first width bytes of
                // the span are used on that path.
                if (target.ColorSpace != null)
                    PartitionCollection.UnregisterStream(target, x, y, span, 0, target.SearchServer, width, buffer);
                else
                    PartitionCollection.ReplaceBookmark(target, x, y, span, 0, target.SearchServer, width, 255, buffer);

                y += 1;
            }
        }


        /// <summary>
        /// Same row loop as LoadMenu, but a caller-given area is clipped against both surfaces
        /// first. The ref overload writes each intersection back into area, so the second call
        /// narrows the first result.
        /// </summary>
        internal static void ViewLine(PdfRenderingSurface target, PdfRenderingSurface source, int alpha, BoundingBox area, byte[] buffer)
        {
            BoundingBox.Intersect(area, target.Bounds, ref area);
            BoundingBox.Intersect(area, source.Bounds, ref area);

            int x = area.X1;
            int y = area.Y1;
            int width = area.X2 - area.X1;
            int height = area.Y2 - area.Y1;

            if (0 == width || 0 == height)
                return;

            byte[] span = new byte[width * source.SearchServer];

            while (0 < height--)
            {
                source.GetSpan(x - source.X, y - source.Y, width, span, 0);
                PartitionCollection.ReplaceBookmark(target, x, y, span, 0, target.SearchServer, width, alpha, buffer);
                y += 1;
            }
        }

        /// <summary>
        /// Fills a row through a coverage mask, routed by the target's bytes per pixel. With 4,
        /// color[0..2] is the fill and color[3] its alpha; with 2, color[0] is gray and color[1]
        /// alpha. Any other count throws NotImplementedException.
        /// </summary>
        internal static void UnregisterStream(PdfRenderingSurface target, int x, int y, byte[] mask, int maskOffset, int channels, int count, byte[] color)
        {
            if (channels == 4)
            {
                PartitionCollection.UnregisterResource(target, x, y, mask, maskOffset, count, color);
                return;
            }

            if (channels == 2)
            {
                PartitionCollection.AddStore(target, x, y, mask, maskOffset, count, color);
                return;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Two-byte (gray plus alpha) mask fill. Each mask byte times the fill alpha gives a
        /// coverage from 0 to 256 that moves both bytes of the target pixel toward the fill.
        /// </summary>
        internal static void AddStore(PdfRenderingSurface target, int x, int y, byte[] mask, int maskOffset, int count, byte[] color)
        {
            // Adding the top bit maps 0..255 onto 0..256, so 255 becomes 256 and full opacity
            // scales by exactly one after the >> 8.
            int alpha = color[1] + (color[1] >> 7);
            int gray = color[0];
            int coverage = 0;
            byte[] span = new byte[count * 2];
            target.GetSpan(x - target.X, y - target.Y, count, span, 0);

            for (int i = 0; i < count; i++)
            {
				coverage = mask[maskOffset++];
                // coverage stays within 0..256. Mask 255 with alpha 256 gives (256*256)>>8 = 256;
                // mask 128 gives (129*256)>>8 = 129. A zero result leaves the pixel untouched.
                coverage = ((coverage + (coverage >> 7)) * alpha) >> 8;

                if (0 < coverage)
                {
                    if (coverage != 0x100)
                    {
                        // A linear step from the current value toward gray, dst + (gray -
                        // dst)*coverage/256. With gray 200, dst 100 and coverage 129: (100*129 +
                        // 25600) >> 8 = 150.
                        span[2 * i] = (byte)((((gray - span[2 * i]) * coverage) + (span[2 * i] << 8)) >> 8);
                        // The alpha byte moves toward 0xff the same way; from 0 with coverage 129
                        // it becomes 32895 >> 8 = 128.
                        span[(2 * i) + 1] = (byte)((((0xff - span[(2 * i) + 1]) * coverage) + (span[(2 * i) + 1] << 8)) >> 8);
                    }
                    else
                    {
                        // Full coverage writes the fill directly and skips the arithmetic.
                        span[2 * i] = (byte)gray;
                        span[(2 * i) + 1] = 0xff;
                    }
                }
            }

            // The whole span read at the start is written back, so pixels with zero coverage keep
            // their original bytes.
            target.SetSpan(x - target.X, y - target.Y, count, span, 0);
        }

        /// <summary>
        /// Four-byte counterpart of AddStore. It uses the same 0..256 coverage scale and the same
        /// per-channel step toward color[0..2], while the fourth byte moves toward 0xFF.
        /// </summary>
        internal static void UnregisterResource(PdfRenderingSurface target, int x, int y, byte[] mask, int maskOffset, int count, byte[] color)
        {
            int alpha = color[3] + (color[3] >> 7);
            int red = color[0];
            int green = color[1];
            int blue = color[2];
            int coverage = 0;
            byte[] span = new byte[count * 4];
            target.GetSpan(x - target.X, y - target.Y, count, span, 0);

            for (int i = 0; i < count; i++)
            {
				coverage = mask[maskOffset++];
                coverage = ((coverage + (coverage >> 7)) * alpha) >> 8;

                if (0 < coverage)
                {
                    // coverage never exceeds 256, so this test selects the same pixels as the !=
                    // 0x100 test in AddStore.
                    if (coverage < 0x100)
                    {
                        span[4 * i] = (byte)((((red - span[4 * i]) * coverage) + (span[4 * i] << 8)) >> 8);
                        span[(4 * i) + 1] = (byte)((((green - span[(4 * i) + 1]) * coverage) + (span[(4 * i) + 1] << 8)) >> 8);
                        span[(4 * i) + 2] = (byte)((((blue - span[(4 * i) + 2]) * coverage) + (span[(4 * i) + 2] << 8)) >> 8);
                        span[(4 * i) + 3] = (byte)((((0xFF - span[(4 * i) + 3]) * coverage) + (span[(4 * i) + 3] << 8)) >> 8);
                    }
                    else
                    {
                        span[4 * i] = color[0];
                        span[(4 * i) + 1] = color[1];
                        span[(4 * i) + 2] = color[2];
                        span[(4 * i) + 3] = 0xFF;
                    }
                }
            }

            target.SetSpan(x - target.X, y - target.Y, count, span, 0);
        }

        /// <summary>
        /// Dispatches one row by constant alpha and bytes per pixel. With alpha 255, rows of 1, 2
        /// or 4 bytes per pixel have their own routines and other counts use a per-pixel generic
        /// one. With alpha from 1 to 254, rows of 2 or 4 bytes per pixel have their own routines
        /// and everything else, one-byte rows included, goes to the generic one. An alpha of zero
        /// or below writes nothing.
        /// </summary>
        internal static void ReplaceBookmark(PdfRenderingSurface target, int x, int y, byte[] source, int sourceOffset, int channels, int count, int alpha, byte[] buffer)
        {
            if (alpha == 255)
            {
                if (channels == 1)
                {
                    PartitionCollection.QuoteActivity(target, x, y, source, sourceOffset, count, buffer);
                    return;
                }

                if (channels == 2)
                {
                    PartitionCollection.DetachBitmap(target, x, y, source, sourceOffset, count, buffer);
                    return;
                }

                if (channels == 4)
                {
                    PartitionCollection.OpenTreeNode(target, x, y, source, sourceOffset, count, buffer);
                    return;
                }

                PartitionCollection.OpenEmulator(target, x, y, source, sourceOffset, channels, count, buffer);
                return;
            }

            if (alpha > 0)
            {
                if (channels == 2)
                {
                    PartitionCollection.ListWindow(target, x, y, source, sourceOffset, count, alpha, buffer);
                    return;
                }

                if (channels == 4)
                {
                    PartitionCollection.DeleteSelection(target, x, y, source, sourceOffset, count, alpha, buffer);
                    return;
                }

                PartitionCollection.FormatMenuItem(target, x, y, source, sourceOffset, channels, count, alpha, buffer);
            }
        }

        /// <summary>
        /// Opaque composite with one byte per pixel. The target row is read into buffer, updated in
        /// place and written back, so buffer must hold at least count bytes.
        /// </summary>
        internal static void QuoteActivity(PdfRenderingSurface target, int x, int y, byte[] source, int sourceOffset, int count, byte[] buffer)
        {
            int factor = 0;
            int j = 0;
            target.GetSpan(x - target.X, y - target.Y, count, buffer, 0);

            for (; j < count; j++)
            {
                // The factor is built from the inverse of the current byte, which is read as the
                // source alpha.
                factor = StubList.LoadMenu((byte)(0xff - source[sourceOffset]));
                // The result is the source byte plus the target byte passed through ChangeTemplate
                // with that factor. sourceOffset advances once per pixel.
                buffer[j] = (byte)(source[sourceOffset++] + StubList.ChangeTemplate(buffer[j], factor));
            }

            target.SetSpan(x - target.X, y - target.Y, count, buffer, 0);
        }

        /// <summary>
        /// Opaque composite with two bytes per pixel, the second being alpha. buffer holds the
        /// target row and must have at least 2*count bytes.
        /// </summary>
        internal static void DetachBitmap(PdfRenderingSurface target, int x, int y, byte[] source, int sourceOffset, int count, byte[] buffer)
        {
            int factor = 0;
            int j = 0;
            target.GetSpan(x - target.X, y - target.Y, count, buffer, 0);

            for (; j < count; j++)
            {
                // The alpha is read before sourceOffset moves, so +1 still points at the current
                // pixel's alpha byte. Both bytes, alpha included, then use this one factor.
                factor = StubList.LoadMenu((byte)(0xff - source[sourceOffset + 1]));
                buffer[2 * j] = (byte)(source[sourceOffset++] + StubList.ChangeTemplate(buffer[2 * j], factor));
                buffer[(2 * j) + 1] = (byte)(source[sourceOffset++] + StubList.ChangeTemplate(buffer[(2 * j) + 1], factor));
            }

            target.SetSpan(x - target.X, y - target.Y, count, buffer, 0);
        }

        /// <summary>
        /// Opaque composite with four bytes per pixel, the fourth being alpha. buffer must hold at
        /// least 4*count bytes of target row.
        /// </summary>
        internal static void OpenTreeNode(PdfRenderingSurface target, int x, int y, byte[] source, int sourceOffset, int count, byte[] buffer)
        {
            int factor = 0;
            int j = 0;
            target.GetSpan(x - target.X, y - target.Y, count, buffer, 0);

            for (; j < count; j++)
            {
                // Read before the four increments below, so +3 addresses the alpha byte of the
                // current pixel.
                factor = StubList.LoadMenu((byte)(0xff - source[sourceOffset + 3]));
                buffer[4 * j] = (byte)(source[sourceOffset++] + StubList.ChangeTemplate(buffer[4 * j], factor));
                buffer[(4 * j) + 1] = (byte)(source[sourceOffset++] + StubList.ChangeTemplate(buffer[(4 * j) + 1], factor));
                buffer[(4 * j) + 2] = (byte)(source[sourceOffset++] + StubList.ChangeTemplate(buffer[(4 * j) + 2], factor));
                buffer[(4 * j) + 3] = (byte)(source[sourceOffset++] + StubList.ChangeTemplate(buffer[(4 * j) + 3], factor));
            }

            target.SetSpan(x - target.X, y - target.Y, count, buffer, 0);
        }

        /// <summary>
        /// Opaque composite for any channel count, done pixel by pixel. Each target pixel is read
        /// into buffer from index 128 and the result is built from index 0. buffer therefore needs
        /// 128 + channels bytes, and the two regions stay apart only while channels is at most 128.
        /// </summary>
        internal static void OpenEmulator(PdfRenderingSurface target, int x, int y, byte[] source, int sourceOffset, int channels, int count, byte[] buffer)
        {
            int factor = 0;
            int j = 0;

            while (0 < count--)
            {
                // The last byte of each source pixel is taken as its alpha.
                factor = StubList.LoadMenu((byte)(0xff - source[sourceOffset + channels - 1]));
                j = 0;
                target.GetPixel(x, y, buffer, 128);

                for (; j < channels; j++)
                    buffer[j] = (byte)(source[sourceOffset++] + StubList.ChangeTemplate(buffer[128 + j], factor));

                target.SetPixel(x, y, buffer, 0);
                x++;
            }
        }

        /// <summary>
        /// Partial-alpha composite with two bytes per pixel. The constant alpha goes through
        /// LoadMenu once. For each pixel, ChangeTemplate combines it with the pixel's own alpha
        /// byte into a factor, and UnregisterResource uses that factor to mix each source byte with
        /// the matching target byte.
        /// </summary>
        internal static void ListWindow(PdfRenderingSurface target, int x, int y, byte[] source, int sourceOffset, int count, int alpha, byte[] buffer)
        {
            alpha = StubList.LoadMenu(alpha);
            int factor = 0;

            while (0 < count--)
            {
                // Read before sourceOffset advances, so +1 addresses the current pixel's alpha.
                factor = StubList.ChangeTemplate(source[sourceOffset + 1], alpha);

                int read = target.GetPixel(x - target.X, y - target.Y, buffer, 0);
                buffer[0] = (byte)StubList.UnregisterResource(source[sourceOffset++], buffer[0], factor);
                buffer[1] = (byte)StubList.UnregisterResource(source[sourceOffset++], buffer[1], factor);

                // Only buffer[0] and buffer[1] change per pixel; the rest of buffer is left as is.
                target.SetPixel(x - target.X, y - target.Y, buffer, 0);
                x++;
            }
        }

        /// <summary>
        /// Four-byte counterpart of ListWindow, with the fourth source byte as the per-pixel alpha.
        /// </summary>
        internal static void DeleteSelection(PdfRenderingSurface target, int x, int y, byte[] source, int sourceOffset, int count, int alpha, byte[] buffer)
        {
            alpha = StubList.LoadMenu(alpha);
            int factor = 0;

            while (0 < count--)
            {
                // Taken before the four increments below, so +3 stays on the current pixel.
                factor = StubList.ChangeTemplate(source[sourceOffset + 3], alpha);

                int read = target.GetPixel(x - target.X, y - target.Y, buffer, 0);
                buffer[0] = (byte)StubList.UnregisterResource(source[sourceOffset++], buffer[0], factor);
                buffer[1] = (byte)StubList.UnregisterResource(source[sourceOffset++], buffer[1], factor);
                buffer[2] = (byte)StubList.UnregisterResource(source[sourceOffset++], buffer[2], factor);
                buffer[3] = (byte)StubList.UnregisterResource(source[sourceOffset++], buffer[3], factor);

                target.SetPixel(x - target.X, y - target.Y, buffer, 0);
                x++;
            }
        }

        /// <summary>
        /// Partial-alpha composite for any channel count, with the last source byte as alpha. It
        /// uses the same 128-byte split of buffer as OpenEmulator, so buffer needs 128 + channels
        /// bytes.
        /// </summary>
        internal static void FormatMenuItem(PdfRenderingSurface target, int x, int y, byte[] source, int sourceOffset, int channels, int count, int alpha, byte[] buffer)
        {
            int i = 0;

            alpha = StubList.LoadMenu(alpha);
            int factor = 0;

            while (0 < count--)
            {
                factor = StubList.ChangeTemplate(source[sourceOffset + channels - 1], alpha);
                i = 0;
                target.GetPixel(x, y, buffer, 128);

                for (; i < channels; i++)
                    buffer[i] = (byte)StubList.UnregisterResource(source[sourceOffset++], buffer[128 + i], factor);

                target.SetPixel(x, y, buffer, 0);
                x++;
            }
        }

        /// <summary>
        /// Composites source onto target through a third surface read as one byte per pixel,
        /// clipped to the overlap of all three bounds. No row buffer is allocated here, because
        /// each row routine fetches its own data.
        /// </summary>
        internal static void SplitStore(PdfRenderingSurface target, PdfRenderingSurface source, PdfRenderingSurface mask)
        {
            BoundingBox bounds = BoundingBox.Intersect(target.Bounds, source.Bounds);
            bounds = BoundingBox.Intersect(bounds, mask.Bounds);
            int x = bounds.X1;
            int y = bounds.Y1;
            int width = bounds.X2 - bounds.X1;
            int height = bounds.Y2 - bounds.Y1;

            if (width == 0 || height == 0)
                return;

            // The row routine is chosen by the source's bytes per pixel.
            int channels = source.SearchServer;

            while (0 < height--)
            {
                PartitionCollection.RebuildContext(target, source, mask, x, y, channels, width);
                y += 1;
            }
        }

        /// <summary>
        /// Routes one masked row: two and four bytes per pixel have their own routines, and any
        /// other count goes to the generic per-pixel one.
        /// </summary>
        internal static void RebuildContext(PdfRenderingSurface target, PdfRenderingSurface source, PdfRenderingSurface mask, int x, int y, int channels, int count)
        {
            if (channels == 2)
            {
                PartitionCollection.RemoveActivator(target, source, mask, x, y, count);
                return;
            }

            if (channels == 4)
            {
                PartitionCollection.SearchServer(target, source, mask, x, y, count);
                return;
            }

            PartitionCollection.ExitDisk(target, source, mask, x, y, channels, count);
        }

        /// <summary>
        /// Masked composite with two bytes per pixel, read one pixel at a time into small arrays
        /// allocated once per call. The mask byte becomes maskFactor through LoadMenu. ViewLine
        /// then receives each source byte with maskFactor and each target byte with the derived
        /// inverse.
        /// </summary>
        internal static void RemoveActivator(PdfRenderingSurface target, PdfRenderingSurface source, PdfRenderingSurface mask, int x, int y, int count)
        {
            byte[] previousSource = new byte[2];
            byte[] previousTarget = new byte[2];
            byte[] previousMask = new byte[1];

            while (0 < count--)
            {
                int sourceRead = source.GetPixel(x - source.X, y - source.Y, previousSource, 0);
                int targetRead = target.GetPixel(x - target.X, y - target.Y, previousTarget, 0);
                int maskRead = mask.GetPixel(x - mask.X, y - mask.Y, previousMask, 0);

                int maskFactor = previousMask[0];
                maskFactor = StubList.LoadMenu(maskFactor);
                // inverse is built from 255 minus the source alpha combined with the mask, then
                // converted by LoadMenu the same way as the mask byte.
                int inverse = StubList.ChangeTemplate(previousSource[1], maskFactor);
                inverse = 0xff - inverse;
                inverse = StubList.LoadMenu(inverse);

                previousTarget[1] = (byte)StubList.ViewLine(previousSource[1], maskFactor, previousTarget[1], inverse);
                previousTarget[0] = (byte)StubList.ViewLine(previousSource[0], maskFactor, previousTarget[0], inverse);

                target.SetPixel(x - target.X, y - target.Y, previousTarget, 0);
                x += 1;
            }
        }

        /// <summary>
        /// Span-based masked composite with four bytes per pixel. All three rows are fetched once,
        /// the target row is updated in place, and it is written back with a single SetSpan.
        /// </summary>
        internal static void SearchServer(PdfRenderingSurface target, PdfRenderingSurface source, PdfRenderingSurface mask, int x, int y, int count)
        {
            int maskFactor, inverse;
            // targetBuffer is sized by target.SearchServer but stepped by 4 below, so the target
            // must also use four bytes per pixel.
            byte[] sourceBuffer = new byte[count * source.SearchServer];
            byte[] targetBuffer = new byte[count * target.SearchServer];
            byte[] maskBuffer = new byte[count];

            source.GetSpan(x - source.X, y - source.Y, count, sourceBuffer, 0);
            int srcOffset = 0;
            target.GetSpan(x - target.X, y - target.Y, count, targetBuffer, 0);
            int dstOffset = 0;
            mask.GetSpan(x - mask.X, y - mask.Y, count, maskBuffer, 0);
            int maskOffset = 0;

            int remaining = count;

            while (0 < remaining--)
            {
                maskFactor = maskBuffer[maskOffset];

                // A zero mask byte skips the pixel and leaves its target bytes as fetched.
                if (0 < maskFactor)
                {
                    // When both mask and source alpha are 0xff, the source pixel is copied
                    // unchanged instead of blended.
                    if (maskFactor == 0xff && sourceBuffer[srcOffset + 3] == 0xff)
                    {
                        targetBuffer[dstOffset + 3] = sourceBuffer[srcOffset + 3];
                        targetBuffer[dstOffset] = sourceBuffer[srcOffset];
                        targetBuffer[dstOffset + 1] = sourceBuffer[srcOffset + 1];
                        targetBuffer[dstOffset + 2] = sourceBuffer[srcOffset + 2];
                    }
                    else
                    {
                        maskFactor = StubList.LoadMenu(maskFactor);

                        inverse = StubList.ChangeTemplate(sourceBuffer[srcOffset + 3], maskFactor);
                        inverse = 0xff - inverse;
                        inverse = StubList.LoadMenu(inverse);

                        targetBuffer[dstOffset + 3] = (byte)StubList.ViewLine(sourceBuffer[srcOffset + 3], maskFactor, targetBuffer[dstOffset + 3], inverse);
                        targetBuffer[dstOffset + 0] = (byte)StubList.ViewLine(sourceBuffer[srcOffset + 0], maskFactor, targetBuffer[dstOffset + 0], inverse);
                        targetBuffer[dstOffset + 1] = (byte)StubList.ViewLine(sourceBuffer[srcOffset + 1], maskFactor, targetBuffer[dstOffset + 1], inverse);
                        targetBuffer[dstOffset + 2] = (byte)StubList.ViewLine(sourceBuffer[srcOffset + 2], maskFactor, targetBuffer[dstOffset + 2], inverse);
                    }
                }

                // All three offsets advance even for skipped pixels, keeping the rows aligned.
                maskOffset += 1;
                srcOffset += 4;
                dstOffset += 4;
            }

            target.SetSpan(x - target.X, y - target.Y, count, targetBuffer, 0);
        }

        /// <summary>
        /// Masked composite for any channel count, one pixel at a time. The last byte of the source
        /// pixel is its alpha. targetPixel is sized by target.SearchServer and must hold at least
        /// channels bytes, since that many bytes are mixed.
        /// </summary>
        internal static void ExitDisk(PdfRenderingSurface target, PdfRenderingSurface source, PdfRenderingSurface mask, int x, int y, int channels, int count)
        {
            int maskFactor, inverse;

            byte[] sourcePixel = new byte[source.SearchServer];
            byte[] targetPixel = new byte[target.SearchServer];
            byte[] maskPixel = new byte[1];

            int i = 0;

            while (0 < count--)
            {
                i = 0;
                int sourceRead = source.GetPixel(x, y, sourcePixel, 0);
                int targetRead = target.GetPixel(x, y, targetPixel, 0);
                int maskRead = mask.GetPixel(x, y, maskPixel, 0);

                maskFactor = maskPixel[0];
                maskFactor = StubList.LoadMenu(maskFactor);

                inverse = StubList.ChangeTemplate(sourcePixel[sourcePixel.Length - 1], maskFactor);
                inverse = 0xff - inverse;
                inverse = StubList.LoadMenu(inverse);

                for (; i < channels; i = i + 1)
                    targetPixel[i] = (byte)StubList.ViewLine(sourcePixel[i], maskFactor, targetPixel[i], inverse);

                target.SetPixel(x, y, targetPixel, 0);
                x += 1;
            }
        }

        /// <summary>
        /// Composites source onto target under a blend mode, clipped to their common bounds and
        /// processed a row at a time. The source row array is allocated once and reused.
        /// </summary>
        internal static void ClearImage(PdfRenderingSurface target, PdfRenderingSurface source, int alpha, byte[] buffer, PdfBlendMode blendMode)
        {
            int x;
            int y;
            int w;
            int h;
            BoundingBox common = BoundingBox.Intersect(target.Bounds, source.Bounds);
            x = common.X1;
            y = common.Y1;
            w = common.X2 - common.X1;
            h = common.Y2 - common.Y1;

            if (0 == (w | h))
                return;

            byte[] backBuffer = new byte[w * source.SearchServer];

            // Four-byte sources whose mode is ordered at or after Hue in PdfBlendMode go to the
            // routine that blends three color channels together. Every other row goes through the
            // per-channel routine, so this test depends on the enum order.
            if (source.SearchServer == 4 && blendMode >= PdfBlendMode.Hue)
            {
                while (0 < h--)
                {
                    source.GetSpan(x - source.X, y - source.Y, w, backBuffer, 0);
                    ClearDatabase(target, x, y, backBuffer, 0, w, blendMode, buffer);
                    y += 1;
                }
            }
            else
            {
                while (0 < h--)
                {
                    source.GetSpan(x - source.X, y - source.Y, w, backBuffer, 0);
                    SortNetwork(target, x, y, backBuffer, 0, w, blendMode, buffer);
                    y += 1;
                }
            }
        }

        /// <summary>
        /// Per-channel blend of a source row onto the target row held in buffer. The last byte of
        /// each pixel is alpha in both rows. The other bytes are scaled up by their alpha, combined
        /// by the chosen mode, and folded back with both alphas into the stored bytes.
        /// </summary>
        internal static void SortNetwork(PdfRenderingSurface target, int x, int y, byte[] source, int sourceOffset, int count, PdfBlendMode blendMode, byte[] buffer)
        {
            int channels = target.SearchServer;
            int channelCount = channels - 1;
            target.GetSpan(x - target.X, y - target.Y, count, buffer, 0);
            int bgOffset = 0;
            int i;
            int remaining = count;

            while (0 < remaining--)
            {
                int fgAlpha = source[sourceOffset + channelCount];
                int bgAlpha = buffer[bgOffset + channelCount];
                // resultAlpha comes from the same helper the Multiply case uses. The stored alpha
                // below is then bgAlpha + fgAlpha - resultAlpha.
                int resultAlpha = StubList.ReplaceBookmark(fgAlpha, bgAlpha);
                // (c*im)>>8 scales a stored byte by about 255/alpha: with alpha 128 and stored 64,
                // im is 510 and fg becomes 127. A zero alpha gives 0 here instead of dividing by
                // zero.
                int im = 0 != fgAlpha ? 0xFF00 / fgAlpha : 0;
                int inm = 0 != bgAlpha ? 0xFF00 / bgAlpha : 0;

                i = 0;

                for (; i < channelCount; i++)
                {
                    int fg = (source[sourceOffset + i] * im) >> 8;
                    int bg = (buffer[bgOffset + i] * inm) >> 8;

                    // A mode with no case in the switch keeps r at 0xff.
                    int r = 0xff;

                    switch (blendMode)
                    {
                        case PdfBlendMode.Normal:
                            r = fg;
                            break;
                        case PdfBlendMode.Multiply:
                            r = StubList.ReplaceBookmark(bg, fg);
                            break;
                        case PdfBlendMode.Screen:
                            r = StubList.QuoteActivity(bg, fg);
                            break;
                        case PdfBlendMode.Overlay:
                            r = StubList.DetachBitmap(fg, bg);
                            break;
                        case PdfBlendMode.Darken:
                            r = bg < fg ? bg : fg;
                            break;
                        case PdfBlendMode.Lighten:
                            r = bg > fg ? bg : fg;
                            break;
                        case PdfBlendMode.ColorDodge:
                            r = StubList.OpenTreeNode(bg, fg);
                            break;
                        case PdfBlendMode.ColorBurn:
                            r = StubList.OpenEmulator(bg, fg);
                            break;
                        case PdfBlendMode.HardLight:
                            r = StubList.DetachBitmap(bg, fg);
                            break;
                        case PdfBlendMode.SoftLight:
                            r = StubList.ListWindow(bg, fg);
                            break;
                        case PdfBlendMode.Difference:
                            r = Math.Abs(bg - fg);
                            break;
                        case PdfBlendMode.Exclusion:
                            r = bg + fg - (StubList.ReplaceBookmark(bg, fg) << 1);
                            break;
                    }

                    // Each color byte is the sum of three terms passed through ReplaceBookmark:
                    // the target byte with 0xff - fgAlpha, the source byte with 0xFF - bgAlpha,
                    // and the blend result r with resultAlpha. The first two terms use the stored
                    // bytes, not the scaled ones.
                    buffer[bgOffset + i] = (byte)(StubList.ReplaceBookmark(0xff - fgAlpha, buffer[bgOffset + i]) + StubList.ReplaceBookmark(0xFF - bgAlpha, source[sourceOffset + i]) + StubList.ReplaceBookmark(resultAlpha, r));
                }

                // After the loop i equals channelCount, so this writes the alpha byte from the two
                // alphas captured before the color bytes changed.
                buffer[bgOffset + i] = (byte)(bgAlpha + fgAlpha - resultAlpha);

                // Both rows share the target's bytes per pixel, so the source must have the same
                // layout.
                sourceOffset += channels;
                bgOffset += channels;
            }

            target.SetSpan(x - target.X, y - target.Y, count, buffer, 0);
        }

        /// <summary>
        /// Four-byte blend for modes that need all three color channels at once. Bytes 0 to 2 are
        /// scaled by their alpha as in SortNetwork and passed to the helper chosen by mode, which
        /// returns three values. Those values are then folded back with both alphas.
        /// </summary>
        internal static void ClearDatabase(PdfRenderingSurface target, int x, int y, byte[] source, int sourceOffset, int count, PdfBlendMode blendMode, byte[] buffer)
        {
            target.GetSpan(x - target.X, y - target.Y, count, buffer, 0);
            int bgOffset = 0;
            int r = 255;
            int g = 255;
            int bb = 255;

            int remaining = count;

            while (0 < remaining--)
            {
                int fgAlpha = source[sourceOffset + 3];
                int bgAlpha = buffer[bgOffset + 3];
                int resultAlpha = StubList.ReplaceBookmark(fgAlpha, bgAlpha);
                int im = 0 != fgAlpha ? 0xFF00 / fgAlpha : 0;
                int inm = 0 != bgAlpha ? 0xFF00 / bgAlpha : 0;

                int fgb = (source[sourceOffset + 2] * im) >> 8;
                int fgg = (source[sourceOffset + 1] * im) >> 8;
                int fgr = (source[sourceOffset] * im) >> 8;

                int bgb = (buffer[bgOffset + 2] * inm) >> 8;
                int bgg = (buffer[bgOffset + 1] * inm) >> 8;
                int bgr = (buffer[bgOffset] * inm) >> 8;

                // Hue and any mode without its own case share the first branch.
                switch (blendMode)
                {
                    case PdfBlendMode.Hue:
                    default:
                        // The channels go in as bytes 2, 1 and 0 of each pixel, and the outputs
                        // come back in the same order. r is written to byte 2, g to byte 1 and bb
                        // to byte 0 below.
                        StubList.FormatMenuItem(bgb, bgg, bgr, fgb, fgg, fgr, out r, out g, out bb);
                        break;
                    case PdfBlendMode.Saturation:
                        StubList.RebuildContext(bgb, bgg, bgr, fgb, fgg, fgr, out r, out g, out bb);
                        break;
                    case PdfBlendMode.Color:
                        StubList.DeleteSelection(bgb, bgg, bgr, fgb, fgg, fgr, out r, out g, out bb);
                        break;
                    case PdfBlendMode.Luminosity:
                        StubList.SplitStore(bgb, bgg, bgr, fgb, fgg, fgr, out r, out g, out bb);
                        break;
                }

                buffer[bgOffset + 2] = (byte)(StubList.ReplaceBookmark(0xff - fgAlpha, buffer[bgOffset + 2]) + StubList.ReplaceBookmark(0xFF - bgAlpha, source[sourceOffset + 2]) + StubList.ReplaceBookmark(resultAlpha, r));
                buffer[bgOffset + 1] = (byte)(StubList.ReplaceBookmark(0xff - fgAlpha, buffer[bgOffset + 1]) + StubList.ReplaceBookmark(0xFF - bgAlpha, source[sourceOffset + 1]) + StubList.ReplaceBookmark(resultAlpha, g));
                buffer[bgOffset] = (byte)(StubList.ReplaceBookmark(0xff - fgAlpha, buffer[bgOffset]) + StubList.ReplaceBookmark(0xFF - bgAlpha, source[sourceOffset]) + StubList.ReplaceBookmark(resultAlpha, bb));
                // Alpha is written last, using fgAlpha and bgAlpha captured at the top of the
                // pass.
                buffer[bgOffset + 3] = (byte)(bgAlpha + fgAlpha - resultAlpha);

                // Source and target pixels are both four bytes here.
                sourceOffset += 4;
                bgOffset += 4;
            }

            target.SetSpan(x - target.X, y - target.Y, count, buffer, 0);
        }

    }
}
