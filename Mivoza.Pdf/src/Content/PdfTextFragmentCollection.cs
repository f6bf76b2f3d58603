/*
 * Read-only list of text fragments wrapping a list given by internal code.
 */
namespace Mivoza.Pdf.Content
{
	public sealed class PdfTextFragmentCollection : System.Collections.ObjectModel.ReadOnlyCollection<PdfTextFragment>
	{
		internal PdfTextFragmentCollection(System.Collections.Generic.IList<PdfTextFragment> list) : base(list)
		{
		}
	}
}
