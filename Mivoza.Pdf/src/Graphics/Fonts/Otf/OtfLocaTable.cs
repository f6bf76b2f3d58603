/*
 * Builds an array of variableLength + 1 unsigned offsets from a stream, in one of two encodings
 * chosen by variableCache. For 0, the offsets are read as halved 16-bit values and doubled; for 1
 * or 256, they are read directly as 32-bit values. Any other selector value leaves every offset at
 * 0 and reads nothing.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OtfLocaTable : OtfTable
	{
		internal OtfLocaTable()
		{
			this.tag = 1819239265U;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public uint[] Offsets
		{
			get
			{
				return this.keywordsHeader;
			}
			set
			{
				this.keywordsHeader = value;
			}
		}

		internal static OtfLocaTable ListWindow(Stream lastVariable, uint valuesPosition, int variableCache, int variableLength)
		{
			long position = lastVariable.Position;
			OtfLocaTable otfLocaTable = new OtfLocaTable();
			if (valuesPosition > 0U)
			{
				otfLocaTable.IsValid = (position + (long)((ulong)valuesPosition) <= lastVariable.Length);
			}
			// One more entry than variableLength, so entry i and entry i + 1 can both be looked up
			// for each of the variableLength items.
			otfLocaTable.keywordsHeader = new uint[variableLength + 1];
			switch (variableCache)
			{
			case 0:
			{
				// The read array is capped at valuesPosition / 2 16-bit entries, and the table is
				// marked invalid unless that cap still covers every offset. With variableLength 10
				// there are 11 offsets, and valuesPosition 20 allows only 10, so isValid turns
				// false and the last offset stays 0.
				ushort[] array = new ushort[Math.Min((long)otfLocaTable.keywordsHeader.Length, (long)(valuesPosition / 2U))];
				otfLocaTable.isValid = (otfLocaTable.isValid && otfLocaTable.keywordsHeader.Length == array.Length);
				OtfTable.DisableAssistant(lastVariable, array, ref otfLocaTable.isValid);
				for (int i = 0; i < array.Length; i++)
				{
					// The ushort is widened to int before doubling, so large values do not wrap:
					// 32768 becomes 65536.
					otfLocaTable.keywordsHeader[i] = (uint)(array[i] * 2);
				}
				break;
			}
			case 1:
			case 256:
			{
				// If the table was valid before this read, a failure reported by NavigateNetwork
				// is undone and the table stays valid; a table that was already invalid stays
				// invalid.
				bool flag = otfLocaTable.isValid;
				OtfTable.NavigateNetwork(lastVariable, otfLocaTable.keywordsHeader, ref otfLocaTable.isValid);
				if (flag && !otfLocaTable.isValid)
				{
					otfLocaTable.isValid = true;
				}
				break;
			}
			}
			return otfLocaTable;
		}

		private uint[] keywordsHeader;
	}
}
