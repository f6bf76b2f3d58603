/*
 * Read-only list of words wrapping a list given by internal code.
 */
namespace Mivoza.Pdf.Content
{
	public sealed class PdfTextWordCollection : System.Collections.ObjectModel.ReadOnlyCollection<PdfTextWord>
	{
		internal PdfTextWordCollection(System.Collections.Generic.IList<PdfTextWord> list) : base(list)
		{
		}
	}
}
