using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Represents a cell of a flow table. Borders, alignment and background not set on the cell are
    /// taken from the table's default cell; the background also from the row.
    /// </summary>
    public abstract class PdfFlowTableCell
    {
        #region fields

        /// <summary>
        /// Cache for FreeConfig, valid only for the width stored in widthForCellHeight.
        /// </summary>
        protected double widthForCellHeight;
        protected double cellHeight;
        protected PdfStructureElement structureElement;
        private PdfFlowTableRow row;
        private PdfBrush background;
        private PdfFlowContentMargins innerMargins;
        private PdfFlowContentBorders borders;
        private bool bordersIsSet;
        private PdfGraphicAlign horizontalAlign;
        private bool horizontalAlignIsSet;
        private PdfGraphicAlign verticalAlign;
        private bool verticalAlignIsSet;
        private int colSpan;
        private int rowSpan;
        private bool placeholder;

        #endregion

        #region constructs

        protected PdfFlowTableCell()
        {
            innerMargins = new PdfFlowContentMargins();
            horizontalAlign = PdfGraphicAlign.Near;
            verticalAlign = PdfGraphicAlign.Near;
            colSpan = 1;
            rowSpan = 1;
        }

        /// <summary>
        /// Copies the settings of another cell; margins and borders are copied, the brush is
        /// shared.
        /// </summary>
        protected PdfFlowTableCell(PdfFlowTableCell source) : this()
        {
            background = source.background;
            innerMargins = new PdfFlowContentMargins(source.innerMargins);
            if (source.borders != null)
            {
                borders = new PdfFlowContentBorders(source.borders);
            }
            bordersIsSet = source.bordersIsSet;
            horizontalAlign = source.horizontalAlign;
            horizontalAlignIsSet = source.horizontalAlignIsSet;
            verticalAlign = source.verticalAlign;
            verticalAlignIsSet = source.verticalAlignIsSet;
            colSpan = source.colSpan;
            rowSpan = source.rowSpan;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets logical structure element associated with the cell.
        /// </summary>
        public PdfStructureElement StructureElement
        {
            get { return structureElement; }
            set { structureElement = value; }
        }

        /// <summary>
        /// Gets or sets the background of the cell.
        /// </summary>
        public PdfBrush Background
        {
            get { return background; }
            set { background = value; }
        }

        /// <summary>
        /// Gets or sets the space between the cell borders and its content.
        /// </summary>
        public PdfFlowContentMargins InnerMargins
        {
            get { return innerMargins; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("InnerMargins");
                }
                innerMargins = value;
            }
        }

        /// <summary>
        /// Gets or sets the cell borders.
        /// </summary>
        public PdfFlowContentBorders Borders
        {
            get { return borders; }
            set
            {
                borders = value;
                bordersIsSet = true;
            }
        }

        /// <summary>
        /// Gets or sets the horizontal align of the cell content.
        /// </summary>
        public PdfGraphicAlign HorizontalAlign
        {
            get { return horizontalAlign; }
            set
            {
                horizontalAlign = value;
                horizontalAlignIsSet = true;
            }
        }

        /// <summary>
        /// Gets or sets the vertical align of the cell content.
        /// </summary>
        public PdfGraphicAlign VerticalAlign
        {
            get { return verticalAlign; }
            set
            {
                verticalAlign = value;
                verticalAlignIsSet = true;
            }
        }

        /// <summary>
        /// Gets or sets the number of columns the cell spans.
        /// </summary>
        public int ColSpan
        {
            get { return colSpan; }
            set { colSpan = value; }
        }

        /// <summary>
        /// Gets or sets the number of rows the cell spans; stored with the cell, the table lays
        /// out every cell within its own row.
        /// </summary>
        public int RowSpan
        {
            get { return rowSpan; }
            set { rowSpan = value; }
        }
        #endregion

        #region internal properties

        /// <summary>
        /// The row holding the cell; set by the row's cell collection.
        /// </summary>
        internal PdfFlowTableRow Row
        {
            get { return row; }
            set { row = value; }
        }

        /// <summary>
        /// True when Borders was set on this cell.
        /// </summary>
        internal bool DeployReference
        {
            get { return bordersIsSet; }
            set { bordersIsSet = value; }
        }

        /// <summary>
        /// True when HorizontalAlign was set on this cell.
        /// </summary>
        internal bool RemovePlugin
        {
            get { return horizontalAlignIsSet; }
            set { horizontalAlignIsSet = value; }
        }

        /// <summary>
        /// True when VerticalAlign was set on this cell.
        /// </summary>
        internal bool DisconnectOptions
        {
            get { return verticalAlignIsSet; }
            set { verticalAlignIsSet = value; }
        }

        /// <summary>
        /// Marks an empty part made by a split: the part of a cell with nothing of its content.
        /// </summary>
        internal bool ProcessXmlFile
        {
            get { return placeholder; }
            set { placeholder = value; }
        }

        /// <summary>
        /// True when the cell content can be divided at a page break.
        /// </summary>
        internal virtual bool FormatDrive
        {
            get { return true; }
        }

        /// <summary>
        /// The table's default cell, or null when the cell is in no table or is that cell.
        /// </summary>
        private PdfFlowTableCell DefaultCell
        {
            get
            {
                PdfFlowTableCell cell = (row != null && row.Table != null) ? row.Table.DefaultCell : null;
                return cell != this ? cell : null;
            }
        }
        #endregion

        #region internal methods

        /// <summary>
        /// Copies the cell.
        /// </summary>
        internal abstract PdfFlowTableCell PrintLine();

        /// <summary>
        /// Copies the cell without its content.
        /// </summary>
        internal abstract PdfFlowTableCell ViewSymbol();

        /// <summary>
        /// Divides the cell at the given height into the part that fits and the remainder.
        /// </summary>
        internal abstract PdfFlowTableCell[] GenerateDomain(double width, double height);

        /// <summary>
        /// Draws the cell in the box; index is the cell's position in its row.
        /// </summary>
        internal abstract void SelectConfig(PdfGraphics graphics, int index, double x, double y, double width, double height);

        /// <summary>
        /// Height of the cell without content: inner margins and half of the top and bottom
        /// border pens.
        /// </summary>
        internal virtual double FreeConfig(double width)
        {
            PdfPen top = PublishDirectory();
            PdfPen bottom = ExtractDeployment();
            return InnerMargins.Top + InnerMargins.Bottom + (top != null ? top.Width / 2 : 0) + (bottom != null ? bottom.Width / 2 : 0);
        }

        /// <summary>
        /// The borders a side is taken from: the cell's own when that side was set on it,
        /// otherwise the default cell's.
        /// </summary>
        private PdfFlowContentBorders SideBorders(bool sideIsSet)
        {
            if (bordersIsSet && sideIsSet)
            {
                return borders;
            }
            PdfFlowTableCell defaultCell = DefaultCell;
            return defaultCell != null ? defaultCell.borders : null;
        }

        /// <summary>
        /// The pen of the top border.
        /// </summary>
        internal PdfPen PublishDirectory()
        {
            PdfFlowContentBorders sides = SideBorders(borders != null && borders.SplitControl);
            return sides != null ? sides.Top : null;
        }

        /// <summary>
        /// The pen of the right border.
        /// </summary>
        internal PdfPen ToggleSelection()
        {
            PdfFlowContentBorders sides = SideBorders(borders != null && borders.QuoteResource);
            return sides != null ? sides.Right : null;
        }

        /// <summary>
        /// The pen of the bottom border.
        /// </summary>
        internal PdfPen ExtractDeployment()
        {
            PdfFlowContentBorders sides = SideBorders(borders != null && borders.SplitQueue);
            return sides != null ? sides.Bottom : null;
        }

        /// <summary>
        /// The pen of the left border.
        /// </summary>
        internal PdfPen ListResource()
        {
            PdfFlowContentBorders sides = SideBorders(borders != null && borders.PublishServer);
            return sides != null ? sides.Left : null;
        }

        /// <summary>
        /// The horizontal align the cell content is drawn with; index is the cell's position in
        /// its row, as in SelectConfig.
        /// </summary>
        internal PdfGraphicAlign HideActivator(int index)
        {
            PdfFlowTableCell defaultCell = DefaultCell;
            return (horizontalAlignIsSet || defaultCell == null) ? horizontalAlign : defaultCell.horizontalAlign;
        }

        /// <summary>
        /// The vertical align the cell content is drawn with.
        /// </summary>
        internal PdfGraphicAlign SaveOptions(int index)
        {
            PdfFlowTableCell defaultCell = DefaultCell;
            return (verticalAlignIsSet || defaultCell == null) ? verticalAlign : defaultCell.verticalAlign;
        }

        /// <summary>
        /// Fills the box with the cell background, else the row's, else the default cell's.
        /// </summary>
        internal void UnregisterDeployment(PdfGraphics graphics, int index, double x, double y, double width, double height)
        {
            PdfBrush brush = background;
            if (brush == null && row != null)
            {
                brush = row.Background;
            }
            if (brush == null && DefaultCell != null)
            {
                brush = DefaultCell.background;
            }
            if (brush != null)
            {
                graphics.DrawRectangle(brush, x, y, width, height);
            }
        }

        /// <summary>
        /// Draws the border pens on the edges of the box; a null pen draws nothing.
        /// </summary>
        internal void ViewAssistant(PdfGraphics graphics, PdfPen top, PdfPen right, PdfPen bottom, PdfPen left, double x, double y, double width, double height)
        {
            if (top != null)
            {
                graphics.DrawLine(top, x, y, x + width, y);
            }
            if (right != null)
            {
                graphics.DrawLine(right, x + width, y, x + width, y + height);
            }
            if (bottom != null)
            {
                graphics.DrawLine(bottom, x, y + height, x + width, y + height);
            }
            if (left != null)
            {
                graphics.DrawLine(left, x, y, x, y + height);
            }
        }
        #endregion
    }
}
