using System;
using System.Linq;
using System.Text;


namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// A growable buffer of bits stored most significant bit first. bitCount is the number of bits
    /// written, and the array may be longer.
    /// </summary>
    internal sealed class BitBuffer
    {
        private int bitCount;

        private byte[] buffer;

        private const int DefaultSize = 32;

        internal BitBuffer()
        {
            bitCount = 0;
            buffer = new byte[DefaultSize];
        }

        internal int GetBit(int index)
        {
            if (index < 0 || index >= this.bitCount)
            {
                throw new IndexOutOfRangeException("index");
            }

            // Bit index 10 is in byte 1, shifted right by 7 - 2 = 5.
            return (buffer[index >> 3] & 0xff) >> (7 - (index & 7)) & 1;
        }

        internal int GetSize()
        {
            return bitCount;
        }

        internal int GetSizeInBytes()
        {
            // Bytes used, rounded up. 13 bits give 2.
            return (bitCount + 7) >> 3;
        }

        internal void AppendBit(int bit)
        {
            if (bit != 0 && bit != 1)
            {
                throw new ArgumentOutOfRangeException("bit");
            }

            int bitOffset = this.bitCount & 7;
            // At a byte boundary, AppendByte reserves a zeroed byte (growing if needed) and
            // advances bitCount by 8. Subtracting 8 keeps the count while leaving the zero byte
            // ready for OR.
            if (bitOffset == 0)
            {
                AppendByte(0);
                this.bitCount -= 8;
            }

            buffer[this.bitCount >> 3] |= (byte)((bit << 7 - bitOffset));
            this.bitCount++;
        }

        /// <summary>
        /// Appends the low numberOfBits of value, most significant first, from 0 to 32 bits. When
        /// aligned, whole bytes are copied at once. For example, 0x1A5 with 9 bits writes byte
        /// 0xD2, then bit 1.
        /// </summary>
        internal void AppendBits(int value, int numberOfBits)
        {
            if (numberOfBits < 0 || numberOfBits > DefaultSize)
            {
                throw new ArgumentOutOfRangeException("numberOfBits");
            }

            int remaining = numberOfBits;
            while (remaining > 0)
            {
                if ((this.bitCount & 7) == 0 && remaining >= 8)
                {
                    int nextByte = (value >> remaining - 8) & 0xff;
                    AppendByte(nextByte);
                    remaining -= 8;
                }
                else
                {
                    int nextBit = (value >> remaining - 1) & 1;
                    AppendBit(nextBit);
                    remaining--;
                }
            }
        }

        /// <summary>
        /// Bits are copied one at a time, so the other buffer need not be byte-aligned.
        /// </summary>
        internal void AppendBitBuffer(BitBuffer other)
        {
            int count = other.GetSize();
            for (int i = 0; i < count; i++)
            {
                AppendBit(other.GetBit(i));
            }
        }

        /// <summary>
        /// XORs only the bytes this buffer uses. The other buffer must hold at least that many
        /// bytes, or indexing throws.
        /// </summary>
        internal void Xor(BitBuffer other)
        {
            int byteCount = (this.bitCount + 7) >> 3;
            for (int i = 0; i < byteCount; i++)
            {
                buffer[i] ^= other.buffer[i];
            }
        }

        public string ToBitString()
        {
            StringBuilder stringBuilder = new StringBuilder(this.bitCount);
            for (int i = 0; i < this.bitCount; i++)
            {
                if (GetBit(i) == 0)
                {
                    stringBuilder.Append('0');
                }
                else if (GetBit(i) == 1)
                {
                    stringBuilder.Append('1');
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the internal array itself, not a copy. Its length is the capacity, so
        /// GetSizeInBytes gives the meaningful byte count, and later writes show through.
        /// </summary>
        internal byte[] GetArray()
        {
            return buffer;
        }

        /// <summary>
        /// Callers use this only at a byte boundary. Capacity doubles when full, so 32 becomes 64.
        /// </summary>
        private void AppendByte(int value)
        {
            if (this.bitCount >> 3 == buffer.Length)
            {
                byte[] array = new byte[buffer.Length << 1];
                Array.Copy(buffer, 0, array, 0, buffer.Length);
                buffer = array;
            }

            buffer[this.bitCount >> 3] = (byte)value;
            this.bitCount += 8;
        }
    }
}
