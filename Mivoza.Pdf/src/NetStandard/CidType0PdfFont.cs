using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A loaded Type 0 font whose descendant is a CIDFontType0 font. Type0PdfFont is that font;
	/// this is it under the name PdfFont loads it by.
	/// </summary>
	internal class CidType0PdfFont : Type0PdfFont
	{
		internal CidType0PdfFont(PdfCosDictionary fontDictionary)
			: base(fontDictionary)
		{
		}
	}
}
