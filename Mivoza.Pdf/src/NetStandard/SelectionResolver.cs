/*
 * Internal enum of six members with implicit values 0 through 5, in declaration order.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal enum SelectionResolver
	{
		lastVariable,
		valuesPosition,
		variableCache,
		variableLength,
		userDataID,
		categoryDisposed
	}
}
