namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// One codespace range of a CMap: codes of ByteCount bytes from
	/// Low to High.
	/// </summary>
	internal class CodespaceRange
	{
		/// <summary>
		/// Number of bytes of a code.
		/// </summary>
		internal ushort ByteCount;

		/// <summary>
		/// Lowest code.
		/// </summary>
		internal int Low;

		/// <summary>
		/// Highest code.
		/// </summary>
		internal int High;

		internal CodespaceRange(ushort byteCount, int low, int high)
		{
			ByteCount = byteCount;
			Low = low;
			High = high;
		}
	}
}
