/*
 * Turns a PDF image stream object into a PdfVisualImage. Decode reads size, bits per component,
 * color space, Decode array and chroma key from the stream dictionary, runs the data through its
 * filters or marks JPEG and JPEG 2000 data as encoded, and post-processes raw samples in place. A
 * Mask or SMask stream is decoded by a recursive Decode call and attached as a second image. When
 * the context selects the next-gen engine, ConvertForNextGenEngine reshapes the samples into 8-bit
 * RGB, RGBA, BGRA or palettized data, optionally pads rows to 4 bytes, and merges masks into the
 * alpha byte. The helpers rewrite Strips[0] of a PdfImageStream and return the same image object.
 */
#region Using

using System;
using System.ComponentModel;

using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.NetStandard;

#endregion

namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// Low level API. Not supported.
    /// Image decoder class.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class PdfImageDecoder
    {
        /// <summary>
        /// Decode a specified image stream with default options.
        /// </summary>
        /// <param name="imageObject">Image stream object.</param>
        /// <returns>Returns PdfVisualImage object that describes a decoded image.</returns>
        internal static PdfVisualImage RebuildControl(PdfCosStream imageObject)
        {
            // Takes the plain path: JPEG data is decoded and masks are not. With a null context,
            // neither the rendering copy nor the next-gen conversion can run.
            return Decode(imageObject, true, false, false, null);
        }

        /// <summary>
        /// This API supports the PDF infrastructure.
        /// Decode a specified image stream.
        /// </summary>
        /// <param name="imageObject">Image stream object.</param>
        /// <param name="decodeJpeg">Specifies whether to decode jpeg stream or not.</param>
        /// <param name="decodeMask">Indicates whether mask streams should be decoded or not.</param>
        /// <param name="isMask">Indicates whether a stream is a mask or not.</param>
        /// <param name="context">Defines image decoder context object.</param>
        /// <returns>Returns a decoded PdfVisualImage object.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static PdfVisualImage Decode(PdfCosStream imageObject, bool decodeJpeg, bool decodeMask, bool isMask, PdfImageDecoderContext context)
        {
            // The next-gen options take effect only when a context asks for that engine, so BGRA
            // order and 4-byte row alignment are ignored otherwise. Force32Bit is read from any
            // context, but it is only passed to ConvertForNextGenEngine, which runs only under the
            // new engine.
            bool isNewEngine = (context != null) && context.DecodeForNextGenEngine;
            bool decodeToBgra = isNewEngine && context.DecodeToBgra;
            bool stripeAlignment = isNewEngine && context.AlignStrideTo4Bytes;
            bool force32Bit = context?.Force32BitImages == true;

            // Width and height are fetched with 0 as the fallback argument. A negative value later
            // skips decoding and leaves the image without sample data.
            int imageWidth = imageObject.InsertDrive(PdfNames.Width, 0);
            int imageHeight = imageObject.InsertDrive(PdfNames.Height, 0);

            // 8 is the fallback argument for BitsPerComponent. An image mask overrides it with 1
            // just below.
            int bitsPerComponent = imageObject.InsertDrive(PdfNames.BitsPerComponent, 8);

            int colorComponentCount = 0;
            // An image mask is always one 1-bit component, and the ColorSpace test that follows
            // ignores its ColorSpace entry.
            bool isImageMask = imageObject.GetKeyValueAsBool(PdfNames.ImageMask, false);
            if (isImageMask)
            {
                bitsPerComponent = 1;
                colorComponentCount = 1;
            }

            PdfColorSpace colorSpace = null;
            if (imageObject[PdfNames.ColorSpace] != null && !isImageMask)
            {
                // The component count of this color space sets the row stride and how many min/max
                // pairs the decode array holds. Without a ColorSpace entry the count stays 0; the
                // JPEG 2000 branch later replaces it by guessing from the decoded length.
                colorSpace = PdfColorSpace.CreateFromCosColorSpace(imageObject[PdfNames.ColorSpace]);
                colorComponentCount = colorSpace.ColorComponentCount;
            }

            // Built now from the dictionary values. JPEG 2000 images get it rebuilt once their
            // color space and component count are settled.
            double[] decode = BuildDecode(imageObject, colorSpace, colorComponentCount, bitsPerComponent);

            // Non-null only when the Mask entry is an array. A Mask that is a stream is picked up
            // later as a mask image.
            int[] mask = GetChromaKeyMask(imageObject, colorComponentCount);
            PdfVisualImageFormat imageFormat = PdfVisualImageFormat.Raw;

            // imageStream stays null when decoding is skipped. alphaChannelStream is set only by
            // the JPEG 2000 RGBA split further down.
            PdfImageStream imageStream = null;
            PdfBlockStream alphaChannelStream = null;

            // The Filter entry is tested as text, so a filter chain that contains DCT or JPX
            // anywhere counts as JPEG or JPEG 2000.
            string filters = imageObject.GetKeyValueAsString(PdfNames.Filter, "");
            bool isJpeg = filters.IndexOf("/DCT") != -1;
            bool isJpeg2000 = filters.IndexOf("/JPX") != -1;
            int extraChannels = 0;
            if (isJpeg2000)
            {
                // SMaskInData adds channels to each JPEG 2000 pixel, so it is counted into the row
                // size. It also sets the dontDecodeMask flag passed to DecodeImageStream, which is
                // true only when the value is 0.
                extraChannels = imageObject.InsertDrive("/SMaskInData", 0);
            }

            // With decodeJpeg false, JPEG and JPEG 2000 images are tagged with their encoded
            // format. Because the format is then no longer Raw, the raw post-processing further
            // down is skipped for them.
            if (!decodeJpeg)
            {
                if (isJpeg)
                    imageFormat = PdfVisualImageFormat.Jpeg;
                else if (isJpeg2000)
                    imageFormat = PdfVisualImageFormat.Jpeg2000;
            }

            // decoding is skipped when the sample buffer would reach 2 GB
            double rowBytes = ((double)imageWidth * ((long)colorComponentCount + extraChannels) * bitsPerComponent + 7) / 8;
            // The row size is first computed in double, so huge dimensions cannot wrap around
            // before the limit checks. For example, width 1000 with 3 components at 8 bits gives
            // (24000 + 7) / 8 = 3000 bytes per row, and width 10 at 1 bit gives 2 bytes.
            int stride = 0;
            // A negative value, or a row or whole buffer of int.MaxValue bytes or more, skips
            // decoding. imageStream then stays null and only the dictionary values reach the
            // result.
            if (imageWidth >= 0 && imageHeight >= 0 && bitsPerComponent >= 0 && extraChannels >= 0
                && rowBytes < int.MaxValue && rowBytes * imageHeight < int.MaxValue)
            {
                // The same formula in long arithmetic, now known to fit in an int. The + 7 rounds
                // a partial last byte up.
                stride = (int)(((long)imageWidth * ((long)colorComponentCount + extraChannels) * bitsPerComponent + 7) / 8);
                // The rendering copy path is taken only for 8-bit data whose ColorSpace reads
                // DeviceRGB or DeviceCMYK, with a single DCTDecode filter and no Decode array, as
                // CanCopyStream checks.
                bool copy = (context != null) && context.DecodeForRendering && CanCopyStream(imageObject);
                if (copy)
                {
                    // CopyStream writes 3 bytes per pixel, so the color space becomes RGB whatever
                    // the dictionary says. None of the JPEG 2000 handling or raw post-processing
                    // below runs on this path.
                    imageStream = CopyStream(imageObject, imageWidth, imageHeight);
                    colorSpace = new PdfRgbColorSpace();
                }
                else
                {
                    // Width and height are passed by reference, so the filters may change them.
                    // Every size check after this call uses the returned values.
                    imageStream = DecodeImageStream(imageObject, stride,
                        decodeJpeg, extraChannels == 0, ref imageWidth, ref imageHeight);

                    // An empty result is treated the same as no data at all.
                    if ((imageStream != null) && (imageStream.Length == 0))
                        imageStream = null;

                    // The color space of JPEG 2000 data is guessed from the decoded length:
                    // 1 byte / pixel (gray), 3 bytes / pixel (RGB) or 4 bytes / pixel (CMYK)
                    if (imageStream != null && isJpeg2000)
                    {
                        // The color space is guessed only when the dictionary gives none. For a
                        // 100 x 50 image, 5000 bytes means gray, 15000 RGB and 20000 CMYK. The
                        // Decode entry is removed from the dictionary itself, so the rebuilt
                        // decode array falls back to its defaults.
                        if (colorSpace == null)
                        {
                            if (imageStream.Length == imageWidth * imageHeight)
                            {
                                colorSpace = new PdfGrayColorSpace();
                                imageObject[PdfNames.Decode] = null;
                                colorComponentCount = 1;
                            }

                            if (imageStream.Length == imageWidth * imageHeight * 3)
                            {
                                colorSpace = new PdfRgbColorSpace();
                                imageObject[PdfNames.Decode] = null;
                                colorComponentCount = 3;
                            }

                            if (imageStream.Length == imageWidth * imageHeight * 4)
                            {
                                colorSpace = new PdfCmykColorSpace();
                                imageObject[PdfNames.Decode] = null;
                                colorComponentCount = 4;
                            }
                        }

                        // DeviceN samples are replaced by gray or RGB data through the color
                        // space's own RGB conversion, and the color space is replaced to match.
                        if (colorSpace != null && colorSpace.Type == PdfColorSpaceType.DeviceN)
                        {
                            PdfDeviceNColorSpace deviceNcolorspace = colorSpace as PdfDeviceNColorSpace;

                            int cc = deviceNcolorspace.ColorComponentCount;

                            byte[] rgb = new byte[3];
                            double[] c = null;
                            // With one component, a 256-entry table maps each sample value to the
                            // mean of its RGB result, rounded by adding 0.5, and every byte of the
                            // stream is rewritten through that table.
                            if (cc == 1)
                            {
                                byte[] table = new byte[256];
                                c = new double[1];
                                for (int i = 0; i < table.Length; i++)
                                {
                                    c[0] = i / 255.0;
                                    deviceNcolorspace.ConvertToRgb(c, 0, rgb, 0);
                                    // For sample 128, c is about 0.502; if the conversion gave
                                    // (100, 120, 140), the table entry would be 120.
                                    table[i] = (byte)((rgb[0] + rgb[1] + rgb[2]) / 3.0 + 0.5);
                                }

                                // Rewinding lets the loop rewrite the stream from its start, with
                                // one WriteByte for each byte of its length.
                                imageStream.Position = 0;

                                for (int i = 0; i < imageStream.Length; ++i)
                                    imageStream.WriteByte(table[imageStream.Peek()]);
                                colorSpace = new PdfGrayColorSpace();
                            }
                            else
                            {
                                // With several components, each group of cc bytes is read, scaled
                                // to 0..1, converted and written as 3 RGB bytes into a new stream
                                // of width x 3 bytes per row.
                                PdfImageStream ms = new PdfImageStream(imageWidth * 3, imageHeight);

                                imageStream.Position = 0;
                                byte[] buffer = new byte[cc];
                                c = new double[cc];
                                int num;
                                while (true)
                                {
                                    // A short read, including one at the end of the data, ends the
                                    // loop, so a trailing partial pixel is dropped.
                                    num = imageStream.Read(buffer, 0, cc);
                                    if (num != cc) break;
                                    for (int i = 0; i < cc; ++i)
                                        c[i] = buffer[i] / 255.0;
                                    deviceNcolorspace.ConvertToRgb(c, 0, rgb, 0);
                                    ms.Write(rgb, 0, 3);
                                }

                                imageStream = ms;
                                colorSpace = new PdfRgbColorSpace();
                            }
                        }

                        // For RGB, or for ICC whose alternate is RGB, a length of exactly 4 bytes
                        // per pixel is handled as an RGBA layout. Lab images and all other color
                        // spaces are not examined here.
                        if (colorSpace != null && colorSpace.Type != PdfColorSpaceType.Lab)
                        {
                            if (colorSpace.Type == PdfColorSpaceType.IccBased || colorSpace.Type == PdfColorSpaceType.Rgb)
                            {
                                // isRgb starts true because a plain RGB space has no alternate to
                                // check.
                                bool isRgb = true;
                                PdfIccColorSpace iccColorSpace = colorSpace as PdfIccColorSpace;
                                if (iccColorSpace != null)
                                {
                                    isRgb = iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Rgb;
                                }

                                if (isRgb)
                                {
                                    // For a 100 x 50 image the RGBA length is 20000 bytes; any
                                    // other length leaves the stream as it is.
                                    int streamLength = imageWidth * imageHeight * 4;
                                    if (imageStream.Length == streamLength)
                                    {
                                        // The new engine keeps the RGBA layout. Unless SMaskInData
                                        // is exactly 1, every fourth byte in each strip is set to
                                        // 255, making all pixels opaque.
                                        if (isNewEngine)
                                        {
                                            if (extraChannels != 1)
                                            {
                                                var strips = imageStream.Strips;
                                                for (int i = 0; i < strips.Length; i++)
                                                {
                                                    for (int j = 0; j < strips[i].Length; j += 4)
                                                    {
                                                        strips[i][j + 3] = 255;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // remove 4th byte in RGBA, stride updated
                                            stride = (imageWidth * colorComponentCount * bitsPerComponent + 7) / 8;

                                            // Other engines get a packed 3-byte-per-pixel stream,
                                            // for example 300 bytes per row at width 100, while
                                            // each fourth byte goes to a separate alpha stream.
                                            var ms = new PdfImageStream(stride, imageHeight);

                                            alphaChannelStream = new PdfBlockStream();

                                            byte[] data = new byte[4];
                                            for (int i = 0; i < streamLength; i += 4)
                                            {
                                                // Each pass reads one RGBA pixel. Its first 3 bytes
                                                // go to the new image stream and its fourth byte to
                                                // alphaChannelStream.
                                                int numRead = imageStream.Read(data, 0, 4);

                                                ms.Write(data, 0, 3);
                                                alphaChannelStream.WriteByte(data[3]);
                                            }

                                            // Both streams are rewound so that later readers start
                                            // at the first pixel.
                                            alphaChannelStream.Position = 0;
                                            ms.Position = 0;

                                            imageStream = ms;

                                            // The split-off alpha is kept only when SMaskInData is
                                            // 1. It then becomes the image's 8-bit gray mask
                                            // further down.
                                            if (extraChannels != 1)
                                                alphaChannelStream = null;
                                        }
                                    }
                                }
                            }
                        }

                        // Rebuilt because the color space, the component count and the
                        // dictionary's Decode entry may all have changed above.
                        decode = BuildDecode(imageObject, colorSpace, colorComponentCount, bitsPerComponent);
                    }

                    // Post-process raw decoded samples.
                    if ((imageFormat == PdfVisualImageFormat.Raw) && (imageStream != null))
                    {
                        // A stream without strips is copied into a strip-backed stream of height x
                        // stride bytes, because the loops below index Strips directly. Bytes that
                        // the source cannot supply stay zero.
                        if (imageStream.Strips == null)
                        {
                            PdfImageStream rawStream = new PdfImageStream(stride, imageHeight);
                            byte[] buffer = new byte[imageHeight * stride];
                            int readed = imageStream.Read(buffer, 0, buffer.Length);
                            rawStream.Write(buffer, 0, buffer.Length);
                            imageStream = rawStream;
                            imageStream.Position = 0;
                        }

                        // A gray image whose data holds three times the expected bytes is
                        // collapsed to one byte per pixel by averaging each triplet. For example,
                        // (30 + 60 + 90) / 3 = 60.
                        if (imageStream.Length == imageHeight * stride * 3)
                        {
                            if (colorSpace != null)
                            {
                                if (colorSpace.Type == PdfColorSpaceType.Gray)
                                {
                                    imageStream.Position = 0;
                                    PdfImageStream rgbStream = new PdfImageStream(stride, imageHeight);

                                    byte[] rgb = new byte[3];
                                    while (imageStream.Read(rgb, 0, rgb.Length) == rgb.Length)
                                        rgbStream.WriteByte((byte)((rgb[0] + rgb[1] + rgb[2]) / 3));

                                    imageStream = rgbStream;
                                    imageStream.Position = 0;
                                }
                            }
                        }

                        // Every byte of an image mask is inverted, which flips all eight packed
                        // 1-bit samples in it.
                        if (isImageMask)
                        {
                            for (int i = 0; i < imageStream.Strips.Length; i++)
                            {
                                for (int j = 0; j < imageStream.Strips[i].Length; j++)
                                    imageStream.Strips[i][j] = (byte)~imageStream.Strips[i][j];
                            }
                        }

                        // Indexed images use the highest index as the decode limit, for example
                        // 255 at 8 bits or 15 at 4 bits. All other images are rescaled per
                        // component by ApplyDecode.
                        if (colorSpace != null && colorSpace.Type == PdfColorSpaceType.Indexed)
                        {
                            ApplyIndexedDecode(imageStream, decode, (1 << bitsPerComponent) - 1);
                        }
                        else
                        {
                            ApplyDecode(imageStream, decode, colorComponentCount);
                        }
                    }
                }
            }

            // The result is built even when no sample data was produced. It takes the width and
            // height as the filters left them.
            PdfVisualImage visualImage = new PdfVisualImage();
            visualImage.CosStream = imageObject;
            visualImage.ImageFormat = imageFormat;
            visualImage.ImageStream = imageStream;
            visualImage.BitsPerComponent = bitsPerComponent;
            visualImage.ColorSpace = colorSpace;
            visualImage.Width = imageWidth;
            visualImage.Height = imageHeight;
            visualImage.IsImageMask = isImageMask;
            visualImage.ChromaKeyMask = mask;

            // A Mask stream is chosen over an SMask. A Mask array was already read as the chroma
            // key and fails the stream cast here.
            if (decodeMask)
            {
                PdfCosStream maskStream = imageObject[PdfNames.Mask] as PdfCosStream;
                if (maskStream == null)
                    maskStream = imageObject[PdfNames.SMask] as PdfCosStream;

                if (maskStream != null)
                {
                    // Row alignment is switched off while the mask is decoded, so its rows stay
                    // packed the way the Apply mask routines index them; the caller's setting is
                    // restored afterwards. Passing isMask as true keeps the mask out of the
                    // next-gen conversion.
                    if (stripeAlignment && context != null)
                        context.AlignStrideTo4Bytes = false;
                    visualImage.Mask = Decode(maskStream, true, false, true, context);
                    if (context != null)
                        context.AlignStrideTo4Bytes = stripeAlignment;
                }
            }

            // Alpha split from JPEG 2000 RGBA data becomes an 8-bit gray mask of the same size as
            // the image. It replaces any mask decoded just above.
            if (alphaChannelStream != null)
            {
                PdfVisualImage maskImage = new PdfVisualImage();
                maskImage.CosStream = imageObject;
                maskImage.ImageStream = alphaChannelStream;
                maskImage.BitsPerComponent = 8;
                maskImage.ColorSpace = new PdfGrayColorSpace();
                maskImage.Width = imageWidth;
                maskImage.Height = imageHeight;
                visualImage.Mask = maskImage;
            }

            // Only the outermost image is converted. The conversion returns null for color space
            // and bit depth pairs it has no case for.
            if (isNewEngine && !isMask)
                visualImage = ConvertForNextGenEngine(visualImage, decodeToBgra, context.DecodeForNextGenNativeEngine, stripeAlignment, force32Bit);

            return visualImage;
        }

        private static PdfImageStream DecodeImageStream(PdfCosStream imageObject, int stride, bool decodeJpeg, bool dontDecodeMask, ref int imageWidth, ref int imageHeight)
        {
            // Decoding runs on a clone of the internal stream. When EnableReference is false the
            // clone starts at 0. When it is true the clone starts at the original's current
            // position, and afterwards the original is moved to where the clone stopped.
            PdfStream strm = imageObject.InternalStream.Clone();
            if (imageObject.EnableReference == false)
                strm.Position = 0;

            PdfCosArray filters = new PdfCosArray();
            PdfCosArray filterParams = new PdfCosArray();
            // Two empty arrays are passed to Filter.RebuildControl and then, together with the
            // clone, the flags, the stride and the size, to Filter.BuildBuilder.
            Filter.RebuildControl(imageObject, filters, filterParams);
            if (imageObject.EnableReference == true)
                strm.Position = imageObject.InternalStream.Position;
            PdfImageStream imageStream = Filter.BuildBuilder(strm, filters, filterParams, decodeJpeg,
                imageObject.EnableReference, dontDecodeMask, stride, ref imageWidth, ref imageHeight);
            if (imageObject.EnableReference == true)
                imageObject.InternalStream.Position = strm.Position;

            return imageStream;
        }

        private static double[] BuildDecode(PdfCosStream imageObject, PdfColorSpace colorSpace, int colorComponentCount, int bitsPerComponent)
        {
            // The array always has 64 slots, which is room for 32 min/max pairs; unused slots stay
            // 0.
            double[] decode = new double[64];
            PdfCosArray cosDecode = imageObject[PdfNames.Decode] as PdfCosArray;
            if (cosDecode != null)
            {
                // An explicit Decode array is copied up to two values per component. A short array
                // leaves the remaining pairs at 0, and extra values are ignored.
                double[] array = cosDecode.ReplaceContext();
                int num = Math.Min(colorComponentCount * 2, array.Length);
                for (int i = 0; i < num; i++)
                {
                    decode[i] = array[i];
                }
                return decode;
            }
            int num2;
            // The defaults are [0 1] per component, or [0 2^bpc-1] for indexed images. RGB
            // therefore gets 0,1,0,1,0,1 and a 4-bit indexed image gets 0,15.
            if (colorSpace == null || colorSpace.Type != PdfColorSpaceType.Indexed)
            {
                num2 = 1;
            }
            else
            {
                num2 = (1 << bitsPerComponent) - 1;
            }
            double d = num2;
            for (int j = 0; j < colorComponentCount * 2; j++)
            {
                decode[j] = (((j & 1) == 1) ? d : 0.0);
            }
            return decode;
        }

        private static int[] GetChromaKeyMask(PdfCosStream imageObject, int colorComponentCount)
        {
            int[] mask = null;

            // Only an array Mask is a chroma key. The result has exactly two ints per component,
            // min then max, padded with 0 when the array is short; with no such entry it is null.
            PdfCosArray cosMask = imageObject[PdfNames.Mask] as PdfCosArray;
            if (cosMask != null)
            {
                int[] imask = cosMask.SaveEditor();
                int num = Math.Min(imask.Length, colorComponentCount * 2);
                mask = new int[colorComponentCount * 2];
                for (int i = 0; i < num; i++)
                {
                    mask[i] = imask[i];
                }
            }

            return mask;
        }

        private static void ApplyIndexedDecode(PdfImageStream imageStream, double[] imageDecode, int maxDecode)
        {
            // The decode limits are turned into fixed point with 8 fractional bits. The default
            // range 0..maxDecode returns at once and leaves the data untouched.
            int min = (int)imageDecode[0] * 256;
            int max = (int)imageDecode[1] * 256;

            int MIN = min;
            int scale = (max - min) / maxDecode;
            if (min == 0 && max == maxDecode * 256)
                return;

            // At 1 bit, any non-default range is handled by inverting every byte, which flips its
            // eight packed samples.
            if (maxDecode == 1)
            {
                // invert
                for (int i = 0; i < imageStream.Strips.Length; i++)
                {
                    for (int j = 0; j < imageStream.Strips[i].Length; j++)
                        imageStream.Strips[i][j] = (byte)~imageStream.Strips[i][j];
                }
            }
            else
            {
                // Check and correct according decode...
                for (int i = 0; i < imageStream.Strips.Length; i++)
                {
                    // Each byte becomes (MIN + ((v << 8) * scale >> 8)) >> 8. With a 4-bit
                    // reversed range [15 0], MIN is 3840 and scale is -256, so v = 3 gives (3840 -
                    // 768) >> 8 = 12.
                    for (int j = 0; j < imageStream.Strips[i].Length; j++)
                        imageStream.Strips[i][j] = (byte)(MIN + ((imageStream.Strips[i][j] << 8) * scale >> 8) >> 8);
                }
            }
        }

        private static void ApplyDecode(PdfImageStream imageStream, double[] imageDecode, int colorComponentCount)
        {
            // Starts and ranges are held in 0..255 units, for up to 32 components.
            int[] aux_data_0 = new int[32];
            int[] aux_data_1 = new int[32];

            bool nonDefDecode = false;

            for (int i = 0; i < colorComponentCount; i++)
            {
                // Decode values are scaled by 255, so [0 1] gives start 0 and range 255, and [1 0]
                // gives start 255 and range -255. Any pair other than 0 and 255 marks the image
                // for rewriting.
                int start = (int)(imageDecode[i * 2] * 255);
                int stop = (int)(imageDecode[i * 2 + 1] * 255);

                aux_data_0[i] = start;
                aux_data_1[i] = stop - start;

                nonDefDecode |= (start != 0) || (stop != 255);
            }

            // With all pairs at their defaults, or with zero components, the data is left
            // untouched.
            if (nonDefDecode)
            {
                int datai = 0;

                // The starting position is remembered so the stream can be rewound after the
                // rewrite.
                long startPosition = imageStream.Position;

                // Bytes are treated as 8-bit samples in component order. Each one is replaced by
                // its start plus PdfMath.RebuildControl of the sample and the range, and the loop
                // ends when Peek returns -1.
                while (true)
                {
                    if (imageStream.Peek() == -1) break;
                    for (int i = 0; i < colorComponentCount; i++)
                    {
                        datai = imageStream.Peek();
                        datai = aux_data_0[i] + PdfMath.RebuildControl(datai, aux_data_1[i]);
                        // Only the upper end is clamped, so the result fits into the byte written
                        // back.
                        if (datai > 255)
                            datai = 255;
                        imageStream.WriteByte((byte)datai);
                    }
                }
                imageStream.Position = startPosition;
            }
        }

        private static PdfImageStream CopyStream(PdfCosStream imageObject, int imageWidth, int imageHeight)
        {
            // The output holds 3 bytes per pixel regardless of the source color space.
            PdfImageStream imageStream = new PdfImageStream(imageWidth * 3, imageHeight);

            // The whole compressed stream is decoded from position 0, with partial decoding
            // switched off.
            imageObject.InternalStream.Position = 0;
            DctDecodeFilter fs = new DctDecodeFilter(imageObject);
            fs.PartialDecode = false;
            fs.Decode(imageObject.InternalStream, imageStream, true, false);

            return imageStream;
        }

        private static bool CanCopyStream(PdfCosStream imageObject)
        {
            // BitsPerComponent uses 0 as the fallback here, so a missing entry rules out the copy.
            int bitsPerComponent = imageObject.InsertDrive(PdfNames.BitsPerComponent, 0);
            string colorSpace = imageObject.GetKeyValueAsString(PdfNames.ColorSpace, "");

            PdfCosArray filter = imageObject[PdfNames.Filter] as PdfCosArray;

            PdfCosArray decode = imageObject[PdfNames.Decode] as PdfCosArray;

            // A single filter name is wrapped into an array so that both forms go through the same
            // check.
            if (filter == null)
            {
                PdfCosName filter1 = imageObject[PdfNames.Filter] as PdfCosName;
                if (filter1 != null)
                {
                    filter = new PdfCosArray();
                    filter.Add(filter1);
                }
            }

            bool onlyDCT = false;

            // Exactly one filter, named /DCTDecode, is accepted. ColorSpace must read exactly
            // /DeviceRGB or /DeviceCMYK as text, and any Decode array rules out the copy.
            if (filter != null && filter.Length == 1)
                onlyDCT = (filter[0] as PdfCosName).Value == "/DCTDecode";

            bool noDecode = decode == null;

            return (bitsPerComponent == 8
                && (colorSpace == "/DeviceRGB" || colorSpace == "/DeviceCMYK")
                && onlyDCT && noDecode);
        }

        private static PdfVisualImage ConvertForNextGenEngine(PdfVisualImage visualImage, bool decodeToBgra, bool isNextGenNative, bool stripeAlignment, bool force32Bit)
        {
            // Alpha is needed when a mask image is attached or when a chroma key exists.
            int[] mask = visualImage.ChromaKeyMask;
            bool hasAlphaChannel = (visualImage.Mask != null) || (mask != null);
            byte[] newPalette = null;

            // A missing color space, as with image masks, is treated as gray. ICC spaces are
            // replaced by their alternate, repeatedly if they are nested.
            PdfColorSpace colorSpace = visualImage.ColorSpace;
            if (colorSpace == null)
                colorSpace = new PdfGrayColorSpace();
            PdfColorSpaceType colorSpaceType = colorSpace.Type;
            while (colorSpaceType == PdfColorSpaceType.IccBased)
            {
                colorSpace = (colorSpace as PdfIccColorSpace).AlternateColorSpace;
                colorSpaceType = colorSpace.Type;
            }

            // Each case reshapes the data for one color space family; unsupported bit depths and
            // color spaces leave visualImage null.
            switch (colorSpaceType)
            {
                // For RGB, 8-bit data becomes RGBA when 32-bit output is forced or alpha is
                // needed; otherwise it is only padded and swapped when alignment is on, and left
                // as it is without alignment. 4-bit and 16-bit data are widened to 8 bits.
                case PdfColorSpaceType.Rgb:
                case PdfColorSpaceType.CalRgb:
                    bool changeColorOrder = false;

                    switch (visualImage.BitsPerComponent)
                    {
                        case 8:
                            if ((force32Bit || hasAlphaChannel) && !changeColorOrder)
                                visualImage = ConvertRgbToRgba(visualImage, decodeToBgra);
                            else if (stripeAlignment)
                                visualImage = AlignRgbStride(visualImage, decodeToBgra);
                            break;
                        case 4:
                            visualImage = ConvertRgb4ToRgb8(visualImage, decodeToBgra, stripeAlignment);
                            break;
                        case 16:
                            // When alpha follows, the BGRA swap is left to ConvertRgbToRgba, so
                            // red and blue are not swapped twice.
                            visualImage = ConvertRgb16ToRgb8(visualImage, (decodeToBgra && (!hasAlphaChannel)), stripeAlignment);
                            if (hasAlphaChannel)
                                visualImage = ConvertRgbToRgba(visualImage, decodeToBgra);
                            break;
                        default:
                            visualImage = null;
                            break;
                    }
                    break;

                case PdfColorSpaceType.Cmyk:
                    // Only 8-bit CMYK is converted, to RGB or RGBA; any other depth yields null.
                    if (visualImage.BitsPerComponent == 8)
                        visualImage = ConvertCmykImage(visualImage, hasAlphaChannel || force32Bit, decodeToBgra, stripeAlignment);
                    else
                        visualImage = null;
                    break;

                case PdfColorSpaceType.Gray:
                case PdfColorSpaceType.CalGray:

                    switch (visualImage.BitsPerComponent)
                    {
                        case 1:
                            // 1-bit gray uses a two-entry RGBA palette: index 0 is black and index
                            // 1 is white, both opaque.
                            newPalette = new byte[]
                            {
                                0,0,0,255, // black with opaque
                                255,255,255,255 // white // with opaque
                            };
                            // A chroma key on 1-bit data makes the palette entries at its min and
                            // max transparent; for Mask [1 1], byte 7, the alpha of white, becomes
                            // 0. The key is then cleared so it is not applied again after the
                            // switch.
                            if (mask != null)
                            {
                                newPalette[mask[0 * 2] * 4 + 3] = 0;
                                newPalette[mask[0 * 2 + 1] * 4 + 3] = 0;
                                mask = null;
                            }

                            // With a mask image, the bits are expanded to RGBA pixels for the mask
                            // to write into. Otherwise the image stays 1-bit with the palette
                            // attached.
                            if (hasAlphaChannel)
                            {
                                visualImage = Expand1BitToRgba(visualImage, newPalette);
                            }
                            else
                            {
                                visualImage.Palette = newPalette;

                                if (stripeAlignment)
                                    visualImage = AlignStride(visualImage);
                            }
                            break;

                        case 2:
                            // 2-bit and 4-bit gray get evenly spaced opaque gray ramps, in steps
                            // of 0x55 and 0x11, and stay palettized.
                            newPalette = new byte[]
                            {
                                0,0,0,255, // black
                                0x55,0x55,0x55,255,
                                0xAA,0xAA,0xAA,255,
                                255,255,255,255 // white
                            };

                            visualImage.Palette = newPalette;
                            if (stripeAlignment)
                                visualImage = AlignStride(visualImage);
                            break;

                        case 4:
                            newPalette = new byte[]
                            {
                                0,0,0,255, // black
                                0x11,0x11,0x11,255,
                                0x22,0x22,0x22,255,
                                0x33,0x33,0x33,255,
                                0x44,0x44,0x44,255,
                                0x55,0x55,0x55,255,
                                0x66,0x66,0x66,255,
                                0x77,0x77,0x77,255,
                                0x88,0x88,0x88,255,
                                0x99,0x99,0x99,255,
                                0xAA,0xAA,0xAA,255,
                                0xBB,0xBB,0xBB,255,
                                0xCC,0xCC,0xCC,255,
                                0xDD,0xDD,0xDD,255,
                                0xEE,0xEE,0xEE,255,
                                255,255,255,255 // white
                            };

                            visualImage.Palette = newPalette;
                            if (stripeAlignment)
                                visualImage = AlignStride(visualImage);

                            break;

                        case 8:
                        case 16:
                            // 16-bit gray is first reduced to 8 bits; both depths then share an
                            // identity gray palette of 256 opaque entries.
                            if (visualImage.BitsPerComponent == 16)
                                visualImage = ConvertGray16ToGray8(visualImage, stripeAlignment);

                            newPalette = new byte[1024];
                            int j = 0;
                            for (int i = 0; i < 256; i++)
                            {
                                j = i * 4;
                                newPalette[j + 0] = newPalette[j + 1] = newPalette[j + 2] = (byte)(i);
                                newPalette[j + 3] = 255;
                            }

                            // With alpha, the gray values are expanded to RGBA through the
                            // palette.
                            if (hasAlphaChannel)
                            {
                                visualImage = Expand8BitToRgba(visualImage, newPalette);
                                if (mask != null)
                                {
                                    // The gray key pair is rewritten as six values, because
                                    // ApplyChromaKeyMask reads three min/max pairs.
                                    mask = new int[] { mask[0], mask[0], mask[0], mask[1], mask[1], mask[1] };
                                }
                            }
                            else
                            {
                                visualImage.Palette = newPalette;
                                if (stripeAlignment)
                                    visualImage = AlignStride(visualImage);
                            }
                            break;

                        default:
                            visualImage = null;
                            break;
                    }
                    break;

                case PdfColorSpaceType.Indexed:

                    // Without a chroma key the range is set to 256..256, which no 8-bit index
                    // reaches, so every palette entry is opaque.
                    bool chromaKeyMask = mask != null;

                    if (mask == null)
                        mask = new int[] { 256, 256 };

                    int curIndex = 0;

                    PdfIndexedColorSpace _colorSpace = colorSpace as PdfIndexedColorSpace;
                    // Init is called before RgbColorTable is read. The table holds 3 bytes per
                    // entry, and ColorCount entries are copied into the 256-entry RGBA palette,
                    // leaving the rest zero.
                    _colorSpace.Init();
                    byte[] colorTable = _colorSpace.RgbColorTable;
                    int colTableIndex = 0;

                    int entriesCount = _colorSpace.ColorCount;

                    newPalette = new byte[1024];
                    entriesCount *= 4;
                    for (int i = 0; i < entriesCount; i += 4)
                    {
                        Buffer.BlockCopy(colorTable, colTableIndex, newPalette, i, 3);
                        // Indexes inside the chroma key range become transparent; for example,
                        // Mask [3 5] clears the alpha of entries 3, 4 and 5.
                        newPalette[i + 3] = ((curIndex >= mask[0] && curIndex <= mask[1]) ? (byte)0 : (byte)0xFF);
                        colTableIndex += 3;
                        curIndex += 1;
                    }

                    // A mask image without a chroma key needs RGBA pixels. The palette is put into
                    // BGRA order first when asked, then the indexes are expanded at their bit
                    // depth; other depths keep their indexes.
                    if (hasAlphaChannel && (!chromaKeyMask))
                    {
                        if (decodeToBgra)
                        {
                            for (int i = 0; i < newPalette.Length; i += 4)
                            {
                                byte tmp = newPalette[i];
                                newPalette[i] = newPalette[i + 2];
                                newPalette[i + 2] = tmp;
                            }
                        }

                        switch (visualImage.BitsPerComponent)
                        {
                            case 1:
                                visualImage = Expand1BitToRgba(visualImage, newPalette);
                                break;

                            case 2:
                                visualImage = Expand2BitToRgba(visualImage, newPalette);
                                break;

                            case 4:
                                visualImage = Expand4BitToRgba(visualImage, newPalette);
                                break;

                            case 8:
                                visualImage = Expand8BitToRgba(visualImage, newPalette);
                                break;
                        }
                    }
                    else
                    {
                        // palettized image
                        visualImage.ChromaKeyMask = null;
                        // Otherwise the image stays palettized, with any chroma key built into the
                        // palette alpha. Clearing hasAlphaChannel skips the mask step after the
                        // switch, even when a mask image is also attached.
                        hasAlphaChannel = false;
                        visualImage.Palette = newPalette;
                        if (stripeAlignment)
                            visualImage = AlignStride(visualImage);
                    }
                    break;

                case PdfColorSpaceType.Separation:
                    // Separation tints are sampled through the color space's RGB conversion into
                    // an opaque palette: at 0 and 1 for 1-bit data, or at i / 255 for each 8-bit
                    // value.
                    var sepColorSpace = colorSpace as PdfSeparationColorSpace;

                    double[] c = new double[1];
                    switch (visualImage.BitsPerComponent)
                    {
                        case 1:
                            newPalette = new byte[2 * 4];
                            c[0] = 0;
                            sepColorSpace.ConvertToRgb(c, 0, newPalette, 0);
                            newPalette[3] = 255;
                            c[0] = 1;
                            sepColorSpace.ConvertToRgb(c, 0, newPalette, 4);
                            newPalette[7] = 255;
                            break;

                        case 8:
                            newPalette = new byte[256 * 4];
                            for (int i = 0; i < 256; i++)
                            {
                                c[0] = i / 255.0;
                                sepColorSpace.ConvertToRgb(c, 0, newPalette, i * 4);
                                newPalette[i * 4 + 3] = 255;
                            }
                            break;
                    }

                    // With alpha, the samples are expanded through the palette by the 8-bit
                    // routine; otherwise the palette is attached.
                    if (hasAlphaChannel)
                    {
                        visualImage = Expand8BitToRgba(visualImage, newPalette);
                    }
                    else
                    {
                        visualImage.Palette = newPalette;
                        if (stripeAlignment)
                            visualImage = AlignStride(visualImage);
                    }
                    break;

                case PdfColorSpaceType.DeviceN:

                    // A single DeviceN component is handled like Separation, with a 256-entry
                    // palette built from i / 255.
                    PdfDeviceNColorSpace devNColorSpace = colorSpace as PdfDeviceNColorSpace;

                    int cc = devNColorSpace.ColorComponentCount;
                    c = new double[cc];

                    newPalette = new byte[256 * 4];
                    if (cc == 1)
                    {
                        for (int i = 0; i < 256; i++)
                        {
                            c[0] = i / 255.0;
                            devNColorSpace.ConvertToRgb(c, 0, newPalette, i * 4);
                            newPalette[i * 4 + 3] = 255;
                        }

                        if (hasAlphaChannel)
                        {
                            visualImage = Expand8BitToRgba(visualImage, newPalette);
                        }
                        else
                        {
                            // palettized image
                            visualImage.Palette = newPalette;
                            if (stripeAlignment)
                                visualImage = AlignStride(visualImage);
                        }
                    }
                    else
                    {
                        // DeviceN image
                        int width = visualImage.Width;
                        // With several components, 8-bit samples are converted pixel by pixel into
                        // 3 or 4 bytes per pixel, and the result replaces Strips[0] directly. The
                        // buffer named newPalette holds pixels, not a palette.
                        int height = visualImage.Height;

                        byte[] data = (visualImage.ImageStream as PdfImageStream).Strips[0];

                        int bytesPerPixel = hasAlphaChannel ? 4 : 3;

                        newPalette = new byte[width * height * bytesPerPixel];

                        int samplesCount = devNColorSpace.ColorComponentCount;

                        for (int j = 0; j < height; j++)
                            for (int i = 0; i < width; i++)
                            {
                                // Source pixels are packed with one byte per component, so pixel
                                // (i, j) starts at (j x width + i) x samplesCount.
                                int index = (j * width + i) * samplesCount;
                                for (int k = 0; k < samplesCount; k++)
                                    c[k] = data[index + k] / 255.0;
                                // The last byte of each pixel is set to 255 before the conversion.
                                // With 4 bytes that byte is the alpha; with 3 it is blue, and the
                                // conversion writes over it.
                                newPalette[(j * width + i) * bytesPerPixel + bytesPerPixel - 1] = 255;
                                devNColorSpace.ConvertToRgb(c, 0, newPalette, (j * width + i) * bytesPerPixel);
                            }

                        (visualImage.ImageStream as PdfImageStream).Strips[0] = newPalette;
                    }
                    break;

                case PdfColorSpaceType.Lab:
                    // Only 8-bit Lab is converted; other depths yield null.
                    if (visualImage.BitsPerComponent == 8)
                    {
                        visualImage = ConvertLabImage(visualImage, hasAlphaChannel || force32Bit, decodeToBgra, stripeAlignment);
                    }
                    else
                        visualImage = null;
                    break;

                default:
                    visualImage = null;
                    break;
            }

            // Masks are applied after conversion, when the pixels are RGBA. A mask image is
            // applied according to its bit depth, and other depths leave it attached; a chroma key
            // is used only when there is no mask image.
            if (hasAlphaChannel && visualImage != null)
            {
                if (visualImage.Mask != null)
                {
                    switch (visualImage.Mask.BitsPerComponent)
                    {
                        case 1:
                            visualImage = Apply1BitMask(visualImage, isNextGenNative);
                            break;
                        case 8:
                            visualImage = Apply8BitMask(visualImage);
                            break;
                        case 16:
                            visualImage = Apply16BitMask(visualImage);
                            break;
                    }
                }
                else if (mask != null)
                {
                    visualImage = ApplyChromaKeyMask(visualImage, mask);
                }
            }

            return visualImage;
        }

        private static PdfVisualImage ConvertRgbToRgba(PdfVisualImage image, bool bgra)
        {
            // Source pixels are read as packed RGB, width x 3 bytes per row. The output is packed
            // RGBA with alpha 255, so (10, 20, 30) becomes (10, 20, 30, 255), or (30, 20, 10, 255)
            // in BGRA order.
            PdfImageStream imageStream = image.ImageStream as PdfImageStream;
            byte[] data = imageStream.Strips[0];
            byte[] newData = new byte[image.Width * image.Height * 4];

            int newIndex = 0;
            for (int i = 0; i < data.Length; i += 3)
            {
                Buffer.BlockCopy(data, i, newData, newIndex, 3);
                newData[newIndex + 3] = 255;
                newIndex += 4;
            }

            imageStream.Strips[0] = newData;

            if (bgra)
            {
                for (int i = 0; i < newData.Length; i += 4)
                {
                    byte temp = newData[i];
                    newData[i] = newData[i + 2];
                    newData[i + 2] = temp;
                }
            }

            return image;
        }

        private static PdfVisualImage ConvertRgb16ToRgb8(PdfVisualImage image, bool bgra, bool stride)
        {
            PdfImageStream imageStream = image.ImageStream as PdfImageStream;
            byte[] data = imageStream.Strips[0];
            // Each 16-bit sample keeps its first, high-order byte, at offsets 0, 2 and 4 of each
            // 6-byte pixel. The new row is width x 3 bytes, padded to a multiple of 4 when asked:
            // width 5 gives 15, padded to 16.
            int dataIndex = image.Width * 2 * 3;
            int newDataIndex = image.Width * 3;
            if (stride)
                newDataIndex = (newDataIndex + 3) / 4 * 4;

            byte[] newData = new byte[newDataIndex * image.Height];

            for (int j = 0; j < image.Height; j++)
            {
                for (int i = 0; i < image.Width; i++)
                {
                    int oi = j * dataIndex + (3 * 2 * i);
                    int ni = j * newDataIndex + 3 * i;
                    newData[ni] = data[oi];
                    newData[ni + 1] = data[oi + 2];
                    newData[ni + 2] = data[oi + 4];
                }
            }

            imageStream.Strips[0] = newData;
            // BitsPerComponent is updated so that later steps read the data as 8-bit.
            image.BitsPerComponent = 8;

            if (bgra)
            {
                for (int j = 0; j < image.Height; j++)
                {
                    for (int i = 0; i < image.Width; i++)
                    {
                        int ni = j * newDataIndex + 3 * i;
                        byte temp = newData[ni];
                        newData[ni] = newData[ni + 2];
                        newData[ni + 2] = temp;
                    }
                }
            }

            return image;
        }

        private static PdfVisualImage ConvertRgb4ToRgb8(PdfVisualImage image, bool bgra, bool stripesize)
        {
            PdfImageStream imageStream = image.ImageStream as PdfImageStream;
            byte[] data = imageStream.Strips[0];
            // Two 4-bit pixels share 3 bytes, so a source row holds (width x 3 + 1) / 2 bytes,
            // which is 5 for width 3.
            int dataIndex = (image.Width * 3 + 1) / 2;
            int newDataIndex = image.Width * 3;
            if (stripesize)
                newDataIndex = (newDataIndex + 3) / 4 * 4;

            byte[] newData = new byte[newDataIndex * image.Height];

            for (int j = 0; j < image.Height; j++)
            {
                int k = 0;
                bool odd = false;
                for (int i = 0; i < image.Width; i++)
                {
                    byte v0, v1, v2;

                    // An odd pixel starts at the low nibble of byte k and takes both nibbles of k
                    // + 1, after which k moves by 2. An even pixel takes both nibbles of k and the
                    // high nibble of k + 1, after which k moves by 1.
                    if (odd)
                    {
                        // Multiplying a nibble by 17 spreads 0..15 over 0..255, so 8 becomes 136
                        // and 15 becomes 255.
                        v0 = (byte)((((data[j * dataIndex + k]) & 0x0F)) * 17);
                        v1 = (byte)((((data[j * dataIndex + k + 1] >> 4) & 0x0F)) * 17);
                        v2 = (byte)((((data[j * dataIndex + k + 1]) & 0x0F)) * 17);
                        k += 1;
                    }
                    else
                    {
                        v0 = (byte)((((data[j * dataIndex + k] >> 4) & 0x0F)) * 17);
                        v1 = (byte)((((data[j * dataIndex + k]) & 0x0F)) * 17);
                        v2 = (byte)((((data[j * dataIndex + k + 1] >> 4) & 0x0F)) * 17);
                    }
                    k += 1; odd = !odd;

                    int n = j * newDataIndex + 3 * i;
                    newData[n] = v0;
                    newData[n + 1] = v1;
                    newData[n + 2] = v2;
                }
            }

            imageStream.Strips[0] = newData;

            if (bgra)
            {
                for (int j = 0; j < image.Height; j++)
                {
                    for (int i = 0; i < image.Width; i++)
                    {
                        int ni = j * newDataIndex + 3 * i;
                        byte temp = newData[ni];
                        newData[ni] = newData[ni + 2];
                        newData[ni + 2] = temp;
                    }
                }
            }

            return image;
        }

        private static PdfVisualImage AlignRgbStride(PdfVisualImage image, bool bgra)
        {
            PdfImageStream imageStream = image.ImageStream as PdfImageStream;

            // srcStride holds the padded row length and dstStride the packed one. Width 5 gives 16
            // and 15, so each row is moved to its padded start; width 4 gives 12 and 12, and no
            // copy is made.
            int srcStride = (image.Width * 3 + 3) / 4 * 4;
            int dstStride = image.Width * 3;

            if (srcStride != dstStride)
            {
                byte[] data = imageStream.Strips[0];
                byte[] newData = new byte[srcStride * image.Height];

                for (int j = 0; j < image.Height; j++)
                    Buffer.BlockCopy(data, j * dstStride, newData, j * srcStride, dstStride);

                imageStream.Strips[0] = newData;
            }

            // The red and blue swap walks the packed bytes of each padded row and skips the
            // padding.
            if (bgra)
            {
                byte[] newData = imageStream.Strips[0];
                for (int j = 0; j < image.Height; j++)
                {
                    for (int i = 0; i < dstStride; i += 3)
                    {
                        int ni = j * srcStride + i;
                        byte temp = newData[ni];
                        newData[ni] = newData[ni + 2];
                        newData[ni + 2] = temp;
                    }
                }
            }

            return image;
        }

        private static PdfVisualImage ConvertGray16ToGray8(PdfVisualImage image, bool stripes)
        {
            PdfImageStream imageStream = image.ImageStream as PdfImageStream;
            byte[] data = imageStream.Strips[0];
            // The high byte of each 16-bit gray sample is kept, and rows are padded to 4 bytes
            // when asked.
            int dataIndex = image.Width * 2;
            int newDataIndex = image.Width;
            if (stripes)
                newDataIndex = (newDataIndex + 3) / 4 * 4;

            byte[] newData = new byte[newDataIndex * image.Height];

            for (int j = 0; j < image.Height; j++)
                for (int i = 0; i < image.Width; i++)
                {
                    int oi = j * dataIndex + (2 * i + 0);
                    int ni = j * newDataIndex + (1 * i + 0);
                    newData[ni] = data[oi];
                }

            imageStream.Strips[0] = newData;
            image.BitsPerComponent = 8;

            return image;
        }

        private static PdfVisualImage Expand1BitToRgba(PdfVisualImage image, byte[] palette)
        {
            PdfImageStream imageStream = image.ImageStream as PdfImageStream;

            byte[] data = imageStream.Strips[0];
            byte[] newData = new byte[image.Width * image.Height * 4];
            // Source rows hold (width + 7) / 8 bytes, with the first pixel in the top bit, so
            // pixel 10 of a row is bit 5 of byte 1. Each bit picks palette entry 0 or 1, which is
            // copied as 4 RGBA bytes into tightly packed output rows.
            int dataStride = (image.Width + 7) / 8;
            int value = 0;
            for (int j = 0; j < image.Height; j++)
            {
                for (int i = 0; i < image.Width; i++)
                {
                    value = (data[j * dataStride + i / 8] >> (7 - (i % 8))) & 1;
                    Buffer.BlockCopy(palette, (value * 4), newData, (j * image.Width + i) * 4, 4);
                }
            }

            imageStream.Strips[0] = newData;

            return image;
        }

        private static PdfVisualImage Expand2BitToRgba(PdfVisualImage image, byte[] palette)
        {
            PdfImageStream imageStream = image.ImageStream as PdfImageStream;

            byte[] data = imageStream.Strips[0];
            byte[] newData = new byte[image.Width * image.Height * 4];
            // Four pixels are packed per byte, the first in the top two bits, so pixel 5 is byte 1
            // shifted right by 4.
            int dataStride = (image.Width + 3) / 4;
            int value = 0;
            for (int j = 0; j < image.Height; j++)
            {
                for (int i = 0; i < image.Width; i++)
                {
                    value = (data[j * dataStride + i / 4] >> (6 - ((i % 4) * 2))) & 3;
                    Buffer.BlockCopy(palette, (value * 4), newData, (j * image.Width + i) * 4, 4);
                }
            }

            imageStream.Strips[0] = newData;

            return image;
        }

        private static PdfVisualImage Expand4BitToRgba(PdfVisualImage image, byte[] palette)
        {
            PdfImageStream imageStream = image.ImageStream as PdfImageStream;

            byte[] data = imageStream.Strips[0];
            byte[] newData = new byte[image.Width * image.Height * 4];
            // Two pixels are packed per byte: even pixels take the high nibble and odd pixels the
            // low one.
            int dataStride = (image.Width + 1) / 2;
            int value = 0;
            for (int j = 0; j < image.Height; j++)
            {
                for (int i = 0; i < image.Width; i++)
                {
                    value = (data[j * dataStride + i / 2] >> (4 - ((i % 2) * 4))) & 0xF;
                    Buffer.BlockCopy(palette, (value * 4), newData, (j * image.Width + i) * 4, 4);
                }
            }

            imageStream.Strips[0] = newData;

            return image;
        }

        private static PdfVisualImage Expand8BitToRgba(PdfVisualImage image, byte[] palette)
        {
            PdfImageStream imageStream = image.ImageStream as PdfImageStream;

            byte[] data = imageStream.Strips[0];
            byte[] newData = new byte[image.Width * image.Height * 4];

            // Each source byte is taken as one palette index, with no padding between rows, and
            // each index copies 4 palette bytes.
            for (int i = 0; i < data.Length; i++)
                Buffer.BlockCopy(palette, data[i] * 4, newData, i * 4, 4);

            imageStream.Strips[0] = newData;

            return image;
        }

        private static PdfVisualImage AlignStride(PdfVisualImage image)
        {
            int stride;

            // Bit depths other than 1, 2, 4 and 8 give stride 0 and leave the data unchanged. A
            // 1-bit row of width 20 is 3 bytes, padded to 4.
            switch (image.BitsPerComponent)
            {
                case 1: stride = (image.Width + 7) / 8; break;
                case 2: stride = (image.Width + 3) / 4; break;
                case 4: stride = (image.Width + 1) / 2; break;
                case 8: stride = image.Width; break;
                default: stride = 0; break;
            }

            int strideExp = (stride + 3) / 4 * 4;
            if (stride != strideExp)
            {
                PdfImageStream imageStream = image.ImageStream as PdfImageStream;
                byte[] data = imageStream.Strips[0];
                byte[] newData = new byte[strideExp * image.Height];

                for (int j = 0; j < image.Height; j++)
                    Buffer.BlockCopy(data, j * stride, newData, j * strideExp, stride);

                imageStream.Strips[0] = newData;
            }

            return image;
        }

        private static PdfVisualImage ConvertCalRgbImage(PdfVisualImage image, bool useAlpha, bool changeColorOrder, bool stripeAlignment)
        {
            PdfImageStream stream = image.ImageStream as PdfImageStream;

            int width = image.Width;
            int height = image.Height;

            // The output is RGB or RGBA. Only RGB rows are padded, since width x 4 is already a
            // multiple of 4. Each pixel runs through a default PdfCalRgbColorSpace, and the array
            // named CMYK holds its three channels scaled to 0..1.
            int componentsPerOutputPixel = useAlpha ? 4 : 3;
            byte[] rgb = new byte[componentsPerOutputPixel];
            if (useAlpha)
                rgb[3] = 255;

            int newStride = width * componentsPerOutputPixel;
            if (stripeAlignment && !useAlpha)
                newStride = (width * 3 + 3) / 4 * 4;


            byte[] newData = new byte[newStride * height];

            int stride = width * 3;
            byte[] data = stream.Strips[0];

            double[] CMYK = new double[3];
            PdfCalRgbColorSpace cs = new PdfCalRgbColorSpace();

            for (int j = 0; j < height; j++)
            {
                int i1 = j * stride;
                int i2 = j * newStride;
                int outBytes = 0;
                for (int i = 0; i < stride; i += 3)
                {
                    CMYK[0] = data[i1 + i + 0] / 255.0;
                    CMYK[1] = data[i1 + i + 1] / 255.0;
                    CMYK[2] = data[i1 + i + 2] / 255.0;

                    cs.ConvertToRgb(CMYK, 0, rgb, 0);
                    Buffer.BlockCopy(rgb, 0, newData, i2 + outBytes, componentsPerOutputPixel);
                    outBytes += componentsPerOutputPixel;
                }
            }

            // The optional red and blue swap steps over whole output pixels in each row and never
            // touches the row padding.
            if (changeColorOrder)
            {
                int limit = width * componentsPerOutputPixel;
                for (int y = 0; y < height; y++)
                {
                    int start = y * newStride;
                    for (int i = 0; i < limit; i += componentsPerOutputPixel)
                    {
                        int index = start + i;
                        byte temp = newData[index];
                        newData[index] = newData[index + 2];
                        newData[index + 2] = temp;
                    }
                }
            }

            stream.Strips[0] = newData;

            return image;
        }

        private static PdfVisualImage ConvertCmykImage(PdfVisualImage image, bool useAlpha, bool changeColorOrder, bool stripeAlignment)
        {
            PdfImageStream stream = image.ImageStream as PdfImageStream;

            int width = image.Width;
            int height = image.Height;

            // Uses the same layout rules as the CalRGB routine. The 4 source bytes of each pixel
            // are scaled to 0..1, converted by PdfColorUtility and rounded back to bytes by adding
            // 0.5.
            int componentsPerOutputPixel = useAlpha ? 4 : 3;
            byte[] rgb = new byte[componentsPerOutputPixel];
            if (useAlpha)
                rgb[3] = 255;

            int newStride = width * componentsPerOutputPixel;
            if (stripeAlignment && !useAlpha)
                newStride = (width * 3 + 3) / 4 * 4;


            byte[] newData = new byte[newStride * height];

            int stride = width * 4;
            byte[] data = stream.Strips[0];

            double[] cmyk = new double[4];
            double r = 0, g = 0, b = 0;

            for (int j = 0; j < height; j++)
            {
                int i1 = j * stride;
                int i2 = j * newStride;
                int outBytes = 0;
                for (int i = 0; i < stride; i += 4)
                {
                    cmyk[0] = data[i1 + i + 0] / 255.0;
                    cmyk[1] = data[i1 + i + 1] / 255.0;
                    cmyk[2] = data[i1 + i + 2] / 255.0;
                    cmyk[3] = data[i1 + i + 3] / 255.0;

                    PdfColorUtility.ConvertCmykToRgb(cmyk, 0, ref r, ref g, ref b);
                    rgb[0] = (byte)(r * 255 + 0.5);
                    rgb[1] = (byte)(g * 255 + 0.5);
                    rgb[2] = (byte)(b * 255 + 0.5);
                    Buffer.BlockCopy(rgb, 0, newData, i2 + outBytes, componentsPerOutputPixel);
                    outBytes += componentsPerOutputPixel;
                }
            }

            if (changeColorOrder)
            {
                int limit = width * componentsPerOutputPixel;
                for (int y = 0; y < height; y++)
                {
                    int start = y * newStride;
                    for (int i = 0; i < limit; i += componentsPerOutputPixel)
                    {
                        int index = start + i;
                        byte temp = newData[index];
                        newData[index] = newData[index + 2];
                        newData[index + 2] = temp;
                    }
                }
            }

            stream.Strips[0] = newData;
            // The data is now RGB, so the image's color space is replaced to match.
            image.ColorSpace = new PdfRgbColorSpace();

            return image;
        }

        private static PdfVisualImage ConvertLabImage(PdfVisualImage image, bool useAlpha, bool changeColorOrder, bool stripeAlignment)
        {
            PdfImageStream stream = image.ImageStream as PdfImageStream;

            int width = image.Width;
            int height = image.Height;

            int componentsPerOutputPixel = useAlpha ? 4 : 3;
            byte[] rgb = new byte[componentsPerOutputPixel];
            if (useAlpha)
                rgb[3] = 255;

            int newStride = width * componentsPerOutputPixel;
            if (stripeAlignment && !useAlpha)
                newStride = (width * 3 + 3) / 4 * 4;


            byte[] newData = new byte[newStride * height];

            int stride = width * 3;
            byte[] data = stream.Strips[0];

            double[] lab = new double[3];
            PdfLabColorSpace cs = new PdfLabColorSpace();

            for (int j = 0; j < height; j++)
            {
                int i1 = j * stride;
                int i2 = j * newStride;
                int outBytes = 0;
                for (int i = 0; i < stride; i += 3)
                {
                    // L is scaled from 0..255 to 0..100, and a and b are shifted by 128, so bytes
                    // (255, 128, 128) give L 100, a 0 and b 0.
                    lab[0] = data[i1 + i + 0] / 255.0 * 100;
                    lab[1] = data[i1 + i + 1] - 128;
                    lab[2] = data[i1 + i + 2] - 128;

                    cs.ConvertToRgb(lab, 0, rgb, 0);
                    Buffer.BlockCopy(rgb, 0, newData, i2 + outBytes, componentsPerOutputPixel);
                    outBytes += componentsPerOutputPixel;
                }
            }

            if (changeColorOrder)
            {
                int limit = width * componentsPerOutputPixel;
                for (int y = 0; y < height; y++)
                {
                    int start = y * newStride;
                    for (int i = 0; i < limit; i += componentsPerOutputPixel)
                    {
                        int index = start + i;
                        byte temp = newData[index];
                        newData[index] = newData[index + 2];
                        newData[index + 2] = temp;
                    }
                }
            }

            stream.Strips[0] = newData;

            return image;
        }

        private static PdfVisualImage ApplyChromaKeyMask(PdfVisualImage visualImage, int[] mask)
        {
            // The data is RGBA. A pixel whose red, green and blue all lie inside their min/max
            // pairs gets alpha 0; every other pixel keeps its alpha.
            byte[] data = (visualImage.ImageStream as PdfImageStream).Strips[0];
            for (int i = 0; i < data.Length; i += 4)
            {
                if (data[i] >= mask[0] && data[i] <= mask[1] &&
                    data[i + 1] >= mask[2] && data[i + 1] <= mask[3] &&
                    data[i + 2] >= mask[4] && data[i + 2] <= mask[5])
                {
                    data[i + 3] = 0;
                }
            }
            return visualImage;
        }

        private static PdfVisualImage Apply1BitMask(PdfVisualImage image, bool isNextGenNative)
        {
            PdfImageStream imageStream = image.ImageStream as PdfImageStream;
            PdfImageStream maskStream = image.Mask.ImageStream as PdfImageStream;

            byte[] rawData = imageStream.Strips[0];
            byte[] maskData = maskStream.Strips[0];

            int height = image.Height;
            int width = image.Width;
            bool hadScaling = false;

            // Sizes are reconciled only for the native engine. If the image is larger in either
            // direction, the mask is scaled to its size as one byte per pixel; if it is smaller,
            // the image itself is scaled to the mask size, bilinear below 16 pixels and nearest
            // otherwise.
            if (isNextGenNative)
            {
                if (width != image.Mask.Width || height != image.Mask.Height)
                {
                    if (width > image.Mask.Width || height > image.Mask.Height)
                    {
                        maskData = ScaleBitMaskBilinear(maskData, image.Mask.Width, image.Mask.Height, width, height);
                        hadScaling = true;
                    }
                    else if (width < image.Mask.Width || height < image.Mask.Height)
                    {
                        if (width < 16 || height < 16)
                            rawData = ScaleImageBilinear(rawData, width, height, image.Mask.Width, image.Mask.Height);
                        else
                            rawData = ScaleImageNearest(rawData, width, height, image.Mask.Width, image.Mask.Height);
                        imageStream.Strips[0] = rawData;
                        // The image's recorded size follows the scaled data, so the size check
                        // further down sees it as matching the mask.
                        width = image.Width = image.Mask.Width;
                        height = image.Height = image.Mask.Height;
                    }
                    else
                    {
                        maskData = ScaleBitMaskBilinear(maskData, image.Mask.Width, image.Mask.Height, width, height);
                        hadScaling = true;
                    }
                }

                // A scaled mask holds one byte per pixel and is copied straight into alpha.
                // Otherwise each packed bit gives alpha 0 or 255.
                if (hadScaling)
                {
                    for (int j = 0; j < height; j++)
                    {
                        int outStart = j * width;

                        for (int i = 0; i < width; i++)
                            rawData[(outStart + i) * 4 + 3] = maskData[outStart + i];
                    }
                }
                else
                {
                    int maskStride = (width + 7) / 8;
                    for (int j = 0; j < height; j++)
                    {
                        int inStart = j * width;
                        int maskStart = j * maskStride;

                        for (int i = 0; i < width; i++)
                        {
                            byte maskByte = maskData[maskStart + i / 8];
                            rawData[(inStart + i) * 4 + 3] = (byte)(255 * ((maskByte >> (7 - (i % 8))) & 1));
                        }
                    }
                }
            }

            // When the sizes match, packed bits are written into alpha and the mask is detached.
            // When the sizes still differ, the mask stays on the image.
            if (width == image.Mask.Width && height == image.Mask.Height)
            {
                int maskStride = (width + 7) / 8;
                for (int j = 0; j < height; j++)
                {
                    int inStart = j * width;
                    int maskStart = j * maskStride;

                    for (int i = 0; i < width; i++)
                    {
                        byte maskByte = maskData[maskStart + i / 8];
                        rawData[(inStart + i) * 4 + 3] = (byte)(255 * ((maskByte >> (7 - (i % 8))) & 1));
                    }
                }

                image.Mask = null;
            }

            return image;
        }

        private static PdfVisualImage Apply8BitMask(PdfVisualImage image)
        {
            PdfImageStream imageStream = image.ImageStream as PdfImageStream;
            PdfImageStream maskStream = image.Mask.ImageStream as PdfImageStream;

            byte[] rawData = imageStream.Strips[0];
            byte[] maskData = maskStream.Strips[0];

            int height = image.Height;
            int width = image.Width;

            // The mask is scaled to the image size, except when the image is smaller and under 16
            // pixels in width or height; in that case the image is upscaled to the mask size
            // instead.
            if (width != image.Mask.Width || height != image.Mask.Height)
            {
                if (width > image.Mask.Width || height > image.Mask.Height)
                {
                    maskData = ScaleMaskBilinear(maskData, image.Mask.Width, image.Mask.Height, width, height);
                }
                else if ((width < image.Mask.Width || height < image.Mask.Height) &&
                    (width < 16 || height < 16))
                {
                    rawData = ScaleImageBilinear(rawData, width, height, image.Mask.Width, image.Mask.Height);
                    imageStream.Strips[0] = rawData;
                    width = image.Width = image.Mask.Width;
                    height = image.Height = image.Mask.Height;
                }
                else
                {
                    maskData = ScaleMaskBilinear(maskData, image.Mask.Width, image.Mask.Height, width, height);
                }
            }

            // Each mask byte becomes the alpha of the pixel at the same position, and the mask is
            // then detached.
            for (int j = 0; j < height; j++)
            {
                int outStart = j * width;

                for (int i = 0; i < width; i++)
                    rawData[(outStart + i) * 4 + 3] = maskData[outStart + i];
            }

            image.Mask = null;

            return image;
        }

        private static PdfVisualImage Apply16BitMask(PdfVisualImage image)
        {
            PdfImageStream maskStream = image.Mask.ImageStream as PdfImageStream;

            // Each 16-bit mask sample keeps its high byte; the result replaces the mask strip and
            // the 8-bit routine finishes the job.
            byte[] maskData16 = maskStream.Strips[0];
            byte[] maskData = new byte[image.Mask.Width * image.Mask.Height];

            for (int i = 0; i < maskData16.Length / 2; i++)
                maskData[i] = maskData16[i * 2];

            maskStream.Strips[0] = maskData;

            return Apply8BitMask(image);
        }

        private static byte[] ScaleImageNearest(byte[] orig, int origWidth, int origHeight, int newWidth, int newHeight)
        {
            // nearest neighbour image scaling, orig - RGBA array
            byte[] newData = new byte[newWidth * newHeight * 4];
            // Each target pixel takes the source pixel at floor(i / scale): scaling from 10 to 20
            // pixels wide gives scale 2, so pixel 5 reads source pixel 2. Alpha is set to 255, and
            // the calling mask routine writes alpha afterwards.
            double scx = (double)(newWidth) / (double)(origWidth);
            double scy = (double)(newHeight) / (double)(origHeight);

            for (int j = 0; j < newHeight; j++)
            {
                for (int i = 0; i < newWidth; i++)
                {
                    int x = (int)(i / scx);
                    int y = (int)(j / scy);

                    newData[(j * newWidth + i) * 4 + 0] = orig[(y * origWidth + x) * 4 + 0];
                    newData[(j * newWidth + i) * 4 + 1] = orig[(y * origWidth + x) * 4 + 1];
                    newData[(j * newWidth + i) * 4 + 2] = orig[(y * origWidth + x) * 4 + 2];
                    newData[(j * newWidth + i) * 4 + 3] = 255;
                }
            }

            return newData;
        }

        private static byte[] ScaleImageBilinear(byte[] orig, int origWidth, int origHeight, int newWidth, int newHeight)
        {
            // bilinear image scoling up, orig - RGBA array (default)
            byte[] newData = new byte[newWidth * newHeight * 4];
            double srcx, srcy, di, dj;
            double scx = (double)(newWidth) / (double)(origWidth);
            double scy = (double)(newHeight) / (double)(origHeight);
            int x1, y1, x2, y2;
            byte i1j1r, i2j1r, i2j2r, i1j2r, r, i1j1g, i2j1g, i2j2g, i1j2g, g, i1j1b, i2j1b, i2j2b, i1j2b, b;
            for (int j = 0; j < newHeight; j++)
            {
                for (int i = 0; i < newWidth; i++)
                {
                    // calculate virtual coordinates in source image
                    srcx = i / scx;
                    // The source point i / scale is split into a floor cell (x1, y1) and a
                    // neighbour (x2, y2) clamped at the last column and row, with fractions di and
                    // dj as weights. Scaling width 2 to 4 puts pixel 1 at 0.5, the mean of columns
                    // 0 and 1.
                    srcy = j / scy;
                    x1 = (int)Math.Floor(i / scx);
                    y1 = (int)Math.Floor(j / scy);
                    x2 = x1 >= origWidth - 1 ? x1 : x1 + 1;
                    y2 = y1 >= origHeight - 1 ? y1 : y1 + 1;
                    di = srcx - x1;
                    dj = srcy - y1;

                    i1j1r = orig[(y1 * origWidth + x1) * 4];
                    i2j1r = orig[(y1 * origWidth + x2) * 4];
                    i2j2r = orig[(y2 * origWidth + x2) * 4];
                    i1j2r = orig[(y2 * origWidth + x1) * 4];
                    // Red, green and blue are each blended from the four neighbours and rounded;
                    // alpha is set to 255.
                    r = (byte)(Math.Round(
                        i1j1r * (1.0 - di) * (1.0 - dj) +
                        i2j1r * di * (1.0 - dj) +
                        i1j2r * (1.0 - di) * dj +
                        i2j2r * di * dj));

                    i1j1g = orig[(y1 * origWidth + x1) * 4 + 1];
                    i2j1g = orig[(y1 * origWidth + x2) * 4 + 1];
                    i2j2g = orig[(y2 * origWidth + x2) * 4 + 1];
                    i1j2g = orig[(y2 * origWidth + x1) * 4 + 1];
                    g = (byte)(Math.Round(
                        i1j1g * (1.0 - di) * (1.0 - dj) +
                        i2j1g * di * (1.0 - dj) +
                        i1j2g * (1.0 - di) * dj +
                        i2j2g * di * dj));

                    i1j1b = orig[(y1 * origWidth + x1) * 4 + 2];
                    i2j1b = orig[(y1 * origWidth + x2) * 4 + 2];
                    i2j2b = orig[(y2 * origWidth + x2) * 4 + 2];
                    i1j2b = orig[(y2 * origWidth + x1) * 4 + 2];
                    b = (byte)(Math.Round(
                        i1j1b * (1.0 - di) * (1.0 - dj) +
                        i2j1b * di * (1.0 - dj) +
                        i1j2b * (1.0 - di) * dj +
                        i2j2b * di * dj));

                    newData[(j * newWidth + i) * 4 + 0] = r;
                    newData[(j * newWidth + i) * 4 + 1] = g;
                    newData[(j * newWidth + i) * 4 + 2] = b;
                    newData[(j * newWidth + i) * 4 + 3] = 255;
                }
            }
            return newData;
        }

        private static byte[] ScaleMaskBilinear(byte[] orig, int origWidth, int origHeight, int newWidth, int newHeight)
        {
            // bilinear image scoling up
            byte[] newData = new byte[newWidth * newHeight];
            // Applies the same bilinear scheme to a single byte per pixel, as used by 8-bit masks.
            double srcx, srcy, di, dj;
            double scx = (double)(newWidth) / (double)(origWidth);
            double scy = (double)(newHeight) / (double)(origHeight);
            int x1, y1, x2, y2;
            for (int j = 0; j < newHeight; j++)
            {
                for (int i = 0; i < newWidth; i++)
                {
                    // calculate virtual coordinates in source image
                    srcx = i / scx;
                    srcy = j / scy;
                    x1 = (int)Math.Floor(i / scx);
                    y1 = (int)Math.Floor(j / scy);
                    x2 = x1 >= origWidth - 1 ? x1 : x1 + 1;
                    y2 = y1 >= origHeight - 1 ? y1 : y1 + 1;
                    di = srcx - x1;
                    dj = srcy - y1;

                    byte i1j1 = orig[y1 * origWidth + x1];
                    byte i2j1 = orig[y1 * origWidth + x2];
                    byte i2j2 = orig[y2 * origWidth + x2];
                    byte i1j2 = orig[y2 * origWidth + x1];
                    byte a = (byte)(Math.Round(
                                i1j1 * (1.0 - di) * (1.0 - dj) +
                                i2j1 * di * (1.0 - dj) +
                                i1j2 * (1.0 - di) * dj +
                                i2j2 * di * dj));

                    newData[j * newWidth + i] = a;
                }
            }
            return newData;
        }

        private static byte[] ScaleBitMaskBilinear(byte[] orig, int origWidth, int origHeight, int newWidth, int newHeight)
        {
            // bilinear image scoling up for mask (1 bit per pixel)
            byte[] newData = new byte[newWidth * newHeight];
            double srcx, srcy, di, dj;
            double scx = (double)(newWidth) / (double)(origWidth);
            double scy = (double)(newHeight) / (double)(origHeight);
            int x1, y1, x2, y2;
            // Source rows are packed bits, (origWidth + 7) / 8 bytes each. The four neighbour bits
            // are read as 0 or 255 and blended, so an edge between 0 and 255 at di 0.5 gives
            // 127.5, which Math.Round turns into 128.
            int stride = (origWidth + 7) / 8;
            byte bit;
            for (int j = 0; j < newHeight; j++)
            {
                for (int i = 0; i < newWidth; i++)
                {
                    // calculate virtual coordinates in source image
                    srcx = i / scx;
                    srcy = j / scy;
                    x1 = (int)Math.Floor(i / scx);
                    y1 = (int)Math.Floor(j / scy);
                    x2 = x1 >= origWidth - 1 ? x1 : x1 + 1;
                    y2 = y1 >= origHeight - 1 ? y1 : y1 + 1;
                    di = srcx - x1;
                    dj = srcy - y1;

                    bit = orig[y1 * stride + x1 / 8];
                    byte i1j1 = (byte)(255 * ((bit >> (7 - (x1 % 8))) & 1));
                    bit = orig[y1 * stride + x2 / 8];
                    byte i2j1 = (byte)(255 * ((bit >> (7 - (x2 % 8))) & 1));
                    bit = orig[y2 * stride + x2 / 8];
                    byte i2j2 = (byte)(255 * ((bit >> (7 - (x2 % 8))) & 1));
                    bit = orig[y2 * stride + x1 / 8];
                    byte i1j2 = (byte)(255 * ((bit >> (7 - (x1 % 8))) & 1));

                    byte a = (byte)(Math.Round(
                                i1j1 * (1.0 - di) * (1.0 - dj) +
                                i2j1 * di * (1.0 - dj) +
                                i1j2 * (1.0 - di) * dj +
                                i2j2 * di * dj));

                    newData[j * newWidth + i] = a;
                }
            }
            return newData;
        }
    }
}
