namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// One entry of a TIFF image file directory, as ColorTable reads it.
	/// </summary>
	internal class TiffDirectoryEntry
	{
		/// <summary>
		/// The entry's tag.
		/// </summary>
		internal TiffTagCode Tag;

		/// <summary>
		/// The field type of the entry's values.
		/// </summary>
		internal TiffDataType DataType;

		/// <summary>
		/// The value itself when it fits in the entry, otherwise the offset of the values.
		/// </summary>
		internal uint ValueOrOffset;

		/// <summary>
		/// The number of values.
		/// </summary>
		internal int Count;

		/// <summary>
		/// The value of a rational entry.
		/// </summary>
		internal double RationalValue;

		internal TiffDirectoryEntry()
		{
		}
	}
}
