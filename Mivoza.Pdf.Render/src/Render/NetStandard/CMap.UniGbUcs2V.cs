namespace Mivoza.Pdf.Render.NetStandard
{
    internal partial class CMap
    {
        /// <summary>
        /// Builds a new instance on every call, so callers never share one table.
        /// </summary>
        private static CMap CreateUniGbUcs2V()
        {
            CMap autoData0 = new CMap();
            autoData0.Name = "UniGB-UCS2-V";
            autoData0.Horizontal = true;
            autoData0.CodespaceRanges.Add(new CMapCodespaceRange(0, 0, 0));
            // Each row holds three columns: a code, a packed value and a third ushort. The rows
            // are added to MappingRanges in this listed order.
            var wireFrame0 = new ushort[,]{
                {(ushort)8212, (ushort)0, (ushort)598}, 
                {(ushort)8230, (ushort)0, (ushort)599}, 
                {(ushort)8741, (ushort)0, (ushort)7708}, 
                {(ushort)12289, (ushort)6, (ushort)0}, 
                {(ushort)12296, (ushort)29, (ushort)584}, 
                {(ushort)12304, (ushort)5, (ushort)594}, 
                {(ushort)12307, (ushort)0, (ushort)7706}, 
                {(ushort)12308, (ushort)5, (ushort)582}, 
                {(ushort)12310, (ushort)5, (ushort)592}, 
                {(ushort)65281, (ushort)0, (ushort)578}, 
                {(ushort)65288, (ushort)5, (ushort)580}, 
                {(ushort)65292, (ushort)0, (ushort)573}, 
                {(ushort)65294, (ushort)0, (ushort)7707}, 
                {(ushort)65306, (ushort)5, (ushort)576}, 
                {(ushort)65309, (ushort)0, (ushort)7708}, 
                {(ushort)65311, (ushort)0, (ushort)579}, 
                {(ushort)65339, (ushort)0, (ushort)7709}, 
                {(ushort)65341, (ushort)0, (ushort)7710}, 
                {(ushort)65343, (ushort)0, (ushort)600}, 
                {(ushort)65371, (ushort)0, (ushort)596}, 
                {(ushort)65373, (ushort)6, (ushort)2}, 
                {(ushort)65507, (ushort)0, (ushort)7711}
            };
            int autoLimit0;
            {
                autoLimit0 = wireFrame0.GetLength((int)0);
                int autoIndex0 = 0;
                // The loop runs once per row, with the row count taken from the array's first
                // dimension.
                for(;autoIndex0 < autoLimit0;)
                {
                    // The middle column packs two fields: bits above the lowest two become the
                    // first ushort, and the lowest two bits become the CMapRangeKind value. For
                    // example, 29 gives 7 and 1, 5 gives 1 and 1, 6 gives 1 and 2, and 0 gives 0
                    // and 0.
                    autoData0.MappingRanges.Add(new CMapRange(wireFrame0[autoIndex0, 0], (ushort)(wireFrame0[autoIndex0, 1] >> 2 & 65535), (CMapRangeKind)(wireFrame0[autoIndex0, 1] & 3), wireFrame0[autoIndex0, 2]));
                    autoIndex0++;
                }
            }
            ushort[] autoData1 = new ushort[4]{(ushort)575, (ushort)574, (ushort)597, (ushort)7704};
            autoData0.MappedValues.AddRange((System.Collections.Generic.IEnumerable<ushort>)autoData1);
            return autoData0;
        }
    }
}
