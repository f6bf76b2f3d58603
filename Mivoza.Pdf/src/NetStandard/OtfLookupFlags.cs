using System;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Flags enum: the low members are single bits 1 to 16, while categoryDisposed (65280, 0xFF00)
	/// covers bits 8 to 15 and overlaps none of them.
	/// </summary>
	[Flags]
	internal enum OtfLookupFlags
	{
		lastVariable = 1,
		valuesPosition = 2,
		variableCache = 4,
		variableLength = 8,
		userDataID = 16,
		/// <summary>
		/// Test this member with a mask, for example (value &amp; categoryDisposed) != 0, not by
		/// equality, because it spans several bits.
		/// </summary>
		categoryDisposed = 65280
	}
}
