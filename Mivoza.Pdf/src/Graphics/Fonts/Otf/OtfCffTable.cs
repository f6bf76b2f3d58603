/*
 * Copies a table's bytes from a stream, starting at its current position, and flags the table
 * invalid when fewer bytes remain than the stated length.
 */
using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OtfCffTable : OtfTable
	{
		internal OtfCffTable()
		{
			tag = 1128678944;
		}

		internal static OtfCffTable ListWindow(Stream lastVariable, uint valuesPosition)
		{
			long position = lastVariable.Position;
			var otfCffTable = new OtfCffTable();
			if (valuesPosition > 0u)
			{
				otfCffTable.IsValid = position + valuesPosition <= lastVariable.Length;
			}
			uint dataLength = valuesPosition;
			long available = lastVariable.Length - position;
			if (dataLength > available)
			{
				otfCffTable.isValid = false;
				// Clamps the count to the bytes left: position 100, stream length 150 and a
				// requested 80 give 50.
				dataLength = available > 0 ? (uint)available : 0u;
			}
			otfCffTable.tableData = new byte[dataLength];
			lastVariable.Read(otfCffTable.tableData, 0, (int)dataLength);
			return otfCffTable;
		}
	}
}
