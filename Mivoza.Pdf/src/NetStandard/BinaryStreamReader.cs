using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Reads numbers and bytes from a stream. The byte order of the multi-byte reads is the
	/// subclass's: LittleEndianReader reads little-endian, BigEndianReader big-endian.
	/// </summary>
	internal abstract class BinaryStreamReader
	{
		protected Stream valuesPosition;

		internal BinaryStreamReader(Stream stream)
		{
			valuesPosition = stream;
		}

		/// <summary>
		/// The stream read from.
		/// </summary>
		internal Stream CopyAction
		{
			get { return valuesPosition; }
		}

		/// <summary>
		/// Signed 16-bit number.
		/// </summary>
		internal abstract short BuildBuilder();

		/// <summary>
		/// Unsigned 16-bit number.
		/// </summary>
		internal abstract ushort SearchPlugin();

		/// <summary>
		/// Signed 32-bit number.
		/// </summary>
		internal abstract int SearchPartition();

		/// <summary>
		/// Unsigned 32-bit number.
		/// </summary>
		internal abstract uint UpdateAspect();

		/// <summary>
		/// The next byte, or -1 at the end of the stream.
		/// </summary>
		internal int CopyStream()
		{
			return valuesPosition.ReadByte();
		}

		/// <summary>
		/// The next count bytes; fewer remain as zeros at the end of the stream.
		/// </summary>
		internal byte[] SplitControl(int count)
		{
			byte[] buffer = new byte[count];
			int offset = 0;
			while (offset < count)
			{
				int read = valuesPosition.Read(buffer, offset, count - offset);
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
