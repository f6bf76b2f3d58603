/*
 * Decodes CCITT fax-compressed TIFF strips into packed one-bit rows, and reads TIFF headers and
 * image file directories into frames. TiffFaxDecoder.Decode walks the image rows and loads a
 * strip's bytes whenever the strip changes. It then calls DecodeRows, which picks the 1D, Group 3
 * or Group 4 path from the compression. Those paths pull bits through a shared accumulator, look
 * codes up as FaxTableEntry values, and collect run lengths in the shared runs array, which
 * FillRuns turns into row bytes; for the 2D paths runs holds a current and a reference row whose
 * start indexes swap after each decoded row. TiffReader.Read checks the byte-order and 42 markers,
 * follows the chain of directory offsets into TiffImageFrame objects, and then runs per-frame
 * passes over all frames.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Imaging.Tiff;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    internal partial class TiffFaxDecoder
    {
        /// <summary>
        /// Read by Lookup8 with 7 peeked bits as the index; each entry takes three ints, unpacked
        /// by FaxTableEntry.FromTable.
        /// </summary>
        private static readonly int[] mainTable;

        /// <summary>
        /// Read by Lookup16 with a 12-bit index when black is false; same three-int entry layout.
        /// </summary>
        private static readonly int[] whiteTable;

        /// <summary>
        /// Read by Lookup16 with a 13-bit index when black is true.
        /// </summary>
        private static readonly int[] blackTable;

        /// <summary>
        /// Indexed in FillRuns by a run that fits inside the current byte, so only entries 1 to 8
        /// are reached; the entry is shifted right by the bit offset before masking.
        /// </summary>
        private static readonly byte[] fillMasks;

        /// <summary>
        /// ResetForStrip picks this table when parentUrl is 1, and every input byte is passed
        /// through the chosen table before it enters the bit accumulator.
        /// </summary>
        private static readonly byte[] generatorMap;

        /// <summary>
        /// The translation table used for every other parentUrl value.
        /// </summary>
        private static readonly byte[] filterToken;

        /// <summary>
        /// Produces one bytesPerRow block per image row, height rows in all, decoding each row from
        /// the strip that contains it.
        /// </summary>
        internal Mivoza.Pdf.Core.PdfBlockStream Decode()
        {
            Mivoza.Pdf.Core.PdfBlockStream pdfBlockStream = new Mivoza.Pdf.Core.PdfBlockStream();
            // One row buffer serves all rows; its bytes are written out after each DecodeRows call
            // and then reused for the next row.
            byte[] row = new byte[bytesPerRow];
            // -1 matches no strip index, so the first row loads its strip data.
            int currentStrip = -1;
            for (int i = 0; i < height; i++)
            {
                // With rowsPerStrip 16, row 35 falls in strip 2; with rowsPerStrip 0 every row is
                // taken from strip 0.
                int strip = (rowsPerStrip != 0) ? (i / rowsPerStrip) : 0;
                if (strip != currentStrip)
                {
                    // A strip index outside strips, or a null entry, gives an empty array, so the
                    // bit reader finds no input for those rows.
                    stripData = (strip >= 0 && strip < strips.Count && strips[strip] != null) ? strips[strip] : new byte[0];
                    stripPosition = 0;
                    stripLength = stripData.Length;
                    // SetupState reallocates runs and sets referenceRunsStart, and ResetForStrip
                    // then writes into runs at that index, so the two calls must stay in this
                    // order.
                    SetupState();
                    ResetForStrip(0);
                    currentStrip = strip;
                }
                // count equals bytesPerRow, so each call decodes exactly one row.
                DecodeRows(row, 0, bytesPerRow, 0);
                pdfBlockStream.Write(row, 0, bytesPerRow);
            }
            return pdfBlockStream;
        }

        /// <summary>
        /// Rebuilds the runs array and per-compression state through SetupState; false means the
        /// width gave an empty or oversized array.
        /// </summary>
        internal bool FormatAssistant()
        {
            return SetupState();
        }

        /// <summary>
        /// Clears the bit reader and the EOL count, picks the input byte translation table, and
        /// restarts currentRow at 0. For 2D compression it also makes the reference row a single
        /// run spanning the whole width followed by a zero run, so the first row of a strip is
        /// coded against that row. It indexes runs, so it must run after SetupState.
        /// </summary>
        internal bool ResetForStrip(short mode)
        {
            bitsAvailable = 0;
            bitAccumulator = 0;
            eolCount = 0;
            this.previousUri = ((parentUrl == 1) ? generatorMap : filterToken);
            // referenceRunsStart is -1 for 1D compression, where no reference row is kept.
            if (this.referenceRunsStart >= 0)
            {
                runs[referenceRunsStart] = this.width;
                runs[referenceRunsStart + 1] = 0;
            }
            this.currentRow = 0;
            return true;
        }

        /// <summary>
        /// Dispatches on compression; an unsupported value returns false without touching buffer.
        /// Each path decodes rows of bytesPerRow bytes into buffer from offset until count bytes
        /// are used.
        /// </summary>
        internal bool DecodeRows(byte[] buffer, int offset, int count, short mode)
        {
            switch (compression)
            {
                default:
                    return false;
                case TiffCompression.CCITT1D:
                    return DecodeCcitt1D(buffer, offset, count);
                case TiffCompression.Group3Fax:
                    return DecodeGroup3Fax(buffer, offset, count);
                case TiffCompression.Group4Fax:
                    return DecodeGroup4Fax(buffer, offset, count);
            }
        }

        /// <summary>
        /// Forwards to DecodeRows with the same arguments.
        /// </summary>
        internal bool SearchNetwork(byte[] buffer, int offset, int count, short mode)
        {
            return DecodeRows(buffer, offset, count, mode);
        }

        /// <summary>
        /// Forwards to DecodeRows with the same arguments.
        /// </summary>
        internal bool ExtractTextFile(byte[] buffer, int offset, int count, short mode)
        {
            return DecodeRows(buffer, offset, count, mode);
        }

        /// <summary>
        /// Moves position forward over whole pairs of reference runs until it lies past
        /// rowPosition, leaving referenceRun on the next unread reference run. While the current
        /// row has no runs yet it does nothing, so the first element is compared with the position
        /// the caller passed in. Example: position 10, rowPosition 12 and next reference runs 5 and
        /// 3 give position 18, with referenceRun advanced by 2. The loop also stops at width or at
        /// the end of runs.
        /// </summary>
        private void AdvanceReferenceRun(ref int position)
        {
            if (currentRun != rowRunsStart)
            {
                while (position <= rowPosition && position < this.width && referenceRun >= 0 && referenceRun + 1 < runs.Length)
                {
                    position += runs[referenceRun] + runs[referenceRun + 1];
                    referenceRun += 2;
                }
            }
        }

        private static void Swap(ref int first, ref int second)
        {
            int temp = first;
            first = second;
            second = temp;
        }

        private static bool IsMultipleOf4(int value)
        {
            return value % 4 == 0;
        }

        private static bool IsEven(int value)
        {
            return value % 2 == 0;
        }

        /// <summary>
        /// Writes value into count bytes from offset, last byte first, and moves offset past them.
        /// Counts above 7 return without writing. FillRuns never passes more, because it calls this
        /// only with fewer than 8 whole bytes or with the remainder under 4 left by its aligned
        /// loop.
        /// </summary>
        private static void FillBytes(int count, byte[] buffer, ref int offset, byte value)
        {
            if (count > 7)
            {
                return;
            }
            if (count > 0)
            {
                for (int i = count; i > 0; i--)
                {
                    buffer[offset + i - 1] = value;
                }
                offset += count;
            }
        }

        /// <summary>
        /// Paints one row from runs[start..end), which alternate white then black starting with
        /// white. White clears bits and black sets them, most significant bit first, so pixel 0 is
        /// bit 7 of buffer[offset]. Any run that would pass width is rewritten in runs as width
        /// minus the current position, so painting never spills past width pixels. Bits not covered
        /// by any run keep their previous value.
        /// </summary>
        private static void FillRuns(byte[] buffer, int offset, int[] runs, int start, int end, int width)
        {
            // An odd count ends on a white run, so a zero black run is stored at runs[end] to let
            // the loop take pairs; AddRun's bound keeps that slot inside the array.
            if (((end - start) & 1) != 0)
            {
                runs[end] = 0;
                end++;
            }
            int position = 0;
            for (; start < end; start += 2)
            {
                int run = runs[start];
                // The unsigned compares also catch negative runs, which turn into huge values and
                // are clamped like overlong ones. Example: width 100, position 90 and run 20
                // rewrite the run to 10.
                if ((uint)(position + run) > (uint)width || (uint)run > (uint)width)
                {
                    runs[start] = width - position;
                    run = runs[start];
                }
                if (run != 0)
                {
                    // Byte index and bit offset of the run's first pixel within the row.
                    int whiteIndex = offset + (position >> 3);
                    int whiteBit = position & 7;
                    // A run reaching past the current byte is split into a partial leading byte,
                    // whole bytes and a partial trailing byte; shorter runs use one mask.
                    if (run > 8 - whiteBit)
                    {
                        if (whiteBit != 0)
                        {
                            // Keeps the first whiteBit pixels of the byte and clears the rest: for
                            // whiteBit 3 the mask is 0xE0.
                            buffer[whiteIndex] &= (byte)(255 << 8 - whiteBit);
                            whiteIndex++;
                            run -= 8 - whiteBit;
                        }
                        int whiteBytes = run >> 3;
                        if (whiteBytes != 0)
                        {
                            // With 8 or more whole bytes, single bytes are zeroed until the index
                            // is a multiple of 4, then a multiple of 4 bytes is zeroed, leaving
                            // fewer than 4 for FillBytes.
                            if (whiteBytes / 4 > 1)
                            {
                                while (whiteBytes != 0 && !IsMultipleOf4(whiteIndex))
                                {
                                    buffer[whiteIndex] = 0;
                                    whiteIndex++;
                                    whiteBytes--;
                                }
                                int whiteAligned = whiteBytes - whiteBytes % 4;
                                whiteBytes -= whiteAligned;
                                for (int whiteStop = whiteAligned + whiteIndex; whiteIndex < whiteStop; whiteIndex++)
                                {
                                    buffer[whiteIndex] = 0;
                                }
                            }
                            FillBytes(whiteBytes, buffer, ref whiteIndex, 0);
                            // Only the pixels past the last whole byte remain.
                            run &= 7;
                        }
                        if (run != 0)
                        {
                            // 255 >> run clears the top run bits: run 3 gives 0x1F. Example: a
                            // white run of 13 from position 0 zeroes one byte, then clears the top
                            // 5 bits of the next.
                            buffer[whiteIndex] &= (byte)(255 >> run);
                        }
                    }
                    else
                    {
                        // The run fits in this byte: the fillMasks entry for run, shifted by the
                        // bit offset, selects the pixels to clear.
                        buffer[whiteIndex] &= (byte)~(fillMasks[run] >> whiteBit);
                    }
                    // Advances by the stored, possibly clamped, run and not by the local copy
                    // reduced above.
                    position += runs[start];
                }
                run = runs[start + 1];
                if ((uint)(position + run) > (uint)width || (uint)run > (uint)width)
                {
                    runs[start + 1] = width - position;
                    run = runs[start + 1];
                }
                // A zero black run leaves the buffer alone and the loop moves to the next pair.
                if (run == 0)
                {
                    continue;
                }
                int blackIndex = offset + (position >> 3);
                int blackBit = position & 7;
                if (run > 8 - blackBit)
                {
                    if (blackBit != 0)
                    {
                        // Sets every pixel from blackBit to the end of the byte: blackBit 5 gives
                        // 0x07.
                        buffer[blackIndex] |= (byte)(255 >> blackBit);
                        blackIndex++;
                        run -= 8 - blackBit;
                    }
                    int blackBytes = run >> 3;
                    if (blackBytes != 0)
                    {
                        // Same alignment scheme as the white fill, writing 0xFF bytes.
                        if (blackBytes / 4 > 1)
                        {
                            while (blackBytes != 0 && !IsMultipleOf4(blackIndex))
                            {
                                buffer[blackIndex] = byte.MaxValue;
                                blackIndex++;
                                blackBytes--;
                            }
                            int blackAligned = blackBytes - blackBytes % 4;
                            blackBytes -= blackAligned;
                            for (int blackStop = blackAligned + blackIndex; blackIndex < blackStop; blackIndex++)
                            {
                                buffer[blackIndex] = byte.MaxValue;
                            }
                        }
                        FillBytes(blackBytes, buffer, ref blackIndex, byte.MaxValue);
                        run &= 7;
                    }
                    if (run != 0)
                    {
                        // 0xFF00 >> run, cast to byte, sets the top run bits: run 3 gives 0xE0.
                        buffer[blackIndex] |= (byte)(65280 >> run);
                    }
                }
                else
                {
                    // The run fits in this byte: the shifted fillMasks entry selects the pixels to
                    // set.
                    buffer[blackIndex] |= (byte)(fillMasks[run] >> blackBit);
                }
                position += runs[start + 1];
            }
        }

        /// <summary>
        /// True once every byte of the current strip has been moved into the accumulator.
        /// </summary>
        private bool EndOfData()
        {
            return stripPosition >= stripLength;
        }

        /// <summary>
        /// Peeks the low bits of the accumulator without consuming them. Bytes enter above the bits
        /// already held, so the low bits are the oldest; the widest peek in this code is 13 bits.
        /// </summary>
        private int GetBits(int bits)
        {
            return bitAccumulator & ((1 << bits) - 1);
        }

        /// <summary>
        /// Consumes bits by shifting them out; callers pass the bit length of the code just
        /// matched, so bitsAvailable stays in step with the accumulator.
        /// </summary>
        private void ClearBits(int bits)
        {
            bitsAvailable -= bits;
            bitAccumulator >>= bits;
        }

        /// <summary>
        /// Makes bits available by adding at most one byte, which covers requests up to 8 bits
        /// beyond what is held. At the end of the strip with some bits left, bitsAvailable is
        /// raised to bits, so the caller still reads a table index from the leftover bits. It
        /// returns false only when the strip is exhausted and no bits remain.
        /// </summary>
        private bool NeedBits8(int bits)
        {
            if (bitsAvailable < bits)
            {
                if (EndOfData())
                {
                    if (bitsAvailable == 0)
                    {
                        return false;
                    }
                    bitsAvailable = bits;
                }
                else
                {
                    // Each input byte goes through the translation table chosen in ResetForStrip
                    // and lands above the bits already held.
                    bitAccumulator |= this.previousUri[stripData[stripPosition]] << bitsAvailable;
                    stripPosition++;
                    bitsAvailable += 8;
                }
            }
            return true;
        }

        /// <summary>
        /// Works like NeedBits8 but may add two bytes, for the 11 to 13 bit peeks. Running out
        /// after the first byte still reports success, with bitsAvailable raised to bits.
        /// </summary>
        private bool NeedBits16(int bits)
        {
            if (bitsAvailable < bits)
            {
                if (EndOfData())
                {
                    if (bitsAvailable == 0)
                    {
                        return false;
                    }
                    bitsAvailable = bits;
                }
                else
                {
                    bitAccumulator |= this.previousUri[stripData[stripPosition]] << bitsAvailable;
                    stripPosition++;
                    bitsAvailable += 8;
                    if (bitsAvailable < bits)
                    {
                        if (EndOfData())
                        {
                            bitsAvailable = bits;
                        }
                        else
                        {
                            bitAccumulator |= this.previousUri[stripData[stripPosition]] << bitsAvailable;
                            stripPosition++;
                            bitsAvailable += 8;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Peeks bits (7 at every call site), decodes them through mainTable, and consumes only the
        /// matched entry's bitLength, so the unused peeked bits stay for the next code. False means
        /// no input bits were left, and code is then default.
        /// </summary>
        private bool Lookup8(out FaxTableEntry code, int bits)
        {
            if (!NeedBits8(bits))
            {
                code = default(FaxTableEntry);
                return false;
            }
            code = FaxTableEntry.FromTable(mainTable, GetBits(bits));
            ClearBits(code.bitLength);
            return true;
        }

        /// <summary>
        /// Same pattern with 12-bit peeks into whiteTable or 13-bit peeks into blackTable, as
        /// chosen by black.
        /// </summary>
        private bool Lookup16(out FaxTableEntry code, int bits, bool black)
        {
            if (!NeedBits16(bits))
            {
                code = default(FaxTableEntry);
                return false;
            }
            if (black)
            {
                code = FaxTableEntry.FromTable(blackTable, GetBits(bits));
            }
            else
            {
                code = FaxTableEntry.FromTable(whiteTable, GetBits(bits));
            }
            ClearBits(code.bitLength);
            return true;
        }

        /// <summary>
        /// Leaves the reader just after a line sync. Unless eolCount was set by a previous code, it
        /// drops one bit at a time until the next 11 bits are all zero. It then skips whole zero
        /// bytes and the zero bits before the first 1, and consumes that 1. Example: after the 11
        /// zeros, remaining bits 0 0 0 1 lose three zeros and the 1. eolCount is reset so the next
        /// row searches again; false means the input ran out.
        /// </summary>
        private bool SyncToEol()
        {
            if (eolCount == 0)
            {
                while (true)
                {
                    if (!NeedBits16(11))
                    {
                        return false;
                    }
                    if (0 == GetBits(11))
                    {
                        break;
                    }
                    ClearBits(1);
                }
            }
            while (true)
            {
                if (!NeedBits8(8))
                {
                    return false;
                }
                if (GetBits(8) != 0)
                {
                    break;
                }
                ClearBits(8);
            }
            // The previous peek found a nonzero value in the low 8 bits, so a 1 bit is reached
            // within 8 steps without another availability check.
            while (GetBits(1) == 0)
            {
                ClearBits(1);
            }
            ClearBits(1);
            eolCount = 0;
            return true;
        }

        /// <summary>
        /// Sizes runs from width: width is rounded up to a multiple of 32 and doubled for Group 3
        /// and Group 4, and the array gets twice that. The current row then starts at index 0 and,
        /// for 2D, the reference row at index size. Example: width 1728 stays 1728, doubles to
        /// 3456, runs gets 6912 slots, and the reference row starts at 3456. Width 0, or a size
        /// that would overflow, returns false and leaves runs null.
        /// </summary>
        private bool SetupState()
        {
            bool twoDimensional = compression == TiffCompression.Group3Fax || compression == TiffCompression.Group4Fax;
            runs = null;
            int size = (width + 31) / 32 * 32;
            if (twoDimensional)
            {
                long doubled = size * 2L;
                if (doubled > int.MaxValue)
                {
                    return false;
                }
                size = (int)doubled;
            }
            if (size == 0 || size * 2L > int.MaxValue)
            {
                return false;
            }
            runs = new int[2 * size];
            currentRunsStart = 0;
            // -1 marks that 1D decoding keeps no reference row; ResetForStrip checks for it.
            referenceRunsStart = ((!twoDimensional) ? (-1) : size);
            if (compression == TiffCompression.Group3Fax)
            {
                // Only Group 3 compression sets colorSet here.
                colorSet = TextFileTree.fontEnabled;
            }
            // nextOutput exists only for 2D compression and is one byte longer than a row.
            nextOutput = (twoDimensional ? new byte[bytesPerRow + 1] : null);
            return true;
        }

        /// <summary>
        /// Decodes rows that each begin with a line sync and use only white and black run codes.
        /// For every row, runs start at currentRunsStart, since a 1D row never becomes a reference.
        /// On failure the runs gathered so far are painted, so the partial row still reaches
        /// buffer, and false is returned.
        /// </summary>
        private bool DecodeCcitt1D(byte[] buffer, int offset, int count)
        {
            rowRunsStart = currentRunsStart;
            while (count > 0)
            {
                rowPosition = 0;
                runLength = 0;
                currentRun = rowRunsStart;
                if (!SyncToEol())
                {
                    // Expand1D cleans up its own runs, so only a failed sync needs CleanupRuns
                    // here before the partial row is painted.
                    CleanupRuns("Fax3Decode1D");
                    FillRuns(buffer, offset, runs, rowRunsStart, currentRun, this.width);
                    return false;
                }
                if (!Expand1D("Fax3Decode1D"))
                {
                    FillRuns(buffer, offset, runs, rowRunsStart, currentRun, this.width);
                    return false;
                }
                FillRuns(buffer, offset, runs, rowRunsStart, currentRun, this.width);
                // Each row uses bytesPerRow bytes of count; Decode passes exactly one row's worth.
                offset += bytesPerRow;
                count -= bytesPerRow;
                currentRow++;
            }
            return true;
        }

        /// <summary>
        /// Decodes rows that each start with a line sync and a one-bit tag: a nonzero tag means the
        /// row uses 1D run codes, and zero means Expand2D codes it against the reference row. After
        /// a good row its runs are painted and a zero run is stored after them. currentRunsStart
        /// and referenceRunsStart then swap, so the row just decoded becomes the reference for the
        /// next one.
        /// </summary>
        private bool DecodeGroup3Fax(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                rowPosition = 0;
                runLength = 0;
                rowRunsStart = (currentRun = currentRunsStart);
                bool failed = false;
                if (!SyncToEol())
                {
                    failed = true;
                }
                if (!failed && !NeedBits8(1))
                {
                    failed = true;
                }
                if (!failed)
                {
                    int oneDimensional = GetBits(1);
                    ClearBits(1);
                    referenceRun = referenceRunsStart;
                    // The first reference run gives the reference row's first change position,
                    // which Expand2D starts from; referenceRun then points at the second run.
                    int referenceStart = runs[referenceRun];
                    referenceRun++;
                    bool decoded;
                    if (oneDimensional != 0)
                    {
                        decoded = Expand1D("Fax3Decode2D");
                    }
                    else
                    {
                        decoded = Expand2D("Fax3Decode2D", referenceStart);
                    }
                    if (decoded)
                    {
                        FillRuns(buffer, offset, runs, rowRunsStart, currentRun, this.width);
                        // The zero run is stored after painting, so it does not change this row's
                        // pixels but stays in the half that becomes the reference.
                        AddRun(0);
                        Swap(ref currentRunsStart, ref referenceRunsStart);
                        offset += bytesPerRow;
                        count -= bytesPerRow;
                        currentRow++;
                        continue;
                    }
                }
                else
                {
                    // Only sync or tag failures reach here; the Expand methods clean up their own
                    // runs.
                    CleanupRuns("Fax3Decode2D");
                }
                // The partial row is painted before failure is reported.
                FillRuns(buffer, offset, runs, rowRunsStart, currentRun, this.width);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the pending run: it stores runLength, built up from earlier codes, plus run at
        /// currentRun, and adds run to rowPosition, since earlier codes already added their part.
        /// Example: a pending 64 followed by AddRun(10) stores 74. When runs is full the store is
        /// skipped but one slot stays free for FillRuns' padding zero, and rowPosition still
        /// advances.
        /// </summary>
        private void AddRun(int run)
        {
            if (currentRun >= 0 && currentRun < runs.Length - 1)
            {
                runs[currentRun] = runLength + run;
                currentRun++;
            }
            rowPosition += run;
            runLength = 0;
        }

        /// <summary>
        /// Out-of-range indexes read as 0, so walking off the reference row adds nothing to a
        /// position.
        /// </summary>
        private int ReferenceRun(int index)
        {
            return (index >= 0 && index < runs.Length) ? runs[index] : 0;
        }

        /// <summary>
        /// Makes the current row's runs add up to width. A pending runLength is closed first, and
        /// trailing runs are dropped while the sum exceeds width. If no runs remain and the sum
        /// still exceeds width, a full-width white run and an empty black run are stored. A short
        /// row is padded with white, with a zero black run added first when the run count is odd.
        /// Example: width 100 with runs 30, 20, 10 (sum 60, three runs) gets 0 and 40 appended.
        /// </summary>
        private void CleanupRuns(string module)
        {
            if (runLength != 0)
            {
                AddRun(0);
            }
            if (rowPosition == this.width)
            {
                return;
            }
            while (rowPosition > this.width && currentRun > rowRunsStart)
            {
                currentRun--;
                rowPosition -= runs[currentRun];
            }
            if (rowPosition >= this.width)
            {
                if (rowPosition > this.width)
                {
                    AddRun(this.width);
                    AddRun(0);
                }
                return;
            }
            // A negative position is treated as 0 before the padding run is computed.
            if (rowPosition < 0)
            {
                rowPosition = 0;
            }
            if (((currentRun - rowRunsStart) & 1) != 0)
            {
                AddRun(0);
            }
            AddRun(this.width - rowPosition);
        }

        /// <summary>
        /// Forwards to CleanupRuns; Expand2D calls it on its failure exits.
        /// </summary>
        private void PrintFile(string module)
        {
            CleanupRuns(module);
        }

        /// <summary>
        /// Decodes one row of alternating white and black run codes into runs. White states 9 and
        /// 11 and black states 10 and 11 add param to rowPosition and runLength and keep reading
        /// the same color. White state 7 and black state 8 close the run with AddRun and switch
        /// color. State 12, any other state, or reaching width ends the row. Every exit calls
        /// CleanupRuns, and only running out of bits returns false.
        /// </summary>
        private bool Expand1D(string module)
        {
            while (true)
            {
                // White code: 12 bits are peeked and decoded through whiteTable.
                if (!Lookup16(out FaxTableEntry code, 12, black: false))
                {
                    CleanupRuns(module);
                    return false;
                }
                bool terminated = false;
                switch (code.state)
                {
                    default:
                        CleanupRuns(module);
                        return true;
                    case 12:
                        // With eolCount 1, the next SyncToEol skips its search for 11 zero bits.
                        eolCount = 1;
                        CleanupRuns(module);
                        return true;
                    case 7:
                        AddRun(code.param);
                        terminated = true;
                        break;
                    case 9:
                    case 11:
                        rowPosition += code.param;
                        runLength += code.param;
                        break;
                }
                if (!terminated)
                {
                    continue;
                }
                // A white run that reaches width ends the row without reading a black code.
                if (rowPosition >= this.width)
                {
                    CleanupRuns(module);
                    return true;
                }
                do
                {
                    // Black code: 13 bits are peeked and decoded through blackTable.
                    if (!Lookup16(out code, 13, black: true))
                    {
                        CleanupRuns(module);
                        return false;
                    }
                    terminated = false;
                    switch (code.state)
                    {
                        default:
                            CleanupRuns(module);
                            return true;
                        case 12:
                            eolCount = 1;
                            CleanupRuns(module);
                            return true;
                        case 8:
                            AddRun(code.param);
                            terminated = true;
                            break;
                        case 10:
                        case 11:
                            rowPosition += code.param;
                            runLength += code.param;
                            break;
                    }
                }
                while (!terminated);
                if (this.rowPosition >= this.width)
                {
                    CleanupRuns(module);
                    return true;
                }
                // A pair whose white and black runs are both zero adds nothing to the row, so it
                // is removed.
                if (runs[currentRun - 1] == 0 && runs[currentRun - 2] == 0)
                {
                    currentRun -= 2;
                }
            }
        }

        /// <summary>
        /// Decodes one row coded against the reference row. referencePosition tracks a change
        /// position in the reference row, and referenceRun tracks the next reference run to add.
        /// Each pass peeks 7 bits into mainTable and acts on the entry's state until rowPosition
        /// reaches width or done is set. States 3, 4 and 5 close a run at, after or before the
        /// reference position; state 2 reads a run pair with the 1D tables; states 6 and 12 store
        /// the rest of the row as one run and stop. It ends with CleanupRuns and returns false only
        /// when input runs out.
        /// </summary>
        private bool Expand2D(string module, int referencePosition)
        {
            FaxTableEntry code = default(FaxTableEntry);
            bool done = false;
            while (rowPosition < this.width)
            {
                if (!Lookup8(out code, 7))
                {
                    PrintFile(module);
                    return false;
                }
                switch (code.state)
                {
                    case 1:
                        // The pending run grows to the reference change one run past
                        // referencePosition; no run is stored, so the color does not switch.
                        AdvanceReferenceRun(ref referencePosition);
                        referencePosition += ReferenceRun(referenceRun);
                        referenceRun++;
                        runLength += referencePosition - rowPosition;
                        rowPosition = referencePosition;
                        referencePosition += ReferenceRun(referenceRun);
                        referenceRun++;
                        break;
                    case 2:
                        {
                            // An odd number of runs so far means the next run is black, so the
                            // pair is read black then white; otherwise white then black.
                            if (((currentRun - rowRunsStart) & 1) != 0)
                            {
                                bool blackDone;
                                do
                                {
                                    if (!Lookup16(out code, 13, black: true))
                                    {
                                        PrintFile(module);
                                        return false;
                                    }
                                    blackDone = false;
                                    switch (code.state)
                                    {
                                        default:
                                            // Any other state ends the row; done also stops the
                                            // outer loop.
                                            done = true;
                                            break;
                                        case 8:
                                            AddRun(code.param);
                                            blackDone = true;
                                            break;
                                        case 10:
                                        case 11:
                                            rowPosition += code.param;
                                            runLength += code.param;
                                            break;
                                    }
                                }
                                while (!(blackDone || done));
                                if (done)
                                {
                                    break;
                                }
                                bool whiteDone;
                                do
                                {
                                    if (!Lookup16(out code, 12, black: false))
                                    {
                                        PrintFile(module);
                                        return false;
                                    }
                                    whiteDone = false;
                                    switch (code.state)
                                    {
                                        default:
                                            done = true;
                                            break;
                                        case 7:
                                            AddRun(code.param);
                                            whiteDone = true;
                                            break;
                                        case 9:
                                        case 11:
                                            rowPosition += code.param;
                                            runLength += code.param;
                                            break;
                                    }
                                }
                                while (!(whiteDone || done));
                            }
                            else
                            {
                                bool whiteDone;
                                do
                                {
                                    if (!Lookup16(out code, 12, black: false))
                                    {
                                        PrintFile(module);
                                        return false;
                                    }
                                    whiteDone = false;
                                    switch (code.state)
                                    {
                                        default:
                                            done = true;
                                            break;
                                        case 7:
                                            AddRun(code.param);
                                            whiteDone = true;
                                            break;
                                        case 9:
                                        case 11:
                                            rowPosition += code.param;
                                            runLength += code.param;
                                            break;
                                    }
                                }
                                while (!(whiteDone || done));
                                if (done)
                                {
                                    break;
                                }
                                bool blackDone;
                                do
                                {
                                    if (!Lookup16(out code, 13, black: true))
                                    {
                                        PrintFile(module);
                                        return false;
                                    }
                                    blackDone = false;
                                    switch (code.state)
                                    {
                                        default:
                                            done = true;
                                            break;
                                        case 8:
                                            AddRun(code.param);
                                            blackDone = true;
                                            break;
                                        case 10:
                                        case 11:
                                            rowPosition += code.param;
                                            runLength += code.param;
                                            break;
                                    }
                                }
                                while (!(blackDone || done));
                            }
                            // After a complete pair, the reference walk catches up with the new
                            // rowPosition.
                            if (!done)
                            {
                                AdvanceReferenceRun(ref referencePosition);
                            }
                            break;
                        }
                    case 3:
                        AdvanceReferenceRun(ref referencePosition);
                        // Closes the run exactly at the reference position: rowPosition 10 and
                        // referencePosition 15 store 5, plus any pending length.
                        AddRun(referencePosition - rowPosition);
                        referencePosition += ReferenceRun(referenceRun);
                        referenceRun++;
                        break;
                    case 4:
                        AdvanceReferenceRun(ref referencePosition);
                        // Ends param pixels past the reference position: rowPosition 10,
                        // referencePosition 15 and param 2 store 7 and leave rowPosition at 17.
                        AddRun(referencePosition - rowPosition + code.param);
                        referencePosition += ReferenceRun(referenceRun);
                        referenceRun++;
                        break;
                    case 5:
                        AdvanceReferenceRun(ref referencePosition);
                        // Ends param pixels before the reference position; the new end may lie
                        // before the previous reference change, so the walk steps back one
                        // reference run instead of forward.
                        AddRun(referencePosition - rowPosition - code.param);
                        referenceRun--;
                        referencePosition -= ReferenceRun(referenceRun);
                        break;
                    case 6:
                        // Stores the rest of the row directly, not through AddRun, so rowPosition
                        // and runLength keep their values.
                        if (currentRun >= 0 && currentRun < runs.Length - 1)
                        {
                            runs[currentRun] = this.width - rowPosition;
                            currentRun++;
                        }
                        done = true;
                        break;
                    case 12:
                        {
                            if (currentRun >= 0 && currentRun < runs.Length - 1)
                            {
                                runs[currentRun] = this.width - rowPosition;
                                currentRun++;
                            }
                            // Four more bits after this code are consumed. eolCount 1 makes
                            // SyncToEol skip its 11-zero search and makes DecodeGroup4Fax treat
                            // the row as failed.
                            if (!NeedBits8(4))
                            {
                                PrintFile(module);
                                return false;
                            }
                            ClearBits(4);
                            eolCount = 1;
                            done = true;
                            break;
                        }
                    default:
                        done = true;
                        break;
                }
            }
            // With a pending length and done unset, the length is closed by AddRun(0). The
            // exception is when runLength plus rowPosition is under width and the next bit is 0:
            // that sets done and leaves the bit unread. A 1 bit there is consumed before closing.
            if (!done && runLength != 0)
            {
                if (runLength + rowPosition < this.width)
                {
                    if (!NeedBits8(1))
                    {
                        PrintFile(module);
                        return false;
                    }
                    if (GetBits(1) == 0)
                    {
                        done = true;
                    }
                    if (!done)
                    {
                        ClearBits(1);
                    }
                }
                if (!done)
                {
                    AddRun(0);
                }
            }
            // CleanupRuns flushes any length still pending and pads or trims the row to width.
            CleanupRuns(module);
            return true;
        }

        /// <summary>
        /// Decodes rows that have no line syncs: every row is coded against the reference row, and
        /// rows follow each other directly in the bit stream. A row that ends with eolCount set
        /// counts as failed. After a good row, the same painting, zero terminator and swap as in
        /// DecodeGroup3Fax follow.
        /// </summary>
        private bool DecodeGroup4Fax(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                rowPosition = 0;
                runLength = 0;
                rowRunsStart = currentRunsStart;
                currentRun = currentRunsStart;
                referenceRun = referenceRunsStart;
                int referenceStart = runs[referenceRun];
                referenceRun++;
                bool decoded = Expand2D("Fax4Decode", referenceStart);
                if (decoded && eolCount != 0)
                {
                    decoded = false;
                }
                if (decoded)
                {
                    FillRuns(buffer, offset, runs, rowRunsStart, currentRun, this.width);
                    AddRun(0);
                    Swap(ref currentRunsStart, ref referenceRunsStart);
                    offset += bytesPerRow;
                    count -= bytesPerRow;
                    currentRow++;
                    continue;
                }
                // On failure 13 bits are requested and dropped, then the partial row is painted
                // and false is returned.
                NeedBits16(13);
                ClearBits(13);
                FillRuns(buffer, offset, runs, rowRunsStart, currentRun, this.width);
                return false;
            }
            return true;
        }

        /// <summary>
        /// One decoded table entry. state selects the action in the Expand methods, and bitLength
        /// is how many of the peeked bits the code used. param is the run length or offset that
        /// action applies.
        /// </summary>
        private struct FaxTableEntry
        {
            internal byte state;

            internal byte bitLength;

            internal int param;

            internal FaxTableEntry(byte kind, byte length, int run)
            {
                this.state = kind;
                this.bitLength = length;
                this.param = run;
            }

            /// <summary>
            /// Entries are packed as three ints each, so index 5 reads table[15], table[16] and
            /// table[17]; the first two are truncated to bytes.
            /// </summary>
            internal static FaxTableEntry FromTable(int[] table, int index)
            {
                int offset = index * 3;
                return new FaxTableEntry((byte)table[offset], (byte)table[offset + 1], table[offset + 2]);
            }
        }

        private enum TextFileTree
        {
            categoryInstance = 0,
            fontEnabled = 1,
            userDataCollection = 2,
            rootId = 3
        }
    }
    /// <summary>
    /// Parses a TIFF header and its chain of image file directories into TiffImageFrame objects,
    /// exposed through Frames. Frames from repeated Read calls collect in the same list.
    /// </summary>
    internal class TiffReader
    {
        private List<TiffImageFrame> directories;

        internal TiffReader()
        {
            directories = new List<TiffImageFrame>();
        }

        /// <summary>
        /// Returns the live list, so callers see, and can change, the reader's frames.
        /// </summary>
        internal List<TiffImageFrame> Frames
        {
            get
            {
                return this.directories;
            }
        }

        /// <summary>
        /// Reads with baseOffset 0 and both the image data and color map passes enabled.
        /// </summary>
        internal void Read(Stream stream)
        {
            Read(stream, 0L, true, true);
        }

        /// <summary>
        /// Reads the header at the stream's current position, then follows directory offsets, each
        /// taken relative to baseOffset. checkEntries turns on the image data pass and is passed
        /// inverted to each TiffImageFrame; allocate turns on the color map pass. The
        /// bits-per-sample and extra-samples passes run for every frame, and each pass covers all
        /// frames before the next pass begins.
        /// </summary>
        internal void Read(Stream stream, long baseOffset, bool checkEntries, bool allocate)
        {
            FontDataReader editorTable = null;
            int first = stream.ReadByte();
            int second = stream.ReadByte();
            // Two 'I' bytes (73) select little-endian reading and two 'M' bytes (77) big-endian,
            // as the TIFF header defines; anything else is rejected.
            if (first == 73 && second == 73)
            {
                editorTable = new LittleEndianFontDataReader(stream);
            }
            else
            {
                if (first != 77 || second != 77)
                {
                    throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Invalid TIFF marker, unknown byte order");
                }
                editorTable = new BigEndianFontDataReader(stream);
            }
            // The 16-bit value after the byte-order mark must be 42.
            second = editorTable.ReadInt16();
            if (second != 42)
            {
                throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException($"Invalid TIFF marker, expected value 42, actual value: {second}");
            }
            // A directory offset already seen stops the walk, so a chain that loops back ends
            // instead of repeating.
            HashSet<long> visitedOffsets = new HashSet<long>();
            while (true)
            {
                // The first pass reads the header's first-directory offset; later passes read the
                // next offset from wherever the previous directory's reading left the stream. Zero
                // ends the chain.
                uint nextOffset = editorTable.ReadUInt32();
                if (nextOffset <= 0)
                {
                    break;
                }
                // An offset at or past the end of the stream ends the walk without an error.
                if (baseOffset + nextOffset >= stream.Length)
                {
                    break;
                }
                if (!visitedOffsets.Add(baseOffset + nextOffset))
                {
                    break;
                }
                stream.Seek(baseOffset + nextOffset, SeekOrigin.Begin);
                // The entry count is read as a signed 16-bit value, so counts with the top bit set
                // come out negative and stop the walk.
                int entryCount = (short)editorTable.ReadInt16();
                if (entryCount < 0)
                {
                    break;
                }
                // The frame is added before its entries are read, so a directory whose entries
                // stop early is still kept.
                TiffImageFrame conditionStack = new TiffImageFrame(editorTable, !checkEntries);
                this.directories.Add(conditionStack);
                for (; entryCount > 0; entryCount--)
                {
                    TiffDirectoryEntry item = ReadDirectoryEntry(editorTable);
                    if (item == null)
                    {
                        break;
                    }
                    // A repeated tag overwrites the earlier entry for that tag.
                    conditionStack.Entries[item.Tag] = item;
                }
            }
            for (int i = 0; i < this.directories.Count; i++)
            {
                this.directories[i].ReadBitsPerSample();
            }
            for (int i = 0; i < this.directories.Count; i++)
            {
                this.directories[i].ReadExtraSamples();
            }
            if (checkEntries)
            {
                for (int i = 0; i < this.directories.Count; i++)
                {
                    this.directories[i].ReadImageData();
                }
            }
            if (allocate)
            {
                for (int i = 0; i < this.directories.Count; i++)
                {
                    this.directories[i].ReadColorMap();
                }
            }
        }

        /// <summary>
        /// Reads one 12-byte directory entry: tag, type, count and a 4-byte value or offset. A tag
        /// of 0 returns null after only two bytes are read, which stops the caller's entry loop.
        /// </summary>
        private TiffDirectoryEntry ReadDirectoryEntry(FontDataReader reader)
        {
            ushort tag = reader.ReadUInt16();
            if (tag <= 0)
            {
                return null;
            }
            TiffDataType partitionEventArgs = (TiffDataType)reader.ReadInt16();
            int count = reader.ReadInt32();
            uint value = 0u;
            // A single Short sits in the first two bytes of the 4-byte value field; the other two
            // are read and discarded so the stream lands on the next entry.
            if (partitionEventArgs == TiffDataType.Short && count == 1)
            {
                value = reader.ReadUInt16();
                reader.ReadInt16();
            }
            else
            {
                value = reader.ReadUInt32();
            }
            TiffDirectoryEntry dockingPaneTree = new TiffDirectoryEntry();
            dockingPaneTree.Tag = (TiffTagCode)tag;
            dockingPaneTree.DataType = partitionEventArgs;
            dockingPaneTree.ValueOrOffset = value;
            dockingPaneTree.Count = count;
            // For a Rational, value is an absolute stream position holding two unsigned 32-bit
            // numbers, which are read before the stream is put back. Example: 72 and 1 give 72.0.
            // A zero denominator leaves RationalValue unset.
            if (partitionEventArgs == TiffDataType.Rational)
            {
                long position = reader.BaseStream.Position;
                reader.BaseStream.Seek(value, SeekOrigin.Begin);
                uint numerator = reader.ReadUInt32();
                uint denominator = reader.ReadUInt32();
                reader.BaseStream.Position = position;
                if (denominator != 0)
                {
                    dockingPaneTree.RationalValue = (double)numerator / (double)denominator;
                }
            }
            return dockingPaneTree;
        }
    }
}
