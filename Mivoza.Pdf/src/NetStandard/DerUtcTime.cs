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
			tag = DerElementTag.rootCancel;
			// The text is always 13 characters, for example "240105093000Z".
			string s = lastNames.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z";
			byte[] bytes = Encoding.ASCII.GetBytes(s);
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
