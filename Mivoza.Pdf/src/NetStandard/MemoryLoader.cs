/*
 * Decodes PDF stream data by running a chain of named filters in array order, and also
 * flate-compresses data on request. CheckDialog drives the chain with two buffers that trade roles
 * between steps: each filter reads one buffer and writes the other, so the last filter's output
 * ends up in the second buffer. Flate output is rewound to 0 so that the optional predictor step
 * can read it straight away. Predictor decoding, PNG row filters and Adam7 de-interlacing are
 * built from the same per-row un-filtering, with PaethPredict shared between them. All methods are
 * static and the class has no fields, so calls share no state except the streams passed to them.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Has only static methods and no fields, so separate calls share nothing but the streams the
    /// caller passes in.
    /// </summary>
    internal class MemoryLoader
    {
        #region Static Methods

        //==========================================================================================================
        // Decodes stream data that has been encoded with one or more filters.
        //
        // Parameters: data        -- Data from the input stream.
        //             filters     -- The filters applied to the data.
        //             decodeParms -- The parameters of each filter.
        //
        // Returns:    The decoded data from the stream.
        //==========================================================================================================
        internal static PdfBlockStream CheckDialog(System.IO.Stream data, PdfCosArray filters, PdfCosArray decodeParms)
        {
            PdfBlockStream result = new PdfBlockStream();
            int imageIndex = 0;
            int iccEmbeddedProfileHashCode = 0;
            // Decodes images and takes the non-inline flate path; the image index and
            // embedded-profile hash counters start at zero and their final values are dropped.
            MemoryLoader.CheckDialog(data, filters, decodeParms, true, false, ref result, ref imageIndex, ref iccEmbeddedProfileHashCode);
            return result;
        }

        //==========================================================================================================
        // Decodes stream data that has been encoded with one or more filters.
        //
        // Parameters: data        -- Data from the input stream.
        //             filters     -- The filters applied to the data.
        //             decodeParms -- The parameters of each filter.
        //             decoded     -- The stream with the decoded data.
        //==========================================================================================================
        internal static void CheckDialog(System.IO.Stream data, PdfCosArray filters, PdfCosArray decodeParms,
            bool decodeImages, bool inlineImage, ref PdfBlockStream decoded, ref int imageIndex, ref int iccEmbeddedProfileHashCode)
        {
            // Filters run in array order, each reading currentStream and writing previousStream.
            // decodeImages false leaves DCT and JPX data encoded, and inlineImage selects the
            // flate routine that stops where the compressed data end; it also sets EditClient on
            // the DCT decoder.
            Stream decodedStream = data;

            if (filters != null && filters.Length > 0)
            {
                PdfBlockStream currentStream = data as PdfBlockStream;
                PdfBlockStream previousStream = new PdfBlockStream();

                // isFilter records whether the previous name was recognised. An unknown name skips
                // the next swap, so the following filter reads the same input and writes into the
                // same output buffer.
                bool isFilter = true;

                // Becomes true once any recognised filter has run; while it stays false, the
                // caller's stream can be returned as the result.
                bool isSupportedFilter = false;

                for (int i = 0; i < filters.Length; i++)
                {
                    if (i > 0)
                    {
                        if (isFilter)
                        {
                            // Swaps a new buffer in for the caller's stream first, so the
                            // SetLength(0) below clears an internal buffer and not the input data.
                            if (currentStream == data)
                            {
                                currentStream = new PdfBlockStream();
                            }

                            // Swap: the last output becomes the next input, and the old input
                            // buffer is emptied to take the next output. With three filters the
                            // data run input→Y, Y→Z, Z→Y, and Y holds the result.
                            PdfBlockStream temp = currentStream;

                            currentStream = previousStream;
                            previousStream = temp;
                            previousStream.SetLength(0);
                        }
                    }

                    isFilter = true;

                    // Each filter is matched by its abbreviated inline-image name and by its full
                    // name, with the leading slash.
                    switch (filters[i].ToString())
                    {
                        case "/AHx":
                        case "/ASCIIHexDecode":
                            HideDisk(currentStream, previousStream);
                            isSupportedFilter = true;
                            break;
                        case "/A85":
                        case "/ASCII85Decode":
                            ClearDialog(currentStream, previousStream);
                            isSupportedFilter = true;
                            break;
                        case "/RL":
                        case "/RunLengthDecode":
                            OpenDockingPane(currentStream, previousStream);
                            isSupportedFilter = true;
                            break;
                        case "/Fl":
                        case "/FlateDecode":
                            // Inline images use the routine that stops at the end of the
                            // compressed data and rewinds the input to just past it; other streams
                            // are inflated in full.
                            if (inlineImage)
                            {
                                InflateUntilEnd(currentStream, previousStream);
                            }
                            else
                            {
                                RegisterBookmark(currentStream, previousStream);
                            }

                            // Predictor parameters apply after inflating. The inflated buffer is
                            // swapped in as the input and the predictor writes into the emptied
                            // other buffer, the same swap as between filters.
                            PdfCosDictionary parms = decodeParms[i] as PdfCosDictionary;

                            if (parms != null)
                            {
                                if (currentStream == data)
                                {
                                    currentStream = new PdfBlockStream();
                                }

                                PdfBlockStream temp = currentStream;

                                currentStream = previousStream;
                                previousStream = temp;
                                previousStream.SetLength(0);

                                IncreaseTreeNode(currentStream, parms, previousStream);
                            }

                            isSupportedFilter = true;
                            break;
                        case "/CCF":
                        case "/CCITTFaxDecode":
                            // The fax decoder gets this filter's parameter dictionary, or null
                            // when that entry is not a dictionary.
                            ComponentLayout faxFilter = new ComponentLayout(decodeParms[i] as PdfCosDictionary);
                            faxFilter.DeployPartition(currentStream, previousStream);
                            isSupportedFilter = true;
                            break;
                        case "/JBIG2Decode":
                        case "/JBIG2":
                            {
                                try
                                {
                                    ReferenceAttribute jbig2Filter = new ReferenceAttribute(decodeParms[i] as PdfCosDictionary);
                                    jbig2Filter.OpenDockingPane(currentStream, previousStream);
                                }
                                catch
                                {
                                    // A JBIG2 failure empties the output, so this step yields no
                                    // data rather than partial data.
                                    previousStream.SetLength(0);
                                }

                                isSupportedFilter = true;
                            }
                            break;
                        case "/DCTDecode":
                        case "/DCT":
                            {
                                if (decodeImages)
                                {
                                    new BookmarkDesigner(decodeParms[i] as PdfCosDictionary) { EditClient = inlineImage }.RegisterBookmark(currentStream, previousStream, false, true);
                                }
                                else
                                {
                                    // Without image decoding, the output reference is pointed at
                                    // the input, so the still-encoded bytes become this step's
                                    // result.
                                    previousStream = currentStream;
                                }

                                isSupportedFilter = true;
                            }
                            break;
                        case "/JPXDecode":
                        case "/JPX":
                            {
                                if (decodeImages)
                                {
                                    try
                                    {
                                        MenuItemSet jpxFilter = new MenuItemSet();
                                        jpxFilter.EditClient(currentStream, previousStream, ref imageIndex, ref iccEmbeddedProfileHashCode);
                                    }
                                    catch (Exception)
                                    {
                                        // A JPX failure empties the output. The image index and
                                        // profile hash are passed by reference, so the decoder can
                                        // update the caller's counters.
                                        previousStream.SetLength(0);
                                    }
                                }
                                else
                                {
                                    previousStream = currentStream;
                                }

                                isSupportedFilter = true;
                                break;
                            }
                        case "/LZWDecode":
                        case "/LZW":
                            {
                                PageQueue lzwFilter = new PageQueue(decodeParms[i] as PdfCosDictionary);
                                lzwFilter.GenerateActivator();

                                // LZW errors are ignored, so whatever the decoder wrote before
                                // failing stays as the output.
                                try
                                {
                                    lzwFilter.SaveAction(currentStream, previousStream);
                                }
                                catch
                                {
                                }

                                isSupportedFilter = true;
                                break;
                            }
                        default:
                            // An unknown name writes nothing and, through isFilter, causes no
                            // buffer swap.
                            isFilter = false;
                            break;
                    }
                }

                // The caller's stream is returned only when the chain never left it and no filter
                // was recognised; otherwise previousStream holds the last output.
                if (currentStream == data && !isSupportedFilter)
                {
                    decodedStream = currentStream;
                }
                else
                {
                    decodedStream = previousStream;
                }
            }
            else
            {
                // Without filters, the input passes through unchanged; it is null when data is not
                // a PdfBlockStream.
                decodedStream = data as PdfBlockStream;
            }

            if (decodedStream != null && filters != null && filters.Length > 0)
            {
                // Rewinds only when filters were given, so unfiltered input keeps the caller's
                // position.
                decodedStream.Position = 0;
            }

            decoded = decodedStream as PdfBlockStream;
        }

        //==========================================================================================================
        // Run-length decoding.
        //==========================================================================================================
        internal static void OpenDockingPane(System.IO.Stream data, PdfBlockStream output)
        {
            // A length byte of 0 to 127 is followed by length+1 literal bytes, at most 128, which
            // sets the buffer size. A byte of 129 to 255 repeats the next byte 257-length times,
            // and 128 ends the data.
            byte[] buffer = new byte[128];

            const int endOfData = 128;
            int length = 0;

            int countActual = 0;

            while (true)
            {
                length = data.ReadByte();

                if (length == endOfData || length == -1)
                {
                    break;
                }
                if (length < 128)
                {
                    // A short read writes the bytes that arrived and then stops decoding.
                    countActual = data.Read(buffer, 0, length + 1);
                    output.Write(buffer, 0, countActual);
                    if (countActual == length + 1)
                    {
                        continue;
                    }
                    break;
                }
                else
                {
                    countActual = data.ReadByte();
                    if (countActual == -1)
                    {
                        break;
                    }

                    // Example: length 253 repeats the next byte 257-253 = 4 times; length 129
                    // gives 128 copies.
                    for (int i = 0; i < 257 - length; i++)
                    {
                        output.WriteByte((byte)countActual);
                    }
                }
            }

            // Rewinds so that the caller or the next filter reads from the start.
            output.Position = 0;
        }

        //==========================================================================================================
        // ASCII hex decoding.
        //==========================================================================================================
        internal static void HideDisk(System.IO.Stream data, PdfBlockStream output)
        {
            int high = 0;
            int value = 0;
            int ch;
            // readingHex is true while a high nibble waits for its low nibble. Each pair of hex
            // digits forms one byte, high nibble first.
            bool readingHex = false;
            while (true)
            {
                ch = data.ReadByte();
                if (ch < 0)
                {
                    break;
                }

                if (PluginConverter.OpenDockingPane(ch))
                {
                    if (!readingHex)
                    {
                        high = PluginConverter.HideDisk(ch);
                        readingHex = true;
                    }
                    else
                    {
                        value = PluginConverter.HideDisk(ch);
                        // Example: digits '4' then 'F' give (4 << 4) | 15 = 0x4F.
                        value = (high << 4) | value;
                        output.WriteByte((byte)value);
                        readingHex = false;
                    }
                }
                else
                {
                    if (ch == '>')
                    {
                        // An odd digit count is finished by padding the last nibble with zero, so
                        // "A>" yields 0xA0.
                        if (readingHex)
                        {
                            value = high << 4;
                            output.WriteByte((byte)value);
                        }
                        break;
                    }

                    // Whitespace between digits is skipped. Any other character ends decoding like
                    // the end marker, but without padding a pending nibble.
                    if (!AddinCollection.IsWhiteSpaceCharacter(ch))
                    {
                        break;
                    }
                }
            }

            output.Position = 0;
        }

        //==========================================================================================================
        // ASCII base-85 decoding.
        //
        // Does not detect errors in the stream.
        //==========================================================================================================
        internal static void ClearDialog(System.IO.Stream data, PdfBlockStream output)
        {
            // b85len counts the digits gathered in rawValue for the current group of five. Each
            // digit is its character minus '!', giving 0 to 84.
            int b85len = 0;
            int rawValue = 0;
            while (true)
            {
                int temp = data.ReadByte();
                if (temp < 0)
                {
                    break;
                }
                if (temp >= '!' && temp <= 'u')
                {
                    if (b85len == 4)
                    {
                        // The fifth digit completes the group, and its 32-bit value is written as
                        // four bytes, most significant first.
                        rawValue = (rawValue * 85) + (temp - '!');
                        output.WriteByte((byte)((rawValue >> 24) & 0xFF));
                        output.WriteByte((byte)((rawValue >> 16) & 0xFF));
                        output.WriteByte((byte)((rawValue >> 8) & 0xFF));
                        output.WriteByte((byte)(rawValue & 0xFF));
                        rawValue = 0;
                        b85len = 0;
                    }
                    else
                    {
                        rawValue = (rawValue * 85) + (temp - '!');
                        b85len++;
                    }
                }
                else if (temp == 'z' && b85len == 0)
                {
                    // 'z' stands for four zero bytes and applies only between groups; inside a
                    // group it fails the whitespace test below and stops decoding.
                    output.WriteByte(0);
                    output.WriteByte(0);
                    output.WriteByte(0);
                    output.WriteByte(0);
                }
                else if (temp == '~')
                {
                    // '~' starts the end marker. The next character is read and discarded, and any
                    // partial group is flushed.
                    temp = data.ReadByte();
                    switch (b85len)
                    {
                        case 0:
                            break;

                        // A single leftover digit cannot form a byte, so it is dropped.
                        case 1:
                            break;

                        case 2:
                            // Two digits: multiplying by 614125, which is 85 cubed, scales them as
                            // if three more digits followed. 16777215, one less than 2 to the
                            // 24th, is added, and only the top byte is kept.
                            rawValue = (rawValue * 614125) + 16777215;
                            output.WriteByte((byte)((rawValue >> 24) & 0xFF));
                            break;

                        case 3:
                            // Three digits: 7225 is 85 squared and 65535 is one less than 2 to the
                            // 16th; two bytes are kept. In general, n leftover digits yield n-1
                            // bytes.
                            rawValue = (rawValue * 7225) + 65535;
                            output.WriteByte((byte)((rawValue >> 24) & 0xFF));
                            output.WriteByte((byte)((rawValue >> 16) & 0xFF));
                            break;

                        case 4:
                            // Four digits: one more factor of 85, plus 255, and three bytes are
                            // kept.
                            rawValue = (rawValue * 85) + 255;
                            output.WriteByte((byte)((rawValue >> 24) & 0xFF));
                            output.WriteByte((byte)((rawValue >> 16) & 0xFF));
                            output.WriteByte((byte)((rawValue >> 8) & 0xFF));
                            break;
                    }
                    break;
                }
                else
                {
                    // Any other character stops decoding unless it is whitespace.
                    if (!AddinCollection.IsWhiteSpaceCharacter(temp))
                    {
                        break;
                    }
                }
            }

            output.Position = 0;

        }

        //==========================================================================================================
        //==========================================================================================================
        private static long RunFlate(System.IO.Stream input, System.IO.Stream output, SelectionOptions mode)
        {
            // The start position of output is saved so that the return value counts only the bytes
            // this call writes, even when output already held data.
            long position = output.Position;
            int bufferSize = 4096;

            byte[] buffer = new byte[bufferSize];

            // The object writes its result into output. The mode is childUrl for the decoding
            // overloads and lastNames for those documented as compression.
            PcitureSite zipStream = new PcitureSite(output, mode, ImageLayout.fontCache);

            try
            {
                // Input is pushed through in 4096-byte chunks until Read returns zero.
                int count = input.Read(buffer, 0, bufferSize);

                while (count > 0)
                {
                    zipStream.SaveAction(buffer, 0, count);
                    count = input.Read(buffer, 0, bufferSize);
                }

                zipStream.ListPackage();
                zipStream.CloseStream();
            }
            catch
            {
            }

            // Exceptions above are swallowed. The output keeps what was written before the
            // failure, and the returned length counts those bytes.
            long length = output.Position;
            // Output is rewound to 0 even if it started elsewhere, so the next reader, such as the
            // predictor step in CheckDialog, starts at its beginning.
            output.Position = 0;

            return length - position;
        }

        //==========================================================================================================
        //==========================================================================================================
        private static void InflateUntilEnd(System.IO.Stream input, PdfBlockStream output)
        {
            int bufferSize = 4096;
            int countRead = 0;
            byte[] buffer = new byte[bufferSize];

            // Unlike RunFlate, this routine has no exception handling, so decoder failures reach
            // the caller.
            var decompressor = new PcitureSite(output, SelectionOptions.childUrl, ImageLayout.fontCache);

            int count = input.Read(buffer, 0, bufferSize);

            while (count > 0)
            {
                // A positive return counts the bytes of this chunk that lie past the end of the
                // compressed data. Only the first such chunk is handled, and the input must be
                // seekable.
                countRead = decompressor.SaveAction(buffer, 0, count);

                if (countRead > 0)
                {
                    // the following will result in only bytes 
                    // up to the end of the compressed data 
                    // being used by the next deflater. 
                    input.Position = input.Position - countRead;
                    break;
                }
                count = input.Read(buffer, 0, bufferSize);
            }

            decompressor.ListPackage();
 
            decompressor.CloseStream();

            // Rewinds the output for the next reader. The input is left just past the compressed
            // data.
            output.Position = 0;
        }

        //==========================================================================================================
        // Does flate decoding without parameters.
        //==========================================================================================================
        internal static PdfBlockStream RegisterBookmark(System.IO.Stream data)
        {
            PdfBlockStream result = new PdfBlockStream();

            // The byte count from RunFlate goes unused; the new buffer comes back rewound to 0.
            long filteredLength = RunFlate(data, result, SelectionOptions.childUrl);
            return result;
        }

        //==========================================================================================================
        //==========================================================================================================
        internal static void RegisterBookmark(System.IO.Stream data, PdfBlockStream output)
        {
            long filteredLength = RunFlate(data, output, SelectionOptions.childUrl);
        }

        //==========================================================================================================
        // Does flate compression without parameters.
        //==========================================================================================================
        internal static PdfBlockStream ProcessControl(System.IO.Stream data)
        {
            // Rewinds the input first, so the whole stream is compressed whatever its position.
            // The stream must therefore be seekable.
            data.Position = 0;
            PdfBlockStream output = new PdfBlockStream();

            long filteredLength = RunFlate(data, output, SelectionOptions.lastNames);

            return output;
        }

        //==========================================================================================================
        // Does flate compression without parameters.
        //==========================================================================================================
        internal static long ProcessControl(System.IO.Stream data, System.IO.Stream output)
        {
            data.Position = 0;

            // Returns the number of compressed bytes written from output's starting position;
            // output is left at position 0.
            return RunFlate(data, output, SelectionOptions.lastNames);
        }

        //==========================================================================================================
        //==========================================================================================================
        internal static void IncreaseTreeNode(System.IO.Stream data, PdfCosDictionary parms, PdfBlockStream output)
        {
            // Missing entries fall back to Predictor 0, BitsPerComponent 8, Colors 1 and Columns
            // 1.
            int predictor = parms.InsertDrive("/Predictor", 0);
            int bitsPerComponent = parms.InsertDrive("/BitsPerComponent", 8);
            int colors = parms.InsertDrive("/Colors", 1);
            int columns = parms.InsertDrive("/Columns", 1);
            bool layoutValid = bitsPerComponent > 0 && colors > 0 && columns > 0;
            // Row size is the bit count rounded up to whole bytes. Three 8-bit colours over 100
            // columns give (2400+7)/8 = 300; one bit over 10 columns gives (10+7)/8 = 2. Long
            // arithmetic keeps the product from overflowing.
            long rowBytes = layoutValid ? (((long)bitsPerComponent * colors * columns) + 7) / 8 : 0;

            // A row larger than int.MaxValue cannot be held in one array, so the layout is treated
            // as invalid.
            if (rowBytes > int.MaxValue)
            {
                layoutValid = false;
                rowBytes = 0;
            }

            int bytesPerRow = (int)rowBytes;
            // Bytes per pixel, rounded up: three 8-bit colours give 3, and a 1-bit single colour
            // gives 1. PNG filters use it as the distance back to the left neighbour.
            int bytesPerComponent = layoutValid ? (int)((((long)bitsPerComponent * colors) + 7) / 8) : 0;

            // An invalid layout, or a predictor other than 0, 1, 2 or 10 to 15, leaves the output
            // empty.
            switch (predictor)
            {
                // Predictor 0 copies the data unchanged. The input must be a PdfBlockStream, which
                // CheckDialog's buffers are.
                case 0:
                    (data as PdfBlockStream).WriteTo(output);
                    break;
                // Predictor 1 also means no prediction. The data are copied in 64 KB chunks from
                // the current position.
                case 1:
                    byte[] copyBuffer = new byte[1024 * 64];

                    while (true)
                    {
                        int temp = data.Read(copyBuffer, 0, copyBuffer.Length);

                        if (temp <= 0)
                            break;

                        output.Write(copyBuffer, 0, temp);
                    }

                    break;
                case 2:
                    if (layoutValid)
                    {
                        TiffPredictor(data, bytesPerRow, columns, colors, bitsPerComponent, output);
                    }
                    break;
                // Values 10 to 15 all go to the PNG decoder, which reads each row's actual filter
                // from the type byte at its start.
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                    if (layoutValid)
                    {
                        PngPredictor(data, bytesPerRow, bytesPerComponent, output);
                    }
                    break;
            }

            output.Position = 0;
        }

        //==========================================================================================================
        //==========================================================================================================
        private static void TiffPredictor(System.IO.Stream data, int bytesPerRow, int columns, int colors, int bitsPerComponent, PdfBlockStream output)
        {
            byte[] line = new byte[bytesPerRow];
            byte[] lineOut = new byte[bytesPerRow];
            // lastComponent holds the previous value of each colour in the row. It is reset after
            // every row, so the first pixel of a row keeps its stored value.
            int[] lastComponent = new int[colors];

            // Only full rows are decoded; a trailing partial row is dropped.
            while (data.Read(line, 0, line.Length) >= line.Length)
            {
                Array.Clear(lineOut, 0, lineOut.Length);

                for (int column = 0; column < columns; column++)
                {
                    for (int component = 0; component < colors; component++)
                    {
                        int input = 0;

                        // offset counts components across the row. For packed depths, the byte
                        // index is offset divided by 8, 4 or 2, and bits are taken from the most
                        // significant end.
                        int offset = column * colors + component;

                        switch (bitsPerComponent)
                        {
                            case 1:
                                // Example: for 1 bit, offset 10 lies in byte 1 at shift 7-2 = 5.
                                input = (line[offset >> 3] >> (7 - (offset & 7))) & 0x1;
                                break;
                            case 2:
                                input = (line[offset >> 2] >> ((3 - (offset & 3)) << 1)) & 0x3;
                                break;
                            case 4:
                                input = (line[offset >> 1] >> ((1 - (offset & 1)) << 2)) & 0xF;
                                break;
                            case 8:
                                input = line[offset];
                                break;
                        }

                        // Each value adds the previous value of the same colour, wrapping at 2 to
                        // the bits-per-component. An 8-bit single-colour row of 10, 5, 250, 10
                        // becomes 10, 15, 9, 19.
                        int result = (input + lastComponent[component]) % (1 << bitsPerComponent);

                        switch (bitsPerComponent)
                        {
                            case 1:
                                // lineOut was cleared at the start of the row, so OR-ing places
                                // each packed value without mixing in bits from the last row.
                                lineOut[offset >> 3] |= (byte)(result << (7 - (offset & 7)));
                                break;
                            case 2:
                                lineOut[offset >> 2] |= (byte)(result << ((3 - (offset & 3)) << 1));
                                break;
                            case 4:
                                lineOut[offset >> 1] |= (byte)(result << ((1 - (offset & 1)) << 2));
                                break;
                            case 8:
                                lineOut[offset] = (byte)result;
                                break;
                        }

                        lastComponent[component] = result;
                    }
                }

                output.Write(lineOut, 0, lineOut.Length);

                Array.Clear(lastComponent, 0, lastComponent.Length);
            }
        }

        //==========================================================================================================
        // PNG predictor decoding.
        //==========================================================================================================
        private static void PngPredictor(System.IO.Stream data, int bytesPerRow, int bytesPerPixel, PdfBlockStream output)
        {
            byte[] lineIn = new byte[bytesPerRow];
            byte[] lineOut = new byte[bytesPerRow];
            byte[] lineOutPrev = new byte[bytesPerRow];

            // Decoding starts from the beginning of data whatever its position, so the stream must
            // be seekable.
            data.Position = 0;

            // lineOutPrev starts as zeros and serves as the row above the first row.
            int algorithm = 0;
            bool exitD = true;

            while (exitD)
            {
                // Each row is a filter-type byte followed by bytesPerRow bytes. At end of stream
                // ReadByte returns -1, and the default case stops the loop.
                algorithm = data.ReadByte();

                int count = data.Read(lineIn, 0, bytesPerRow);

                switch (algorithm)
                {
                    case 0:
                        Buffer.BlockCopy(lineIn, 0, lineOut, 0, bytesPerRow);
                        Buffer.BlockCopy(lineOut, 0, lineOutPrev, 0, bytesPerRow);
                        break;
                    // Sub adds the byte one pixel to the left. With 3 bytes per pixel, 10, 20, 30,
                    // 5, 5, 5 becomes 10, 20, 30, 15, 25, 35. The byte cast wraps sums modulo 256.
                    case 1:
                        for (int i = 0; i < bytesPerPixel; i++)
                            lineOut[i] = lineIn[i];

                        for (int i = bytesPerPixel; i < bytesPerRow; i++)
                            lineOut[i] = (byte)(lineIn[i] + lineOut[i - bytesPerPixel]);

                        Array.Copy(lineOut, lineOutPrev, bytesPerRow);
                        break;
                    // Up adds the byte directly above.
                    case 2:
                        for (int i = 0; i < bytesPerRow; i++)
                            lineOut[i] = (byte)(lineIn[i] + lineOutPrev[i]);

                        Array.Copy(lineOut, lineOutPrev, bytesPerRow);
                        break;
                    // Average adds the floor of the mean of left and above; the first pixel has no
                    // left neighbour and adds half of above.
                    case 3:
                        for (int i = 0; i < bytesPerPixel; i++)
                            lineOut[i] = (byte)(lineIn[i] + lineOutPrev[i] / 2);

                        for (int i = bytesPerPixel; i < bytesPerRow; i++)
                            lineOut[i] = (byte)(lineIn[i] + (lineOut[i - bytesPerPixel] + lineOutPrev[i]) / 2);

                        Array.Copy(lineOut, lineOutPrev, bytesPerRow);
                        break;
                    case 4:
                        // For the first pixel, left and upper-left count as 0, so Paeth picks the
                        // byte above.
                        for (int i = 0; i < bytesPerPixel; i++)
                            lineOut[i] = (byte)(lineIn[i] + PaethPredict(0, lineOutPrev[i], 0));

                        for (int i = bytesPerPixel; i < bytesPerRow; i++)
                            lineOut[i] = (byte)(lineIn[i] + PaethPredict(lineOut[i - bytesPerPixel], lineOutPrev[i], lineOutPrev[i - bytesPerPixel]));

                        Array.Copy(lineOut, lineOutPrev, bytesPerRow);
                        break;
                    // An unknown type ends decoding without writing that row.
                    default:
                        exitD = false;
                        break;
                }

                if (exitD)
                    output.Write(lineOut, 0, bytesPerRow);

                // A row shorter than bytesPerRow is still written at full width, and then the loop
                // ends.
                if (count < bytesPerRow) exitD = false;
            }
        }

        //==========================================================================================================
        // Decodes Adam7-interlaced PNG image data.
        //==========================================================================================================
        internal static PdfBlockStream FormatAddin(System.IO.Stream data, int width, int height, int bytesPerPixel, PdfBlockStream result)
        {
            // Holds the column and row counts of the seven Adam7 passes, each (size - start) /
            // step + 1. For width 10, passes 0 to 6 get 2, 1, 3, 2, 5, 5 and 10 columns; pass 1
            // takes only x = 4.
            int[] OffWidth = new int[7];
            int[] OffHeight = new int[7];

            OffWidth[0] = (width - 1) / 8 + 1;
            OffHeight[0] = (height - 1) / 8 + 1;
            OffWidth[1] = (width - 5) / 8 + 1;
            OffHeight[1] = (height - 1) / 8 + 1;
            OffWidth[2] = (width - 1) / 4 + 1;
            OffHeight[2] = (height - 5) / 8 + 1;
            OffWidth[3] = (width - 3) / 4 + 1;
            OffHeight[3] = (height - 1) / 4 + 1;
            OffWidth[4] = (width - 1) / 2 + 1;
            OffHeight[4] = (height - 3) / 4 + 1;
            OffWidth[5] = (width - 2) / 2 + 1;
            OffHeight[5] = (height - 1) / 2 + 1;
            OffWidth[6] = width;
            OffHeight[6] = (height - 2) / 2 + 1;

            // First phase: each pass is un-filtered row by row into memStream, with the passes
            // stored back to back in order.
            PdfBlockStream memStream = new PdfBlockStream();
            for (int j = 0; j < 7; j++)
            {
                // each row is preceded by its filter type byte
                int passWidth = OffWidth[j] * bytesPerPixel;
                byte[] line1 = new byte[passWidth];  // this line does not include the Row Type

                byte[] lineOut = new byte[passWidth];
                // New arrays for each pass, so the first row of every pass sees a zero row above
                // it.
                byte[] lineOutPrev = new byte[passWidth];
                int passHeight = OffHeight[j];

                // read line data
                for (int row = 0; row < passHeight; row++)
                {
                    int rowType = data.ReadByte();
                    int count = data.Read(line1, 0, passWidth);

                    // Same five row filters as PngPredictor, applied at the pass's own width.
                    switch (rowType)
                    {
                        case 0:
                            Buffer.BlockCopy(line1, 0, lineOut, 0, passWidth);
                            Buffer.BlockCopy(lineOut, 0, lineOutPrev, 0, passWidth);
                            break;
                        case 1:
                            for (int i = 0; i < bytesPerPixel; i++)
                                lineOut[i] = line1[i];
                            for (int i = bytesPerPixel; i < passWidth; i++)
                                lineOut[i] = (byte)(line1[i] + lineOut[i - bytesPerPixel]);
                            Array.Copy(lineOut, lineOutPrev, passWidth);
                            break;
                        case 2:
                            for (int i = 0; i < passWidth; i++)
                                lineOut[i] = (byte)(line1[i] + lineOutPrev[i]);
                            Array.Copy(lineOut, lineOutPrev, passWidth);
                            break;
                        case 3:
                            for (int i = 0; i < bytesPerPixel; i++)
                                lineOut[i] = (byte)(line1[i] + lineOutPrev[i] / 2);
                            for (int i = bytesPerPixel; i < passWidth; i++)
                                lineOut[i] = (byte)(line1[i] + (lineOut[i - bytesPerPixel] + lineOutPrev[i]) / 2);
                            Array.Copy(lineOut, lineOutPrev, passWidth);
                            break;
                        case 4:
                            for (int i = 0; i < bytesPerPixel; i++)
                                lineOut[i] = (byte)(line1[i] + PaethPredict(0, lineOutPrev[i], 0));
                            for (int i = bytesPerPixel; i < passWidth; i++)
                                lineOut[i] = (byte)(line1[i] + PaethPredict(lineOut[i - bytesPerPixel], lineOutPrev[i], lineOutPrev[i - bytesPerPixel]));
                            Array.Copy(lineOut, lineOutPrev, passWidth);
                            break;
                    }
                    memStream.Write(lineOut, 0, passWidth);
                }
            }
            memStream.Position = 0;


            // Second phase: result is sized to the full image, and each pixel is placed by seeking
            // to its interlaced location. memStream is read in the order it was written.
            result.SetLength(width * height * bytesPerPixel);


            // write pass at a time
            byte[] pixel = new byte[bytesPerPixel];
            int xOffset = 0;
            int yOffset = 0;
            for (int pass = 0; pass < 7; pass++)
            {
                for (int yy = 0; yy < OffHeight[pass]; yy++)
                {
                    for (int xx = 0; xx < OffWidth[pass]; xx++)
                    {
                        int scan = memStream.Read(pixel, 0, pixel.Length);

                        // Each pass has its own start and step. Pass 1 covers x = 4, 12, ... on
                        // rows 0, 8, ..., and pass 6 covers every column on the odd rows.
                        switch (pass)
                        {
                            case 0: xOffset = 8 * xx; yOffset = 8 * yy; break;
                            case 1: xOffset = 8 * xx + 4; yOffset = 8 * yy; break;
                            case 2: xOffset = 4 * xx; yOffset = 8 * yy + 4; break;
                            case 3: xOffset = 4 * xx + 2; yOffset = 4 * yy; break;
                            case 4: xOffset = 2 * xx; yOffset = 4 * yy + 2; break;
                            case 5: xOffset = 2 * xx + 1; yOffset = 2 * yy; break;
                            case 6: xOffset = xx; yOffset = 2 * yy + 1; break;
                        }

                        // Example: width 10, 3 bytes per pixel, pass 3 with xx 1 and yy 1 gives x
                        // 6, y 4 and position (40 + 6) * 3 = 138.
                        result.Position = ((yOffset * width) + xOffset) * bytesPerPixel;

                        result.Write(pixel, 0, pixel.Length);
                    }
                }
            }


            // Returns the same object passed in as result; its position is not reset.
            return result;
        }

        //==========================================================================================================
        // Paeth Filter.
        //==========================================================================================================
        private static int PaethPredict(int left, int above, int upperLeft)
        {
            // The prediction left + above - upperLeft is never formed. pa, pb and pc are its
            // distances because prediction minus left equals above minus upperLeft, and so on.
            // Example: left 10, above 20, upperLeft 15 give pa 5, pb 5, pc 0, so upperLeft is
            // returned.
            int pa = above - upperLeft;           // distances to left, above, upper left
            int pb = left - upperLeft;
            int pc = pa + pb;
            pa = pa < 0 ? -pa : pa;             // absolute values
            pb = pb < 0 ? -pb : pb;
            pc = pc < 0 ? -pc : pc;
            // return nearest of left, above, upper left,
            // breaking ties in that order.
            if (pa <= pb && pa <= pc) return left;
            else if (pb <= pc) return above;
            else return upperLeft;
        }

        #endregion Methods
    }
}
