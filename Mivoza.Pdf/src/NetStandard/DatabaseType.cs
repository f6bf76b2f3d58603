/*
 * Abstract base that keeps the ViewStream and integer passed to it, plus the platform's newline as
 * a shared static string.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
	internal abstract class DatabaseType
	{
		internal ViewStream valuesPosition;
		internal int variableCache;
		protected internal DatabaseType(ViewStream lastVariable, int valuesPosition)
		{
			this.valuesPosition = lastVariable;
			variableCache = valuesPosition;
		}

		protected internal static readonly string lastVariable = Environment.NewLine;
	}
}
