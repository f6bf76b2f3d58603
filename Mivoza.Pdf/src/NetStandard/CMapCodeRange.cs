namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// One range of a CMap: codes Start to End map to values
	/// from Value on, in the way Kind gives.
	/// </summary>
	internal class CMapCodeRange
	{
		/// <summary>
		/// First code of the range.
		/// </summary>
		internal ushort Start;

		/// <summary>
		/// Last code minus first code.
		/// </summary>
		internal ushort Length;

		/// <summary>
		/// How a code maps to its value.
		/// </summary>
		internal CMapRangeKind Kind;

		/// <summary>
		/// Value of the first code, or index of its value in the CMap's value table.
		/// </summary>
		internal ushort Value;

		internal CMapCodeRange()
		{
		}

		internal CMapCodeRange(ushort start, ushort length, CMapRangeKind kind, ushort value)
		{
			Start = start;
			Length = length;
			Kind = kind;
			Value = value;
		}

		/// <summary>
		/// Last code of the range.
		/// </summary>
		internal int End
		{
			get { return Start + Length; }
		}

		/// <summary>
		/// Orders ranges by their first code.
		/// </summary>
		internal static int CompareByStart(CMapCodeRange first, CMapCodeRange second)
		{
			return first.Start.CompareTo(second.Start);
		}
	}
}
