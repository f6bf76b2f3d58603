using System.Collections.Generic;
using Mivoza;
using Mivoza.Pdf;
using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Adds codes that map to more than one character, which single-character storage cannot hold.
	/// </summary>
	internal class MultiCharWinAnsiEncoding : WinAnsiEncoding
	{
		// Fields
		private Dictionary<int, char[]> activeTimer;

		// Methods
		internal MultiCharWinAnsiEncoding()
		{
			this.activeTimer = new Dictionary<int, char[]>();
		}

		internal override void AllocateAspect(int lastVariable, string valuesPosition)
		{
			// One-character text uses the base table. Longer text is kept here, and JoinSymbol
			// checks it first.
			if (valuesPosition.Length == 1)
			{
				base.AllocateAspect(lastVariable, valuesPosition);
			}
			else
			{
				this.activeTimer[lastVariable] = valuesPosition.ToCharArray();
			}
		}

		internal override char[] JoinSymbol(int vIndex)
		{
			if (this.activeTimer.ContainsKey(vIndex))
			{
				return this.activeTimer[vIndex];
			}
			return base.JoinSymbol(vIndex);
		}
	}
}
