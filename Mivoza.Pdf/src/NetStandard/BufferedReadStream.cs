using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    internal class BufferedReadStream : PdfStream
    {
        /// <summary>
        /// Buffered read window. Invariant: Position equals m_offset + m_bufferOffset, and
        /// m_bufferOffset never exceeds m_bufferCount.
        /// </summary>
        private Stream m_stream;
        private byte[] m_buffer;
        private int m_bufferCount;
        private int m_bufferOffset;
        private long m_offset;

        internal BufferedReadStream(Stream stream)
            : base()
        {
            this.m_stream = stream;
            this.m_bufferOffset = 0;
            this.m_offset = stream.Position;
            // Each window holds 64 KiB. The first one is read from the stream's position at
            // construction.
            this.m_buffer = new byte[65536];
            this.m_bufferCount = stream.Read(m_buffer, 0, m_buffer.Length);
        }

        #region Public Overrides

        public override long Length
        {
            get { return this.m_stream.Length; }
        }

        public override long Position
        {
            set
            {
                if (value == this.Position)
                    return;
                // Worked example: with m_offset 1000 and 65536 buffered bytes, setting 1500 only
                // moves m_bufferOffset to 500 with no I/O.
                if (value == this.m_offset)
                {
                    this.m_bufferOffset = 0;
                }
                else if (value < m_offset)
                {
                    m_stream.Position = value;
                    this.m_offset = this.m_stream.Position;
                    this.m_bufferOffset = 0;
                    this.m_bufferCount = this.m_stream.Read(m_buffer, 0, m_buffer.Length);
                }
                else
                {
                    long positionInternal = value - this.m_offset;

                    if (positionInternal < this.m_bufferCount)
                    {
                        this.m_bufferOffset = (int)positionInternal;
                    }
                    else
                    {
                        this.m_stream.Position = value;
                        this.m_offset = this.m_stream.Position;
                        this.m_bufferOffset = 0;
                        this.m_bufferCount = this.m_stream.Read(m_buffer, 0, m_buffer.Length);
                    }
                }
            }
            get { return m_offset + m_bufferOffset; }
        }

        public override bool CanRead
        {
            get { return this.m_stream.CanRead; }
        }

        public override bool CanWrite
        {
            get { return this.m_stream.CanWrite; }
        }

        public override bool CanSeek
        {
            get { return this.m_stream.CanSeek; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int result;

            int bytesInBuffer = this.m_bufferCount - this.m_bufferOffset;

            int bytesToRead = count < bytesInBuffer ? count : bytesInBuffer;

            Array.Copy(m_buffer, m_bufferOffset, buffer, offset, bytesToRead);

            this.m_bufferOffset += bytesToRead;
            count -= bytesToRead;
            offset += bytesToRead;

            bool updateBuffer = false;

            // Any bytes the window lacks are read straight into the caller's buffer, then a fresh
            // window starts wherever the underlying stream now stands.
            if (count > 0)
            {
                bytesToRead += m_stream.Read(buffer, offset, count);

                updateBuffer = true;
            }
            else if (this.m_bufferOffset == this.m_bufferCount) //we read entire buffer
            {
                // The underlying position is set to the window's end explicitly before refilling,
                // so the next window follows the last one.
                this.m_stream.Position = this.m_offset + this.m_bufferCount;
                updateBuffer = true;
            }

            if (updateBuffer)
            {
                this.m_offset = this.m_stream.Position;
                this.m_bufferOffset = 0;
                this.m_bufferCount = this.m_stream.Read(m_buffer, 0, m_buffer.Length);
            }

            result = bytesToRead;

            return result;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public override int ReadByte()
        {
            // When the window is used up, the window moves forward by its own size. A refill that
            // reads zero bytes makes this and later calls return -1.
            if (this.m_bufferOffset == this.m_bufferCount)
            {
                this.m_offset += this.m_bufferCount;
                this.m_stream.Position = this.m_offset;

                this.m_bufferOffset = 0;
                this.m_bufferCount = this.m_stream.Read(m_buffer, 0, m_buffer.Length);
            }

            return this.m_bufferOffset < this.m_bufferCount ? m_buffer[this.m_bufferOffset++] : -1;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.m_stream.Write(buffer, offset, count);
        }

        public override void WriteByte(byte value)
        {
            this.m_stream.WriteByte(value);
        }

        public override void SetLength(long value)
        {
            this.m_stream.SetLength(value);
        }

        public override void Flush()
        {
            this.m_stream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    {
                        this.Position = offset;
                        break;
                    }
                case SeekOrigin.Current:
                    {
                        this.Position = this.Position + offset;
                        break;
                    }
                case SeekOrigin.End:
                    {
                        this.Position = this.m_stream.Length + offset;
                        break;
                    }
            }

            return this.Position;
        }
        #endregion

        /// <summary>
        /// Reads up to and including a line end: LF, CR LF or a lone CR. The count includes the
        /// terminator bytes, and a full buffer also stops the read.
        /// </summary>
        internal int ReadLine(byte[] buffer)
        {
            int bufferOffset = 0;

            int last = 0;

            while (bufferOffset < buffer.Length && last != -1)
            {
                last = this.ReadByte();

                if (last == -1)
                    break;

                buffer[bufferOffset] = (byte)last;

                bufferOffset++;

                if (last == 13) //CR
                {
                    last = this.Peek();

                    if (last == 10 && bufferOffset < buffer.Length)
                    {
                        last = this.ReadByte();
                        buffer[bufferOffset] = (byte)last;
                        bufferOffset++;
                    }
                    else
                    {
                        // Only ends the loop. The byte after a lone CR, or after a CR in the last slot, stays unread.
                        last = 10;
                    }
                }

                if (last == 10)
                    break;
            }

            return bufferOffset;
        }


        /// <summary>
        /// Never moves Position. If the window is used up, the byte is read from the underlying
        /// stream and its position is then restored.
        /// </summary>
        public override int Peek()
        {
            int result = -1;

            if (this.m_bufferOffset < this.m_bufferCount)
            {
                result = this.m_buffer[m_bufferOffset];
            }
            else
            {
                long offset = this.m_stream.Position;

                result = this.m_stream.ReadByte();

                if (result != -1)
                {
                    this.m_stream.Position = offset;
                }
            }

            return result;
        }
    }
}
