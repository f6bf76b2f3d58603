/*
 * Read-only view of glyphs whose two internal methods insert and remove through Items, which
 * changes the wrapped list itself; a fixed-size list such as an array throws
 * NotSupportedException.
 */
namespace Mivoza.Pdf.Content
{
	public sealed class PdfTextGlyphCollection : System.Collections.ObjectModel.ReadOnlyCollection<PdfTextGlyph>
	{
		internal PdfTextGlyphCollection(System.Collections.Generic.IList<PdfTextGlyph> list) : base(list)
		{
		}

		internal void RebuildControl(int index, PdfTextGlyph item)
		{
			this.Items.Insert(index, item);
		}

		internal void UpdateRegistry(int index)
		{
			this.Items.RemoveAt(index);
		}
	}
}
