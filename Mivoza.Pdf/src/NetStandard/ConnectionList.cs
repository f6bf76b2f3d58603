/*
 * Reads one image block in GIF layout (position, size, optional local palette, LZW-compressed
 * sub-blocks) and converts it to a PDF image stream. Read must run first: it fills the dimensions,
 * palette, interlace flag, code size and compressed bytes that CreateImageStream uses.
 * CreateImageStream calls DecodeImageData, which expands the LZW codes into one palette index per
 * pixel and reorders rows when the image is interlaced, then wraps those indices in an Indexed
 * DeviceRGB image with an optional color-key mask.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    class ConnectionList
    {
        int left;
        int top;
        int width;
        int height;

        int backgroundColorIndex;
        /// <summary>
        /// Starts as the palette given to the constructor and is replaced when the block carries
        /// its own; holds three bytes (R, G, B) per entry.
        /// </summary>
        byte[] palette;
        bool interlaced;

        int lzwMinimumCodeSize;

        /// <summary>
        /// A value of -1 means no color is transparent and no mask is emitted.
        /// </summary>
        int transparentColorIndex;

        /// <summary>
        /// Holds the concatenated sub-block payloads, still LZW-compressed, until DecodeImageData
        /// consumes them.
        /// </summary>
        PdfBlockStream imageData;

        internal ConnectionList(int backgroundColorIndex, int transparentColorIndex, byte[] palette)
        {
            this.backgroundColorIndex = backgroundColorIndex;
            this.transparentColorIndex = transparentColorIndex;
            this.palette = palette;

            imageData = new PdfBlockStream();
        }

        internal int Width
        {
            get
            {
                return width;
            }
        }

        internal int Height
        {
            get
            {
                return height;
            }
        }

        /// <summary>
        /// Returns false when the local palette or a sub-block is shorter than declared, or the
        /// code-size byte is at end of stream; otherwise true with imageData rewound.
        /// </summary>
        internal bool Read(Stream stream)
        {
            LittleEndianFontDataReader reader = new LittleEndianFontDataReader(stream);

            this.left = reader.ReadUInt16();//left
            top = reader.ReadUInt16();//top
            width = reader.ReadUInt16();//width
            height = reader.ReadUInt16();//height

            byte packedFields = (byte)reader.ReadByte();//packed fields

            bool hasPalette = (packedFields & 0x80) == 0x80;//local color table flag

            // The low three bits give the table size as a power of two: a value of 2 gives 1 << 3
            // = 8 entries, so 24 palette bytes.
            byte colorTableSize = (byte)(packedFields & 7);
            int numberOfEntries = (1 << (colorTableSize + 1));

            if (hasPalette)
            {
                this.palette = new byte[3 * numberOfEntries];
            }

            this.interlaced = (packedFields & 0x40) == 0x40;//interlace bit

            if (hasPalette)
            {
                //has palette RGB
                if (stream.Read(this.palette, 0, this.palette.Length) != this.palette.Length)
                {
                    return false;
                }
            }

            lzwMinimumCodeSize = stream.ReadByte();//LZW minimum code size

            if (lzwMinimumCodeSize == -1)
            {
                return false;
            }

            // Each sub-block starts with a length byte; a zero length ends the chain, and -1 at
            // end of stream also stops the loop because it is not positive.
            int chunks = stream.ReadByte();
            int capacity = 0xFF;//a data sub-block has at most 255 bytes
            byte[] readBuffer = new byte[capacity];
            int subBlockLength;


            while (chunks > 0)
            {
                if (stream.Read(readBuffer, 0, chunks) == chunks)
                {
                    imageData.Write(readBuffer, 0, chunks);
                }
                else
                {
                    return false;
                }

                subBlockLength = stream.ReadByte();//subblock length

                chunks = subBlockLength;
            }

            // Rewound so decoding reads the compressed bytes from the start.
            imageData.Position = 0L;


            return true;
        }

        /// <summary>
        /// Each pixel is one byte, a palette index, so BitsPerComponent is 8 with an Indexed color
        /// space.
        /// </summary>
        internal PdfCosStream CreateImageStream(bool flag)
        {
            PdfCosStream buffer = new PdfCosStream();

            buffer[PdfNames.Filter] = PdfNames.FlateDecode;
            buffer[PdfNames.Subtype] = PdfNames.Image;

            buffer[PdfNames.Width] = new PdfCosNumber(Width);
            buffer[PdfNames.Height] = new PdfCosNumber(Height);
            buffer[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
            buffer.InternalStream = PdfStreamFilters.CloneServer(DecodeImageData());

            if (transparentColorIndex != -1)
            {
                //transparency
                PdfCosArray maskRange = new PdfCosArray();
                // A Mask array of [i i] hides exactly the pixels whose index equals the
                // transparent index.
                maskRange.Add(new PdfCosNumber(transparentColorIndex));
                maskRange.Add(new PdfCosNumber(transparentColorIndex));
                buffer[PdfNames.Mask] = maskRange;
            }

            PdfCosStream paletteStream = new PdfCosStream();
            paletteStream[PdfNames.Filter] = PdfNames.FlateDecode;
            paletteStream.InternalStream = PdfStreamFilters.CloneServer(new MemoryStream(this.palette));

            PdfCosArray colorSpace = new PdfCosArray();
            colorSpace.Add(PdfNames.Indexed);
            colorSpace.Add(PdfNames.DeviceRGB);
            // Hival is the highest valid index: a 768-byte palette gives 768 / 3 - 1 = 255.
            colorSpace.Add(new PdfCosNumber(this.palette.Length / 3 - 1));//Hival
            colorSpace.Add(paletteStream);

            buffer[PdfNames.ColorSpace] = colorSpace;

            return buffer;
        }

        /// <summary>
        /// Decodes variable-width LZW codes packed least-significant bit first and returns a
        /// rewound stream of palette indices, at most width * height bytes.
        /// </summary>
        PdfStream DecodeImageData()
        {
            PdfMemoryStream output = new PdfMemoryStream(width * height);

            int imageSize = width * height;

            // With a minimum code size of 8, codes start 9 bits wide, 256 clears the table, 257
            // ends the data and 258 is the first free entry.
            int codeSize = this.lzwMinimumCodeSize + 1;
            int clearCode = 1 << this.lzwMinimumCodeSize;
            int endCode = clearCode + 1;
            int nextCode = endCode + 1;

            int code = -1;
            int oldCode = -1;
            int codeMask = (1 << codeSize) - 1;

            int bitCount = 0;
            int[] prefix = new int[4096];
            int[] suffix = new int[4096];
            // A code's string is recovered backwards through the prefix chain, so pixels are
            // pushed here and popped in order; one slot past 4096 allows for the extra
            // first-character push.
            int[] pixelStack = new int[4097];
            int stackTop = 0;
            int pixelCount = 0;
            int bits = 0;
            int firstChar = 0;
            int inCode = -1;

            //initializing dictionary
            code = 0;
            while (code < clearCode)
            {
                prefix[code] = 0;
                suffix[code] = (byte)code;
                code++;
            }

            while (pixelCount < imageSize)
            {
                if (stackTop == 0)
                {
                    if (bitCount < codeSize)
                    {
                        // Compressed bytes are appended above the bits already buffered until a
                        // full code is available.
                        bits += imageData.ReadByte() << bitCount;
                        bitCount += 8;

                        continue;
                    }

                    code = bits & codeMask;
                    bits >>= codeSize;
                    bitCount -= codeSize;

                    // A code beyond the next free entry or the end code stops decoding, and the
                    // pixels not yet written are left out of the output.
                    if (code > nextCode || code == endCode)
                    {
                        break;
                    }

                    // A clear code returns to the starting code width and forgets all entries
                    // added since the last reset.
                    if (code == clearCode)
                    {
                        //used to reset the dictionary.
                        codeSize = this.lzwMinimumCodeSize + 1;
                        codeMask = (1 << codeSize) - 1;
                        nextCode = clearCode + 2;
                        oldCode = -1;

                        continue;
                    }

                    // The first code after a reset is a single root entry and is output as is,
                    // with nothing added to the table.
                    if (oldCode == -1)
                    {
                        pixelStack[stackTop++] = suffix[code];
                        oldCode = code;
                        firstChar = code;

                        continue;
                    }

                    inCode = code;
                    // A code equal to the next free entry is not in the table yet; its string is
                    // the previous string plus that string's first character, pushed here first.
                    if (code == nextCode)
                    {
                        pixelStack[stackTop++] = (byte)firstChar;
                        code = oldCode;
                    }

                    // Walking the prefix chain pushes suffixes until a root code is reached.
                    while (code > clearCode)
                    {
                        pixelStack[stackTop++] = suffix[code];
                        code = prefix[code];
                    }

                    firstChar = suffix[code];

                    pixelStack[stackTop++] = suffix[code];

                    // New entries stop at 4096, the 12-bit limit; later codes are only looked up.
                    if (nextCode < 4096)
                    {
                        prefix[nextCode] = oldCode;
                        suffix[nextCode] = firstChar;
                        nextCode++;
                    }

                    // The width grows by one bit once the next entry needs it, up to 12 bits.
                    if (nextCode == codeMask + 1 && nextCode < 4096)
                    {
                        codeSize++;
                        codeMask = (1 << codeSize) - 1;
                    }

                    oldCode = inCode;
                }

                // Each outer iteration emits exactly one pixel from the stack, refilling it only
                // when empty.
                stackTop--;
                output.WriteByte((byte)pixelStack[stackTop]);
                pixelCount++;
            }

            if (interlaced)
            {
                byte[] decoded = output.Buffer;
                byte[] deinterlaced = new byte[imageSize];

                // Pairs of start row and step for the four passes: rows 0, 8, 16...; 4, 12...; 2,
                // 6...; then every odd row.
                int[] pos = new int[] { 0, 8, 4, 8, 2, 4, 1, 2 }; //start/step/step/step ...

                int rowsInPass = 0;
                int sourceRow = 0;
                int row = 0;

                for (int i = 0; i < 4; ++i)
                {
                    // Rows in the pass are ceil((height - start) / step); for height 10 the passes
                    // hold 2, 1, 2 and 5 rows, 10 in all.
                    rowsInPass = (height - pos[i * 2] + pos[i * 2 + 1] - 1) / pos[i * 2 + 1];
                    row = 0;

                    while (row < rowsInPass)
                    {
                        Buffer.BlockCopy(decoded, sourceRow * width, deinterlaced, (pos[i * 2] + pos[i * 2 + 1] * row) * width, width);
                        sourceRow++;
                        row++;
                    }
                }

                // The reordered rows are written back into the buffer the output stream exposes,
                // so the stream returned holds them.
                Buffer.BlockCopy(deinterlaced, 0, decoded, 0, imageSize);
            }

            output.Position = 0L;

            return output;
        }
    }
}
