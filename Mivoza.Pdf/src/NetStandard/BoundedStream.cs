using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Read-only view of length bytes starting where the underlying stream stood at construction.
    /// Position is relative to that start.
    /// </summary>
    internal class BoundedStream : Stream
    {
        private Stream m_stream;

        private long m_position;
        long m_length;
        long m_start;

        internal BoundedStream(Stream stream, long length)
        {
            this.m_stream = stream;
            this.m_length = length;
            this.m_position = 0;

            this.m_start = stream.Position;
        }

        public override long Length
        {
            get { return this.m_length; }
        }

        public override long Position
        {
            set
            {
                if (value != this.Position)
                {
                    // Values at or beyond length are ignored, leaving Position and the underlying
                    // stream unchanged.
                    if (value < this.m_length)
                    {
                        this.m_position = value;
                        long position = m_stream.Seek(this.m_start + this.m_position, SeekOrigin.Begin);
                    }
                }
            }
            get { return this.m_position; }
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

        /// <summary>
        /// Relies on the underlying stream sitting at start plus Position. Another user moving it
        /// changes what is read.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if ((m_position + count) > m_length)
            {
                // Worked example: with length 100, position 90 and count 20, only 10 bytes are
                // requested.
                count = (int)(m_length - m_position);
            }

            int result = m_stream.Read(buffer, offset, count);

            this.m_position += result;

            return result;
        }

        public override int ReadByte()
        {
            if (m_position < m_length)
            {
                // Position advances before the read, even if the underlying stream then returns
                // -1.
                this.m_position++;
                return m_stream.ReadByte();
            }

            return -1;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_stream.Write(buffer, offset, count);
        }

        public override void WriteByte(byte value)
        {
            m_stream.WriteByte(value);
        }

        /// <summary>
        /// Changes only this view's bound. The underlying stream is not resized.
        /// </summary>
        public override void SetLength(long value)
        {
            this.m_length = value;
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
                        this.Position = m_length + offset;
                        break;
                    }
            }

            return this.Position;
        }
    }
}
