namespace Mivoza.Pdf.Core
{
    using System;
    using System.IO;

    /// <summary>
    /// Work buffer for decoders: a byte array reserved up front whose bytes the caller reads
    /// directly through Buffer, up to Position. It grows when a write does not fit.
    /// </summary>
    public class PdfMemoryStream : PdfStream
    {
        private byte[] buffer;
        private long length;
        private long position;

        public PdfMemoryStream(int capacity)
        {
            this.buffer = new byte[capacity > 0 ? capacity : 256];
        }

        /// <summary>
        /// Reads the given bytes from the start; the array is used as is, not copied.
        /// </summary>
        public PdfMemoryStream(byte[] data)
        {
            this.buffer = data;
            this.length = data.Length;
        }

        /// <summary>
        /// Gets the underlying array; it can be longer than the data written.
        /// </summary>
        public byte[] Buffer
        {
            get { return this.buffer; }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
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

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            long available = this.length - this.position;
            if (available <= 0)
            {
                return 0;
            }
            int read = available < count ? (int)available : count;
            System.Buffer.BlockCopy(this.buffer, (int)this.position, buffer, offset, read);
            this.position += read;
            return read;
        }

        public override int ReadByte()
        {
            if (this.position >= this.length)
            {
                return -1;
            }
            return this.buffer[this.position++];
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    this.Position = offset;
                    break;
                case SeekOrigin.Current:
                    this.Position = this.position + offset;
                    break;
                case SeekOrigin.End:
                    this.Position = this.length + offset;
                    break;
            }
            return this.position;
        }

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
            System.Buffer.BlockCopy(buffer, offset, this.buffer, (int)this.position, count);
            this.position += count;
            if (this.position > this.length)
            {
                this.length = this.position;
            }
        }

        public override void WriteByte(byte value)
        {
            this.EnsureCapacity(this.position + 1);
            this.buffer[this.position++] = value;
            if (this.position > this.length)
            {
                this.length = this.position;
            }
        }

        private void EnsureCapacity(long required)
        {
            if (required > this.buffer.Length)
            {
                long newSize = Math.Max(required, this.buffer.Length * 2L);
                byte[] newBuffer = new byte[newSize];
                System.Buffer.BlockCopy(this.buffer, 0, newBuffer, 0, (int)Math.Min(this.length, this.buffer.Length));
                this.buffer = newBuffer;
            }
        }
    }
}
