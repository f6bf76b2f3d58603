/*
 * Parses a record carrying several ints and one ActivatorResolver, each taken from a fixed offset
 * past the start, with the base given the start and start plus 8.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal class ViewType : ConfigSite
	{
		internal ActivatorResolver categoryDisposed;
		internal int parentColor;
		internal int nodePosition;
		internal int sessionCollection;
		internal int activeOptions;
		internal int variableCache;
		internal int variableLength;
		protected internal ViewType(int lastVariable, byte[] valuesPosition, int variableCache) :
			base(lastVariable, valuesPosition, variableCache, variableCache + 8)
		{
			variableLength = DeploymentContext.QuoteEmulator(valuesPosition, variableCache);
			// this. targets the field; the unqualified variableCache is the constructor's offset
			// parameter and is never advanced here.
			this.variableCache = DeploymentContext.QuoteEmulator(valuesPosition, variableCache + sizeof(int));
			activeOptions = DeploymentContext.QuoteEmulator(valuesPosition, variableCache + sizeof(int));
			categoryDisposed = DeploymentContext.SplitStore(valuesPosition, variableCache + sizeof(int));
			// nodePosition is read 8 bytes past categoryDisposed, that is, at start plus 12.
			nodePosition = DeploymentContext.QuoteEmulator(valuesPosition, variableCache + sizeof(int) + sizeof(long));
			parentColor = DeploymentContext.QuoteEmulator(valuesPosition, variableCache + sizeof(int));
			sessionCollection = DeploymentContext.QuoteEmulator(valuesPosition, variableCache + sizeof(int));
		}
	}
}
