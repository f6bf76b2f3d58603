using System;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Wraps an already encoded element whose type has no dedicated class, keeping its bytes
	/// unchanged.
	/// </summary>
	internal class DerRawElement : DerElement
	{
		internal DerElementTag Tag => tag;

		internal DerRawElement(byte[] lastNames)
		{
			tag = (DerElementTag)lastNames[0];
			contents = new byte[lastNames.Length];
			Array.Copy(lastNames, 0, contents, 0, lastNames.Length);
			this.encoded = true;
		}

		internal override int GetEncodedLength()
		{
			return contents.Length;
		}

		/// <summary>
		/// Returns the content bytes after the tag and the short or long length prefix.
		/// </summary>
		internal byte[] GetContents()
		{
			int num = 2;
			// In the long form the low seven bits give how many length bytes follow the first one.
			if (contents[1] > 127)
			{
				int num2 = contents[1] & 0x7F;
				num += num2;
			}
			if (num > contents.Length)
			{
				throw new ArgumentOutOfRangeException("queryToken");
			}
			byte[] destinationArray = new byte[contents.Length - num];
			Buffer.BlockCopy(contents, num, destinationArray, 0, destinationArray.Length);
			return destinationArray;
		}
	}
}
