/*
 * Read-only list of text lines wrapping a list given by internal code.
 */
namespace Mivoza.Pdf.Content
{
	public sealed class PdfTextLineCollection : System.Collections.ObjectModel.ReadOnlyCollection<PdfTextLine>
	{
		internal PdfTextLineCollection(System.Collections.Generic.IList<PdfTextLine> list) : base(list)
		{
		}
	}
}
