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
		internal TiffTagCode DisconnectBuilder;

		/// <summary>
		/// The field type of the entry's values.
		/// </summary>
		internal TiffDataType CopyBuilder;

		/// <summary>
		/// The value itself when it fits in the entry, otherwise the offset of the values.
		/// </summary>
		internal uint CloneServer;

		/// <summary>
		/// The number of values.
		/// </summary>
		internal int Count;

		/// <summary>
		/// The value of a rational entry.
		/// </summary>
		internal double NavigateStub;

		internal TiffDirectoryEntry()
		{
		}
	}
}
