using System;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Reads a stream as if the ranges in byterange were one contiguous stream. byterange holds
    /// offset/length pairs, for example [0, 100, 300, 50].
    /// </summary>
    internal class ByteRangeReader
    {
        private System.IO.Stream stream;
        private long[] byterange;
        private int byteRangeIDX;

        internal ByteRangeReader(System.IO.Stream stream, long[] byterange)
        {
            this.stream = stream;
            this.byterange = byterange;
            this.byteRangeIDX = 0;
            // The read position starts at the first range's offset.
            stream.Position = byterange[this.byteRangeIDX];
        }

        internal void Rewind()
        {
            this.byteRangeIDX = 0;
            this.stream.Position = this.byterange[this.byteRangeIDX];
        }

        internal int Read(byte[] store, int pos, int count)
        {
            // The end of the current range is offset plus length; for the example above, 100 and
            // then 350.
            long bend = byterange[2 * byteRangeIDX] + byterange[2 * byteRangeIDX + 1];

            // The reader moves to the next range only when a read starts at or past the end of the
            // current one. A read never crosses a boundary, so it can return fewer than count
            // bytes.
            if (stream.Position >= bend)
            {
                byteRangeIDX++;

                // Every two entries in byterange make one range, so this checks whether all the
                // pairs have been used.
                if (byteRangeIDX >= (byterange.Length / 2))
                {
                    return 0;
                }
                else
                {
                    stream.Position = byterange[2 * byteRangeIDX];
                    bend = byterange[2 * byteRangeIDX] + byterange[2 * byteRangeIDX + 1];
                }
            }

            int rc = (int)Math.Min(bend - stream.Position, count);
            stream.Read(store, pos, rc);

            return rc;
        }

        internal byte[] ReadAll()
        {
            // ReadAll assumes exactly two ranges, the first starting at offset 0; [0, 100, 300,
            // 50] gives 150 bytes. It moves the stream position, so Rewind is needed before a
            // later Read.
            byte[] hashstore = new byte[byterange[1] + byterange[3]];
            long pos = stream.Seek(0, System.IO.SeekOrigin.Begin);
            stream.Read(hashstore, 0, (int)byterange[1]);
            pos = stream.Seek(byterange[2], System.IO.SeekOrigin.Begin);
            int rd = stream.Read(hashstore, (int)byterange[1], (int)byterange[3]);
            return hashstore;
        }
    }
}
