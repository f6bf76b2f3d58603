/*
 * Reads three values at fixed offsets past the start, after the base constructor parses the
 * record.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal class AspectInfo : ConnectionCollection
	{
		internal long rootLock;
		internal long parentTimer;
		internal long parentUri;
		protected internal AspectInfo(int lastVariable, byte[] valuesPosition, int variableCache, int variableLength) :
			base(lastVariable, valuesPosition, variableCache, variableLength)
		{
			// With a start of 100, parentUri is read at 108, parentTimer at 112 and rootLock at
			// 116.
			parentUri = DeploymentContext.QuoteEmulator(valuesPosition, variableCache + sizeof(int) + sizeof(int));
			parentTimer = DeploymentContext.QuoteEmulator(valuesPosition, variableCache + sizeof(int) + sizeof(int) + sizeof(int));
			rootLock = DeploymentContext.QuoteEmulator(valuesPosition, variableCache + sizeof(int) + sizeof(int) + sizeof(int) + sizeof(int));
		}
	}
}
