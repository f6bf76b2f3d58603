using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfIndexSubtableFormat4 : OtfIndexSubtable
	{
		private Dictionary<ushort, ushort> managerID;

		internal OtfIndexSubtableFormat4()
		{
		}

		internal static OtfIndexSubtableFormat4 Parse(Stream lastVariable)
		{
			var nodeSettings = new OtfIndexSubtableFormat4();
			// Stored count plus one pairs of ushorts follow; the addition happens in long so a
			// maximum count cannot wrap.
			long pairCount = (long)SortToolbox(lastVariable, ref nodeSettings.isValid) + 1;
			long available = lastVariable.Length - lastVariable.Position;
			if (pairCount * 4 > available)
			{
				nodeSettings.isValid = false;
				pairCount = available > 0 ? available / 4 : 0;
			}
			ushort[] array = new ushort[pairCount * 2];
			DisableAssistant(lastVariable, array, ref nodeSettings.isValid);
			nodeSettings.managerID = new Dictionary<ushort, ushort>();
			// Later duplicate keys overwrite earlier ones instead of throwing.
			for (int i = 0; i < array.Length; i += 2)
			{
				nodeSettings.managerID[array[i]] = array[i + 1];
			}
			return nodeSettings;
		}

		internal override uint GetImageOffset(ushort lastVariable, ushort valuesPosition)
		{
			// The second argument is ignored; lookup is by key alone.
			if (!managerID.ContainsKey(lastVariable))
			{
				return 0u;
			}
			return managerID[lastVariable];
		}
	}
}
