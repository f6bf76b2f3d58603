using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
    internal partial class CMap
    {
        private static CMap CreateUniJisUcs2HwH()
        {
            CMap instance = new CMap();
            instance.Name = "UniJIS-UCS2-HW-H";
            instance.IsHorizontal = true;

            instance.CodespaceList.Add(new CodespaceRange(0, 0, 0));

            // Each row holds a start code, a packed field and a glyph offset; the packed field is
            // split below.
            ushort[,] ranges = new ushort[,] {
                { 0x20, 0x00ED, 231 },
                { 0x5C, 0x0000, 8719 },
                { 0x5D, 0x0085, 292 },
                { 0xA5, 0x0000, 291 } };

            // The packed middle value carries a number in its upper bits and a CMapRangeKind in
            // its low two bits, so 0x00ED gives 59 and 1.
            for (int i = 0, count = ranges.GetLength(0); i < count; i++)
                instance.Ranges.Add(new CMapCodeRange(ranges[i, 0], (ushort)(ranges[i, 1] >> 2), (CMapRangeKind)(ranges[i, 1] & 0x3), ranges[i, 2]));

            ushort[] reserved = new ushort[] { 0 };
            instance.Values.AddRange(reserved);

            return instance;
        }
    }
}
