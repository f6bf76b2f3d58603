/*
 * Parses a record that adds ints and two ActivatorResolver values, read by SplitStore at offsets
 * past the given start; the base receives the start and start plus 8.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal class VectorLoader : ConfigSite
	{
		internal int sessionCollection;
		internal int variableCache;
		internal int variableLength;
		internal ActivatorResolver activeManager;
		internal ActivatorResolver lastManager;
		protected internal VectorLoader(int lastVariable, byte[] valuesPosition, int variableCache) :
			base(lastVariable, valuesPosition, variableCache, variableCache + 8)
		{
			variableLength = DeploymentContext.QuoteEmulator(valuesPosition, variableCache);
			this.variableCache = DeploymentContext.QuoteEmulator(valuesPosition, variableCache + sizeof(int));
			activeManager = DeploymentContext.SplitStore(valuesPosition, variableCache + sizeof(int));
			// lastManager is read sizeof(long), eight bytes, after activeManager, so the two
			// resolver values are taken 8 bytes apart.
			lastManager = DeploymentContext.SplitStore(valuesPosition, variableCache + sizeof(int) + sizeof(long));
			sessionCollection = DeploymentContext.QuoteEmulator(valuesPosition, variableCache + sizeof(int) + sizeof(long));
		}
	}
}
