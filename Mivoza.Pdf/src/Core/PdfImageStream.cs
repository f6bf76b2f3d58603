namespace Mivoza.Pdf.Core
{
    using System;
    using System.IO;

    /// <summary>
    /// Decoded image samples kept in strips of equal length. A new stream keeps its rows in one
    /// strip, so the first strip holds the whole image, as the decoder's conversions, redaction
    /// and the renderer read it. The length starts as row length times row count; writing past
    /// the end adds strips.
    /// Peek reads the byte at the position without moving, so a byte can be read and then
    /// overwritten in place.
    /// </summary>
    public class PdfImageStream : PdfStream
    {
        private byte[][] strips;
        private int stripLength;
        private long length;
        private long position;

        public PdfImageStream(int stripLength, int stripCount)
        {
            this.SetStrips(stripLength * stripCount, 1, null);
        }

        /// <summary>
        /// Gets the strips holding the samples; null when the stream was made with no strips.
        /// </summary>
        public byte[][] Strips
        {
            get { return this.strips; }
        }

        /// <summary>
        /// Replaces the strips. With no strips given, new zeroed strips are allocated.
        /// </summary>
        internal void SetStrips(int stripLength, int stripCount, byte[][] strips)
        {
            if (strips == null && stripLength > 0 && stripCount > 0)
            {
                strips = new byte[stripCount][];
                for (int i = 0; i < stripCount; i++)
                {
                    strips[i] = new byte[stripLength];
                }
            }
            this.strips = strips;
            this.stripLength = stripLength;
            this.length = (strips == null) ? 0 : (long)stripLength * strips.Length;
            this.position = 0;
        }

        public override long Length
        {
            get { return this.length; }
        }

        public override long Position
        {
            get { return this.position; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                this.position = value;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (count > 0 && this.position < this.length)
            {
                int strip = (int)(this.position / this.stripLength);
                int index = (int)(this.position % this.stripLength);
                long available = Math.Min(this.stripLength - index, this.length - this.position);
                int n = available < count ? (int)available : count;
                Buffer.BlockCopy(this.strips[strip], index, buffer, offset, n);
                offset += n;
                count -= n;
                total += n;
                this.position += n;
            }
            return total;
        }

        public override int ReadByte()
        {
            if (this.position >= this.length)
            {
                return -1;
            }
            int value = this.strips[this.position / this.stripLength][this.position % this.stripLength];
            this.position++;
            return value;
        }

        public override int Peek()
        {
            if (this.position >= this.length)
            {
                return -1;
            }
            return this.strips[this.position / this.stripLength][this.position % this.stripLength];
        }

        /// <summary>
        /// Cuts or extends the data; the strips already allocated are kept.
        /// </summary>
        public override void SetLength(long value)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException("value");
            }
            this.EnsureCapacity(value);
            this.length = value;
            if (this.position > value)
            {
                this.position = value;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.EnsureCapacity(this.position + count);
            while (count > 0)
            {
                int strip = (int)(this.position / this.stripLength);
                int index = (int)(this.position % this.stripLength);
                int n = Math.Min(this.stripLength - index, count);
                Buffer.BlockCopy(buffer, offset, this.strips[strip], index, n);
                offset += n;
                count -= n;
                this.position += n;
            }
            if (this.position > this.length)
            {
                this.length = this.position;
            }
        }

        public override void WriteByte(byte value)
        {
            this.EnsureCapacity(this.position + 1);
            this.strips[this.position / this.stripLength][this.position % this.stripLength] = value;
            this.position++;
            if (this.position > this.length)
            {
                this.length = this.position;
            }
        }

        /// <summary>
        /// Adds strips until the given number of bytes fits. A stream made without a strip length
        /// grows in strips of 64 KiB.
        /// </summary>
        private void EnsureCapacity(long required)
        {
            if (this.stripLength <= 0)
            {
                this.stripLength = 65536;
                this.strips = null;
            }
            int count = (this.strips == null) ? 0 : this.strips.Length;
            long capacity = (long)count * this.stripLength;
            if (required <= capacity)
            {
                return;
            }
            int needed = (int)((required + this.stripLength - 1) / this.stripLength);
            int newCount = needed;
            byte[][] newStrips = new byte[newCount][];
            for (int i = 0; i < newCount; i++)
            {
                newStrips[i] = (i < count) ? this.strips[i] : new byte[this.stripLength];
            }
            this.strips = newStrips;
        }
    }
}
