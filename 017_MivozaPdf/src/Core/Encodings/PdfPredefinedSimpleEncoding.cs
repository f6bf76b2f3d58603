namespace Mivoza.Pdf.Core.Encodings
{
	/// <summary>
	/// A predefined encoding of mixed one- and two-byte codes, as in the East Asian code pages:
	/// a byte below 0x80 is a code by itself and a higher byte starts a two-byte code. The
	/// table is kept as for a predefined CMap.
	/// </summary>
	internal class PdfPredefinedSimpleEncoding : PdfPredefinedCMapEncoding
	{
		internal PdfPredefinedSimpleEncoding()
		{
		}
	}
}
