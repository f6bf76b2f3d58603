using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Reads bits most significant first across one current stream and at most one queued follow-on
    /// stream.
    /// </summary>
    internal class ChainedBitStreamReader : BitStreamReader
    {
        private Stream m_firstStream;

        internal ChainedBitStreamReader()
            : base()
        { }

        public ChainedBitStreamReader(Stream stream)
            : base(stream)
        { }

        /// <summary>
        /// With no current stream, firstStream becomes current. Otherwise it is queued and read
        /// once the current stream returns -1.
        /// </summary>
        internal override void TakeHint(Stream firstStream)
        {
            if (this.stream == null)
            {
                this.stream = firstStream;
                this.m_firstStream = null;
            }
            else
            {
                this.m_firstStream = firstStream;
            }
        }

        /// <summary>
        /// Worked example: current byte 0xB4 with 5 bits left and bitCount 3 leaves 2 bits, shifts
        /// 0xB4 right by 2 to 0x2D, masks with 7 and returns 5.
        /// </summary>
        public override int ReadBits(int bitCount)
        {
            int result;

            if (bitCount <= this.bits)
            {
                this.bits -= bitCount;
                var bits = this.currentByte >> this.bits;
                result = bits & ((1 << bitCount) - 1);
            }
            else if (bitCount > (this.stream.Length - this.stream.Position) * 8 + this.bits && m_firstStream == null)
            {
                result = -1;
            }
            else
            {
                result = (int)this.currentByte & ((1 << this.bits) - 1);
                bitCount -= this.bits;
                this.bits = 0;

                // Stopping at more than 8 leaves between 1 and 8 bits for the final partial byte,
                // whose unused bits are kept for the next call.
                while (bitCount > 8)
                {
                    int nextByte = this.stream.ReadByte();

                    if (nextByte == -1)
                    {
                        stream = m_firstStream;
                        m_firstStream = null;
                        nextByte = this.stream.ReadByte();
                    }

                    result = (result << 8) | (byte)nextByte;
                    bitCount -= 8;
                }

                if (bitCount > 0)
                {
                    this.currentByte = this.stream.ReadByte();

                    if (this.currentByte == -1)
                    {
                        stream = m_firstStream;
                        m_firstStream = null;
                        this.currentByte = this.stream.ReadByte();
                    }

                    this.bits = (8 - bitCount);
                    result = (result << bitCount) | (this.currentByte >> this.bits);
                }
            }
            return result;
        }
    }
}
