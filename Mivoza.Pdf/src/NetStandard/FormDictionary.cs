/*
 * Parses a record whose base fields are followed by two ints and a zero-terminated byte string,
 * which is copied into dataHandle.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
	internal class FormDictionary : ConfigSite
	{
		internal byte[] dataHandle;
		internal int variableCache;
		internal int variableLength;
		protected internal FormDictionary(int lastVariable, byte[] valuesPosition, int variableCache, int variableLength) :
			base(lastVariable, valuesPosition, variableCache, variableLength)
		{
			  this.variableLength = DeploymentContext.QuoteEmulator(valuesPosition, variableCache);
			  variableCache += sizeof(int);
			  this.variableCache = DeploymentContext.QuoteEmulator(valuesPosition, variableCache);
			  variableCache += sizeof(int);
			  int a = 0;
			  // Counts the bytes up to the first zero; for bytes 65, 66, 0 the count is 2, so the
			  // terminator is not copied.
			  while (valuesPosition[variableCache + a] != 0) 
				  a++;
			  dataHandle = new byte[a];
			  System.Array.Copy(valuesPosition, variableCache, dataHandle, 0, a);
		}
	}
}
