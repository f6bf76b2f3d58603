/*
 * Internal enum starting explicitly at 0, so its six members take 0 through 5.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal enum WindowInfo
	{
		lastVariable = 0,
		valuesPosition,
		variableCache,
		variableLength,
		userDataID,
		categoryDisposed
	}
}
