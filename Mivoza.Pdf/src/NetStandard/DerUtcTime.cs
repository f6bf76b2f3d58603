using System;
using System.Text;
using System.Globalization;

namespace Mivoza.Pdf.NetStandard
{
	internal class DerUtcTime : DerElement
	{
		/// <summary>
		/// Encodes the time in two-digit-year form ending in "Z"; the value is formatted as given
		/// and not converted to UTC.
		/// </summary>
		internal DerUtcTime(DateTime lastNames)
		{
			childUrl = DerElementTag.rootCancel;
			// The text is always 13 characters, for example "240105093000Z".
			string s = lastNames.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z";
			byte[] bytes = Encoding.ASCII.GetBytes(s);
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
