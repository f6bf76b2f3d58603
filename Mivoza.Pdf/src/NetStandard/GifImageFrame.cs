using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard {
    /// <summary>
    /// One GIF image descriptor and its pixel data. Read parses the descriptor, the optional local
    /// colormap and the LZW sub-blocks. CreateImageXObject turns the frame into a PDF image that
    /// uses an Indexed colour space.
    /// </summary>
    internal class GifImageFrame {
        private int imageLeft;
        private int imageTop;
        private int imageWidth;
        private int imageHeight;
        private int imageId;
        private byte[] colormap;
        private bool interlaced;
        private int lzwMinimumCodeSize;
        private int transparentIndex;

        private PdfBlockStream imageData;

        internal GifImageFrame(int imageId, int transparentIndex, byte[] globalColormap) {
            this.imageId = imageId;
            this.transparentIndex = transparentIndex;
            // The global colormap is shared by reference. Read replaces it only when the
            // descriptor has a local colormap.
            colormap = globalColormap;
            imageData = new PdfBlockStream();
        }

        internal int Width => imageWidth;

        internal int Height => imageHeight;

        /// <summary>
        /// Expects the stream to be positioned at the image-left field of the descriptor. Returns
        /// false when the colormap, the code size or a data block is cut short.
        /// </summary>
        internal bool Read(Stream stream) {
            var reader = new LittleEndianReader(stream);

            imageLeft = reader.ReadUInt16(); //left
            imageTop = reader.ReadUInt16(); //top
            imageWidth = reader.ReadUInt16(); //width
            imageHeight = reader.ReadUInt16(); //height
            var colorCode = (byte)reader.ReadByte(); //color code local colormap?, interlaced?, sorted?, future, future, size of local colormap
            var localColormap = (colorCode & 128) == 128;
            // The low three bits give the table size as a power of two. For example, bits 111 give
            // 1 << 8 = 256 entries, or 768 RGB bytes.
            var colormapSize = 1 << ((colorCode & 7) + 1);
            if (localColormap)
                colormap = new byte[3 * colormapSize];
            interlaced = (colorCode & 64) == 64;
            if (localColormap) {
                // A single Stream.Read may return fewer bytes than requested. Any short read is
                // treated as truncation.
                if (stream.Read(colormap, 0, colormap.Length) != colormap.Length)
                    return false;
            }

            lzwMinimumCodeSize = stream.ReadByte();
            if (lzwMinimumCodeSize == -1)
                return false;

            // Data comes in sub-blocks. Each starts with a length byte from 1 to 255, and a zero
            // length ends the list. At end of stream ReadByte returns -1, which also ends the
            // loop, so missing data counts as success.
            int blockSize = stream.ReadByte();
            // 255 bytes is the largest size a one-byte length can announce.
            byte[] dataBytes = new byte[255];
            while (blockSize > 0) {
                int readBytes = stream.Read(dataBytes, 0, blockSize);
                if (readBytes == blockSize) {
                    imageData.Write(dataBytes, 0, blockSize);
                } else {
                    return false;
                } //failed to read block
                blockSize = stream.ReadByte();
            }
            // DecodePixels reads the collected LZW data from the start.
            imageData.Position = 0;
            return true;
        }

        /// <summary>
        /// Builds an 8-bit image where each sample is one palette index. The colormap is written as
        /// a separate Flate-filtered stream that the Indexed colour space points to.
        /// </summary>
        internal PdfCosStream CreateImageXObject(bool b) {
            var xObject = new PdfCosStream();
            xObject[PdfNames.Filter] = PdfNames.FlateDecode;
            xObject[PdfNames.Subtype] = PdfNames.Image;

            xObject[PdfNames.Width] = new PdfCosNumber(Width);
            xObject[PdfNames.Height] = new PdfCosNumber(Height);
            xObject[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
            xObject.InternalStream = Mivoza.Pdf.Core.Filters.Filter.QuoteResource(DecodePixels());

            // -1 means there is no transparent entry. A colour-key mask [i i] hides every pixel
            // whose index is exactly i.
            if (transparentIndex != -1) {
                var maskArray = new PdfCosArray();
                maskArray.Add(new PdfCosNumber(transparentIndex));
                maskArray.Add(new PdfCosNumber(transparentIndex));
                xObject[PdfNames.Mask] = maskArray;
            }

            var colormapBytesOwner = new PdfCosStream();
            colormapBytesOwner[PdfNames.Filter] = PdfNames.FlateDecode;

            colormapBytesOwner.InternalStream = Mivoza.Pdf.Core.Filters.Filter.QuoteResource(new MemoryStream(colormap));

            var colorSpaceArray = new PdfCosArray();
            colorSpaceArray.Add(PdfNames.Indexed);
            colorSpaceArray.Add(PdfNames.DeviceRGB);
            // The highest valid index. For example, a 768-byte colormap gives 256 entries, so
            // hival is 255.
            colorSpaceArray.Add(new PdfCosNumber((colormap.Length / 3) - 1));
            colorSpaceArray.Add(colormapBytesOwner);

            xObject[PdfNames.ColorSpace] = colorSpaceArray;
            return xObject;
        }

        /// <summary>
        /// Each pair is {first row, row step} for one interlace pass. The passes cover rows
        /// 0,8,16…, then 4,12…, then 2,6,10…, then 1,3,5….
        /// </summary>
        private static readonly int[][] interlacePasses = {
                                                             new[] {0, 8}, new[] {4, 8},
                                                             new[] {2, 4}, new[] {1, 2}
                                                         };

        /// <summary>
        /// Decodes variable-width LSB-first LZW into one byte per pixel, in row-major order.
        /// Decoding stops early on an end code or an out-of-range code, so fewer than width*height
        /// bytes may be written.
        /// </summary>
        private Core.PdfStream DecodePixels() {
            var memoryStream = new Core.PdfMemoryStream(imageWidth * imageHeight);
            int pixelStreamSize = imageWidth * imageHeight;
            int codeSize = lzwMinimumCodeSize + 1;
            // For example, a minimum code size of 8 gives clear 256, end 257, first free code 258,
            // and 9-bit codes.
            int clearCode = 1 << lzwMinimumCodeSize; //clear code
            int eoiCode = clearCode + 1; //end of information code
            int nextFreeCode = eoiCode + 1;
            int oldCode = -1, currentCode = -1;
            int mask = (1 << codeSize) - 1;
            int bitInputBuffer = 0;
            int bitsInInputBuffer = 0;
            int first = 0;

            // GIF codes never exceed 12 bits, so the table holds 4096 entries.
            var prefix = new int[4096];
            var suffix = new int[4096];

            // Holds one code's string in reverse order. A string can be as long as the table plus
            // the one extra byte added when a code refers to itself.
            var pixelStack = new int[4097];
            int pixelStackSize = 0;

            //initial code table initiaization 
            for (int i = 0; i < clearCode; i++) {
                prefix[i] = 0;
                suffix[i] = (byte)i;
            }

            int pixelIndex = 0;
            while (pixelIndex < pixelStreamSize) {
                if (pixelStackSize == 0) {
                    if (bitsInInputBuffer < codeSize) {
                        // Bytes are packed least significant bit first, so each new byte goes
                        // above the bits already buffered.
                        bitInputBuffer += imageData.ReadByte() << bitsInInputBuffer;
                        bitsInInputBuffer += 8;
                        continue;
                    } else {
                        currentCode = bitInputBuffer & mask;
                        bitInputBuffer >>= codeSize;
                        bitsInInputBuffer -= codeSize;
                        // A code above the next free slot can't be expanded, so decoding ends
                        // there.
                        if (currentCode > nextFreeCode || currentCode == eoiCode) {
                            break;
                        } else if (currentCode == clearCode) {
                            codeSize = lzwMinimumCodeSize + 1;
                            mask = (1 << codeSize) - 1;
                            nextFreeCode = clearCode + 2;
                            oldCode = -1;
                            continue;
                        } else if (oldCode == -1) {
                            // The first code after a clear must be a root code. A self-referencing
                            // code is impossible at that point.
                            if (currentCode == nextFreeCode)
                                break;
                            pixelStack[pixelStackSize++] = suffix[currentCode];
                            oldCode = currentCode;
                            first = currentCode;
                        } else {
                            int codeMask = currentCode;
                            // The code is not in the table yet. Its string is the previous string
                            // plus that string's own first byte, which is pushed first because the
                            // stack is reversed.
                            if (currentCode == nextFreeCode) {
                                pixelStack[pixelStackSize++] = (byte)first;
                                currentCode = oldCode;
                            }
                            // Walks the prefix chain, pushing suffixes, until it reaches a root
                            // code.
                            while (currentCode > clearCode) {
                                pixelStack[pixelStackSize++] = suffix[currentCode];
                                currentCode = prefix[currentCode];
                            }
                            first = suffix[currentCode];

                            pixelStack[pixelStackSize++] = suffix[currentCode];
                            // Once 4096 entries exist, no new entries are added and the width
                            // stays at 12 bits until a clear code arrives.
                            if (nextFreeCode < 4096) {
                                prefix[nextFreeCode] = oldCode;
                                suffix[nextFreeCode] = first;
                                nextFreeCode++;

                                // Widens codes when the next free code needs another bit. For
                                // example, reaching 512 moves from 9 to 10 bits. The width never
                                // goes past 12.
                                if (nextFreeCode == mask + 1 && nextFreeCode < 4096) {
                                    codeSize++;
                                    mask = (1 << codeSize) - 1;
                                }
                            }

                            // Stores the code as it was read, not the root reached by the chain
                            // walk. The next table entry is built from it.
                            oldCode = codeMask;
                        }
                    }
                }
                // Pops one pixel per pass of the loop. Emptying the reversed stack restores the
                // string's order.
                pixelStackSize--;
                memoryStream.WriteByte((byte)pixelStack[pixelStackSize]);
                pixelIndex++;
            }

            // Rows were decoded pass by pass, so each is copied to its real row. For a height of
            // 10, the passes hold 2, 1, 2 and 5 rows, which adds up to 10.
            if (interlaced) {
                // This relies on the stream's buffer holding at least width*height bytes.
                var bf = memoryStream.Buffer;
                var b = new byte[pixelStreamSize];
                int pass = 0;
                for (int i = 0; i < 4; i++) {
                    int rows = (imageHeight - interlacePasses[i][0] + interlacePasses[i][1] - 1) / interlacePasses[i][1];
                    for (int iPass = 0; iPass < rows; iPass++) {
                        Buffer.BlockCopy(bf, pass * imageWidth, b, (interlacePasses[i][0] + (interlacePasses[i][1] * iPass)) * imageWidth, imageWidth);
                        pass += 1;
                    }
                }
                Buffer.BlockCopy(b, 0, bf, 0, pixelStreamSize);
            }
            memoryStream.Position = 0;
            return memoryStream;
        }
    }
}
