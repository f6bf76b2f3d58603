using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Reads numbers and bytes from a stream. The byte order of the multi-byte reads is the
	/// subclass's: LittleEndianReader reads little-endian, BigEndianReader big-endian.
	/// </summary>
	internal abstract class BinaryStreamReader
	{
		protected Stream baseStream;

		internal BinaryStreamReader(Stream stream)
		{
			baseStream = stream;
		}

		/// <summary>
		/// The stream read from.
		/// </summary>
		internal Stream BaseStream
		{
			get { return baseStream; }
		}

		/// <summary>
		/// Signed 16-bit number.
		/// </summary>
		internal abstract short ReadInt16();

		/// <summary>
		/// Unsigned 16-bit number.
		/// </summary>
		internal abstract ushort ReadUInt16();

		/// <summary>
		/// Signed 32-bit number.
		/// </summary>
		internal abstract int ReadInt32();

		/// <summary>
		/// Unsigned 32-bit number.
		/// </summary>
		internal abstract uint ReadUInt32();

		/// <summary>
		/// The next byte, or -1 at the end of the stream.
		/// </summary>
		internal int ReadByte()
		{
			return baseStream.ReadByte();
		}

		/// <summary>
		/// The next count bytes; fewer remain as zeros at the end of the stream.
		/// </summary>
		internal byte[] ReadBytes(int count)
		{
			byte[] buffer = new byte[count];
			int offset = 0;
			while (offset < count)
			{
				int read = baseStream.Read(buffer, offset, count - offset);
				if (read <= 0)
				{
					break;
				}
				offset += read;
			}
			return buffer;
		}
	}
}
