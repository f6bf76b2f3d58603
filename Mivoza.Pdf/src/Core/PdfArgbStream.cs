namespace Mivoza.Pdf.Core
{
    using System;
    using System.IO;

    /// <summary>
    /// Image pixels kept as one int per pixel, alpha in the high byte, then red, green and blue.
    /// Read as a byte stream it gives the bytes of each pixel in that order, A R G B.
    /// </summary>
    public class PdfArgbStream : PdfStream
    {
        private int[] pixels;
        private long position;

        public PdfArgbStream(int pixelCount)
        {
            this.pixels = new int[pixelCount];
        }

        /// <summary>
        /// Gets the pixels.
        /// </summary>
        public int[] Buffer
        {
            get { return this.pixels; }
        }

        public override long Length
        {
            get { return this.pixels.Length * 4L; }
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
            int read = 0;
            while (read < count)
            {
                int value = this.ReadByte();
                if (value < 0)
                {
                    break;
                }
                buffer[offset + read] = (byte)value;
                read++;
            }
            return read;
        }

        public override int ReadByte()
        {
            if (this.position >= this.Length)
            {
                return -1;
            }
            int shift = (3 - (int)(this.position & 3)) * 8;
            int value = (this.pixels[this.position >> 2] >> shift) & 0xFF;
            this.position++;
            return value;
        }

        /// <summary>
        /// The pixel count is fixed when the stream is made.
        /// </summary>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                this.WriteByte(buffer[offset + i]);
            }
        }

        public override void WriteByte(byte value)
        {
            if (this.position >= this.Length)
            {
                throw new EndOfStreamException();
            }
            int shift = (3 - (int)(this.position & 3)) * 8;
            int index = (int)(this.position >> 2);
            this.pixels[index] = (int)((this.pixels[index] & ~(0xFF << shift)) | (value << shift));
            this.position++;
        }
    }
}
