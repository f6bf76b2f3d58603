using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard {
    /// <summary>
    /// Implementes stack of read-only ranges work like as a single stream.
    /// </summary>
    internal class ByteRangeStream : Stream {
        Stream sourceStream;
        long[] ranges;
        int currentRange;

        /// <summary>
        /// Create stream.
        /// </summary>
        /// <param name="sourceStream">Source stream.</param>
        /// <param name="ranges">Item 0 - start of range 1, item 1 - length of range 1, item 2 - start of range 2,  item 3 - length of range 2</param>
        internal ByteRangeStream(Stream sourceStream, long[] ranges) {
            if (ranges == null) {
                throw new ArgumentNullException("Stream ranges cannot be null.");
            }

            if (ranges.Length != 4) {
                throw new ArgumentOutOfRangeException("Only streams with 2 signed ranges are supported.");
            }

            this.sourceStream = sourceStream;
            this.ranges = ranges;
            currentRange = 0;
            // The source stream is left at the start of the first range, so the first Read needs
            // no seek.
            sourceStream.Position = ranges[currentRange];
        }

        /// <summary>
        /// Rewinds to the first range so the same ranges can be read again from the start.
        /// </summary>
        internal void Rewind() {
            currentRange = 0;
            sourceStream.Position = ranges[currentRange];
        }

        /// <summary>
        /// GetS total lenght of all ranges.
        /// </summary>
        public override long Length {
            // Sum of both range lengths; for ranges {0, 100, 300, 50} this is 150.
            get { return ranges[1] + ranges[3]; }
        }

        /// <summary>
        /// Can always read.
        /// </summary>
        public override bool CanRead {
            get { return true; }
        }
        
        /// <summary>
        /// No seeking is supported.
        /// </summary>
        public override bool CanSeek {
            get { return false; }
        }

        /// <summary>
        /// No writing is supported,
        /// </summary>
        public override bool CanWrite {
            get { return false; }
        }

        /// <summary>
        /// No seeking is supported.
        /// </summary>
        public override long Position {
            get { return 0L; }
            set { }
        }

        /// <summary>
        /// Read count bytes from ranges.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) {
            // With four range entries there are two ranges, so index 2 or higher means both are
            // consumed.
            if (currentRange >= ranges.Length / 2) {
                return 0;
            }

            // Bytes left in the current range, measured from the source position; for range {0,
            // 100} at position 40 with count 80 this gives 60.
            int toRead = (int)Math.Min((ranges[2 * currentRange] + ranges[2 * currentRange + 1]) - sourceStream.Position, count);
            sourceStream.Read(buffer, offset, toRead);
            offset += toRead;

            int totalRead = toRead;

            // check if need to read next range
            if (toRead < count) {
                currentRange++;
                if (currentRange < ranges.Length / 2) {
                    sourceStream.Position = ranges[2 * currentRange];
                    // Only the remainder of the request is taken from the next range, capped by
                    // that range's length.
                    toRead = (int)Math.Min((ranges[2 * currentRange] + ranges[2 * currentRange + 1]) - sourceStream.Position, count - toRead);
                    sourceStream.Read(buffer, offset, toRead);
                    totalRead += toRead;
                }
            }

            // Counts bytes requested from the source, not bytes the source reported reading.
            return totalRead;
        }

        /// <summary>
        /// Helper only for ESBC - read everthinf as one stream.
        /// </summary>
        internal byte[] ReadAll() {
            // Both ranges are copied back to back into one buffer of Length bytes.
            byte[] data = new byte[ranges[1] + ranges[3]];
            // The first range is read from its start at ranges[0].
            sourceStream.Seek(ranges[0], SeekOrigin.Begin);
            sourceStream.Read(data, 0, (int)ranges[1]);
            sourceStream.Seek(ranges[2], SeekOrigin.Begin);
            // The second range lands right after the first range's bytes.
            sourceStream.Read(data, (int)ranges[1], (int)ranges[3]);
            return data;
        }

        /// <summary>
        /// No flushing supported
        /// </summary>
        public override void Flush() {

        }

        /// <summary>
        /// No seeking is supported.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin) {
            return -1L;
        }

        /// <summary>
        /// No lenght change supported.
        /// </summary>
        public override void SetLength(long value) {
        }

        /// <summary>
        /// Writing not supported.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count) {
            
        }
    }
}
