using System.Collections.ObjectModel;

namespace Mivoza.Pdf.FlowDocument
{
	/// <summary>
	/// Represents a collection of the cells of a flow table row.
	/// </summary>
	public class PdfFlowTableCellCollection : Collection<PdfFlowTableCell>
	{
		PdfFlowTableRow m_row;

		internal PdfFlowTableCellCollection(PdfFlowTableRow row)
		{
			m_row = row;
		}

		/// <summary>
		/// Cells point back to their row, so unset settings resolve through its table. Null slots
		/// are kept so column positions stay the same.
		/// </summary>
		protected override void InsertItem(int index, PdfFlowTableCell newItem)
		{
			if (newItem != null)
				newItem.Row = m_row;
			base.InsertItem(index, newItem);
		}

		protected override void SetItem(int index, PdfFlowTableCell newItem)
		{
			if (newItem != null)
				newItem.Row = m_row;
			base.SetItem(index, newItem);
		}
	}
}
