/*
 * Flags enum of a zero member and single-bit values 1 through 32, plus one member that combines
 * them all.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
	[Flags]
	internal enum StubManager
	{
		lastVariable = 0,
		valuesPosition = 1,
		variableCache = 2,
		variableLength = 4,
		userDataID = 8,
		categoryDisposed = 16,
		parentColor = 32,
		/// <summary>
		/// OR of every member, so 1+2+4+8+16+32 gives 63; the zero member adds nothing.
		/// </summary>
		nodePosition = lastVariable | valuesPosition | variableCache | variableLength | userDataID | categoryDisposed | parentColor
	}
}
