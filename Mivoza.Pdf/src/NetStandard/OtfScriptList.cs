using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// OpenType script list of a GSUB table: the tag of each script the font supports and the
	/// offset of its script table, from the list's start.
	/// </summary>
	internal class OtfScriptList : OtfTable
	{
		private uint[] scriptTags;
		private ushort[] scriptOffsets;

		internal OtfScriptList()
		{
		}

		/// <summary>
		/// Reads the script list at the stream's current position. A positive valuesPosition is
		/// the list's length from there, and the list must then lie inside the stream.
		/// </summary>
		internal static OtfScriptList Read(Stream lastVariable, uint valuesPosition)
		{
			long start = lastVariable.Position;
			OtfScriptList scriptList = new OtfScriptList();
			if (valuesPosition > 0)
			{
				scriptList.IsValid = start + valuesPosition <= lastVariable.Length;
			}
			ushort scriptCount = OtfTable.ReadUShort(lastVariable, ref scriptList.isValid);
			scriptList.scriptTags = new uint[scriptCount];
			scriptList.scriptOffsets = new ushort[scriptCount];
			for (int i = 0; i < scriptCount && scriptList.isValid; i++)
			{
				scriptList.scriptTags[i] = OtfTable.ReadTag(lastVariable, ref scriptList.isValid);
				scriptList.scriptOffsets[i] = OtfTable.ReadUShort(lastVariable, ref scriptList.isValid);
			}
			return scriptList;
		}
	}
}
