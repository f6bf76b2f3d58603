using System.ComponentModel;

namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
	/// <summary>
	/// The offset table at the start of a TrueType/OpenType font: the sfnt version and the
	/// number of tables with the binary-search values of the table directory.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OffsetTable
	{
		private double sfntVersion;
		private ushort numTables;
		private ushort searchRange;
		private ushort entryRange;
		private ushort rangeShift;

		public OffsetTable()
		{
		}

		public double SfntVersion
		{
			get { return sfntVersion; }
			set { sfntVersion = value; }
		}

		public ushort NumTables
		{
			get { return numTables; }
			set { numTables = value; }
		}

		public ushort SearchRange
		{
			get { return searchRange; }
			set { searchRange = value; }
		}

		public ushort EntryRange
		{
			get { return entryRange; }
			set { entryRange = value; }
		}

		public ushort RangeShift
		{
			get { return rangeShift; }
			set { rangeShift = value; }
		}
	}
}
