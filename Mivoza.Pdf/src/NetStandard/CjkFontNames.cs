namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The CJK fonts PdfFont loads as PdfNetStandardFont; PdfCjkFontData holds the list.
	/// </summary>
	internal static class CjkFontNames
	{
		internal static readonly string[] fontNames = PdfCjkFontData.FontNames;
	}
}
