/*
 * Reads one pair of values per entry from a stream and keeps two parallel arrays: the raw unsigned
 * values and the same values rescaled to 1000 units with rounding. The signed value of each pair
 * is read and dropped. Both arrays get their length from the entry count passed to ListWindow.
 */
using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OtfHmtxTable : OtfTable
	{
		internal OtfHmtxTable()
		{
			this.tag = 1752003704U;
		}

		internal ushort[] JoinContext
		{
			get
			{
				return this.parentLine;
			}
			set
			{
				this.parentLine = value;
			}
		}

		internal ushort[] ResolvePath
		{
			get
			{
				return this.lockCount;
			}
			set
			{
				this.lockCount = value;
			}
		}

		/// <summary>
		/// variableCache is the number of entries and variableLength is the divisor used for
		/// rescaling; a negative entry count makes the array allocation throw.
		/// </summary>
		internal static OtfHmtxTable ListWindow(Stream lastVariable, uint valuesPosition, int variableCache, int variableLength)
		{
			long position = lastVariable.Position;
			OtfHmtxTable otfHmtxTable = new OtfHmtxTable();
			if (valuesPosition > 0U)
			{
				otfHmtxTable.IsValid = (position + (long)((ulong)valuesPosition) <= lastVariable.Length);
			}
			otfHmtxTable.parentLine = new ushort[variableCache];
			otfHmtxTable.lockCount = new ushort[variableCache];
			for (int i = 0; i < variableCache; i++)
			{
				otfHmtxTable.lockCount[i] = OtfTable.DisposeBitmap(lastVariable, ref otfHmtxTable.isValid);
				// Divides in double and adds 0.5 before the cast truncates, so it rounds half up:
				// 1229 * 1000 / 2048 = 600.09, plus 0.5 is 600.59, giving 600.
				otfHmtxTable.parentLine[i] = (ushort)(((double)otfHmtxTable.lockCount[i] * 1000.0 / (double)variableLength) + 0.5);
				// The second value of each pair is read only to keep the following pair in step,
				// and its result is thrown away.
				OtfTable.DisposeBookmark(lastVariable, ref otfHmtxTable.isValid);
			}
			return otfHmtxTable;
		}

		private ushort[] parentLine;

		private ushort[] lockCount;
	}
}
