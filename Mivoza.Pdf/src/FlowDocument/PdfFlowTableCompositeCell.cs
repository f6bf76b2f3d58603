using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.FlowDocument
{
	/// <summary>
	/// Specifies table flow cell holding flow contents, laid out top to bottom inside its margins
	/// and borders.
	/// </summary>
	public class PdfFlowTableCompositeCell : PdfFlowTableCell
	{
		PdfFlowContentCollection m_content;

		/// <summary>
		/// Initializes a new instance of PdfFlowTableCompositeCell class.
		/// </summary>
		public PdfFlowTableCompositeCell()
		{
			m_content = new PdfFlowContentCollection();
		}

		/// <summary>
		/// Copies the settings of the cell; the contents are shared.
		/// </summary>
		PdfFlowTableCompositeCell(PdfFlowTableCompositeCell source, bool withContent) : base(source)
		{
			m_content = new PdfFlowContentCollection();
			for (int i = 0; withContent && i < source.m_content.Count; i++)
				m_content.Add(source.m_content[i]);
		}

		/// <summary>
		/// Gets the contents of the cell.
		/// </summary>
		public PdfFlowContentCollection Content
		{
			get
			{
				return m_content;
			}
		}

		internal override PdfFlowTableCell PrintLine()
		{
			return new PdfFlowTableCompositeCell(this, true);
		}

		internal override PdfFlowTableCell ViewSymbol()
		{
			return new PdfFlowTableCompositeCell(this, false);
		}

		/// <summary>
		/// The width inside the inner margins and the half border widths.
		/// </summary>
		double GetContentWidth(double width)
		{
			PdfPen penRight = ToggleSelection();
			PdfPen penLeft = ListResource();
			return width - InnerMargins.Left - InnerMargins.Right - (penLeft != null ? penLeft.Width / 2 : 0) - (penRight != null ? penRight.Width / 2 : 0);
		}

		double GetContentsHeight(double width)
		{
			double height = 0;
			for (int i = 0; i < m_content.Count; i++)
				height += m_content[i].GetContentHeight(width);
			return height;
		}

		internal override double FreeConfig(double width)
		{
			if (widthForCellHeight != width)
			{
				widthForCellHeight = width;
				cellHeight = base.FreeConfig(width) + GetContentsHeight(GetContentWidth(width));
			}
			return cellHeight;
		}

		/// <summary>
		/// Contents that fit go to the first part; the content at the break is divided where it
		/// can be, and the rest go to the second part.
		/// </summary>
		internal override PdfFlowTableCell[] GenerateDomain(double width, double height)
		{
			PdfFlowTableCompositeCell part1 = (PdfFlowTableCompositeCell)ViewSymbol();
			PdfFlowTableCompositeCell part2 = (PdfFlowTableCompositeCell)ViewSymbol();
			part1.InnerMargins.Bottom = 0;
			part2.InnerMargins.Top = 0;
			PdfPen penTop = PublishDirectory();
			double contentWidth = GetContentWidth(width);
			double space = height - InnerMargins.Top - (penTop != null ? penTop.Width / 2 : 0);
			for (int i = 0; i < m_content.Count; i++)
			{
				if (part2.m_content.Count > 0)
				{
					part2.m_content.Add(m_content[i]);
					continue;
				}
				PdfFlowContent[] parts = m_content[i].ListResource(contentWidth, space);
				if (parts == null)
					parts = new PdfFlowContent[] { m_content[i], null };
				if (parts[0] != null)
				{
					part1.m_content.Add(parts[0]);
					space -= parts[0].GetContentHeight(contentWidth);
				}
				if (parts[1] != null)
					part2.m_content.Add(parts[1]);
			}
			part1.ProcessXmlFile = part1.m_content.Count == 0;
			part2.ProcessXmlFile = part2.m_content.Count == 0;
			part1.StructureElement = structureElement;
			part2.StructureElement = structureElement;
			return new PdfFlowTableCell[] { part1, part2 };
		}

		internal override void SelectConfig(PdfGraphics graphics, int index, double x, double y, double width, double height)
		{
			this.UnregisterDeployment(graphics, index, x, y, width, height);

			PdfPen penTop = PublishDirectory();
			PdfPen penBottom = ExtractDeployment();
			PdfPen penLeft = ListResource();
			ViewAssistant(graphics, penTop, ToggleSelection(), penBottom, penLeft, x, y, width, height);

			double contentWidth = GetContentWidth(width);
			double top = y + InnerMargins.Top + (penTop != null ? penTop.Width / 2 : 0);
			double bottom = y + height - InnerMargins.Bottom - (penBottom != null ? penBottom.Width / 2 : 0);
			double left = x + InnerMargins.Left + (penLeft != null ? penLeft.Width / 2 : 0);
			PdfGraphicAlign vertAlign = SaveOptions(index);
			if (vertAlign != PdfGraphicAlign.Near)
			{
				double free = bottom - top - GetContentsHeight(contentWidth);
				top += vertAlign == PdfGraphicAlign.Center ? free / 2 : free;
			}
			for (int i = 0; i < m_content.Count; i++)
				top += m_content[i].Draw(graphics, left, top, contentWidth, bottom - top);
		}
	}
}
