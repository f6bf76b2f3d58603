using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Writes the operands and operators of annotation appearance streams. PdfTokenWriter holds
	/// the same writers under other names; these members hand on to it.
	/// </summary>
	internal static class PdfAnnotationEncodingWorker
	{
		internal static void WriteString(Stream stream, string text)
		{
			PdfTokenWriter.ConnectPage(stream, text);
		}

		internal static void WriteNumbers(Stream stream, double[] values)
		{
			PdfTokenWriter.WriteNumbers(stream, values);
		}

		/// <summary>
		/// Writes count colour components from offset with the fill or (stroking) stroke colour
		/// operator that fits their number.
		/// </summary>
		internal static void WriteColor(Stream stream, double[] values, int offset, int count, bool stroking)
		{
			PdfTokenWriter.WriteColor(stream, values, offset, count, stroking);
		}
	}
}
