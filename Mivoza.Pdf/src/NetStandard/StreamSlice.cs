/*
 * Presents a window of another stream that starts where that stream was positioned at construction
 * and runs for a given length. Position is kept relative to the window start. Setting it seeks the
 * wrapped stream to start plus position. Read and ReadByte then read from wherever the wrapped
 * stream is and stop at the window length. Writes and Flush pass straight through.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class StreamSlice : System.IO.Stream
    {
        /// <summary>
        /// categoryInstance is the wrapped stream, fontEnabled the position within the window,
        /// userDataCollection the absolute start and rootId the window length.
        /// </summary>
        private System.IO.Stream categoryInstance;
        private long fontEnabled;
        private long userDataCollection;
        private long rootId;


        internal StreamSlice(System.IO.Stream categoryInstance, long fontEnabled)
        {
            this.categoryInstance = categoryInstance;
            this.rootId = fontEnabled;
            this.fontEnabled = 0;
            // The window starts at the wrapped stream's current position, so the caller must
            // position that stream before constructing.
            this.userDataCollection = categoryInstance.Position;
        }


        public override long Length
        {
            get { return rootId; }
        }

        public override long Position
        {
            get
            {
                return fontEnabled;
            }
            set
            {
                if (value != this.Position)
                {
                    // Values at or beyond the window length are ignored and the position stays as
                    // it was.
                    if (value < rootId)
                    {
                        fontEnabled = value;
                        long tempRef_position = categoryInstance.Seek((userDataCollection + fontEnabled), System.IO.SeekOrigin.Begin);
                    }
                }
            }
        }


        public override bool CanRead
        {
            get { return categoryInstance.CanRead; }
        }


        public override bool CanWrite
        {
            get { return categoryInstance.CanWrite; }
        }


        public override bool CanSeek
        {
            get { return categoryInstance.CanSeek; }
        }


        public override int Read(byte[] buffer, int offset, int count)
        {
            // Clamps the request to the bytes left in the window; e.g. with length 100, position
            // 90 and count 20, at most 10 bytes are read. Reads do not seek, so other code must
            // not move the wrapped stream between calls.
            if ((fontEnabled + count) > rootId) count = (int)(rootId - fontEnabled);

            int read = categoryInstance.Read(buffer, offset, count);

            fontEnabled += read;

            return read;
        }

        public override int ReadByte()
        {
            // Once the position reaches the window length, -1 is returned without touching the
            // wrapped stream.
            if (fontEnabled < rootId)
            {
                fontEnabled++;
                return categoryInstance.ReadByte();
            }

            return -1;
        }


        public override void Write(byte[] buffer, int offset, int count)
        {
            // Writes go to the wrapped stream's current position and change neither the window
            // position nor its length.
            categoryInstance.Write(buffer, offset, count);
        }


        public override void WriteByte(byte value)
        {
            categoryInstance.WriteByte(value);
        }


        public override void SetLength(long value)
        {
            // Only the window length changes; the wrapped stream is left as it is.
            rootId = value;
        }


        public override void Flush()
        {
            categoryInstance.Flush();
        }


        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            switch (origin)
            {
                case System.IO.SeekOrigin.Begin:
                    Position = offset;
                    break;
                case System.IO.SeekOrigin.Current:
                    Position = Position + offset;
                    break;
                case System.IO.SeekOrigin.End:
                    // The offset is added to the window length, so a negative offset moves
                    // back from the end.
                    Position = rootId + offset;
                    break;
            }
            return this.Position;
        }
    }
}
