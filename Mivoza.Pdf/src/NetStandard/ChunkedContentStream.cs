using System;
using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Write-only content stream kept as a linked list of blocks: optional prefix, optional insert,
    /// 1024-byte data blocks, then a fixed suffix. Length counts every block, so the prefix and
    /// suffix bytes are included from construction on.
    /// </summary>
    internal class ChunkedContentStream : PdfStream
    {
        private Byte[] singleByte;
        private ChunkedContentStream.Chunk prefixChunk;
        private ChunkedContentStream.Chunk suffixChunk;
        private ChunkedContentStream.Chunk insertChunk;
        private Boolean reopenState;
        private ChunkedContentStream.Chunk writeChunk;
        private Int32 writeOffset;
        private ChunkedContentStream.Chunk readChunk;
        private Int32 readOffset;
        private ChunkedContentStream.Chunk firstChunk;
        private ChunkedContentStream.Chunk lastChunk;
        private Int64 capacity;
        internal const int ChunkSize = 1024;
        /// <summary>
        /// These arrays are the PDF operators "q" and "Q" with newlines; the prefix saves graphics
        /// state and the suffix restores it, so page content written in between cannot leak state.
        /// </summary>
        private static readonly Byte[] prefixSave = new Byte[] { 113, 10 };
        private static readonly Byte[] prefixRestoreSave = new Byte[] { 81, 10, 113, 10 };
        private static readonly Byte[] suffixRestore = new Byte[] { 32, 81, 10 };
        private static readonly Byte[] suffixRestoreSave = new Byte[] { 32, 81, 10, 113, 10 };
        protected Int64 totalLength;
        protected Int64 currentPosition;

        private class Chunk
        {
            internal Byte[] data;
            internal Int32 length;
            internal ChunkedContentStream.Chunk prev;
            internal ChunkedContentStream.Chunk next;

            public Chunk()
            {
            }
        }
        
        /// <summary>
        /// The chain starts as [prefix, insert, first, suffix], or as [first, suffix] when
        /// addPrefix is false. The insert block starts empty and can be filled later by
        /// SetInsert without moving written content.
        /// </summary>
        internal ChunkedContentStream(Boolean addPrefix, Boolean reopenState, Boolean restoreFirst)
        {
            this.singleByte = new Byte[1];
            this.firstChunk = new ChunkedContentStream.Chunk();
            this.firstChunk.data = new Byte[ChunkSize];
            this.firstChunk.length = 0;
            this.lastChunk = this.firstChunk;
            this.writeChunk = this.firstChunk;
            this.currentPosition = (Int64)0;
            this.totalLength = (Int64)0;
            this.writeOffset = 0;
            // Capacity counts only data blocks, not prefix or suffix, and is compared with
            // currentPosition, which counts only written content.
            this.capacity = (Int64)1024;
            Byte[] prefix;
            if (addPrefix)
            {
                prefix = restoreFirst ? ChunkedContentStream.prefixRestoreSave : ChunkedContentStream.prefixSave;
                this.prefixChunk = new ChunkedContentStream.Chunk();
                this.prefixChunk.data = prefix;
                this.prefixChunk.length = prefix.Length;
                this.totalLength = (Int64)prefix.Length;
                this.insertChunk = new ChunkedContentStream.Chunk();
                this.insertChunk.data = new Byte[0];
                this.insertChunk.length = 0;
                this.insertChunk.prev = this.prefixChunk;
                this.prefixChunk.next = this.insertChunk;
                this.insertChunk.next = this.firstChunk;
                this.firstChunk.prev = this.insertChunk;
            }
            this.reopenState = reopenState;
            // With reopenState the suffix restores state and then saves it again, so later content
            // still runs inside a saved state.
            Byte[] suffix = reopenState ? suffixRestoreSave : suffixRestore;
            this.suffixChunk = new ChunkedContentStream.Chunk();
            this.suffixChunk.data = suffix;
            this.suffixChunk.length = suffix.Length;
            this.totalLength += suffix.Length;
            this.suffixChunk.prev = this.firstChunk;
            this.firstChunk.next = this.suffixChunk;
        }

        /// <summary>
        /// Shares the block chain with the source rather than copying it; writes through either
        /// instance change the same blocks. insertChunk, capacity and reopenState are not carried
        /// over.
        /// </summary>
        internal ChunkedContentStream(ChunkedContentStream source)
        {
            this.prefixChunk = source.prefixChunk;
            this.suffixChunk = source.suffixChunk;
            this.firstChunk = source.firstChunk;
            this.lastChunk = source.lastChunk;
            this.writeChunk = source.writeChunk;
            this.writeOffset = source.writeOffset;
            this.readChunk = source.readChunk;
            this.readOffset = source.readOffset;
            this.totalLength = source.totalLength;
            this.currentPosition = source.currentPosition;
            this.singleByte = new Byte[1];
        }

        internal Boolean ReopenState
        {
            get
            {
                return this.reopenState;
            }
        }

        /// <summary>
        /// Replaces the insert block's bytes and updates Length. It does nothing when the stream
        /// was built without a prefix, because then there is no insert block.
        /// </summary>
        internal void SetInsert(Byte[] data, Int32 offset, Int32 count)
        {
            if (this.insertChunk != null)
            {
                this.totalLength -= this.insertChunk.length;
                this.insertChunk.data = new Byte[count];
                this.insertChunk.length = count;
                System.Buffer.BlockCopy(data, offset, this.insertChunk.data, 0, count);
                this.totalLength += count;
            }
        }

        /// <summary>
        /// Cuts the suffix off the end of the chain so WriteTo, Encrypt and FlateEncode stop at
        /// the last data block. Length still counts the suffix bytes.
        /// </summary>
        internal void DetachSuffix()
        {
            this.lastChunk.next = null;
        }

        public override Int64 Length
        {
            get
            {
                return this.totalLength;
            }
        }

        public override Int64 Position
        {
            get
            {
                return this.currentPosition;
            }
            
            // Moves the read cursor to the given offset from the start of the chain.
            set
            {
                this.Seek(value, SeekOrigin.Begin);
            }
        }

        public override Boolean CanRead
        {
            get
            {
                return false;
            }
        }

        public override Boolean CanWrite
        {
            get
            {
                return true;
            }
        }

        public override Boolean CanSeek
        {
            get
            {
                return false;
            }
        }

        public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
        {
            if (this.totalLength == 0L || this.currentPosition == this.totalLength)
            {
                return 0;
            }

            // Example: with Length 10, position 7 and count 100, toRead is 3.
            Int32 toRead = (Int32)System.Math.Min(this.totalLength - this.currentPosition, count);
            if (toRead <= this.readChunk.length - this.readOffset)
            {
                System.Array.Copy(this.readChunk.data, this.readOffset, buffer, offset, toRead);
                this.readOffset += toRead;
            }
            else
            {
                Int32 firstPart = this.readChunk.length - this.readOffset;
                System.Array.Copy(this.readChunk.data, this.readOffset, buffer, offset, firstPart);
                offset += firstPart;
                this.readChunk = this.readChunk.next;
                this.readOffset = 0;
                Int32 remaining = toRead - firstPart;
                Int32 copied = 0;
                while (remaining > 0)
                {
                    copied = System.Math.Min(remaining, this.readChunk.length);
                    System.Array.Copy(this.readChunk.data, 0, buffer, offset, copied);
                    offset += copied;
                    this.readOffset = copied;
                    this.readChunk = this.readChunk.next;
                    remaining -= copied;
                }

                // Running past the end of the chain leaves the cursor in the chain's last block
                // (the suffix, or the last data block once the suffix is cut off), after the bytes
                // copied from it.
                if (this.readChunk == null)
                {
                    this.readChunk = this.lastChunk.next == null ? this.lastChunk : this.suffixChunk;
                }
                else if (copied != 0)
                {
                    if (copied == this.readChunk.prev.length)
                    {
                        this.readOffset = 0;
                    }
                    else
                    {
                        this.readChunk = this.readChunk.prev;
                    }
                }
            }

            this.currentPosition += toRead;
            return toRead;
        }

        public override Int32 ReadByte()
        {
            return this.Read(this.singleByte, 0, 1) != 0 ? this.singleByte[0] : -1;
        }

        public override void Write(Byte[] buffer, Int32 offset, Int32 count)
        {
            if (count <= 0)
            {
                return;
            }

            // Adds enough 1024-byte blocks to hold the overflow. Example: capacity 1024, position
            // 1000, count 100 gives missing 76, which rounds up to one new block. Each new block
            // is linked before the suffix.
            if (this.currentPosition + count > this.capacity)
            {
                Int64 missing = this.currentPosition + count - this.capacity;
                if (missing > count)
                {
                    missing = count;
                }

                Int64 chunkCount = (missing + 1024 - 1) / 1024;
                for (Int32 i = 0; i < chunkCount; i++)
                {
                    ChunkedContentStream.Chunk chunk = new ChunkedContentStream.Chunk();
                    chunk.data = new Byte[ChunkSize];
                    chunk.prev = this.lastChunk;
                    chunk.next = this.lastChunk.next;
                    this.lastChunk.next = chunk;
                    this.lastChunk = chunk;
                    this.suffixChunk.prev = this.lastChunk;
                    this.capacity += 1024;
                }
            }

            if (count <= this.writeChunk.data.Length - this.writeOffset)
            {
                System.Array.Copy(buffer, offset, this.writeChunk.data, this.writeOffset, count);
                this.writeOffset += count;
                this.writeChunk.length = this.writeOffset;
            }
            else
            {
                Int32 firstPart = this.writeChunk.data.Length - this.writeOffset;
                System.Array.Copy(buffer, offset, this.writeChunk.data, this.writeOffset, firstPart);
                this.writeChunk.length = this.writeOffset + firstPart;
                offset += firstPart;
                this.writeChunk = this.writeChunk.next;
                this.writeOffset = 0;
                Int32 remaining = count - firstPart;
                Int32 copied = 0;
                while (remaining > 0)
                {
                    copied = System.Math.Min(remaining, this.writeChunk.data.Length);
                    System.Array.Copy(buffer, offset, this.writeChunk.data, 0, copied);
                    this.writeChunk.length = copied;
                    offset += copied;
                    this.writeChunk = this.writeChunk.next;
                    this.writeOffset = copied;
                    remaining -= copied;
                }

                // When a write exactly fills the last data block, the cursor would land on the
                // suffix, or past the end once the suffix is cut off. It is moved back to the last
                // data block so the suffix is never written to.
                if (this.writeChunk == this.suffixChunk || this.writeChunk == null)
                {
                    this.writeChunk = this.lastChunk;
                }
            }

            this.currentPosition += count;
            // Length grows with content bytes on top of the prefix and suffix already counted.
            this.totalLength += count;
        }

        public override void WriteByte(Byte value)
        {
            this.singleByte[0] = value;
            this.Write(this.singleByte, 0, 1);
        }

        public override void SetLength(Int64 value)
        {
            throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Only three seeks are supported: to an offset within the stream from Begin, one byte back
        /// from Current, and a no-op at End. Any other seek throws.
        /// </summary>
        public override Int64 Seek(Int64 offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    {
                        if (offset < 0L || offset > this.totalLength)
                        {
                            break;
                        }

                        this.readChunk = this.prefixChunk != null ? this.prefixChunk : this.firstChunk;
                        this.readOffset = (Int32)offset;
                        while (this.readOffset > this.readChunk.length)
                        {
                            this.readOffset -= this.readChunk.length;
                            this.readChunk = this.readChunk.next;
                        }

                        this.currentPosition = offset;
                        return offset;
                    }
                
                case SeekOrigin.Current:
                    {
                        if (offset != -1L)
                        {
                            break;
                        }

                        // Steps back one byte in the block being read, or to the last byte of the
                        // block before it.
                        this.readOffset--;
                        if (this.readOffset < 0)
                        {
                            this.readChunk = this.readChunk.prev;
                            this.readOffset = this.readChunk.length - 1;
                        }

                        this.currentPosition--;
                        return offset;
                    }
                
                case SeekOrigin.End:
                    {
                        if (offset == 0)
                        {
                            return offset;
                        }

                        break;
                    }
            }

            throw new NotSupportedException();
        }

        public override Int32 Peek()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes every block in chain order, including the prefix, insert and suffix unless the
        /// suffix was cut off.
        /// </summary>
        public override void WriteTo(Stream stream)
        {
            for (ChunkedContentStream.Chunk chunk = this.prefixChunk != null ? this.prefixChunk : this.firstChunk; chunk != null; chunk = chunk.next)
            {
                stream.Write(chunk.data, 0, chunk.length);
            }
        }

        public override PdfStream Clone()
        {
            return new ChunkedContentStream(this);
        }

        public override Byte[] ToArray()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Feeds every block, prefix and suffix included, through the handler for this object and
        /// generation number into a new block stream; the handler is started before the loop and
        /// finished after it.
        /// </summary>
        public override PdfStream Encrypt(Mivoza.Pdf.Core.Security.PdfSecurityHandler securityHandler, Int32 objectNumber, Int32 generationNumber)
        {
            Mivoza.Pdf.Core.PdfBlockStream result = new Mivoza.Pdf.Core.PdfBlockStream();
            securityHandler.CloseActivator(objectNumber, generationNumber);
            for (ChunkedContentStream.Chunk chunk = this.prefixChunk != null ? this.prefixChunk : this.firstChunk; chunk != null; chunk = chunk.next)
            {
                securityHandler.DeployClient(chunk.data, 0, chunk.length, result);
            }

            securityHandler.FormatDrive(result);
            return result;
        }

        /// <summary>
        /// Runs the same chain through the FlateEncoder encoder into a new stream. The closing
        /// SearchPartition call must follow the last block.
        /// </summary>
        public PdfStream FlateEncode()
        {
            Mivoza.Pdf.Core.PdfBlockStream result = new Mivoza.Pdf.Core.PdfBlockStream();
            FlateEncoder encoder = new FlateEncoder(result);
            for (ChunkedContentStream.Chunk chunk = this.prefixChunk != null ? this.prefixChunk : this.firstChunk; chunk != null; chunk = chunk.next)
            {
                encoder.SearchPlugin(chunk.data, 0, chunk.length);
            }

            encoder.SearchPartition();
            return result;
        }
    }
}
