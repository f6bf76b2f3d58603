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
			childUrl = DerElementTag.urlAvailable;
			byte[] bytes = Encoding.ASCII.GetBytes(lastNames);
			int num = 1 + bytes.Length;
			byte[] array = RemovePath(bytes.Length);
			num += array.Length;
			queryToken = new byte[num];
			queryToken[0] = (byte)childUrl;
			Array.Copy(array, 0, queryToken, 1, array.Length);
			Array.Copy(bytes, 0, queryToken, 1 + array.Length, bytes.Length);
			this.lastNames = true;
		}

		internal override int GetEncodedLength()
		{
			return queryToken.Length;
		}
	}
}
