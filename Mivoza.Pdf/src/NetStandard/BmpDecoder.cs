using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard {
    /// <summary>
    /// Decodes an uncompressed BMP into RGB or palette-index rows, plus an 8-bit alpha mask for
    /// 32-bit input, and builds a PDF image stream from them.
    /// </summary>
    class BmpDecoder {
        int width;
        int height;
        int colorDepth;
        byte[] indexedColormapBytes;
        PdfBlockStream imageBlockStream;
        PdfBlockStream maskBlockStream;

        internal BmpDecoder() {
            this.imageBlockStream = new PdfBlockStream();
        }

        internal void Load(Stream stream) {
            var br = new BinaryReader(stream);
            // A BMP starts with the bytes 'B' 'M', which read little-endian as 0x4D42.
            short magicNumber = br.ReadInt16();
            if (magicNumber != 0x4D42) {
                throw new Mivoza.Pdf.Imaging.Bmp.BmpDecodeException("Invalid bitmap image.");
            }

            // Skips the file size and the two reserved fields (4 + 2 + 2 bytes).
            br.ReadBytes(8);
            //get offset of image bytes
            int imageDataOffset = br.ReadInt32();
            int headerSize = br.ReadInt32();
            this.width = br.ReadInt32();
            this.height = br.ReadInt32();
            int[] scanlines;
            // A negative height marks top-down rows. scanlines[i] is the stored row written as
            // output row i; for bottom-up files, output row 0 reads stored row height-1.
            if (this.height < 0) {
                this.height = -this.height;
                scanlines = new int[this.height];
                for (int i = 0; i < this.height; i++) {
                    scanlines[i] = i;
                }
            } else {
                scanlines = new int[this.height];
                for (int i = 0; i < this.height; i++) {
                    scanlines[i] = this.height - i - 1;
                }
            }
            short planeCount = br.ReadInt16();
            this.colorDepth = br.ReadInt16();
            // Compression is not checked; pixel data is always read as uncompressed rows. The
            // palette is read right after these bytes, which assumes a 40-byte info header.
            var compressionMethod = br.ReadBytes(24); //remaining header not needed
            if (this.colorDepth == 1 || this.colorDepth == 4 || this.colorDepth == 8) {
                // The palette is always read with 2^depth entries (2, 16 or 256). Each entry is
                // stored as B, G, R plus a reserved byte and is kept as R, G, B; for example bytes
                // 10 20 30 00 become 30 20 10.
                int colorUsed = (int)Math.Pow(2, this.colorDepth);
                this.indexedColormapBytes = new byte[3 * colorUsed];
                for (int i = 0; i < colorUsed; i++) {
                    this.indexedColormapBytes[3 * i + 2] = (byte)br.ReadByte();
                    this.indexedColormapBytes[3 * i + 1] = (byte)br.ReadByte();
                    this.indexedColormapBytes[3 * i] = (byte)br.ReadByte();
                    byte reserved = br.ReadByte();
                }
            }
            long seekInt = stream.Seek(imageDataOffset, SeekOrigin.Begin);
            // Any other depth leaves the image stream empty without an error.
            switch (this.colorDepth) {
                case 1:
                    ParseImg1bpp(stream, scanlines, imageDataOffset);
                    break;
                case 4:
                    ParseImg4bpp(stream, scanlines, imageDataOffset);
                    break;
                case 8:
                    ParseImg8bpp(stream, scanlines, imageDataOffset);
                    break;
                case 24:
                    ParseImg24bpp(stream, scanlines, imageDataOffset);
                    break;
                case 16:
                    ParseImg16bpp(stream, scanlines, imageDataOffset);
                    break;
                case 32:
                    ParseImg32bpp(stream, scanlines, imageDataOffset);
                    break;
            }
        }

        internal PdfCosStream CreateImageStream() {
            var pdfCosStream = new PdfCosStream();
            pdfCosStream[PdfNames.Subtype] = PdfNames.Image;
            pdfCosStream[PdfNames.Width] = new PdfCosNumber(this.width);
            pdfCosStream[PdfNames.Height] = new PdfCosNumber(this.height);
            // 16, 24 and 32-bit input is output as 8-bit RGB; lower depths keep their bit count as
            // palette indices.
            pdfCosStream[PdfNames.BitsPerComponent] = new PdfCosNumber((this.colorDepth > 8) ? 8 : this.colorDepth);

            this.imageBlockStream.Position = 0;
            switch (this.colorDepth) {
                case 16:
                case 24:
                case 32:
                    pdfCosStream[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
                    break;
                case 4:
                case 8: {
                        var indexedColorspace = new PdfIndexedColorSpace();
                        indexedColorspace.BaseColorSpace = new PdfRgbColorSpace();
                        // 4 bits give 16 colours and 8 bits give 256.
                        indexedColorspace.ColorCount = 1 << this.colorDepth;
                        indexedColorspace.ColorTable = this.indexedColormapBytes;
                        pdfCosStream[PdfNames.ColorSpace] = indexedColorspace.CosObject;
                        break;
                    }
                // The third array entry is the highest index, so 1 means a two-entry palette.
                case 1: {
                        PdfCosArray indexedColorspace = new PdfCosArray();
                        indexedColorspace.Add(PdfNames.Indexed);
                        indexedColorspace.Add(PdfNames.DeviceRGB);
                        indexedColorspace.Add(new PdfCosNumber(1));
                        indexedColorspace.Add(new PdfCosBinaryString(this.indexedColormapBytes));
                        pdfCosStream[PdfNames.ColorSpace] = indexedColorspace;
                        break;
                    }
            }
            pdfCosStream[PdfNames.Filter] = PdfNames.FlateDecode;
            // The Filter entry declares FlateDecode, so the stream content has to be
            // Flate-compressed data.
            pdfCosStream.InternalStream = Mivoza.Pdf.Core.Filters.Filter.QuoteResource(this.imageBlockStream);
            // A mask exists only after 32-bit decoding.
            if (maskBlockStream != null) {
                PdfCosStream maskCosStream = new PdfCosStream();
                maskCosStream[PdfNames.Width] = new PdfCosNumber(this.width);
                maskCosStream[PdfNames.Height] = new PdfCosNumber(this.height);
                maskCosStream[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
                maskCosStream[PdfNames.Subtype] = PdfNames.Image;
                maskCosStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                maskCosStream[PdfNames.Filter] = PdfNames.FlateDecode;
                maskCosStream.InternalStream = Mivoza.Pdf.Core.Filters.Filter.QuoteResource(this.maskBlockStream);
                pdfCosStream[PdfNames.SMask] = maskCosStream;
            }
            return pdfCosStream;
        }

        private void ParseImg24bpp(Stream stream, int[] scanLines, int imageDataOffset) {
            int width4Bytes;
            width4Bytes = 3 * this.width;
            // Stored rows are padded to a multiple of 4 bytes. Example: width 5 gives 15 bytes,
            // read as 16.
            if (width4Bytes % 4 != 0) width4Bytes += 4 - (width4Bytes % 4);
            byte[] imgData = new byte[width4Bytes];
            byte[] imgRowData = new byte[3 * this.width];
            foreach (int lp in scanLines) {
                var lSeekInt = stream.Seek(imageDataOffset + (lp * width4Bytes), SeekOrigin.Begin);
                int readcnt = stream.Read(imgData, 0, width4Bytes);
                //BMP PIXELFORMAT is BGR, need RGB
                for (int x = 0; x < this.width; x++) {
                    int i = 3 * x;
                    int idx = 3 * x;
                    imgRowData[idx] = imgData[i + 2];
                    imgRowData[idx + 1] = imgData[i + 1];
                    imgRowData[idx + 2] = imgData[i];
                }
                this.imageBlockStream.Write(imgRowData, 0, imgRowData.Length);
            }
        }

        private void ParseImg16bpp(Stream stream, int[] scanLines, int imageDataOffset) {
            int width4Bytes;
            width4Bytes = 2 * this.width;
            if (width4Bytes % 4 != 0) width4Bytes += 4 - (width4Bytes % 4);
            byte[] imgData = new byte[width4Bytes];
            byte[] imgRowData = new byte[3 * this.width];
            foreach (int lp in scanLines) {
                var lSeekInt = stream.Seek(imageDataOffset + (lp * width4Bytes), SeekOrigin.Begin);
                int readcnt = stream.Read(imgData, 0, width4Bytes);
                for (int x = 0; x < this.width; x++) {
                    int i = 2 * x;
                    int idx = 3 * x;
                    // Each pixel is a little-endian 16-bit value with 5 bits per channel, and the
                    // top bit is ignored. Each 0..31 channel is scaled to 0..255 and truncated: 31
                    // gives 255 and 16 gives 131.
                    int data = imgData[i] + imgData[i + 1] * 256;
                    imgRowData[idx] = (byte)((float)((data & 0x7C00) >> 10) / 0x1F * 0xFF);
                    imgRowData[idx + 1] = (byte)((float)((data & 0x3E0) >> 5) / 0x1F * 0xFF);
                    imgRowData[idx + 2] = (byte)((float)(data & 0x1F) / 0x1F * 0xFF);
                }
                this.imageBlockStream.Write(imgRowData, 0, imgRowData.Length);
            }
        }

        private void ParseImg32bpp(Stream stream, int[] scanLines, int imageDataOffset) {
            this.maskBlockStream = new PdfBlockStream();
            int width4Bytes;
            // At 4 bytes per pixel, rows are already a multiple of 4, so there is no padding. The
            // pixel order is B, G, R, A, and A goes to the mask.
            width4Bytes = 4 * this.width;
            byte[] imgData = new byte[width4Bytes];
            byte[] imgRowData = new byte[3 * this.width];
            byte[] maskRowData = new byte[this.width];

            foreach (int lp in scanLines) {
                var lSeekInt = stream.Seek(imageDataOffset + (lp * width4Bytes), SeekOrigin.Begin);
                int readcnt = stream.Read(imgData, 0, width4Bytes);
                for (int x = 0; x < this.width; x++) {
                    int i = 4 * x;
                    int idx = 3 * x;
                    imgRowData[idx] = imgData[i + 2];
                    imgRowData[idx + 1] = imgData[i + 1];
                    imgRowData[idx + 2] = imgData[i];
                    maskRowData[x] = imgData[i + 3];
                }
                this.imageBlockStream.Write(imgRowData, 0, imgRowData.Length);
                this.maskBlockStream.Write(maskRowData, 0, maskRowData.Length);
            }
        }


        private void ParseImg8bpp(Stream stream, int[] scanLines, int imageDataOffset) {
            int width4Bytes;
            // Example: width 10 is read as 12 bytes, and only the first 10 are written.
            width4Bytes = this.width;
            if (width4Bytes % 4 != 0) width4Bytes += 4 - (width4Bytes % 4);
            byte[] imgData = new byte[width4Bytes];

            foreach (int lp in scanLines) {
                var lSeekInt = stream.Seek(imageDataOffset + (lp * width4Bytes), SeekOrigin.Begin);
                int readcnt = stream.Read(imgData, 0, width4Bytes);
                this.imageBlockStream.Write(imgData, 0, this.width);
            }
        }
        private void ParseImg4bpp(Stream stream, int[] scanLines, int imageDataOffset) {
            int width4Bytes;
            // Two pixels share a byte. Example: width 5 takes 3 bytes and is read as 4; the unused
            // low nibble of the last byte is written as it stands.
            width4Bytes = (this.width + 1) / 2;
            if (width4Bytes % 4 != 0) width4Bytes += 4 - (width4Bytes % 4);
            byte[] imgData = new byte[width4Bytes];
            int nbBytes = (this.width + 1) / 2;
            foreach (int lp in scanLines) {
                var lSeekInt = stream.Seek(imageDataOffset + (lp * width4Bytes), SeekOrigin.Begin);
                int readcnt = stream.Read(imgData, 0, width4Bytes);
                this.imageBlockStream.Write(imgData, 0, nbBytes);
            }
        }
        private void ParseImg1bpp(Stream stream, int[] scanLines, int imageDataOffset) {
            int width4Bytes;
            // Eight pixels share a byte. Example: width 10 takes 2 bytes and is read as 4.
            int width8Bytes = (this.width + 7) / 8;
            width4Bytes = width8Bytes;
            if (width4Bytes % 4 != 0) width4Bytes += 4 - (width4Bytes % 4);
            byte[] imgData = new byte[width4Bytes];

            foreach (int lp in scanLines) {
                var lSeekInt = stream.Seek(imageDataOffset + (lp * width4Bytes), SeekOrigin.Begin);
                int readcnt = stream.Read(imgData, 0, width4Bytes);
                this.imageBlockStream.Write(imgData, 0, width8Bytes);
            }
        }

        /// <summary>
        /// Checks the 8-byte PNG signature. The 8 bytes are consumed and the stream is not rewound.
        /// A stream shorter than 8 bytes leaves zeros in the buffer and returns false.
        /// </summary>
        internal static bool IsPng(Stream stream) {
            var signature = new byte[8];
            int readBytes = stream.Read(signature, 0, 8);
            if (signature[0] == 0x89 && signature[1] == 0x50 && signature[2] == 0x4E && signature[3] == 0x47) {
                if (signature[4] == 0x0D && signature[5] == 0x0A && signature[6] == 0x1A && signature[7] == 0x0A) {
                    return true;
                }
            }
            return false;
        }
    }
}
