using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfIndexSubtableFormat2 : OtfIndexSubtable
	{
		private uint dataDisposed;

		private OtfBigGlyphMetrics dataHandle;

		internal OtfIndexSubtableFormat2()
		{
		}

		/// <summary>
		/// One uint factor followed by an 8-byte OtfBigGlyphMetrics record.
		/// </summary>
		internal static OtfIndexSubtableFormat2 Read(Stream lastVariable)
		{
			var result = new OtfIndexSubtableFormat2();
			result.dataDisposed = SortToolbox(lastVariable, ref result.isValid);
			result.dataHandle = OtfBigGlyphMetrics.Parse(lastVariable, 0u);
			return result;
		}

		internal override uint GetImageOffset(ushort lastVariable, ushort valuesPosition)
		{
			// Value grows linearly with the difference: difference 3 and factor 20 give 60.
			return (uint)((lastVariable - valuesPosition) * dataDisposed);
		}
	}
}
