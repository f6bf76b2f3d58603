/*
 * Holds one image taken from a PDF page: its COS stream, pixel size, resolution, placement
 * corners, colour data, optional mask and chroma key, and the decoded sample stream. Save either
 * writes the samples out as they are or re-encodes them as TIFF or PNG. Colour spaces the encoders
 * are not handed directly are converted to RGB pixel by pixel, and a soft mask or chroma key is
 * merged in as an alpha channel. The redaction members zero runs of pixels directly in the first
 * strip of the sample stream, picking the byte layout from bits per component times component
 * count. Save and the PNG path rewind imageData and the soft mask afterwards, so repeated calls
 * read from the start.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Imaging.Jpg;
using Mivoza.Pdf.Imaging.Png;
using Mivoza.Pdf.Imaging.Tiff;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Base class for visual PDF multimedia wrappers (image, form and future 3D).
    /// </summary>
    public class PdfVisualImage
    {
        /// <summary>
        /// COS stream of the image; Interpolate and the bilevel TIFF path read entries from it, and
        /// Save passes it on for JPEG and JPEG 2000 data.
        /// </summary>
        private PdfCosStream cosStream;
        private bool imageMask;
        private PdfVisualImageFormat imageFormat;
        private int imageWidth;
        private int imageHeight;
        private double displayWidth;
        private double displayHeight;
        private double dpiX;
        private double dpiY;
        private string imageId;
        /// <summary>
        /// Placement corners; assigning them through ImageCorners also recomputes displayWidth and
        /// displayHeight.
        /// </summary>
        private PdfPoint[] imageCorners;
        /// <summary>
        /// Decoded sample bytes; the redaction methods cast this to PdfImageStream and write
        /// straight into its first strip.
        /// </summary>
        private PdfStream imageData;
        /// <summary>
        /// Soft mask or stencil; the PNG path uses it as alpha only when its size matches and it
        /// has 8 bits per component.
        /// </summary>
        private PdfVisualImage maskImage;
        /// <summary>
        /// Chroma key ranges, read in pairs as minimum then maximum per channel; the PNG path tests
        /// only the first six entries.
        /// </summary>
        private int[] chromaKeyMask;
        private int bitsPerComponent;
        private PdfColorSpace imageColorSpace;
        private byte[] palette;

        internal PdfVisualImage()
        {
        }

        /// <summary>
        /// Copy constructor. Arrays, the colour space and the COS stream are shared with the source
        /// by reference, while the sample stream goes through Clone. The mask is copied through
        /// this same constructor, so a chain of masks is copied level by level.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfVisualImage(PdfVisualImage source)
        {
            cosStream = source.cosStream;
            imageMask = source.imageMask;
            imageFormat = source.imageFormat;
            imageWidth = source.imageWidth;
            imageHeight = source.imageHeight;
            displayWidth = source.displayWidth;
            displayHeight = source.displayHeight;
            dpiX = source.dpiX;
            dpiY = source.dpiY;
            imageId = source.imageId;
            imageCorners = source.imageCorners;
            // A source with no extracted data yields a copy whose ImageStream is null, and Save on
            // it throws.
            imageData = source.imageData != null ? source.imageData.Clone() : null;
            bitsPerComponent = source.bitsPerComponent;
            imageColorSpace = source.imageColorSpace;
            chromaKeyMask = source.chromaKeyMask;

            if (source.maskImage != null)
            {
                maskImage = new PdfVisualImage(source.maskImage);
            }
        }

        /// <summary>
        /// Gets PDF image dictionary.
        /// </summary>
        public PdfCosStream CosStream
        {
            get
            {
                return cosStream;
            }
            internal set
            {
                cosStream = value;
            }
        }

        /// <summary>
        /// Gets value indicating whether this image can be used as mask.
        /// </summary>
        public bool IsImageMask
        {
            get
            {
                return imageMask;
            }
            internal set
            {
                imageMask = value;
            }
        }

        /// <summary>
        /// Gets value indicating whether this image is flagged for interpolation.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool Interpolate
        {
            get
            {
                bool interpolate = false;
                // The as-cast gives null both when the key is absent and when it holds a
                // non-boolean object, so either case reports false.
                PdfCosBoolean interpolateFlag = cosStream[PdfNames.Interpolate] as PdfCosBoolean;
                if (interpolateFlag != null)
                {
                    interpolate = interpolateFlag.Value;
                }

                return interpolate;
            }
        }

        /// <summary>
        /// Gets format of image's raw data.
        /// </summary>
        public PdfVisualImageFormat ImageFormat
        {
            get
            {
                return imageFormat;
            }
            internal set
            {
                imageFormat = value;
            }
        }

        /// <summary>
        /// Gets image width. If image raw format is JBIG2, JPEG, JPEG2000 or CCITTFax, width is source image width. Otherwise, decoded width (with applied decode filters).
        /// </summary>
        public int Width
        {
            get
            {
                return imageWidth;
            }
            internal set
            {
                imageWidth = value;
            }
        }

        /// <summary>
        /// Gets image height. If image raw format is JBIG2, JPEG, JPEG2000 or CCITTFax, height is source image height. Otherwise, decoded height (with applied decode filters).
        /// </summary>
        public int Height
        {
            get
            {
                return imageHeight;
            }
            internal set
            {
                imageHeight = value;
            }
        }

        /// <summary>
        /// Gets image display width in points.
        /// </summary>
        public double DisplayWidth
        {
            get
            {
                return displayWidth;
            }
            internal set
            {
                displayWidth = value;
            }
        }

        /// <summary>
        /// Gets image display height in points.
        /// </summary>
        public double DisplayHeight
        {
            get
            {
                return displayHeight;
            }
            internal set
            {
                displayHeight = value;
            }
        }

        /// <summary>
        /// Gets image horizontal resolution in dpi.
        /// </summary>
        public double DpiX
        {
            get
            {
                return dpiX;
            }
            internal set
            {
                dpiX = value;
            }
        }

        /// <summary>
        /// Gets image vertical resolution in dpi.
        /// </summary>
        public double DpiY
        {
            get
            {
                return dpiY;
            }
            internal set
            {
                dpiY = value;
            }
        }

        /// <summary>
        /// Gets image unique id.
        /// </summary>
        public string ImageID
        {
            get
            {
                return imageId;
            }
            internal set
            {
                imageId = value;
            }
        }

        /// <summary>
        /// Gets UPPER LEFT, LOWER LEFT, UPPER RIGHT AND LOWER RIGHT image corners coordinates on PDF page (in PDF user space with zero at upper left corner).
        /// Order of coordinates in the array is: LOWER LEFT, LOWER RIGHT, UPPER LEFT, UPPER RIGHT.
        /// </summary>
        public PdfPoint[] ImageCorners
        {
            get
            {
                return imageCorners;
            }
            internal set
            {
                // Display width is the Euclidean distance from corner 0 to corner 1, and display
                // height the distance from corner 0 to corner 3; for example, corners (0,0) and
                // (3,4) give 5 points. The array needs at least four entries, or the indexing
                // throws.
                imageCorners = value;
                displayWidth = Math.Sqrt((imageCorners[0].X - imageCorners[1].X) * (imageCorners[0].X - imageCorners[1].X) + (imageCorners[0].Y - imageCorners[1].Y) * (imageCorners[0].Y - imageCorners[1].Y));
                displayHeight = Math.Sqrt((imageCorners[0].X - imageCorners[3].X) * (imageCorners[0].X - imageCorners[3].X) + (imageCorners[0].Y - imageCorners[3].Y) * (imageCorners[0].Y - imageCorners[3].Y));
            }
        }

        /// <summary>
        /// Gets raw image stream. In case of JBIG2, an embedded JBIG2 global stream should be combined with raw data to decode bytes. JPEG and JPEG2000 returns original image stream, other data are decompressed based on decode parameters.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfStream ImageStream
        {
            get
            {
                return imageData;
            }
            set
            {
                imageData = value;
            }
        }

        /// <summary>
        /// Gets image associated with this image (stencil or mask).
        /// </summary>
        public PdfVisualImage Mask
        {
            get
            {
                return maskImage;
            }
            internal set
            {
                maskImage = value;
            }
        }

        /// <summary>
        /// Gets values of mask colors for stencil images.
        /// </summary>
        public int[] ChromaKeyMask
        {
            get
            {
                return chromaKeyMask;
            }
            internal set
            {
                chromaKeyMask = value;
            }
        }

        /// <summary>
        /// Gets number of bits per pixel component.
        /// </summary>
        public int BitsPerComponent
        {
            get
            {
                return bitsPerComponent;
            }
            internal set
            {
                bitsPerComponent = value;
            }
        }

        /// <summary>
        /// Gets colorspace. Used to convert sample data to RGB or CMYK, to perform operations with values excluded from domain and range and to save image as PNG or TIFF file.
        /// </summary>
        public PdfColorSpace ColorSpace
        {
            get
            {
                return imageColorSpace;
            }
            internal set
            {
                imageColorSpace = value;
            }
        }

        /// <summary>
        /// Gets palette for PNG indexed images.
        /// </summary>
        public byte[] Palette
        {
            get
            {
                return palette;
            }
            internal set
            {
                palette = value;
            }
        }

        /// <summary>
        /// Saves image raw data as a file of PDF native format, JPEG, PNG, ZIP-compressed TIFF, LZW-compressed TIFF, TIFF or RAW data in unfiltered form.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="imageSaveFormat"></param>
        public void Save(Stream stream, PdfVisualImageSaveFormat imageSaveFormat)
        {
            // Save needs extracted sample data; without it nothing can be written.
            if (imageData == null)
            {
                throw new InvalidOperationException("Image data has not been extracted for this image.");
            }

            // Native writes the stored samples exactly as held, with no colour conversion or
            // encoding.
            if (imageSaveFormat == PdfVisualImageSaveFormat.Native)
            {
                imageData.WriteTo(stream);
            }
            else
            {
                PdfStream imageStream = imageData;
                // For JPEG and JPEG 2000 data, the encoders read from the ImageStream of the
                // object returned by PdfImageDecoder.RebuildControl for the COS stream, not from
                // imageData.
                if (imageFormat == PdfVisualImageFormat.Jpeg || imageFormat == PdfVisualImageFormat.Jpeg2000)
                {
                    imageStream = PdfImageDecoder.RebuildControl(cosStream).ImageStream;
                }

                // A save format not matched by any case below writes nothing to the output stream.
                switch (imageSaveFormat)
                {
                    case PdfVisualImageSaveFormat.Raw:
                        imageStream.WriteTo(stream);
                        break;
                    case PdfVisualImageSaveFormat.TiffLzwCompressed:
                    case PdfVisualImageSaveFormat.TiffZipCompressed:
                    case PdfVisualImageSaveFormat.Tiff:
                        // The save format value itself is cast and passed as the compression
                        // argument, so the three TIFF variants differ only by their enum values.
                        BuildWindows(imageStream, stream, (int)imageSaveFormat);
                        break;
                    case PdfVisualImageSaveFormat.Png:
                        attachClient(imageStream, stream);
                        break;
                }
            }

            // Rewinds the stored samples so a later Save or redaction starts reading at byte 0.
            imageData.Position = 0;
        }

        private void BuildWindows(PdfStream data, Stream stream, int compression)
        {
            // An image with no colour space is handled as gray.
            PdfColorSpaceType colorSpace = PdfColorSpaceType.Gray;
            if (imageColorSpace != null)
            {
                colorSpace = imageColorSpace.Type;
            }
            
            // ICC-based spaces are judged by their alternate space here, so a 1-bit ICC image with
            // a gray alternate also takes the bilevel branch.
            if (colorSpace == PdfColorSpaceType.IccBased)
            {
                colorSpace = (imageColorSpace as PdfIccColorSpace).AlternateColorSpace.Type;
            }

            // Bilevel gray samples are CCITT-compressed first, and the compressed stream is what
            // gets wrapped in the TIFF frame.
            if (bitsPerComponent == 1 && colorSpace == PdfColorSpaceType.Gray)
            {

                Mivoza.Pdf.NetStandard.CcittEncoder encoder = new Mivoza.Pdf.NetStandard.CcittEncoder(imageWidth, imageHeight, data, true);
                PdfStream compressed = encoder.Encode();
                // Photometric value written to the TIFF is 1 by default. It becomes 0 when an
                // /ImageMask entry exists and ExitClient reports true for it. With no /ImageMask
                // entry, it becomes 0 when DecodeParms is a dictionary and reports true for
                // /BlackIs1.
                short whiteIsZero = 1;
                if (cosStream[PdfNames.ImageMask] != null)
                {
                    whiteIsZero = (short)(cosStream.ExitClient("/ImageMask", false) ? 0 : 1);
                }
                else
                {
                    PdfCosDictionary parms = cosStream[PdfNames.DecodeParms] as PdfCosDictionary;
                    if (parms != null)
                    {
                        whiteIsZero = (short)(parms.ExitClient("/BlackIs1", false) ? 0 : 1);
                    }
                }

                TiffEncoder callContext = new TiffEncoder(imageWidth, imageHeight, compressed)
                {
                    BitsPerComponent = bitsPerComponent,
                    PhotometricInterpretation = whiteIsZero
                };

                callContext.EncodeFrame(stream, 3, compression);
            }
            else
            {
                TiffEncoder encoder = new TiffEncoder(imageWidth, imageHeight, data)
                {
                    BitsPerComponent = bitsPerComponent
                };

                // This switch reads the image's own colour space type, not the ICC alternate
                // resolved above, so an ICC-based image reaches the default branch. The values set
                // are standard TIFF photometric codes: 5 separated (CMYK), 2 RGB and 3 palette.
                switch (imageColorSpace != null ? imageColorSpace.Type : PdfColorSpaceType.Gray)
                {
                    case PdfColorSpaceType.Cmyk:
                        encoder.PhotometricInterpretation = 5;
                        break;
                    case PdfColorSpaceType.Gray:
                    case PdfColorSpaceType.CalGray:
                        encoder.PhotometricInterpretation = 0;
                        break;

                    case PdfColorSpaceType.Rgb:
                    case PdfColorSpaceType.CalRgb:
                        encoder.PhotometricInterpretation = 2;
                        break;
                    case PdfColorSpaceType.Indexed:
                        {
                            encoder.PhotometricInterpretation = 3;
                            PdfIndexedColorSpace indexed = imageColorSpace as PdfIndexedColorSpace;
                            // Init is called before RgbColorTable is read, and that table becomes
                            // the TIFF palette.
                            indexed.Init();
                            encoder.Palette = indexed.RgbColorTable;
                            break;
                        }
                    default:
                        {
                            // Any other space is converted to 8-bit RGB. Each component is read as
                            // one byte and scaled to 0..1 before ConvertToRgb. For example, a 2×2
                            // image with one component reads 4 bytes and writes 12.
                            PdfBlockStream buffer = new PdfBlockStream();
                            byte[] channels = new byte[3];
                            byte[] cvalues = new byte[imageColorSpace.ColorComponentCount];
                            double[] values = new double[imageColorSpace.ColorComponentCount];

                            for (int h = 0; h < imageHeight; h++)
                            {
                                for (int w = 0; w < imageWidth; w++)
                                {
                                    data.Read(cvalues, 0, cvalues.Length);

                                    for (int i = 0; i < values.Length; i++)
                                    {
                                        values[i] = cvalues[i] / 255.0;
                                    }

                                    imageColorSpace.ConvertToRgb(values, 0, channels, 0);
                                    buffer.Write(channels, 0, 3);
                                }
                            }

                            buffer.Position = 0;
                            // The converted buffer replaces the original input, which is why the
                            // RGB photometric code follows.
                            encoder.Input = buffer;
                            encoder.PhotometricInterpretation = 2;
                            break;
                        }
                }

                encoder.EncodeFrame(stream, 3, compression);
            }
        }

        private void attachClient(PdfStream data, Stream stream)
        {
            bool provideContext = false;
            PdfStream smask = null;

            // The mask becomes alpha only when it has the same width and height and 8 bits per
            // component; otherwise it is ignored.
            if (maskImage != null)
            {
                if (maskImage.Width == Width && maskImage.Height == Height && maskImage.BitsPerComponent == 8)
                {
                    smask = maskImage.imageData;
                    // The mask is rewound so its first byte pairs with the first pixel; it is
                    // rewound again after encoding.
                    smask.Position = 0;
                    provideContext = true;
                }
            }

            // Six entries give the minimum and maximum for each of three channels; a shorter array
            // leaves the chroma key unused.
            if (chromaKeyMask != null && chromaKeyMask.Length >= 6)
            {
                provideContext = true;
            }

            PdfColorSpaceType colorSpace = PdfColorSpaceType.Gray;
            if (imageColorSpace != null)
            {
                colorSpace = imageColorSpace.Type;
            }

            if (colorSpace == PdfColorSpaceType.IccBased)
            {
                colorSpace = (imageColorSpace as PdfIccColorSpace).AlternateColorSpace.Type;
            }

            // These spaces go to the PNG encoder with their own samples. Any other space,
            // including an ICC space whose alternate is not listed, goes to the RGB conversion
            // branch. A null colour space counts as gray, so the else branch is only reached with
            // a non-null colour space.
            if (colorSpace == PdfColorSpaceType.Rgb || colorSpace == PdfColorSpaceType.CalRgb || colorSpace == PdfColorSpaceType.Gray || colorSpace == PdfColorSpaceType.CalGray || colorSpace == PdfColorSpaceType.Indexed)
            {
                if (imageColorSpace != null && provideContext)
                {
                    // Alpha is merged only when the image's own type is RGB or CalRgb. Gray,
                    // indexed and ICC-based images in this branch keep their samples, and the mask
                    // or key is not applied.
                    if (imageColorSpace.Type == PdfColorSpaceType.Rgb || imageColorSpace.Type == PdfColorSpaceType.CalRgb)
                    {
                        byte[] rgba = new byte[4];
                        data.Position = 0;
                        PdfBlockStream buffer = new PdfBlockStream();

                        // For each pixel, three bytes are read and an alpha byte is appended. With
                        // key [250,255,250,255,250,255], pixel (252,253,255) gets alpha 0, while
                        // (249,253,255) gets 255.
                        for (int i = 0; i < imageWidth * imageHeight; i++)
                        {
                            data.Read(rgba, 0, 3);
                            if (smask != null)
                            {
                                rgba[3] = (byte)smask.ReadByte();
                            }
                            else
                            {
                                // Opaque (255) by default; becomes 0 only when all three channels
                                // fall inside their inclusive ranges.
                                byte inRange = 255;
                                if (rgba[0] >= chromaKeyMask[0] && rgba[0] <= chromaKeyMask[1] && rgba[1] >= chromaKeyMask[2] && rgba[1] <= chromaKeyMask[3] && rgba[2] >= chromaKeyMask[4] && rgba[2] <= chromaKeyMask[5])
                                {
                                    inRange = 0;
                                }

                                rgba[3] = inRange;
                            }

                            buffer.Write(rgba, 0, rgba.Length);
                        }

                        buffer.Position = 0;
                        // The 4-bytes-per-pixel buffer replaces the input stream given to the
                        // encoder.
                        data = buffer;
                    }
                }

                PngEncoder encoder = new PngEncoder(imageWidth, imageHeight, data)
                {
                    BitsPerComponent = bitsPerComponent
                };
                if (imageColorSpace == null)
                {
                    encoder.ColorSpaceType = PdfColorSpaceType.Gray;
                }
                else
                {
                    encoder.ColorSpaceType = imageColorSpace.Type;
                    // For indexed images, the colour table is prepared by Init and handed to the
                    // encoder through ChangePlugin.
                    if (imageColorSpace.Type == PdfColorSpaceType.Indexed)
                    {
                        (imageColorSpace as PdfIndexedColorSpace).Init();
                        encoder.ChangePlugin = (imageColorSpace as PdfIndexedColorSpace).RgbColorTable;
                    }
                }

                encoder.Encode(stream);
            }
            else
            {
                // Conversion branch: 3 bytes per pixel, or 4 when a soft mask supplies alpha. The
                // chroma key is not consulted here, even though it sets provideContext.
                PdfBlockStream buffer = new PdfBlockStream();
                int count = 3;
                if (smask != null)
                {
                    count++;
                }
                
                byte[] channels = new byte[count];
                byte[] cvalues = new byte[imageColorSpace.ColorComponentCount];
                double[] values = new double[imageColorSpace.ColorComponentCount];

                for (int h = 0; h < imageHeight; h++)
                {
                    for (int w = 0; w < imageWidth; w++)
                    {
                        int n = data.Read(cvalues, 0, cvalues.Length);
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = cvalues[i] / 255.0;
                        }

                        imageColorSpace.ConvertToRgb(values, 0, channels, 0);
                        if (smask != null)
                        {
                            channels[3] = (byte)smask.ReadByte();
                        }

                        buffer.Write(channels, 0, channels.Length);
                    }
                }

                buffer.Position = 0;

                PngEncoder encoder = new PngEncoder(imageWidth, imageHeight, buffer)
                {
                    BitsPerComponent = bitsPerComponent
                };

                encoder.Encode(stream);
            }

            // The soft mask is rewound so the next Save reads its alpha from the start.
            if (smask != null)
            {
                smask.Position = 0;
            }
        }

        /// <summary>
        /// Zeroes all bytes of the first strip, which holds the whole image.
        /// </summary>
        internal void CopyCondition()
        {
            // imageData must be a PdfImageStream with at least one strip, or the cast result is
            // null and the indexing throws.
            PdfImageStream mask = imageData as PdfImageStream;
            Array.Clear(mask.Strips[0], 0, mask.Strips[0].Length);
        }

        /// <summary>
        /// Redacts specified bits in the sample based on BitsPerComponent sample property
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="startY"></param>
        /// <param name="endIndex"></param>
        /// <param name="endY"></param>
        internal void TestStream(int startIndex, int startY, int endIndex, int endY)
        {
            // Covers rows startY through endY inclusive, clearing the same column span on each
            // row.
            for (int i = startY; i <= endY; i++)
            {
                DeployMenuItem(startIndex, endIndex, i);
            }
        }

        /// <summary>
        /// Redacts specified bit, or integer value of sample based on BitsPerComponent, number of colors and x, y.
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <param name="y"></param>
        internal void DeployMenuItem(int startIndex, int endIndex, int y)
        {
            // An end index of -1 marks a row with no span, so nothing is cleared.
            if (endIndex == -1)
            {
                return;
            }

            // The span is swapped so it always runs from low to high, with both ends inclusive.
            if (endIndex < startIndex)
            {
                int temp = endIndex;
                endIndex = startIndex;
                startIndex = temp;
            }
            
            // Bits per pixel choose the byte layout. Image masks and images with no colour space
            // count as 1 bit. For example, 8 bits × 3 RGB components gives 24, which means 3 bytes
            // per pixel. A value such as 16-bit gray gives 16 and throws.
            int multiplier = 1;
            if (!imageMask && imageColorSpace != null)
            {
                multiplier = bitsPerComponent * imageColorSpace.ColorComponentCount;
            }

            switch (multiplier)
            {
                case (1):
                    SplitSelection(startIndex, endIndex, y);
                    break;
                case (8):
                    SelectAssembly(startIndex, endIndex, y);
                    break;
                case (24):
                    UnregisterPartition(startIndex, endIndex, y);
                    break;
                case (32):
                    UnregisterToolbar(startIndex, endIndex, y);
                    break;
                default:
                    throw new PdfUnsupportedDataException("Image format not supported for redaction.");
            }
        }

        private void SplitSelection(int startIndex, int endIndex, int y)
        {
            // In 1-bit rows, each row is padded to whole bytes and the most significant bit comes
            // first. Example: width 20 gives 3 bytes per row. For span 5..14 on row 2, byte 6
            // loses its low 3 bits (pixels 5-7), and then byte 7 loses its top 7 bits (pixels
            // 8-14).
            PdfImageStream mask = imageData as PdfImageStream;
            int repaintCount = endIndex - startIndex + 1;
            int index = ((imageWidth + 7) / 8) * y + startIndex / 8;
            int bitIndex = startIndex % 8;
            byte value = mask.Strips[0][index];

            // First byte: clear from bitIndex up to the span end or the byte end, whichever comes
            // first.
            int count = Math.Min(repaintCount, (8 - bitIndex));
            int mask2 = (1 << count) - 1;
            mask2 = mask2 << (8 - (bitIndex + count));
            mask2 = ~mask2;
            mask.Strips[0][index] = (byte)(value & mask2);

            index++;
            repaintCount -= count;

            // Whole bytes inside the span are cleared at once.
            while (repaintCount >= 8)
            {
                mask.Strips[0][index] = 0;
                index++;
                repaintCount -= 8;
            }

            if (repaintCount > 0)
            {
                value = mask.Strips[0][index];
                // Last partial byte: clear its top repaintCount bits and keep the rest.
                mask2 = ~(255 << (8 - repaintCount));
                value = (byte)(value & mask2);
                mask.Strips[0][index] = value;
            }
        }

        private void SelectAssembly(int startIndex, int endIndex, int y)
        {
            PdfImageStream mask = imageData as PdfImageStream;
            // At 8 bits per pixel, each pixel is one byte and rows are imageWidth bytes with no
            // padding.
            int repaintCount = imageWidth * y + startIndex;

            for (int i = startIndex; i <= endIndex; i++)
            {
                mask.Strips[0][repaintCount++] = 0;
            }
        }

        private void UnregisterPartition(int startIndex, int endIndex, int y)
        {
            PdfImageStream mask = imageData as PdfImageStream;
            // At 24 bits per pixel, each pixel is 3 bytes, so a row is imageWidth × 3 bytes; for
            // example, width 10, y 2, start 4 begins at offset 72.
            int repaintCount = imageWidth * 3 * y + 3 * startIndex;

            for (int i = startIndex; i <= endIndex; i++)
            {
                mask.Strips[0][repaintCount++] = 0;
                mask.Strips[0][repaintCount++] = 0;
                mask.Strips[0][repaintCount++] = 0;
            }
        }

        private void UnregisterToolbar(int startIndex, int endIndex, int y)
        {
            PdfImageStream mask = imageData as PdfImageStream;
            // At 32 bits per pixel, each pixel is 4 bytes, so a row is imageWidth × 4 bytes and
            // all four bytes of each pixel are cleared.
            int repaintCount = imageWidth * 4 * y + 4 * startIndex;

            for (int i = startIndex; i <= endIndex; i++)
            {
                mask.Strips[0][repaintCount++] = 0;
                mask.Strips[0][repaintCount++] = 0;
                mask.Strips[0][repaintCount++] = 0;
                mask.Strips[0][repaintCount++] = 0;
            }
        }
    }
}
