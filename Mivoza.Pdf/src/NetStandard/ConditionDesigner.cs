/*
 * Holds exactly two shared instances, and the private constructor stops other code from creating
 * more.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal sealed class ConditionDesigner
	{
		internal static readonly ConditionDesigner lastVariable = new ConditionDesigner();
		internal static readonly ConditionDesigner valuesPosition = new ConditionDesigner();
		private ConditionDesigner()
		{
		}
	}
}
