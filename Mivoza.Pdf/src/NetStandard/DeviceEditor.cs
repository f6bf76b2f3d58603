using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class DeviceEditor : DomainContext
	{
		private uint dataDisposed;

		private OtfBigGlyphMetrics dataHandle;

		internal DeviceEditor()
		{
		}

		/// <summary>
		/// One uint factor followed by an 8-byte OtfBigGlyphMetrics record.
		/// </summary>
		internal static DeviceEditor ListWindow(Stream lastVariable)
		{
			var result = new DeviceEditor();
			result.dataDisposed = SortToolbox(lastVariable, ref result.isValid);
			result.dataHandle = OtfBigGlyphMetrics.Parse(lastVariable, 0u);
			return result;
		}

		internal override uint UnregisterTemplate(ushort lastVariable, ushort valuesPosition)
		{
			// Value grows linearly with the difference: difference 3 and factor 20 give 60.
			return (uint)((lastVariable - valuesPosition) * dataDisposed);
		}
	}
}
