/*
 * Reads two leading values from a stream, a uint and then a ushort, and exposes the second one
 * publicly as NumGlyphs. As in the other table readers, the stated length is checked against the
 * end of the stream first, unless it is 0.
 */
using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OtfMaxpTable : OtfTable
	{
		internal OtfMaxpTable()
		{
			this.tag = 1835104368U;
		}

		internal uint UncheckStore
		{
			get
			{
				return this.activeOptions;
			}
			set
			{
				this.activeOptions = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public ushort NumGlyphs
		{
			get
			{
				return this.lastNames;
			}
			set
			{
				this.lastNames = value;
			}
		}

		internal static OtfMaxpTable ListWindow(Stream lastVariable, uint valuesPosition)
		{
			long position = lastVariable.Position;
			OtfMaxpTable otfMaxpTable = new OtfMaxpTable();
			if (valuesPosition > 0U)
			{
				otfMaxpTable.IsValid = (position + (long)((ulong)valuesPosition) <= lastVariable.Length);
			}
			// The order matches the stream: the uint comes first, so swapping these two calls
			// would fill NumGlyphs from the wrong bytes.
			otfMaxpTable.activeOptions = OtfTable.SortToolbox(lastVariable, ref otfMaxpTable.isValid);
			otfMaxpTable.lastNames = OtfTable.DisposeBitmap(lastVariable, ref otfMaxpTable.isValid);
			return otfMaxpTable;
		}

		private uint activeOptions;

		private ushort lastNames;
	}
}
