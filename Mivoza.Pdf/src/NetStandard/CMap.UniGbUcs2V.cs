using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
	internal partial class CMap
	{
		#region private static methods

		private static CMap CreateUniGbUcs2V()
		{
			CMap provider = new CMap();
			provider.Name = "UniGB-UCS2-V";
			provider.IsHorizontal = true;
			provider.CodespaceList.Add(new CodespaceRange(0, 0, 0));

			// Each row holds a code point, a packed value split in the loop below, and a glyph ID.
			var specialChars =
				new UInt16[,]
				{
					{0x2014, 0, 598},
					{0x2026, 0, 599},
					{0x2225, 0, 7708},
					{0x3001, 6, 0},
					{0x3008, 29, 584},
					{0x3010, 5, 594},
					{0x3013, 0, 7706},
					{0x3014, 5, 582},
					{0x3016, 5, 592},
					{0xFF01, 0, 578},
					{0xFF08, 5, 580},
					{0xFF0C, 0, 573},
					{0xFF0E, 0, 7707},
					{0xFF1A, 5, 576},
					{0xFF1D, 0, 7708},
					{0xFF1F, 0, 579},
					{0xFF3B, 0, 7709},
					{0xFF3D, 0, 7710},
					{0xFF3F, 0, 600},
					{0xFF5B, 0, 596},
					{0xFF5D, 6, 2},
					{0xFFE3, 0, 7711}
				};

			Int32 length = specialChars.GetLength(0);
			for (Int32 i = 0; i < length; i++)
			{
				// The middle column packs two values: bits 2 and up give the first UInt16, the low
				// two bits the CMapRangeKind value. For 29, that is 7 and 1; for 6, 1 and 2; for
				// 5, 1 and 1.
				provider.Ranges.Add(new CMapCodeRange(specialChars[i, 0], (UInt16)((specialChars[i, 1] >> 2) & 0xFFFF), (CMapRangeKind)(specialChars[i, 1] & 0x3), specialChars[i, 2]));
			}

			// Glyph IDs added beyond those reached through the rows above.
			UInt16[] extraGlyphs =
				new UInt16[]
				{
					575, 574, 597, 7704
				};

			provider.Values.AddRange(extraGlyphs);

			return provider;
		}

		#endregion
	}
}
