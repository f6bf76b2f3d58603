using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfDsigTable : OtfTable
	{
		private uint activeOptions;

		private ushort logPosition;

		private ushort childOptions;

		private OtfSignatureRecord[] nextLog;

		internal uint Version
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

		internal ushort SignatureCount
		{
			get
			{
				return logPosition;
			}
			set
			{
				logPosition = value;
			}
		}

		internal ushort Flags
		{
			get
			{
				return childOptions;
			}
			set
			{
				childOptions = value;
			}
		}

		internal OtfSignatureRecord[] SignatureRecords
		{
			get
			{
				return nextLog;
			}
			set
			{
				nextLog = value;
			}
		}

		internal OtfDsigTable()
		{
			tag = 1146308935;
		}

		/// <summary>
		/// Reads an 8-byte header, then a ushort count of 12-byte OtfSignatureRecord records whose
		/// offsets are relative to this table's start.
		/// </summary>
		internal static OtfDsigTable Parse(Stream lastVariable, uint valuesPosition)
		{
			var osVariable = new OtfDsigTable();
			if (valuesPosition > 0u)
			{
				osVariable.IsValid = lastVariable.Position + valuesPosition <= lastVariable.Length;
			}
			// The start is captured before the header is read because record offsets are measured
			// from it.
			long position = lastVariable.Position;
			osVariable.activeOptions = SortToolbox(lastVariable, ref osVariable.isValid);
			osVariable.logPosition = DisposeBitmap(lastVariable, ref osVariable.isValid);
			osVariable.childOptions = DisposeBitmap(lastVariable, ref osVariable.isValid);
			osVariable.nextLog = new OtfSignatureRecord[osVariable.logPosition];
			for (int i = 0; i < osVariable.logPosition; i++)
			{
				// Each token seeks elsewhere to read its data, so the stream is moved back to the
				// next 12-byte header after each token is read.
				long recordStart = lastVariable.Position;
				osVariable.nextLog[i] = OtfSignatureRecord.Read(lastVariable, 0, position);
				lastVariable.Position = recordStart + 12;
			}
			return osVariable;
		}
	}
}
