using System;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Encodes a byte array as tag, length and the bytes copied unchanged.
	/// </summary>
	internal class DerOctetString : DerElement
	{
		internal DerOctetString(byte[] lastNames)
		{
			if (lastNames == null)
			{
				throw new ArgumentNullException("value cannot be null.");
			}
			tag = DerElementTag.reasonDisposed;
			// Total size is one tag byte plus the length prefix plus the content.
			int num = 1 + lastNames.Length;
			byte[] array = EncodeLength(lastNames.Length);
			num += array.Length;
			contents = new byte[num];
			contents[0] = (byte)tag;
			Array.Copy(array, 0, contents, 1, array.Length);
			Array.Copy(lastNames, 0, contents, 1 + array.Length, lastNames.Length);
			this.encoded = true;
		}

		internal override int GetEncodedLength()
		{
			return contents.Length;
		}
	}
}
