using System;
using System.Linq;

namespace Mivoza.Pdf.NetStandard
{
	internal abstract class Solution : DatabaseType
	{
		// Values held by this table.
		internal double[] userDataID;
		protected internal Solution(ViewStream lastVariable, int valuesPosition) :
			base(lastVariable, valuesPosition)
		{
			// Sized by the count also stored in the base, so valid indexes are 0 to count-1.
			userDataID = new double[valuesPosition];
		}
		// Create a new table whose kind depends on the source's mode
		internal static Solution CopyStream(ViewStream lastVariable, int valuesPosition)
		{
			// Only mode 1 gives ConfigType; any other value, including 0, gives RegistryScope.
			if (lastVariable.valuesPosition == 1)
				return new ConfigType(lastVariable, valuesPosition);
			else
				return new RegistryScope(lastVariable, valuesPosition);
		}
		// Return a value from a Variable Array
		// lastVariable: Table Index
		internal double CopyAction(int lastVariable)
		{
			return userDataID[lastVariable];
		}
	}
}
