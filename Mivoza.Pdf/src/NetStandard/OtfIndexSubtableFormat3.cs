using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfIndexSubtableFormat3 : OtfIndexSubtable
	{
		private ushort[] firstUri;

		internal OtfIndexSubtableFormat3()
		{
		}

		/// <summary>
		/// Same clamp as OtfIndexSubtableFormat1, but with 2-byte entries.
		/// </summary>
		internal static OtfIndexSubtableFormat3 ListWindow(Stream lastVariable, uint valuesPosition)
		{
			var result = new OtfIndexSubtableFormat3();
			// count is an entry count, and each entry takes two bytes. For example, 10 entries
			// with 13 bytes left are cut to 6 and the subtable is marked invalid, so the array
			// never outgrows the stream.
			uint count = valuesPosition;
			long available = lastVariable.Length - lastVariable.Position;
			if ((long)count * 2 > available)
			{
				result.isValid = false;
				count = available > 0 ? (uint)(available / 2) : 0u;
			}
			result.firstUri = new ushort[count];
			DisableAssistant(lastVariable, result.firstUri, ref result.isValid);
			return result;
		}

		internal override uint GetImageOffset(ushort lastVariable, ushort valuesPosition)
		{
			// A negative difference is out of range as well.
			if (lastVariable - valuesPosition < 0 || lastVariable - valuesPosition >= firstUri.Length)
			{
				// Zero is also the answer for glyphs outside the array.
				return 0u;
			}
			return firstUri[lastVariable - valuesPosition];
		}
	}
}
