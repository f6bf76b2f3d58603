/*
 * Parses a record whose base fields are followed by three ints, the third giving the length of the
 * data bytes copied into dataHandle.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
	internal class SelectionEventArgs : ConfigSite
	{
		internal byte[] dataHandle;
		internal int variableCache;
		internal int managerID;
		internal int variableLength;

		protected internal SelectionEventArgs(int lastVariable, byte[] valuesPosition, int variableCache, int variableLength) :
			base(lastVariable, valuesPosition, variableCache, variableLength)
		{
			this.variableLength = DeploymentContext.QuoteEmulator(valuesPosition, variableCache);
			variableCache += sizeof(int);
			this.variableCache = DeploymentContext.QuoteEmulator(valuesPosition, variableCache);
			variableCache += sizeof(int);
			managerID = DeploymentContext.QuoteEmulator(valuesPosition, variableCache);
			variableCache += sizeof(int);
			int dataLength = managerID;
			// Rejects negative lengths and lengths that run past the buffer's end: with a 40-byte
			// buffer and the cursor at 12, a length of 30 throws because only 28 bytes remain,
			// while zero yields an empty array.
			if (dataLength < 0 || dataLength > valuesPosition.Length - variableCache)
				throw new ArgumentException("Record data length is outside the buffer.");
			dataHandle = new byte[dataLength];
			System.Array.Copy(valuesPosition, variableCache, dataHandle, 0, dataLength);
		}
	}
}
