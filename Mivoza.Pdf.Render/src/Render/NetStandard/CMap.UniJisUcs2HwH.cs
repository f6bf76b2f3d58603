using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.Render.NetStandard 
{
	
	internal partial class CMap
    {
		private static CMap CreateUniJisUcs2HwH()
        {
			CMap manager = new CMap();
			manager.Name = "UniJIS-UCS2-HW-H";
			manager.Horizontal = true;
			manager.CodespaceRanges.Add(new CMapCodespaceRange(0, 0, 0));
			
			UInt16[,] namespaceSplitter2 = new UInt16[,]
			{
					{ 32, 237, 231 },
					{ 92, 0, 8719 },
					{ 93, 133, 292 },
					{ 165, 0, 291 }
			};
			Int32 len = namespaceSplitter2.GetLength(0);
			for(Int32 i = 0; i < len; i++)
            {
				// Column 1 packs two fields: bits above the lowest two give the UInt16 value, and
				// the low two bits give the CMapRangeKind; for example, 237 becomes 59 and 1,
				// and 0 becomes 0 and 0.
				manager.MappingRanges.Add(new CMapRange(namespaceSplitter2[i, 0],
						(UInt16)(namespaceSplitter2[i, 1] >> 2 & 0xffff),
						(CMapRangeKind)(namespaceSplitter2[i, 1] & 3),
						namespaceSplitter2[i, 2]));
			}

			// A new array is zero-filled, so this adds exactly one entry of 0.
			UInt16[] token2 = new UInt16[1];
			manager.MappedValues.AddRange(token2);
			return manager;
		}
	}
}
