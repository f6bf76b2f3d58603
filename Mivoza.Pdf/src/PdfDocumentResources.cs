using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf
{
	/// <summary>
	/// Private keys a font resource carries while its document is built.
	/// </summary>
	internal static class PdfDocumentResources
	{
		/// <summary>
		/// Key of the PdfCosTaggedNull that holds the font's OtfFont (set by OtfFont.GetFontResources).
		/// </summary>
		internal static readonly PdfCosName OtfFontPropertyCosName = FlateWriter.xfsTrueTypeParser;

		/// <summary>
		/// Key of the flags a font was last embedded with.
		/// </summary>
		internal static readonly PdfCosName FlagsPropertyCosName = new PdfCosName("/XFSPDF:Flags");
	}
}
