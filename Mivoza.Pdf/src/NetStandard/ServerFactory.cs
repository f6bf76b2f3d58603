/*
 * Internal two-member enum in which lastVariable is 0 and valuesPosition is 1.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal enum ServerFactory
	{
		lastVariable,
		valuesPosition
	}
}
