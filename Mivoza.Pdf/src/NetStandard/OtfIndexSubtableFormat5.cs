using System.IO;
using System.Linq;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfIndexSubtableFormat5 : OtfIndexSubtable
	{
		private uint dataDisposed;

		private OtfBigGlyphMetrics dataHandle;

		private ushort[] activeManager;

		internal OtfIndexSubtableFormat5()
		{
		}

		internal static OtfIndexSubtableFormat5 Read(Stream lastVariable)
		{
			var imageEventArgs = new OtfIndexSubtableFormat5();
			imageEventArgs.dataDisposed = SortToolbox(lastVariable, ref imageEventArgs.isValid);
			imageEventArgs.dataHandle = OtfBigGlyphMetrics.Parse(lastVariable, 0u);
			// A uint count of ushort entries follows the factor and metrics record, clamped to the
			// remaining bytes.
			uint num = SortToolbox(lastVariable, ref imageEventArgs.isValid);
			long available = lastVariable.Length - lastVariable.Position;
			if ((long)num * 2 > available)
			{
				imageEventArgs.isValid = false;
				num = available > 0 ? (uint)(available / 2) : 0u;
			}
			imageEventArgs.activeManager = new ushort[num];
			DisableAssistant(lastVariable, imageEventArgs.activeManager, ref imageEventArgs.isValid);
			return imageEventArgs;
		}

		internal override uint GetImageOffset(ushort lastVariable, ushort valuesPosition)
		{
			// Position in the array times the factor; entry index 2 with factor 30 gives 60, and a
			// missing value gives zero.
			int num = activeManager.ToList().IndexOf(lastVariable);
			return (uint)((num != -1) ? (num * dataDisposed) : 0);
		}
	}
}
