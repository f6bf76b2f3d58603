using System;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.FlowDocument
{
	/// <summary>
	/// Represents a flow table: rows of cells in columns. A row is as high as its highest cell and
	/// at least its minimal height. Rows that run past the bottom of a page go on the next page; a
	/// row that allows it is divided between the pages.
	/// </summary>
	public class PdfFlowTableContent : PdfFlowContent
	{
		PdfFlowTableRowCollection m_rows;
		PdfFlowTableCell m_defaultCell;
		double m_minRowHeight = 0;
		double[] m_columnWidths;

		/// <summary>
		/// Initializes a new instance of PdfFlowTableContent class.
		/// </summary>
		public PdfFlowTableContent()
		{
			m_rows = new PdfFlowTableRowCollection(this);
			m_defaultCell = new PdfFlowTableStringCell();
		}

		/// <summary>
		/// Gets the rows of the table.
		/// </summary>
		public PdfFlowTableRowCollection Rows
		{
			get
			{
				return m_rows;
			}
		}

		/// <summary>
		/// Gets or sets the cell new cells are made from and whose borders, alignment and
		/// background apply to cells that do not set their own.
		/// </summary>
		public PdfFlowTableCell DefaultCell
		{
			get
			{
				return m_defaultCell;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("DefaultCell");
				m_defaultCell = value;
			}
		}

		/// <summary>
		/// Gets or sets the minimal height of the rows that set none of their own.
		/// </summary>
		public double MinRowHeight
		{
			get
			{
				return m_minRowHeight;
			}
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("MinRowHeight");
				m_minRowHeight = value;
			}
		}

		/// <summary>
		/// Gets or sets the widths of the columns in points; when null the columns share the
		/// width of the table equally.
		/// </summary>
		public double[] ColumnWidths
		{
			get
			{
				return m_columnWidths;
			}
			set
			{
				m_columnWidths = value;
			}
		}

		/// <summary>
		/// Makes a copy of the default cell holding the content.
		/// </summary>
		internal PdfFlowTableCell CreateCell(object content)
		{
			PdfFlowTableCell cell = m_defaultCell.PrintLine();
			if (cell is PdfFlowTableImageCell)
				((PdfFlowTableImageCell)cell).Content = (PdfImage)content;
			else if (cell is PdfFlowTableFormXObjectCell)
				((PdfFlowTableFormXObjectCell)cell).Content = (PdfFormXObject)content;
			else if (cell is PdfFlowTableStringCell)
				((PdfFlowTableStringCell)cell).Content = content.ToString();
			return cell;
		}

		/// <summary>
		/// The column widths for a table of the given width.
		/// </summary>
		double[] GetColumnWidths(double width)
		{
			if (m_columnWidths != null)
				return m_columnWidths;
			int count = 1;
			for (int i = 0; i < m_rows.Count; i++)
			{
				int columns = 0;
				for (int j = 0; j < m_rows[i].Cells.Count; j++)
					columns += m_rows[i].Cells[j] != null ? Math.Max(m_rows[i].Cells[j].ColSpan, 1) : 1;
				count = Math.Max(count, columns);
			}
			double[] widths = new double[count];
			for (int i = 0; i < count; i++)
				widths[i] = width / count;
			return widths;
		}

		/// <summary>
		/// The width of each cell of the row: the widths of the columns it spans.
		/// </summary>
		static double[] GetCellWidths(PdfFlowTableRow row, double[] columnWidths)
		{
			double[] widths = new double[row.Cells.Count];
			int column = 0;
			for (int i = 0; i < widths.Length; i++)
			{
				int span = row.Cells[i] != null ? Math.Max(row.Cells[i].ColSpan, 1) : 1;
				for (int j = 0; j < span && column < columnWidths.Length; j++, column++)
					widths[i] += columnWidths[column];
			}
			return widths;
		}

		static double GetRowHeight(PdfFlowTableRow row, double[] columnWidths)
		{
			double[] widths = GetCellWidths(row, columnWidths);
			double height = row.MinHeight;
			for (int i = 0; i < widths.Length; i++)
			{
				if (row.Cells[i] != null)
					height = Math.Max(height, row.Cells[i].FreeConfig(widths[i]));
			}
			return height;
		}

		double GetRowsHeight(double width)
		{
			double[] widths = GetColumnWidths(GetInnerWidth(width));
			double height = 0;
			for (int i = 0; i < m_rows.Count; i++)
				height += GetRowHeight(m_rows[i], widths);
			return height;
		}

		/// <summary>
		/// Gets the content height for given content width.
		/// </summary>
		/// <param name="width">Width of draw area.</param> 
		/// <returns>The content height for given content width.</returns>
		public override double GetContentHeight(double width)
		{
			if (widthForContentHeight != width)
			{
				widthForContentHeight = width;
				contentHeight = GetRowsHeight(width) + GetMarginsHeight();
			}
			return contentHeight;
		}

		/// <summary>
		/// Returns the rows that fit in the height and the rest as two tables; {this, null} when
		/// all fit and {null, this} when not even a part of the first row does. The row at the
		/// break is divided when it allows it and a part of its content fits.
		/// </summary>
		internal override PdfFlowContent[] ListResource(double width, double height)
		{
			double[] widths = GetColumnWidths(GetInnerWidth(width));
			double space = height - GetMarginsHeight();
			int count = 0;
			while (count < m_rows.Count && GetRowHeight(m_rows[count], widths) <= space)
			{
				space -= GetRowHeight(m_rows[count], widths);
				count++;
			}
			if (count == m_rows.Count)
				return new PdfFlowContent[] { this, null };

			PdfFlowTableRow[] split = null;
			PdfFlowTableRow row = m_rows[count];
			if (row.EnableRowSplit && row.CopyStream)
				split = SplitRow(row, GetCellWidths(row, widths), space);
			if (count == 0 && split == null)
				return new PdfFlowContent[] { null, this };

			PdfFlowTableContent first = CopyEmpty();
			PdfFlowTableContent rest = CopyEmpty();
			for (int i = 0; i < m_rows.Count; i++)
			{
				if (i < count)
					first.Rows.Add(m_rows[i].UpdateAspect());
				else if (i > count || split == null)
					rest.Rows.Add(m_rows[i].UpdateAspect());
			}
			if (split != null)
			{
				first.Rows.Add(split[0]);
				rest.Rows.Insert(0, split[1]);
			}
			return new PdfFlowContent[] { first, rest };
		}

		/// <summary>
		/// Divides each cell of the row at the height; null when no cell has content in the first
		/// part.
		/// </summary>
		static PdfFlowTableRow[] SplitRow(PdfFlowTableRow row, double[] widths, double height)
		{
			PdfFlowTableRow first = row.UpdateAspect();
			PdfFlowTableRow rest = row.UpdateAspect();
			first.Cells.Clear();
			first.MinHeight = 0;
			rest.Cells.Clear();
			bool fitted = false;
			for (int i = 0; i < widths.Length; i++)
			{
				PdfFlowTableCell[] parts = row.Cells[i] != null ? row.Cells[i].GenerateDomain(widths[i], height) : new PdfFlowTableCell[2];
				fitted = fitted || (parts[0] != null && !parts[0].ProcessXmlFile);
				first.Cells.Add(parts[0]);
				rest.Cells.Add(parts[1]);
			}
			return fitted ? new PdfFlowTableRow[] { first, rest } : null;
		}

		PdfFlowTableContent CopyEmpty()
		{
			PdfFlowTableContent table = new PdfFlowTableContent();
			table.CopyLayout(this);
			table.m_defaultCell = m_defaultCell;
			table.m_minRowHeight = m_minRowHeight;
			table.m_columnWidths = m_columnWidths;
			return table;
		}

		/// <summary>
		/// The table takes the full width and is as high as its rows; the page driver divides the
		/// table before, so it always reports that it fits.
		/// </summary>
		internal override int HideActivator(double left, double top, double availableWidth, double availableHeight, PdfVisualRectangle[] contentArea, ref double drawnHeight)
		{
			drawnHeight = SetContentArea(contentArea, left, top, availableWidth, GetRowsHeight(availableWidth));
			return 1;
		}

		internal override void SaveOptions(PdfGraphics graphics, double left, double top, double width, double height, PdfVisualRectangle[] contentArea)
		{
			PdfPage page = graphics.BuildBuilder as PdfPage;
			OnBeforeContentDraw(page, contentArea);
			DrawBackground(graphics, contentArea[1]);
			double[] columnWidths = GetColumnWidths(contentArea[0].Width);
			double y = contentArea[0].Top;
			for (int i = 0; i < m_rows.Count; i++)
			{
				double rowHeight = GetRowHeight(m_rows[i], columnWidths);
				double[] widths = GetCellWidths(m_rows[i], columnWidths);
				double x = contentArea[0].Left;
				for (int j = 0; j < widths.Length; j++)
				{
					if (m_rows[i].Cells[j] != null)
						m_rows[i].Cells[j].SelectConfig(graphics, j, x, y, widths[j], rowHeight);
					x += widths[j];
				}
				y += rowHeight;
			}
			OnAfterContentDraw(page, contentArea);
		}
	}
}
