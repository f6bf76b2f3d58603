/*
 * Reads a table from a stream: it copies the stated byte count from the current position and
 * clamps that count to what the stream still holds. It also keeps two values that callers set and
 * read through plain properties.
 */
using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OtfGlyfTable : OtfTable
	{
		private uint activeOptions;

		private ushort lastNames;

		internal uint UncheckStore
		{
			get
			{
				return activeOptions;
			}
			set
			{
				activeOptions = value;
			}
		}

		internal ushort ViewXmlFile
		{
			get
			{
				return lastNames;
			}
			set
			{
				lastNames = value;
			}
		}

		internal OtfGlyfTable()
		{
			tag = 1735162214;
		}

		internal static OtfGlyfTable ListWindow(Stream lastVariable, uint valuesPosition)
		{
			long position = lastVariable.Position;
			var otfGlyfTable = new OtfGlyfTable();
			if (valuesPosition > 0u)
			{
				// A zero length leaves this flag unchanged and gives an empty buffer.
				otfGlyfTable.IsValid = position + valuesPosition <= lastVariable.Length;
			}
			uint dataLength = valuesPosition;
			long available = lastVariable.Length - position;
			if (dataLength > available)
			{
				otfGlyfTable.isValid = false;
				dataLength = available > 0 ? (uint)available : 0u;
			}
			otfGlyfTable.tableData = new byte[dataLength];
			int num = lastVariable.Read(otfGlyfTable.tableData, 0, (int)dataLength);
			return otfGlyfTable;
		}
	}
}
