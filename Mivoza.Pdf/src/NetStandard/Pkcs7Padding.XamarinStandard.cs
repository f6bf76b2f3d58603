namespace Mivoza.Pdf.NetStandard
{
	internal class Pkcs7Padding
	{
		public Pkcs7Padding()
		{
		}

		/// <summary>
		/// Fills data from offset to the end with the pad count; a 16-byte array from offset 13
		/// gets three bytes of 3.
		/// </summary>
		internal int RebuildControl(byte[] data, int offset)
		{
			byte padValue = (byte)(data.Length - offset);
			while (offset < data.Length)
			{
				data[offset] = padValue;
				offset++;
			}
			return padValue;
		}

		internal int UpdateRegistry(byte[] data)
		{
			int padLength = data[data.Length - 1] & 0xFF;
			if (padLength < data.Length)
			{
				for (int i = 1; i <= padLength; i++)
				{
					if (data[data.Length - i] != padLength)
					{
						padLength = data.Length - i;
					}
				}
			}
			else
			{
				padLength = data.Length;
			}
			return padLength;
		}
	}
}
