using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfIndexSubtableFormat1 : OtfIndexSubtable
	{
		private uint[] firstUri;

		internal OtfIndexSubtableFormat1()
		{
		}

		/// <summary>
		/// valuesPosition is the number of uint entries, clamped to the remaining stream length
		/// divided by 4.
		/// </summary>
		internal static OtfIndexSubtableFormat1 Read(Stream lastVariable, uint valuesPosition)
		{
			var result = new OtfIndexSubtableFormat1();
			uint count = valuesPosition;
			long available = lastVariable.Length - lastVariable.Position;
			if ((long)count * 4 > available)
			{
				result.isValid = false;
				count = available > 0 ? (uint)(available / 4) : 0u;
			}
			result.firstUri = new uint[count];
			NavigateNetwork(lastVariable, result.firstUri, ref result.isValid);
			return result;
		}

		internal override uint GetImageOffset(ushort lastVariable, ushort valuesPosition)
		{
			// A first argument below the second is out of range as well and returns zero.
			if (lastVariable < valuesPosition || lastVariable - valuesPosition >= firstUri.Length)
			{
				return 0u;
			}
			return firstUri[lastVariable - valuesPosition];
		}
	}
}
