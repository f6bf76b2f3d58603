using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Fixed-size record of ten single-byte fields, eight of them signed; see ListWindow for the
	/// read order.
	/// </summary>
	internal class OtfSbitLineMetrics : OtfTable
	{
		private sbyte lineMap;

		private sbyte rootCategory;

		private byte activeName;

		private sbyte previousColor;

		private sbyte previousWindow;

		private sbyte nameLength;

		private sbyte dataInstance;

		private sbyte colorDisposed;

		private sbyte currentOptions;

		private sbyte generatorInstance;

		internal OtfSbitLineMetrics()
		{
			tag = 1128418371;
		}

		/// <summary>
		/// Reads exactly twelve bytes in order; the last two are consumed only to keep the stream
		/// position aligned and are not stored.
		/// </summary>
		internal static OtfSbitLineMetrics ListWindow(Stream lastVariable, uint valuesPosition)
		{
			// Captured before any byte is read, so the bounds check measures the declared length
			// from the start of the record.
			long position = lastVariable.Position;
			var referenceEditor = new OtfSbitLineMetrics();
			// A zero length skips the bounds check. Otherwise validity is set from whether the
			// declared length fits between the record start and the end of the stream.
			if (valuesPosition > 0u)
			{
				referenceEditor.IsValid = position + valuesPosition <= lastVariable.Length;
			}
			// Most fields are signed, so bytes are reinterpreted as sbyte, turning 0xFF into -1.
			referenceEditor.lineMap = (sbyte)EnableBuilder(lastVariable, ref referenceEditor.isValid);
			referenceEditor.rootCategory = (sbyte)EnableBuilder(lastVariable, ref referenceEditor.isValid);
			// The only stored field kept unsigned, so a byte of 0xFF stays 255 here instead of
			// becoming -1.
			referenceEditor.activeName = EnableBuilder(lastVariable, ref referenceEditor.isValid);
			referenceEditor.previousColor = (sbyte)EnableBuilder(lastVariable, ref referenceEditor.isValid);
			referenceEditor.previousWindow = (sbyte)EnableBuilder(lastVariable, ref referenceEditor.isValid);
			referenceEditor.nameLength = (sbyte)EnableBuilder(lastVariable, ref referenceEditor.isValid);
			referenceEditor.dataInstance = (sbyte)EnableBuilder(lastVariable, ref referenceEditor.isValid);
			referenceEditor.colorDisposed = (sbyte)EnableBuilder(lastVariable, ref referenceEditor.isValid);
			referenceEditor.currentOptions = (sbyte)EnableBuilder(lastVariable, ref referenceEditor.isValid);
			referenceEditor.generatorInstance = (sbyte)EnableBuilder(lastVariable, ref referenceEditor.isValid);
			byte unitsPerEm = EnableBuilder(lastVariable, ref referenceEditor.isValid);
			byte usWeight = EnableBuilder(lastVariable, ref referenceEditor.isValid);
			return referenceEditor;
		}
	}
}
