using Mivoza.Pdf.Transforms;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Content parser of a page transform: each operator of the parsed content goes to the
	/// transform (see PageTransformParserBase). The text converter is set up from the fonts the content
	/// selects, so callers pass none.
	/// </summary>
	internal class PageTransformParser : PageTransformParserBase
	{
		internal PageTransformParser(FontTextConverter textConverter, PdfPageTransform transform)
			: base(transform)
		{
		}
	}
}
