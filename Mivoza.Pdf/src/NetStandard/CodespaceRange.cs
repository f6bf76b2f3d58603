namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// One codespace range of a CMap (CMap): codes of SearchPlugin bytes from
	/// SearchPartition to UpdateAspect.
	/// </summary>
	internal class CodespaceRange
	{
		/// <summary>
		/// Number of bytes of a code.
		/// </summary>
		internal ushort SearchPlugin;

		/// <summary>
		/// Lowest code.
		/// </summary>
		internal int SearchPartition;

		/// <summary>
		/// Highest code.
		/// </summary>
		internal int UpdateAspect;

		internal CodespaceRange(ushort byteCount, int low, int high)
		{
			SearchPlugin = byteCount;
			SearchPartition = low;
			UpdateAspect = high;
		}
	}
}
