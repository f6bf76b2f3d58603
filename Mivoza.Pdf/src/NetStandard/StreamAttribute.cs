/*
 * Parses a record whose header holds ints read at the start and four bytes later; the base
 * receives the start and start plus 8.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal class StreamAttribute : ConfigSite
	{
		internal int userDataID;
		internal int variableCache;
		internal int variableLength;
		protected internal StreamAttribute(int lastVariable, byte[] valuesPosition, int variableCache) :
			base(lastVariable, valuesPosition, variableCache, variableCache + 8)
		{
			variableLength = DeploymentContext.QuoteEmulator(valuesPosition, variableCache);
			// this. is needed because the parameter shadows the field.
			this.variableCache = DeploymentContext.QuoteEmulator(valuesPosition, variableCache + sizeof(int));
			userDataID = DeploymentContext.QuoteEmulator(valuesPosition, variableCache + sizeof(int));
		}
	}
}
