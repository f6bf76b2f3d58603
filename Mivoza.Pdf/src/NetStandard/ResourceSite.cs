/*
 * Internal enum whose eight members are numbered -1 through 6, each one above the last.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal enum ResourceSite
	{
		lastVariable = -1,
		valuesPosition,
		variableCache,
		variableLength,
		userDataID,
		categoryDisposed,
		parentColor,
		nodePosition
	}
}
