using System;
using System.Linq;

namespace Mivoza.Pdf.NetStandard
{
	internal abstract class ToolbarSite : DatabaseType
	{
		internal int variableLength;
		// Addresses held by this table.
		internal int[] userDataID;
		/// <summary>
		/// No source stream here; the base holds null, and the count sizes both the base and the
		/// array.
		/// </summary>
		protected internal ToolbarSite(int lastVariable, int valuesPosition)
		: base(null, lastVariable)
		{
			userDataID = new int[lastVariable];
			variableLength = valuesPosition;
		}

		protected internal ToolbarSite(ViewStream lastVariable, int valuesPosition, int variableCache) :
			base(lastVariable, valuesPosition)
		{
			variableLength = variableCache;
			userDataID = new int[valuesPosition];
		}
		// Create a new table whose kind depends on the source's mode
		internal static ToolbarSite CopyStream(ViewStream lastVariable, int valuesPosition, int variableCache)
		{
			// Chooses by urlMap, not the field Solution tests; only 1 gives XmlFileToken.
			if (lastVariable.urlMap == 1)
				return new XmlFileToken(lastVariable, valuesPosition, variableCache);
			else
				return new DeviceInvoker(lastVariable, valuesPosition, variableCache);
		}
		// Return an address from an address array
		// lastVariable: Table Index
		internal int CopyAction(int lastVariable)
		{
			// No bounds check; an index outside 0 to count-1 throws IndexOutOfRangeException.
			return userDataID[lastVariable];
		}
	}
}
