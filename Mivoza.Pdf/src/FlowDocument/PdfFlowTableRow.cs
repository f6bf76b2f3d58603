using Mivoza.Pdf.FlowDocument;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
	/// <summary>
	/// Represents a table flow row.
	/// </summary>
	public class PdfFlowTableRow
	{
		PdfFlowTableContent m_table;
		PdfFlowTableCellCollection m_cells;
		PdfBrush m_background;
		double m_minHeight = 0;
		bool m_enableRowSplit = true;
		protected PdfStructureElement structureElement;

		/// <summary>
		/// Initializes a new instance of PdfFlowTableRow class.
		/// </summary>
		public PdfFlowTableRow()
		{
			m_cells = new PdfFlowTableCellCollection(this);
			m_enableRowSplit = true;
		}

		/// <summary>
		/// Initializes a new instance of PdfFlowTableRow class.
		/// </summary>
		/// <param name="cellContents">A cells content to add to row.</param>
		public PdfFlowTableRow(params object[] cellContents) : this()
		{
			if (cellContents != null)
			{
				for (int i = 0; i < cellContents.Length; i++)
				{
					if (cellContents[i] != null)
					{
						m_cells.Add(new PdfFlowTableStringCell(cellContents[i].ToString()));
					}
					else
					{
						m_cells.Add(new PdfFlowTableStringCell(string.Empty));
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets logical structure element assciated with this row.
		/// </summary>
		public PdfStructureElement StructureElement
		{
			get
			{
				return structureElement;
			}
			set
			{
				structureElement = value;
			}
		}

		/// <summary>
		/// True if any non-null cell reports FormatDrive; image and form cells always report false.
		/// </summary>
		internal bool CopyStream
		{
			get
			{
				bool flag = false;
				int i = 0;
				while (i < m_cells.Count)
				{
					if (m_cells[i] != null)
					{
						flag = flag || m_cells[i].FormatDrive;
					}
					i++;
				}
				return flag;
			}
		}

		/// <summary>
		/// Gets or sets table that contents this row.
		/// </summary>
		public PdfFlowTableContent Table
		{
			get
			{
				return m_table;
			}
			internal set
			{
				m_table = value;
			}
		}

		/// <summary>
		/// Gets collocation of table flow cells of this row.
		/// </summary>
		public PdfFlowTableCellCollection Cells
		{
			get
			{
				return m_cells;
			}
		}

		/// <summary>
		/// Gets or sets background of table row.
		/// </summary>
		public PdfBrush Background
		{
			get
			{
				return m_background;
			}
			set
			{
				m_background = value;
			}
		}

		/// <summary>
		/// Gets or sets the minimal height of row (a real height can be larger depending on cell contents).
		/// </summary>
		public double MinHeight
		{
			// An explicit height wins; zero falls back to the table's minimum row height once the
			// row belongs to a table.
			get
			{
				if (m_minHeight > 0)
				{
					return m_minHeight;
				}
				if (m_table != null)
				{
					return m_table.MinRowHeight;
				}
				return m_minHeight;
				
			}
			set
			{
				if (value < 0)
					throw new System.ArgumentOutOfRangeException("MinHeight");
				m_minHeight = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a row is allowed to split.
		/// </summary>
		public bool EnableRowSplit
		{
			get
			{
				return m_enableRowSplit;
			}
			set
			{
				m_enableRowSplit = value;
			}
		}

		/// <summary>
		/// Copies the row with a copy of each cell; null slots are kept so column positions stay
		/// the same. The table is not copied, and the explicit minimum height is copied rather than
		/// the inherited one.
		/// </summary>
		internal virtual PdfFlowTableRow UpdateAspect()
		{
			PdfFlowTableRow row = new PdfFlowTableRow();
			row.EnableRowSplit = m_enableRowSplit;
			row.MinHeight = m_minHeight;
			row.Background = m_background;

			for (int i = 0; i < m_cells.Count; i++)
			{
				if (m_cells[i] != null)
				{
					row.Cells.Add(m_cells[i].PrintLine());
				}
				else
				{
					row.Cells.Add(null);
				}
			}

			return row;
		}

		/// <summary>
		/// Creates the TR element on first use and reuses it after that, then appends it to the
		/// given parent.
		/// </summary>
		internal void CopyAction(PdfStructureElement parent)
		{
			if (structureElement == null)
			{
				structureElement = new PdfStructureElement("TR");
			}

			parent.AppendChild(structureElement);
		}
	}
}
