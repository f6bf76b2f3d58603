using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Writes the operands and operators of annotation appearance streams. PdfTokenWriter holds
	/// the same writers under other names; these members hand on to it.
	/// </summary>
	internal static class PdfAppearancesContainerContext
	{
		internal static void WriteToStream(Stream stream, string text)
		{
			PdfTokenWriter.ConnectPage(stream, text);
		}

		internal static void WriteGraphicsState(Stream stream, double[] values)
		{
			PdfTokenWriter.WriteNumbers(stream, values);
		}
	}
}
