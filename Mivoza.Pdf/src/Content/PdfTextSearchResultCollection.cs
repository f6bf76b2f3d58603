/*
 * Read-only list of text search results wrapping a list given by internal code.
 */
namespace Mivoza.Pdf.Content
{
	public sealed class PdfTextSearchResultCollection : System.Collections.ObjectModel.ReadOnlyCollection<PdfTextSearchResult>
	{
		internal PdfTextSearchResultCollection(System.Collections.Generic.IList<PdfTextSearchResult> list) : base(list)
		{
		}
	}
}
