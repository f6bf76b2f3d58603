using System;
using System.IO;
using System.IO.Compression;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The zlib stream state ZlibStreamCodec drives: input in inputBuffer from nextIn,
	/// availableBytesIn bytes; output to outputBuffer from nextOut, availableBytesOut bytes free.
	/// Each call consumes all input and fills the output as far as it can, returning 0 (more to
	/// come), 1 (stream end, all output handed out), -5 (no progress) or -3 (corrupt data). The
	/// compression itself is System.IO.Compression's zlib.
	/// </summary>
	internal class ZlibCodec
	{
		internal byte[] inputBuffer;
		internal int nextIn;
		internal int availableBytesIn;
		internal byte[] outputBuffer;
		internal int nextOut;
		internal int availableBytesOut;
		internal CompressionStrategy strategy;

		private const int Ok = 0;
		private const int StreamEnd = 1;
		private const int DataError = -3;
		private const int BufferError = -5;

		// Deflate: the compressor writes into pending, which is handed out from pendingPosition.
		private ZLibStream compressor;
		private MemoryStream pending;
		private long pendingPosition;
		private bool compressorFinished;

		// Inflate: the decompressor reads the input through feed in small parts, so that at the
		// stream's end only the last part can hold unused bytes.
		private ZLibStream decompressor;
		private InputFeed feed;
		private Adler32 adler;
		private long checksum = 1L;
		private bool decompressorFinished;

		internal ZlibCodec()
		{
		}

		/// <summary>
		/// Starts decompressing.
		/// </summary>
		internal int InitializeInflate(bool zlibHeader)
		{
			feed = new InputFeed(this);
			adler = new Adler32();
			decompressor = new ZLibStream(feed, CompressionMode.Decompress, true);
			return Ok;
		}

		/// <summary>
		/// Starts compressing at level (0 to 9).
		/// </summary>
		internal int InitializeDeflate(DeflateCompressionLevel level, bool zlibHeader)
		{
			CompressionLevel compressionLevel;
			int value = (int)level;
			if (value == 0)
			{
				compressionLevel = CompressionLevel.NoCompression;
			}
			else if (value <= 3)
			{
				compressionLevel = CompressionLevel.Fastest;
			}
			else if (value <= 6)
			{
				compressionLevel = CompressionLevel.Optimal;
			}
			else
			{
				compressionLevel = CompressionLevel.SmallestSize;
			}
			pending = new MemoryStream();
			compressor = new ZLibStream(pending, compressionLevel, true);
			return Ok;
		}

		/// <summary>
		/// Compresses the input; with flush 4 (finish) the stream is ended.
		/// </summary>
		internal int Deflate(FlushType flush)
		{
			bool progress = false;
			if (availableBytesIn > 0 && !compressorFinished)
			{
				compressor.Write(inputBuffer, nextIn, availableBytesIn);
				nextIn += availableBytesIn;
				availableBytesIn = 0;
				progress = true;
			}
			if (!compressorFinished)
			{
				if (flush == FlushType.Finish)
				{
					compressor.Dispose();
					compressorFinished = true;
				}
				else if (flush != FlushType.None)
				{
					compressor.Flush();
				}
			}

			int available = (int)Math.Min(pending.Length - pendingPosition, availableBytesOut);
			if (available > 0)
			{
				pending.Position = pendingPosition;
				pending.Read(outputBuffer, nextOut, available);
				pendingPosition += available;
				nextOut += available;
				availableBytesOut -= available;
				progress = true;
				if (pendingPosition == pending.Length && !compressorFinished)
				{
					pending.SetLength(0);
					pendingPosition = 0;
				}
			}
			pending.Position = pending.Length;

			if (compressorFinished && pendingPosition == pending.Length)
			{
				return StreamEnd;
			}
			return progress ? Ok : BufferError;
		}

		/// <summary>
		/// Decompresses as much of the input as the output has room for; input is taken only as
		/// the decompressor needs it. At the stream's end the bytes after it are left in
		/// availableBytesIn.
		/// </summary>
		internal int Inflate(FlushType flush)
		{
			if (decompressorFinished)
			{
				return StreamEnd;
			}
			int inputBefore = availableBytesIn;
			bool produced = false;
			while (availableBytesOut > 0)
			{
				int count;
				try
				{
					count = decompressor.Read(outputBuffer, nextOut, availableBytesOut);
				}
				catch (InvalidDataException)
				{
					return DataError;
				}
				if (count <= 0)
				{
					break;
				}
				checksum = adler.Update(checksum, outputBuffer, nextOut, count);
				nextOut += count;
				availableBytesOut -= count;
				produced = true;
			}

			if (availableBytesOut > 0)
			{
				// The decompressor stopped with room left: the stream has ended when input is left
				// over, or when the last part read holds the closing checksum.
				int unusedOfLastPart = feed.UnusedOfLastPart(checksum);
				if (availableBytesIn > 0 || unusedOfLastPart >= 0)
				{
					decompressorFinished = true;
					int unused = Math.Max(unusedOfLastPart, 0);
					nextIn -= unused;
					availableBytesIn += unused;
					return StreamEnd;
				}
			}
			return produced || availableBytesIn != inputBefore ? Ok : BufferError;
		}

		/// <summary>
		/// Ends decompressing.
		/// </summary>
		internal int EndInflate()
		{
			if (decompressor != null)
			{
				decompressor.Dispose();
				decompressor = null;
			}
			return Ok;
		}

		/// <summary>
		/// Ends compressing.
		/// </summary>
		internal int EndDeflate()
		{
			if (compressor != null && !compressorFinished)
			{
				compressor.Dispose();
				compressorFinished = true;
			}
			compressor = null;
			return Ok;
		}

		/// <summary>
		/// Hands the decompressor the codec's input, at most PartSize bytes per read, and keeps
		/// the last part (with the three bytes before it) to find the stream's end in.
		/// </summary>
		private class InputFeed : Stream
		{
			private const int PartSize = 512;

			private ZlibCodec owner;
			private byte[] lastPart = new byte[PartSize + 3];
			private int lastPartLength;
			private int lastPartBefore;

			internal InputFeed(ZlibCodec owner)
			{
				this.owner = owner;
			}

			/// <summary>
			/// How many bytes of the last part handed out lie after the stream's end: the end is
			/// right after the big-endian Adler-32 checksum of the output that closes a zlib
			/// stream. -1 when the last part does not hold it.
			/// </summary>
			internal int UnusedOfLastPart(long checksum)
			{
				byte b0 = (byte)(checksum >> 24);
				byte b1 = (byte)(checksum >> 16);
				byte b2 = (byte)(checksum >> 8);
				byte b3 = (byte)checksum;
				int partEnd = lastPartBefore + lastPartLength;
				if (lastPartLength == 0)
				{
					return -1;
				}
				for (int i = 0; i + 4 <= partEnd; i++)
				{
					if (lastPart[i] == b0 && lastPart[i + 1] == b1 && lastPart[i + 2] == b2 && lastPart[i + 3] == b3)
					{
						return partEnd - (i + 4);
					}
				}
				return -1;
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				int n = Math.Min(Math.Min(count, PartSize), owner.availableBytesIn);
				if (n <= 0)
				{
					lastPartLength = 0;
					return 0;
				}
				// The up to three bytes that ended the previous part stay in front of this one.
				int before = Math.Min(3, lastPartBefore + lastPartLength);
				Array.Copy(lastPart, lastPartBefore + lastPartLength - before, lastPart, 0, before);
				Array.Copy(owner.inputBuffer, owner.nextIn, lastPart, before, n);
				lastPartBefore = before;
				lastPartLength = n;
				Array.Copy(owner.inputBuffer, owner.nextIn, buffer, offset, n);
				owner.nextIn += n;
				owner.availableBytesIn -= n;
				return n;
			}

			public override bool CanRead
			{
				get { return true; }
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override long Length
			{
				get { throw new NotSupportedException(); }
			}

			public override long Position
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public override void Flush()
			{
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException();
			}
		}
	}
}
