namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// One range of a CMap (CMap): codes SearchPartition to CopyStream map to values
	/// from SplitControl on, in the way CopyAction gives.
	/// </summary>
	internal class CMapCodeRange
	{
		/// <summary>
		/// First code of the range.
		/// </summary>
		internal ushort SearchPartition;

		/// <summary>
		/// Last code minus first code.
		/// </summary>
		internal ushort UpdateAspect;

		/// <summary>
		/// How a code maps to its value.
		/// </summary>
		internal CMapRangeKind CopyAction;

		/// <summary>
		/// Value of the first code, or index of its value in the CMap's value table.
		/// </summary>
		internal ushort SplitControl;

		internal CMapCodeRange()
		{
		}

		internal CMapCodeRange(ushort start, ushort length, CMapRangeKind kind, ushort value)
		{
			SearchPartition = start;
			UpdateAspect = length;
			CopyAction = kind;
			SplitControl = value;
		}

		/// <summary>
		/// Last code of the range.
		/// </summary>
		internal int CopyStream
		{
			get { return SearchPartition + UpdateAspect; }
		}

		/// <summary>
		/// Orders ranges by their first code.
		/// </summary>
		internal static int QuoteResource(CMapCodeRange first, CMapCodeRange second)
		{
			return first.SearchPartition.CompareTo(second.SearchPartition);
		}
	}
}
