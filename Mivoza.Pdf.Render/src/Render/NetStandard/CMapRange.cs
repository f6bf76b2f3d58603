using System;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// One mapping range of a CMap: codes Start to End (Start plus
    /// Length) map to Value onwards; Kind tells how (single code, range, table
    /// entry, several values).
    /// </summary>
    internal class CMapRange
    {
        internal ushort Start;
        internal ushort Length;
        internal CMapRangeKind Kind;
        internal ushort Value;

        /// <summary>
        /// Orders ranges by their first code, for the binary searches of CMap.
        /// </summary>
        internal static readonly Comparison<CMapRange> ByStart = (a, b) => a.Start.CompareTo(b.Start);

        internal CMapRange()
        {
        }

        internal CMapRange(ushort start, ushort length, CMapRangeKind type, ushort value)
        {
            Start = start;
            Length = length;
            Kind = type;
            Value = value;
        }

        /// <summary>
        /// Last code of the range.
        /// </summary>
        internal int End
        {
            get { return Start + Length; }
        }
    }

    /// <summary>
    /// One codespace range of a CMap: codes of ByteCount bytes from Low to
    /// High.
    /// </summary>
    internal class CMapCodespaceRange
    {
        internal ushort ByteCount;
        internal ushort Low;
        internal ushort High;

        internal CMapCodespaceRange(ushort byteCount, ushort low, ushort high)
        {
            ByteCount = byteCount;
            Low = low;
            High = high;
        }
    }
}
