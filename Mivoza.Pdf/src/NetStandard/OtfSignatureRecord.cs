using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfSignatureRecord : OtfTable
	{
		private uint filterInitialized;

		private uint syncObjectCache;

		private uint urlList;

		private OtfSignatureBlock parentSession;

		internal OtfSignatureRecord()
		{
		}

		internal uint ReduceDialog
		{
			get
			{
				return filterInitialized;
			}
			set
			{
				filterInitialized = value;
			}
		}

		internal uint RegisterDockingPane
		{
			get
			{
				return syncObjectCache;
			}
			set
			{
				syncObjectCache = value;
			}
		}

		internal uint ToggleBookmark
		{
			get
			{
				return urlList;
			}
			set
			{
				urlList = value;
			}
		}

		internal OtfSignatureBlock CloseRegistry
		{
			get
			{
				return parentSession;
			}
			set
			{
				parentSession = value;
			}
		}

		/// <summary>
		/// Reads three uints, then seeks to variableCache plus the third and reads the data block
		/// there.
		/// </summary>
		internal static OtfSignatureRecord Read(Stream lastVariable, int valuesPosition, long variableCache)
		{
			var emulatorToken = new OtfSignatureRecord();
			if (valuesPosition > 0)
			{
				emulatorToken.IsValid = lastVariable.Position + valuesPosition <= lastVariable.Length;
			}
			emulatorToken.filterInitialized = SortToolbox(lastVariable, ref emulatorToken.isValid);
			emulatorToken.syncObjectCache = SortToolbox(lastVariable, ref emulatorToken.isValid);
			emulatorToken.urlList = SortToolbox(lastVariable, ref emulatorToken.isValid);
			// The seek is absolute, so variableCache must be the table's stream position and not a
			// relative value.
			lastVariable.Seek(variableCache + emulatorToken.urlList, SeekOrigin.Begin);
			emulatorToken.parentSession = OtfSignatureBlock.Parse(lastVariable, 0);
			return emulatorToken;
		}
	}
}
