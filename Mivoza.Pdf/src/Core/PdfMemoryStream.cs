/*
 * Keeps a stream's content in one byte array that callers can read directly, where length marks
 * the end of the data and position the next byte to read or write. The position may be set past
 * the end. Reads copy out up to length and return 0 or -1 once the end is reached. Writes and
 * SetLength first call EnsureCapacity, then zero any gap between the old length and where the new
 * data starts, so that gap reads back as zeros. Growth doubles the array or jumps straight to the
 * needed size, copying the first length bytes.
 */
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
        /// <summary>
        /// Only the first length bytes are content; EnsureCapacity swaps in a new array, so an
        /// array taken from Buffer earlier stops reflecting later writes once the stream grows.
        /// </summary>
        private protected byte[] buffer;
        private protected long length;
        /// <summary>
        /// Can lie past length; the next write zero-fills the bytes between length and this
        /// position.
        /// </summary>
        private protected long position;

        public PdfMemoryStream(int capacity)
        {
            // A capacity of zero or less falls back to 256 bytes.
            this.buffer = new byte[capacity > 0 ? capacity : 256];
        }

        /// <summary>
        /// Reads the given bytes from the start; the array is used as is, not copied.
        /// </summary>
        public PdfMemoryStream(byte[] data)
        {
            // The capacity equals the data's length, so writes inside it change the caller's array
            // until a write past the end makes the stream grow.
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
            // Negative when the position was set past the end, which also yields 0.
            long available = this.length - this.position;
            if (available <= 0)
            {
                return 0;
            }
            // Copies at most count bytes; with length 10, position 7 and count 5, three bytes are
            // read.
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

        public override int Peek()
        {
            if (this.position >= this.length)
            {
                return -1;
            }
            return this.buffer[this.position];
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
            // Room comes first, because the Clear below may reach beyond the current array.
            this.EnsureCapacity(value);
            if (value > this.length)
            {
                // Wipes bytes left in the array from data that an earlier, shorter SetLength cut
                // off.
                Array.Clear(this.buffer, (int)this.length, (int)(value - this.length));
            }
            this.length = value;
            if (this.position > value)
            {
                this.position = value;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            long end = this.position + count;
            this.EnsureCapacity(end);
            // With length 4 and position 6, bytes 4 and 5 are cleared, so stale data there cannot
            // show up as content.
            if (this.position > this.length)
            {
                Array.Clear(this.buffer, (int)this.length, (int)(this.position - this.length));
            }
            System.Buffer.BlockCopy(buffer, offset, this.buffer, (int)this.position, count);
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

        private void EnsureCapacity(long required)
        {
            if (required > this.buffer.Length)
            {
                // From 256 bytes, needing 300 grows to 512, while needing 1000 grows to exactly
                // 1000.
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
                // Only the first length bytes carry over; the rest of the new array starts as
                // zeros.
                System.Buffer.BlockCopy(this.buffer, 0, newBuffer, 0, (int)this.length);
                this.buffer = newBuffer;
            }
        }
    }
}
