using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Encodes a string of '0' and '1' characters as a bit string; any character other than '1'
	/// counts as a zero bit.
	/// </summary>
	internal class DerBitString : DerElement
	{
		internal DerBitString(String lastNames)
		{
			if (lastNames == null)
			{
				throw new ArgumentNullException("value cannot be null.");
			}
			tag = DerElementTag.lineSet;
			List<byte> list = new List<byte>();
			byte b = 0;
			int num = 8;
			for (int i = 0; i < lastNames.Length; i++)
			{
				// Bits fill each byte from the high end, so "101" gives the byte 0xA0.
				num--;
				if (lastNames[i] == '1')
				{
					b = (byte)(b | (byte)(1 << num));
				}
				if (num == 0)
				{
					list.Add(b);
					b = 0;
					num = 8;
				}
			}
			// The count is back at 8 after a full byte, so a partial byte is appended only
			// when bits remain in it.
			if (num < 8)
			{
				list.Add(b);
			}
			byte[] array = list.ToArray();
			int num2 = 1 + array.Length + 1;
			byte[] array2 = EncodeLength(array.Length + 1);
			num2 += array2.Length;
			contents = new byte[num2];
			contents[0] = (byte)tag;
			Array.Copy(array2, 0, contents, 1, array2.Length);
			// The byte after the length holds the unused-bits count, which is zero when the
			// last byte is full.
			contents[1 + array2.Length] = (byte)(num % 8);
			Array.Copy(array, 0, contents, 1 + array2.Length + 1, array.Length);
			this.encoded = true;
		}

		internal override int GetEncodedLength()
		{
			return contents.Length;
		}
	}
}
