using System;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
	internal class DerPrintableString : DerElement
	{
		/// <summary>
		/// Encodes the string as ASCII; characters outside ASCII turn into question marks.
		/// </summary>
		internal DerPrintableString(String lastNames)
		{
			if (lastNames == null)
			{
				throw new ArgumentNullException("value cannot be null.");
			}
			// Builds the complete tag, length and value bytes here and marks them encoded, so
			// GetEncoded never calls Encode. For example, "AB" gives four bytes.
			tag = DerElementTag.urlAvailable;
			byte[] bytes = Encoding.ASCII.GetBytes(lastNames);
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
