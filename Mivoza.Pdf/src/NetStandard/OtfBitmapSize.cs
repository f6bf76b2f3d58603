using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfBitmapSize : OtfTable
	{
		private uint currentSyncObject;

		private uint wrapperInstance;

		private OtfSbitLineMetrics previousUserData;

		private OtfSbitLineMetrics generatorCount;

		private ushort timerCount;

		private ushort currentName;

		private byte lockToken;

		private byte syncObjectSet;

		private byte managerCount;

		private byte childOptions;

		private OtfIndexSubtableArray[] variableEnabled;

		internal OtfBitmapSize()
		{
		}

		internal ushort StartGlyphIndex => timerCount;

		internal ushort EndGlyphIndex => currentName;

		internal OtfIndexSubtableArray[] IndexSubTableArrays => variableEnabled;

		/// <summary>
		/// Reads one fixed-size record at the stream's current position, then seeks to
		/// variableCache plus the first uint read to load wrapperInstance records of 8 bytes each.
		/// </summary>
		internal static OtfBitmapSize ListWindow(Stream lastVariable, uint valuesPosition, uint variableCache)
		{
			long position = lastVariable.Position;
			var result = new OtfBitmapSize();
			// A valuesPosition of zero skips the length check, so validity then rests only on the
			// individual reads.
			if (valuesPosition > 0)
			{
				result.IsValid = position + valuesPosition <= lastVariable.Length;
			}
			uint pActiveMap = SortToolbox(lastVariable, ref result.isValid);
			result.currentSyncObject = SortToolbox(lastVariable, ref result.isValid);
			result.wrapperInstance = SortToolbox(lastVariable, ref result.isValid);
			uint pAssistant = SortToolbox(lastVariable, ref result.isValid);
			// Two 12-byte OtfSbitLineMetrics records follow the four uints; their validity is not
			// folded into this record's flag.
			result.previousUserData = OtfSbitLineMetrics.ListWindow(lastVariable, 0u);
			result.generatorCount = OtfSbitLineMetrics.ListWindow(lastVariable, 0u);
			result.timerCount = DisposeBitmap(lastVariable, ref result.isValid);
			result.currentName = DisposeBitmap(lastVariable, ref result.isValid);
			result.lockToken = EnableBuilder(lastVariable, ref result.isValid);
			result.syncObjectSet = EnableBuilder(lastVariable, ref result.isValid);
			result.managerCount = EnableBuilder(lastVariable, ref result.isValid);
			result.childOptions = EnableBuilder(lastVariable, ref result.isValid);
			long position2 = lastVariable.Seek((long)(variableCache + pActiveMap), SeekOrigin.Begin);
			uint bookmarkCount = result.wrapperInstance;
			long available = lastVariable.Length - position2;
			// The count comes from the file, so it is clamped to what the stream still holds; for
			// example, 100 records against 400 remaining bytes become 50 and mark the record
			// invalid.
			if ((long)bookmarkCount * 8 > available)
			{
				result.isValid = false;
				bookmarkCount = available > 0 ? (uint)(available / 8) : 0u;
			}
			result.variableEnabled = new OtfIndexSubtableArray[bookmarkCount];
			for (uint i = 0u; i < bookmarkCount; i++)
			{
				// Each record is 8 bytes, so record i starts at the array base plus i times 8.
				long position3 = lastVariable.Seek((long)(variableCache + pActiveMap + i * 8u), SeekOrigin.Begin);
				result.variableEnabled[i] = OtfIndexSubtableArray.Parse(lastVariable, 0u, variableCache + pActiveMap);
			}
			return result;
		}
	}
}
