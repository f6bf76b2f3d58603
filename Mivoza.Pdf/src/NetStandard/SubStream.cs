using System;
using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Window over part of another stream, starting at that stream's position when this object is
    /// built and running for the given length. Reads are clamped to the window; writes go straight
    /// to the base stream without bounds or position tracking.
    /// </summary>
    internal class SubStream : PdfStream
    {
        private Stream baseStream;
        private Int64 position;
        private Int64 startOffset;
        private Int64 length;

        internal SubStream(Stream stream, Int64 length)
        {
            this.baseStream = stream;
            this.length = length;
            this.position = 0L;
            this.startOffset = stream.Position;
        }

        public override Int64 Length
        {
            get
            {
                return this.length;
            }
        }

        public override Int64 Position
        {
            get
            {
                return this.position;
            }
            
            // Positions past the window length are ignored silently, with no exception, so a
            // Seek past the end leaves the position unchanged.
            set
            {
                if (value == this.Position)
                {
                    return;
                }

                if (value > this.length)
                {
                    return;
                }

                this.position = value;
                // The base stream is moved only here; reads rely on it already sitting at
                // startOffset + position.
                this.baseStream.Seek((Int64)(this.startOffset + this.position), SeekOrigin.Begin);
            }
        }

        public override Boolean CanRead
        {
            get
            {
                return this.baseStream.CanRead;
            }
        }

        public override Boolean CanWrite
        {
            get
            {
                return this.baseStream.CanWrite;
            }
        }

        public override Boolean CanSeek
        {
            get
            {
                return this.baseStream.CanSeek;
            }
        }

        public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
        {
            // Clamps the read to the window. Example: length 50, position 45, count 10 reads 5
            // bytes.
            if (this.position + count > this.length)
            {
                count = (Int32)(this.length - this.position);
            }

            Int32 read = this.baseStream.Read(buffer, offset, count);
            this.position += read;
            return read;
        }

        public override Int32 ReadByte()
        {
            if (this.position >= this.length)
            {
                return -1;
            }

            // The position advances even when the base stream returns -1.
            this.position++;
            return this.baseStream.ReadByte();
        }

        public override void Write(Byte[] buffer, Int32 offset, Int32 count)
        {
            this.baseStream.Write(buffer, offset, count);
        }

        public override void WriteByte(Byte value)
        {
            this.baseStream.WriteByte(value);
        }

        /// <summary>
        /// Changes only the window length; the base stream is untouched.
        /// </summary>
        public override void SetLength(Int64 value)
        {
            this.length = value;
        }

        public override void Flush()
        {
            this.baseStream.Flush();
        }

        public override Int64 Seek(Int64 offset, SeekOrigin origin)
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
                        // Counts back from the window end: offset -5 with length 50 gives position
                        // 45.
                        this.Position = this.length + offset;
                        break;
                    }
            }

            return this.Position;
        }
    }
}
