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
			childUrl = DerElementTag.reasonDisposed;
			// Total size is one tag byte plus the length prefix plus the content.
			int num = 1 + lastNames.Length;
			byte[] array = RemovePath(lastNames.Length);
			num += array.Length;
			queryToken = new byte[num];
			queryToken[0] = (byte)childUrl;
			Array.Copy(array, 0, queryToken, 1, array.Length);
			Array.Copy(lastNames, 0, queryToken, 1 + array.Length, lastNames.Length);
			this.lastNames = true;
		}

		internal override int GetEncodedLength()
		{
			return queryToken.Length;
		}
	}
}
