namespace Mivoza.Pdf.Core
{
    using System;
    using System.IO;

    /// <summary>
    /// Growable in-memory stream that holds the content of COS streams: data read from a file,
    /// encoded and decoded content, and content written while drawing. The buffer doubles when it
    /// is full.
    /// </summary>
    public class PdfBlockStream : PdfMemoryStream
    {
        public PdfBlockStream()
            : base(256)
        {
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

        public override void WriteTo(Stream stream)
        {
            stream.Write(this.buffer, 0, (int)this.length);
        }

        public override PdfStream Clone()
        {
            PdfBlockStream copy = new PdfBlockStream();
            copy.buffer = new byte[Math.Max(this.length, 256)];
            System.Buffer.BlockCopy(this.buffer, 0, copy.buffer, 0, (int)this.length);
            copy.length = this.length;
            copy.position = this.position;
            return copy;
        }

        public override byte[] ToArray()
        {
            byte[] result = new byte[this.length];
            System.Buffer.BlockCopy(this.buffer, 0, result, 0, (int)this.length);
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
    }
}
