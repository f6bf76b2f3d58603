using System;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// LZW with a 9- to 12-bit code width. The encoder finds strings through a hash table, and the
    /// decoder keeps a prefix-chain table whose output can stop and resume across buffers.
    /// </summary>
    internal class LzwEncoder
    {
        internal LzwEncoder(OutputBuffer output, string mode)
        {
            _output = output;
        }

        internal bool Reset()
        {
            m_Prefix = null;
            needsRead = false;
            m_Symbols = null;
            return true;
        }

        internal bool BeginDecode(short currentBitLength)
        {
            return ResetDecoder(currentBitLength);
        }

        internal bool StartEncoding()
        {
            return ResetEncoder();
        }

        internal bool FinishEncoding()
        {
            return FlushEncoder();
        }

        internal void ReleaseTables()
        {
            FreeTables();
        }

        private bool InitializeDecodeTable()
        {
            if (m_Prefix == null)
            {
                m_Prefix = new CodeEntry[SYMBOL_TABLE_SIZE];

                // Initialize symbol array
                int k = 0xFF;
                do
                {
                    m_Prefix[k].Suffix = (byte)k;
                    m_Prefix[k].FirstChar = (byte)k;
                    m_Prefix[k].Length = 1;
                    // -1 ends every prefix chain, which marks these 256 entries as single-byte
                    // roots.
                    m_Prefix[k].Prefix = -1;
                } while ((k--) != 0);

                // Zeroes the CLEAR and EOD slots so that their Length stays 0.
                Array.Clear(m_Prefix, CLEAR_CODE, 2);
            }

            return true;
        }

        private bool ResetDecoder(short currentBitLength)
        {
            if (m_Prefix == null)
            {
                bool result = InitializeDecodeTable();
            }

            if (_output.lastVariable[0] == 0 && (_output.lastVariable[1] & 0x01) != 0)
            {
                if (!needsRead)
                {
                    bool result = InitializeDecodeTable();
                    needsRead = true;
                }

                maxOffset = MIN_STEP_BIT_LENGTH;
            }
            else
            {
                maxOffset = MIN_STEP_BIT_LENGTH - 1;
                needsRead = false;
            }

            bitLength = MIN_BIT_LENGTH;
            counter = 0;
            value = 0;
            m_PendingDataItems = 0;
            codeMask = MIN_STEP_BIT_LENGTH;
            // Bytes to bits. Example: 100 bytes allow 800 bits.
            limit = (long)_output.variableLength << 3;
            nextCode = FIRST_NEW_ENTRY;
            // Entries from 258 up are cleared, so stale lengths from an earlier stream cannot
            // validate codes.
            Array.Clear(m_Prefix, nextCode, SYMBOL_TABLE_SIZE - nextCode);
            m_FinalCode = -1;
            m_MaxAvail = codeMask - 1;
            return true;
        }

        private bool Decode(byte[] readBuffer, int read, int total)
        {
            return
                DecodeCodes(readBuffer, read, total, false, "LZWDecode");
        }

        private bool DecodeEarlyChange(byte[] readBuffer, int read, int total)
        {
            return
                DecodeCodes(readBuffer, read, total, true, "LZWDecodeCompat");
        }

        private bool DecodeCodes(byte[] array, int offset, int count, bool early, string messages)
        {
            int entry;
            int i, j;

            // Resumes a string that did not fit in the previous buffer. m_PendingDataItems counts
            // the bytes of m_PendingDataItem that were already written.
            if (m_PendingDataItems != 0)
            {
                entry = m_PendingDataItem;
                j = m_Prefix[entry].Length - m_PendingDataItems;
                if (j > count)
                {
                    m_PendingDataItems += count;

                    // Strings are stored as backward prefix chains. Dropping the tail bytes that
                    // lie past count leaves the chain ending at the last byte that still fits.
                    for (--j; j >= count && entry != -1; --j)
                    {
                        entry = m_Prefix[entry].Prefix;
                    }

                    if (early || entry != -1)
                    {
                        i = count;
                        do
                        {
                            --i;
                            array[offset + i] = m_Prefix[entry].Suffix;
                            entry = m_Prefix[entry].Prefix;
                        }
                        while (--count != 0 && (early || entry != -1));
                    }

                    return true;
                }
                else
                {
                    // Writes the rest of the pending string backward from its end, then continues
                    // with fresh codes.
                    offset += j;
                    count -= j;
                    i = 0;
                    do
                    {
                        --i;
                        array[offset + i] = m_Prefix[entry].Suffix;
                        entry = m_Prefix[entry].Prefix;
                    }
                    while (--j != 0 && (early || entry != -1));
                    m_PendingDataItems = 0;
                }
            }

            short code = 0;
            while (count > 0)
            {
                ReadCode(out code, early);
                if (code == EOD_CODE) break;
                if (code == CLEAR_CODE)
                {
                    do
                    {
                        nextCode = FIRST_NEW_ENTRY;
                        Array.Clear(m_Prefix, nextCode, SYMBOL_TABLE_SIZE - nextCode);
                        bitLength = MIN_BIT_LENGTH;
                        codeMask = MIN_STEP_BIT_LENGTH;
                        m_MaxAvail = codeMask - (early ? 0 : 1);
                        ReadCode(out code, early);
                    }
                    while (code == CLEAR_CODE);

                    if (code == EOD_CODE) 
                        break;

                    // The first code after a clear must be a literal byte. No entry is added for
                    // it.
                    if (code > CLEAR_CODE)
                        return false;

                    array[offset++] = (byte)code;
                    count--;
                    m_FinalCode = code;
                    continue;
                }
                else
                {
                    int incoming = code;

                    if (nextCode < 0 || nextCode >= SYMBOL_TABLE_SIZE)
                        return false;

                    // The new entry is built before the incoming code is expanded, so a code that
                    // refers to this very entry can be resolved. m_FinalCode is -1 after a reset,
                    // so a stream must start with CLEAR_CODE.
                    m_Prefix[nextCode].Prefix = m_FinalCode;
                    if (m_Prefix[nextCode].Prefix < 0 || m_Prefix[nextCode].Prefix >= SYMBOL_TABLE_SIZE)
                        return false;

                    m_Prefix[nextCode].FirstChar = m_Prefix[m_Prefix[nextCode].Prefix].FirstChar;
                    m_Prefix[nextCode].Length = (short)(m_Prefix[m_Prefix[nextCode].Prefix].Length + 1);
                    // A code equal to nextCode is not in the table yet. Its string is the previous
                    // string plus that string's own first byte, which the new entry already holds
                    // in FirstChar.
                    m_Prefix[nextCode].Suffix = incoming < nextCode ? m_Prefix[incoming].FirstChar : m_Prefix[nextCode].FirstChar;

                    if (++nextCode > m_MaxAvail)
                    {
                        if ((++bitLength) > MAX_BIT_LENGTH)
                            bitLength = MAX_BIT_LENGTH;

                        codeMask = FindMaxCode(bitLength);
                        // Without early change the width grows one code sooner. Example: at 9 bits
                        // the limit is 510 instead of 511.
                        m_MaxAvail = codeMask - (early ? 0 : 1);
                    }

                    m_FinalCode = code;

                    if (code >= CLEAR_CODE)
                    {
                        int bufferOffset = offset;

                        // Cleared slots and the CLEAR/EOD slots have Length 0, so this rejects
                        // codes that refer to entries not defined yet.
                        if (m_Prefix[incoming].Length == 0)
                            return false;

                        if (early)
                        {
                            if (m_Prefix[incoming].Length > count)
                            {
                                m_PendingDataItem = code;

                                do
                                {
                                    incoming = m_Prefix[incoming].Prefix;
                                }
                                while (m_Prefix[incoming].Length > count);

                                m_PendingDataItems = count;
                                i = count;
                                do
                                {
                                    --i;
                                    array[offset + i] = m_Prefix[incoming].Suffix;
                                    incoming = m_Prefix[incoming].Prefix;
                                }
                                while (--count != 0);

                                break;
                            }
                            else
                            {
                                offset += m_Prefix[incoming].Length;
                                count -= m_Prefix[incoming].Length;

                                int position = offset;
                                while (--position >= bufferOffset)
                                {
                                    array[position] = m_Prefix[incoming].Suffix;

                                    incoming = m_Prefix[incoming].Prefix;
                                    if (incoming == -1) break;
                                }
                            }
                        }
                        else
                        {
                            if (m_Prefix[incoming].Length > count)
                            {
                                m_PendingDataItem = code;

                                do
                                {
                                    incoming = m_Prefix[incoming].Prefix;
                                }
                                while (incoming != -1 && m_Prefix[incoming].Length > count);
                                if (incoming == -1)
                                    break;

                                m_PendingDataItems = count;
                                i = count;
                                do
                                {
                                    --i;
                                    array[offset + i] = m_Prefix[incoming].Suffix;
                                    incoming = m_Prefix[incoming].Prefix;
                                }
                                while (--count != 0 && incoming != -1);
                                if (incoming == -1)
                                    break;

                                DeleteDisk();

                                break;
                            }
                            else
                            {
                                int len = m_Prefix[incoming].Length;

                                i = len;
                                do
                                {
                                    --i;
                                    int sc = m_Prefix[incoming].Suffix;

                                    incoming = m_Prefix[incoming].Prefix;

                                    array[offset + i] = (byte)sc;
                                }
                                while (incoming != -1 && i > 0);
                                if (incoming != -1)
                                {
                                    DeleteDisk();

                                    break;
                                }

                                offset += len;
                                count -= len;
                            }
                        }


                    }
                    else
                    {
                        array[offset] = (byte)code;
                        offset++;
                        count--;
                    }
                }
            }

            if (count <= 0)
                return true;

            if (code == EOD_CODE)
                return true;

            return false;
        }

        internal bool AllocateHashTable()
        {
            m_Symbols = new HashEntry[NEW_TABLE_SIZE];
            return true;
        }

        private bool ResetEncoder()
        {
            if (m_Symbols == null)
            {
                AllocateHashTable();
            }

            bitLength = MIN_BIT_LENGTH;
            maxOffset = MIN_STEP_BIT_LENGTH;
            nextAvail = FIRST_NEW_ENTRY;
            counter = 0;
            value = 0;
            nextCheck = CHECK_INTERVAL;
            lastRatio = 0;
            bytesIn = 0;
            bitsOut = 0;

            // The cache is handed on once it passes this threshold, which keeps a few bytes of
            // headroom below valuesPosition for the codes written before the next check.
            flushThreshold = _output.valuesPosition - 1 - 4;

            ClearHashTable();

            startIndex = -1;

            return true;
        }

        private bool FlushEncoder()
        {
            // set proper byte count
            if (_output.variableCache > 0)
            {
                _output.variableLength = _output.variableCache;
                bool result = _output.UpdateAspect();
                _output.variableCache = 0;
            }

            // The pending prefix must go out before EOD, or the trailing bytes of the input would
            // be lost.
            if (startIndex != -1)
            {
                WriteCode(startIndex);
                startIndex = -1;
            }

            WriteCode(EOD_CODE);

            if (counter > 0)
            {
                // The last partial byte is left-aligned and padded with zero bits. Example:
                // counter 3 with low bits 101 gives 0xA0.
                _output.lastVariable[_output.variableCache] = (byte)(value << (8 - counter));
                _output.variableCache++;
            }

            _output.variableLength = _output.variableCache;
            return true;
        }

        internal bool Encode(byte[] array, int offset, int length)
        {
            // A stream always starts with CLEAR_CODE. A startIndex of -1 means no prefix is
            // pending, so the first byte only seeds the prefix.
            if ((startIndex == -1) && (length > 0))
            {
                WriteCode(CLEAR_CODE);

                startIndex = array[offset];
                offset++;
                length--;

                bytesIn++;
            }

            int currentCode;
            while (length > 0)
            {
                currentCode = array[offset];
                offset++;
                length--;

                bytesIn++;

                // The key packs the byte above bit 12 and the prefix code below it. Prefix codes
                // stay under 4096 because the table resets at 0xFFE, so each (prefix, byte) pair
                // gets a distinct, non-negative key. A Key of -1 therefore always means an empty
                // slot.
                int hashKey = (currentCode << MAX_BIT_LENGTH) + startIndex;
                // Example: byte 0x41 and prefix 300 give (0x41 << 5) ^ 300 = 2080 ^ 300 = 2316.
                // The result is always below 8192, so one subtraction is enough to keep it inside
                // 9001.
                int index = ((currentCode << 5) ^ startIndex);

                if (index >= NEW_TABLE_SIZE)
                    index -= NEW_TABLE_SIZE;

                if (m_Symbols[index].Key == hashKey)
                    startIndex = m_Symbols[index].Code;
                else
                {
                    bool found = false;
                    if (m_Symbols[index].Key >= 0)
                    {
                        // Open addressing with a probe step of NEW_TABLE_SIZE - index, walking
                        // downward and wrapping. A step of 0 would never advance, so index 0 uses
                        // a step of 1. Probing stops at the first empty slot, which becomes the
                        // insert position.
                        int interval = NEW_TABLE_SIZE - index;
                        if (index == 0)
                            interval = 1;

                        do
                        {
                            index -= interval;
                            if (index < 0)
                                index += NEW_TABLE_SIZE;

                            if (m_Symbols[index].Key == hashKey)
                            {
                                startIndex = m_Symbols[index].Code;
                                found = true;
                                break;
                            }
                        }
                        while (m_Symbols[index].Key >= 0);
                    }

                    if (!found)
                    {
                        if (_output.variableCache > flushThreshold)
                        {
                            _output.variableLength = _output.variableCache;
                            _output.UpdateAspect();
                            _output.variableCache = 0;
                        }

                        WriteCode(startIndex);

                        startIndex = currentCode;

                        m_Symbols[index].Code = nextAvail;
                        nextAvail++;

                        m_Symbols[index].Key = hashKey;

                        // Reset before codes outgrow 12 bits. CLEAR_CODE is written with the
                        // current width, and only then does the width drop back to 9.
                        if (nextAvail == 0xFFE)
                        {
                            ClearHashTable();
                            lastRatio = 0;
                            bytesIn = 0;
                            bitsOut = 0;

                            nextAvail = FIRST_NEW_ENTRY;

                            WriteCode(CLEAR_CODE);
                            bitLength = MIN_BIT_LENGTH;
                            maxOffset = MIN_STEP_BIT_LENGTH;
                        }
                        else if (nextAvail > maxOffset)
                        {
                            bitLength++;
                            maxOffset = (short)FindMaxCode(bitLength);
                        }
                        else if (bytesIn >= nextCheck)
                        {

                            nextCheck = bytesIn + CHECK_INTERVAL;

                            int percent;

                            // The ratio is bytes in per bit out, scaled by 256. Above 0x7FFFFF,
                            // bytesIn << 8 would overflow an int, so bitsOut is scaled down
                            // instead. A zero quotient yields int.MaxValue so that no division by
                            // zero happens. Example: 10000 bytes in 40000 bits gives 10000 * 256 /
                            // 40000 = 64.
                            if (bytesIn > 0x7FFFFF)
                            {
                                percent = bitsOut >> 8;

                                percent = percent == 0 ? int.MaxValue : bytesIn / percent;
                            }
                            else
                            {
                                percent = (bytesIn << 8) / bitsOut;
                            }

                            // A ratio that has stopped improving means the dictionary no longer
                            // helps, so it is discarded and rebuilt.
                            if (percent <= lastRatio)
                            {

                                ClearHashTable();
                                lastRatio = 0;
                                bytesIn = 0;
                                bitsOut = 0;

                                nextAvail = FIRST_NEW_ENTRY;

                                WriteCode(CLEAR_CODE);
                                bitLength = MIN_BIT_LENGTH;
                                maxOffset = MIN_STEP_BIT_LENGTH;
                            }
                            else
                                lastRatio = percent;
                        }
                    }
                }
            }

            return true;
        }

        private void FreeTables()
        {
            m_Prefix = null;
            m_Symbols = null;
        }

        /// <summary>
        /// Example: 10 bits give 1023.
        /// </summary>
        private static int FindMaxCode(int bitLength)
        {
            return (1 << bitLength) - 1;
        }

        private void WriteCode(int code)
        {
            // Bits are packed most significant first. Between calls counter stays below 8, so a 9-
            // to 12-bit code always emits one byte and at most one more. Bits above counter in
            // value are stale and never read.
            value = (value << bitLength) | code;
            counter += bitLength;
            _output.lastVariable[_output.variableCache] = (byte)(value >> (counter - 8));
            _output.variableCache++;
            counter -= 8;
            if (counter >= 8)
            {
                _output.lastVariable[_output.variableCache] = (byte)(value >> (counter - 8));
                _output.variableCache++;
                counter -= 8;
            }

            bitsOut += bitLength;
        }

        private void ClearHashTable()
        {
            int store = NEW_TABLE_SIZE - 1;
            int local = NEW_TABLE_SIZE - 8;
            do
            {
                local -= 8;

                // Clears eight slots per pass. Example with 9001 slots: 1125 passes clear indices
                // 9000 down to 1, and the tail loop then clears the single remaining slot 0.
                m_Symbols[store].Key = -1;
                m_Symbols[store - 1].Key = -1;
                m_Symbols[store - 2].Key = -1;
                m_Symbols[store - 3].Key = -1;
                m_Symbols[store - 4].Key = -1;
                m_Symbols[store - 5].Key = -1;
                m_Symbols[store - 6].Key = -1;
                m_Symbols[store - 7].Key = -1;

                store -= 8;
            }
            while (local >= 0);
                
            local += 8;
            while (local > 0)
            {
                m_Symbols[store].Key = -1;

                local--;
                store--;
            }
        }

        private void ReadCode(out short code, bool early)
        {
            if (_useLimit)
            {
                // limit holds the remaining input in bits. When too few bits are left for a whole
                // code, the read acts as EOD, so no read goes past the data.
                if (this.limit < this.bitLength)
                {
                    code = EOD_CODE;
                    return;
                }

                if (early)
                    ReadCodeLsbFirst(out code);
                else
                    ReadCodeMsbFirst(out code);
                this.limit -= this.bitLength;
            }
            else
            {
                if (early)
                    ReadCodeLsbFirst(out code);
                else
                    ReadCodeMsbFirst(out code);
            }
        }

        private void ReadCodeMsbFirst(out short code)
        {
            this.value = (int)(this.value << 8 | this._output.lastVariable[this._output.variableCache++]);

            this.counter += 8;
            if (this.counter < this.bitLength)
            {
                this.value = (int)(this.value << 8 | this._output.lastVariable[this._output.variableCache++]);
                this.counter += 8;
            }

            // Reads at most two bytes per code. counter stays below 8 between codes, so 16 bits
            // always cover a 12-bit code.
            code = (short)((this.value >> (this.counter - this.bitLength)) & this.codeMask);
            this.counter -= this.bitLength;
        }

        private void ReadCodeLsbFirst(out short code)
        {
            // Bytes are placed above the bits already held, and the code is taken from the low
            // end.
            this.value |= (this._output.lastVariable[this._output.variableCache++] << this.counter);

            this.counter += 8;
            if (this.counter < this.bitLength)
            {
                this.value |= (this._output.lastVariable[this._output.variableCache++] << this.counter);

                this.counter += 8;
            }

            code = (short)(this.value & this.codeMask);
            this.value >>= this.bitLength;

            this.counter -= this.bitLength;
        }

        private void DeleteDisk()
        {
        }

        private const short MIN_BIT_LENGTH = 9;
        private const short MAX_BIT_LENGTH = 12;
        private const short CLEAR_CODE = 256;
        private const short EOD_CODE = 257;
        private const short FIRST_NEW_ENTRY = 258;
        private const short OUTPUT_LENGTH = 4095;
        private const short MIN_STEP_BIT_LENGTH = 511;
        const int NEW_TABLE_SIZE = 9001;
        const int INDEX_OFFSET = 5;
        const int SYMBOL_TABLE_SIZE = 5119;
        const int CHECK_INTERVAL = 10000;

        private short bitLength;
        private short maxOffset;
        private short nextAvail;
        private int value;
        private int counter;
        private int codeMask;
        private int m_PendingDataItems;
        private long limit;
        private bool needsRead;
        private int m_PendingDataItem;
        private int m_FinalCode;
        private int nextCode;
        private int m_MaxAvail;

        private CodeEntry[] m_Prefix;//symbol translation

        private int startIndex;
        private int nextCheck;
        private int lastRatio;
        private int bytesIn;
        private int bitsOut;
        private int flushThreshold;

        private HashEntry[] m_Symbols;

        private OutputBuffer _output;
        private bool _useLimit = true;

        private struct HashEntry
        {
            internal int Key;
            internal short Code;
        }

        private struct CodeEntry
        {
            internal int Prefix;
            internal short Length;
            internal byte Suffix;
            internal byte FirstChar;
        }
    }
}
