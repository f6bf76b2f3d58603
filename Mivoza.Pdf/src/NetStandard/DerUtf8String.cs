using System;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
	internal class DerUtf8String : DerElement
	{
		/// <summary>
		/// Encodes a string as UTF-8 bytes after a tag and length.
		/// </summary>
		internal DerUtf8String(String lastNames)
		{
			if (lastNames == null)
			{
				throw new ArgumentNullException("value cannot be null.");
			}
			tag = DerElementTag.lockID;
			// The length counts encoded bytes, not characters, so multi-byte characters make it
			// longer than the string.
			byte[] bytes = Encoding.UTF8.GetBytes(lastNames);
			int num = 1 + bytes.Length;
			byte[] array = EncodeLength(bytes.Length);
			num += array.Length;
			contents = new byte[num];
			contents[0] = (byte)tag;
			Array.Copy(array, 0, contents, 1, array.Length);
			Array.Copy(bytes, 0, contents, 1 + array.Length, bytes.Length);
			this.encoded = true;
		}

		internal override int GetEncodedLength()
		{
			return contents.Length;
		}
	}
}
