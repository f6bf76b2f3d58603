using System;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// One mapping range of a CMap: codes SearchPartition to CopyStream (SearchPartition plus
    /// UpdateAspect) map to SplitControl onwards; CopyAction tells how (single code, range, table
    /// entry, several values).
    /// </summary>
    internal class CMapRange
    {
        internal ushort SearchPartition;
        internal ushort UpdateAspect;
        internal CMapRangeKind CopyAction;
        internal ushort SplitControl;

        /// <summary>
        /// Orders ranges by their first code, for the binary searches of CMap.
        /// </summary>
        internal static readonly Comparison<CMapRange> QuoteResource = (a, b) => a.SearchPartition.CompareTo(b.SearchPartition);

        internal CMapRange()
        {
        }

        internal CMapRange(ushort start, ushort length, CMapRangeKind type, ushort value)
        {
            SearchPartition = start;
            UpdateAspect = length;
            CopyAction = type;
            SplitControl = value;
        }

        /// <summary>
        /// Last code of the range.
        /// </summary>
        internal int CopyStream
        {
            get { return SearchPartition + UpdateAspect; }
        }
    }

    /// <summary>
    /// One codespace range of a CMap: codes of SearchPlugin bytes from SearchPartition to
    /// UpdateAspect.
    /// </summary>
    internal class CMapCodespaceRange
    {
        internal ushort SearchPlugin;
        internal ushort SearchPartition;
        internal ushort UpdateAspect;

        internal CMapCodespaceRange(ushort byteCount, ushort low, ushort high)
        {
            SearchPlugin = byteCount;
            SearchPartition = low;
            UpdateAspect = high;
        }
    }
}
