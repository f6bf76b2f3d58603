/*
 * Marked [Flags] yet numbered 0 through 6 consecutively, so 1 | 2 produces variableLength (3).
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
	[Flags]
	internal enum XmlFileEventArgs
	{
		lastVariable = 0,
		valuesPosition = 1,
		variableCache = 2,
		variableLength = 3,
		userDataID = 4,
		categoryDisposed = 5,
		parentColor = 6
	}
}
