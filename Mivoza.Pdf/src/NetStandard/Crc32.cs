namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Running CRC-32 (ISO 3309, as PNG chunks carry it) of the bytes passed to Update.
	/// </summary>
	internal class Crc32
	{
		private static readonly uint[] table = BuildTable();

		private uint crc = 0xFFFFFFFF;

		internal Crc32()
		{
		}

		/// <summary>
		/// Adds count bytes of buffer from offset.
		/// </summary>
		internal void Update(byte[] buffer, int offset, int count)
		{
			uint value = crc;
			for (int i = offset; i < offset + count; i++)
			{
				value = table[(value ^ buffer[i]) & 0xFF] ^ (value >> 8);
			}
			crc = value;
		}

		/// <summary>
		/// The CRC of the bytes added so far.
		/// </summary>
		internal int Value
		{
			get { return (int)(crc ^ 0xFFFFFFFF); }
		}

		private static uint[] BuildTable()
		{
			uint[] result = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				}
				result[n] = c;
			}
			return result;
		}
	}
}
