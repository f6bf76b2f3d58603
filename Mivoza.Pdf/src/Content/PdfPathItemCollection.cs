/*
 * Read-only list of path items wrapping a list given by internal code.
 */
namespace Mivoza.Pdf.Content
{
	public class PdfPathItemCollection : System.Collections.ObjectModel.ReadOnlyCollection<PdfPathItem>
	{
		internal PdfPathItemCollection(System.Collections.Generic.IList<PdfPathItem> list) : base(list)
		{
		}
	}
}
