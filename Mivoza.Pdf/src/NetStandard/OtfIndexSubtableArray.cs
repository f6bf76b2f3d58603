using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfIndexSubtableArray : OtfTable
	{
		private ushort firstGlyphIndex;

		private ushort lastGlyphIndex;

		private OtfIndexSubtable lastContainer;

		internal OtfIndexSubtableArray()
		{
		}

		internal ushort FirstGlyphIndex => firstGlyphIndex;

		internal ushort LastGlyphIndex => lastGlyphIndex;

		internal OtfIndexSubtable IndexSubtable => lastContainer;

		/// <summary>
		/// Reads two ushorts and a uint offset, then parses an OtfIndexSubtable at variableCache plus
		/// that offset.
		/// </summary>
		internal static OtfIndexSubtableArray Parse(Stream lastVariable, uint valuesPosition, uint variableCache)
		{
			long position = lastVariable.Position;
			var result = new OtfIndexSubtableArray();
			if (valuesPosition > 0)
			{
				result.IsValid = position + valuesPosition <= lastVariable.Length;
			}
			result.firstGlyphIndex = DisposeBitmap(lastVariable, ref result.isValid);
			result.lastGlyphIndex = DisposeBitmap(lastVariable, ref result.isValid);
			uint pLookup = SortToolbox(lastVariable, ref result.isValid);
			long position2 = lastVariable.Seek((long)(variableCache + pLookup), SeekOrigin.Begin);
			// The value count is the inclusive range between the two ushorts: 10 and 14 give 5. If
			// the second is smaller, the uint arithmetic wraps to a huge count, which the subtable
			// readers clamp to the remaining stream length.
			result.lastContainer = OtfIndexSubtable.Read(lastVariable, (uint)result.lastGlyphIndex - result.firstGlyphIndex + 1u);
			return result;
		}
	}
}
