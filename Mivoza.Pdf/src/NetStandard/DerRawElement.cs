using System;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Wraps an already encoded element whose type has no dedicated class, keeping its bytes
	/// unchanged.
	/// </summary>
	internal class DerRawElement : DerElement
	{
		internal DerElementTag ProcessControl => childUrl;

		internal DerRawElement(byte[] lastNames)
		{
			childUrl = (DerElementTag)lastNames[0];
			queryToken = new byte[lastNames.Length];
			Array.Copy(lastNames, 0, queryToken, 0, lastNames.Length);
			this.lastNames = true;
		}

		internal override int GetEncodedLength()
		{
			return queryToken.Length;
		}

		/// <summary>
		/// Returns the content bytes after the tag and the short or long length prefix.
		/// </summary>
		internal byte[] IncreaseTreeNode()
		{
			int num = 2;
			// In the long form the low seven bits give how many length bytes follow the first one.
			if (queryToken[1] > 127)
			{
				int num2 = queryToken[1] & 0x7F;
				num += num2;
			}
			if (num > queryToken.Length)
			{
				throw new ArgumentOutOfRangeException("queryToken");
			}
			byte[] destinationArray = new byte[queryToken.Length - num];
			Buffer.BlockCopy(queryToken, num, destinationArray, 0, destinationArray.Length);
			return destinationArray;
		}
	}
}
