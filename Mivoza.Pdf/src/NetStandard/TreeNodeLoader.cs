namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// One codespace range of a CMap (CMap): codes of SearchPlugin bytes from
	/// SearchPartition to UpdateAspect.
	/// </summary>
	internal class TreeNodeLoader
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

		internal TreeNodeLoader(ushort byteCount, int low, int high)
		{
			SearchPlugin = byteCount;
			SearchPartition = low;
			UpdateAspect = high;
		}
	}
}
