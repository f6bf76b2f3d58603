namespace Mivoza.Pdf.Core
{
    using System;
    using System.IO;

    /// <summary>
    /// Growable in-memory stream that holds the content of COS streams: data read from a file,
    /// encoded and decoded content, and content written while drawing. The buffer doubles when it
    /// is full.
    /// </summary>
    public class PdfBlockStream : PdfStream
    {
        private byte[] buffer;
        private long length;
        private long position;

        public PdfBlockStream()
        {
            this.buffer = new byte[256];
            this.length = 0;
            this.position = 0;
        }

        /// <summary>
        /// Copies the source from its current position to its end; the new stream is positioned
        /// at its start.
        /// </summary>
        public PdfBlockStream(Stream source)
            : this()
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            this.FreeConfig(source);
            this.position = 0;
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
            Buffer.BlockCopy(this.buffer, (int)this.position, buffer, offset, read);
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

        public override int Peek()
        {
            if (this.position >= this.length)
            {
                return -1;
            }
            return this.buffer[this.position];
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

        /// <summary>
        /// Cutting the length also pulls the position back to the new end; growing fills the new
        /// part with zeros.
        /// </summary>
        public override void SetLength(long value)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException("value");
            }
            this.EnsureCapacity(value);
            if (value > this.length)
            {
                Array.Clear(this.buffer, (int)this.length, (int)(value - this.length));
            }
            this.length = value;
            if (this.position > value)
            {
                this.position = value;
            }
        }

        /// <summary>
        /// The filter chains reuse a stream as the next output and pass false to keep its buffer;
        /// true also gives back the room beyond the new length.
        /// </summary>
        internal void SetLength(long value, bool releaseBuffer)
        {
            this.SetLength(value);
            if (releaseBuffer)
            {
                Array.Resize(ref this.buffer, (int)value);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            long end = this.position + count;
            this.EnsureCapacity(end);
            if (this.position > this.length)
            {
                Array.Clear(this.buffer, (int)this.length, (int)(this.position - this.length));
            }
            Buffer.BlockCopy(buffer, offset, this.buffer, (int)this.position, count);
            this.position = end;
            if (end > this.length)
            {
                this.length = end;
            }
        }

        public override void WriteByte(byte value)
        {
            this.EnsureCapacity(this.position + 1);
            if (this.position > this.length)
            {
                Array.Clear(this.buffer, (int)this.length, (int)(this.position - this.length));
            }
            this.buffer[this.position++] = value;
            if (this.position > this.length)
            {
                this.length = this.position;
            }
        }

        public override void WriteTo(Stream stream)
        {
            stream.Write(this.buffer, 0, (int)this.length);
        }

        public override PdfStream Clone()
        {
            PdfBlockStream copy = new PdfBlockStream();
            copy.buffer = new byte[Math.Max(this.length, 256)];
            Buffer.BlockCopy(this.buffer, 0, copy.buffer, 0, (int)this.length);
            copy.length = this.length;
            copy.position = this.position;
            return copy;
        }

        public override byte[] ToArray()
        {
            byte[] result = new byte[this.length];
            Buffer.BlockCopy(this.buffer, 0, result, 0, (int)this.length);
            return result;
        }

        /// <summary>
        /// Returns the whole content as a new array.
        /// </summary>
        internal byte[] QuoteDialog()
        {
            return this.ToArray();
        }

        /// <summary>
        /// Returns the whole content as a new array.
        /// </summary>
        internal byte[] ClearTreeNode()
        {
            return this.ToArray();
        }

        /// <summary>
        /// Appends the source, read from its current position to its end, at the current position.
        /// </summary>
        internal void FreeConfig(Stream source)
        {
            byte[] chunk = new byte[65536];
            int count;
            while ((count = source.Read(chunk, 0, chunk.Length)) > 0)
            {
                this.Write(chunk, 0, count);
            }
        }

        private void EnsureCapacity(long required)
        {
            if (required > this.buffer.Length)
            {
                long newSize = this.buffer.Length * 2L;
                if (newSize < required)
                {
                    newSize = required;
                }
                if (newSize > int.MaxValue - 64)
                {
                    newSize = int.MaxValue - 64;
                }
                byte[] newBuffer = new byte[newSize];
                Buffer.BlockCopy(this.buffer, 0, newBuffer, 0, (int)this.length);
                this.buffer = newBuffer;
            }
        }
    }
}
