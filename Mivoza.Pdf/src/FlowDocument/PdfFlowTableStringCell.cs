/*
 * Lays out and draws a table cell that holds plain text. FreeConfig measures the cell's height for
 * a given width and caches it, GenerateDomain splits the cell into two copies when it must break
 * at a height limit, and SelectConfig paints the borders, optionally clips, and draws the text.
 * All three shrink the content box by the inner margins plus half of each border pen's width.
 * Every clone or split part is built by the copy constructor, so any new state that must survive
 * splitting has to be copied there too.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Represents a table cell with plain string content.
    /// </summary>
    public class PdfFlowTableStringCell : PdfFlowTableCell
    {
        private string content;
        private bool multiline;
        private bool forceLongWordsWrap;
        /// <summary>
        /// Only the NoOverflow value is tested in this class, where it turns on clipping for
        /// single-line cells.
        /// </summary>
        private PdfFlowTableStringCellOverflowMode overflowMode;
        private PdfBrush color;
        private PdfFont font;

        /// <summary>
        /// Initializes a new instance of the PdfFlowTableStringCell class.
        /// </summary>
        public PdfFlowTableStringCell()
            : this("")
        {

        }

        /// <summary>
        /// Initializes a new instance of the PdfFlowTableStringCell class with specified content.
        /// </summary>
        /// <param name="content">The cell content.</param>
        public PdfFlowTableStringCell(string content)
            : this(content, false)
        {

        }

        /// <summary>
        /// Initializes a new instance of the PdfFlowTableStringCell class with specified content.
        /// </summary>
        /// <param name="content">The cell content.</param>
        /// <param name="multiline">Whether the content is wrapped inside the cell.</param>
        public PdfFlowTableStringCell(string content, bool multiline)
        {
            this.content = content;
            this.multiline = multiline;
            this.overflowMode = PdfFlowTableStringCellOverflowMode.NoOverflow;
            // Defaults are Helvetica at size 10 and a black brush; a single-line cell's measured
            // height uses this font's Size directly.
            this.font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            this.color = new PdfBrush(PdfRgbColor.Black);
        }

        /// <summary>
        /// Initializes a new instance of the PdfFlowTableStringCell class using another instance of this class.
        /// </summary>
        /// <param name="source">The cell to copy.</param>
        public PdfFlowTableStringCell(PdfFlowTableStringCell source)
        {
            // Font, color and background are shared by reference with the source. Margins and
            // borders get new objects, so GenerateDomain can zero a part's top or bottom margin on
            // its own copy.
            this.content = source.content;
            this.multiline = source.multiline;
            this.forceLongWordsWrap = source.forceLongWordsWrap;
            this.overflowMode = source.OverflowMode;
            this.Background = source.Background;
            this.color = source.color;
            this.font = source.font;

            this.InnerMargins = new PdfFlowContentMargins(source.InnerMargins);

            // When the source has no borders, neither Borders nor DeployReference is copied and
            // both keep their defaults.
            if (source.Borders != null)
            {
                this.Borders = new PdfFlowContentBorders(source.Borders);
                this.DeployReference = source.DeployReference;
            }

            this.HorizontalAlign = source.HorizontalAlign;
            this.RemovePlugin = source.RemovePlugin;
            this.VerticalAlign = source.VerticalAlign;
            this.DisconnectOptions = source.DisconnectOptions;
            this.ColSpan = source.ColSpan;
            this.RowSpan = source.RowSpan;
        }

        /// <summary>
        /// Gets or sets cell content.
        /// </summary>
        public string Content
        {
            get { return content; }
            set { content = value; }
        }

        /// <summary>
        /// Gets or sets the value indicating whether to wrap content if it overflows past the right border of the cell.
        /// </summary>
        public bool Multiline
        {
            get { return multiline; }
            set { multiline = value; }
        }

        /// <summary>
        /// Gets or sets the value indicating whether to wrap long words splitting by char if it overflows past the right border of the cell.
        /// </summary>
        public bool ForceLongWordsWrap
        {
            get { return forceLongWordsWrap; }
            set { forceLongWordsWrap = value; }
        }

        /// <summary>
        /// Gets or sets the string cell overflow mode.
        /// </summary>
        public PdfFlowTableStringCellOverflowMode OverflowMode
        {
            get { return overflowMode; }
            set { overflowMode = value; }
        }

        /// <summary>
        /// Gets or sets cell text color.
        /// </summary>
        public PdfBrush Color
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Gets or sets cell text font.
        /// </summary>
        public PdfFont Font
        {
            get { return font; }
            set { font = value; }
        }

        /// <summary>
        /// Returns a full copy made by the copy constructor; ViewSymbol and the split logic rely on
        /// it.
        /// </summary>
        internal override PdfFlowTableCell PrintLine()
        {
            return new PdfFlowTableStringCell(this);
        }

        /// <summary>
        /// Produces a copy with the same styling, margins and spans but empty text.
        /// </summary>
        internal override PdfFlowTableCell ViewSymbol()
        {
            var cell = this.PrintLine() as PdfFlowTableStringCell;
            cell.content = "";

            return cell;
        }

        /// <summary>
        /// The result is cached in cellHeight and recomputed only when width differs from
        /// widthForCellHeight. Half of each border pen's width is counted on its side. For example,
        /// a single-line cell with top and bottom margins of 2, 1-point top and bottom pens and a
        /// size-10 font gives 2 + 2 + 0.5 + 0.5 + 10 = 15.
        /// </summary>
        internal override double FreeConfig(double width)
        {
            if (widthForCellHeight != width)
            {
                widthForCellHeight = width;
                cellHeight = 0;

                var topPen = this.PublishDirectory();
                double topBorderWidth = topPen != null ? topPen.Width / 2 : 0;

                var rightPen = this.ToggleSelection();
                double rightBorderWidth = rightPen != null ? rightPen.Width / 2 : 0;

                var bottomPen = this.ExtractDeployment();
                double bottomBorderWidth = bottomPen != null ? bottomPen.Width / 2 : 0;

                var leftPen = this.ListResource();
                double leftBorderWidth = leftPen != null ? leftPen.Width / 2 : 0;

                // An empty or null string, or a missing font, leaves the height to the base class,
                // so a blank cell is not given one line of height.
                if (!string.IsNullOrEmpty(this.content) && this.font != null)
                {
                    cellHeight = InnerMargins.Top + InnerMargins.Bottom + topBorderWidth + bottomBorderWidth;

                    if (this.multiline)
                    {
                        // Wrapped text is measured against the width left after both side margins
                        // and half of the left and right pens are removed.
                        cellHeight += PdfTextEngine.GetStringHeight(this.content, this.font, width - InnerMargins.Left - InnerMargins.Right - leftBorderWidth - rightBorderWidth, this.forceLongWordsWrap);
                    }
                    else
                    {
                        // A single line counts as exactly the font size, whatever the text length,
                        // since it is never wrapped.
                        cellHeight += this.font.Size;
                    }
                }
                else
                {
                    cellHeight = base.FreeConfig(width);
                }
            }

            return cellHeight;
        }

        /// <summary>
        /// Returns two cells: the first holds what fits within height and the second holds the
        /// rest. Both are fresh copies, or the second is this instance. The first part loses its
        /// bottom margin and the second loses its top margin, so the break shows no gap.
        /// </summary>
        internal override PdfFlowTableCell[] GenerateDomain(double width, double height)
        {
            PdfFlowTableStringCell firstPart = null;
            PdfFlowTableStringCell secondPart = this;

            if (this.multiline)
            {
                var topPen = this.PublishDirectory();
                double topBorderWidth = topPen != null ? topPen.Width / 2 : 0;

                var leftPen = this.ListResource();
                double leftBorderWidth = leftPen != null ? leftPen.Width / 2 : 0;

                var rightPen = this.ToggleSelection();
                double rightBorderWidth = rightPen != null ? rightPen.Width / 2 : 0;

                // The available height subtracts only the top margin and top border, because the
                // first part's bottom margin is set to zero below.
                string currentPart = PdfTextEngine.GetStringInBox(this.content, this.font, width - InnerMargins.Left - InnerMargins.Right - leftBorderWidth - rightBorderWidth, height - InnerMargins.Top - topBorderWidth, this.forceLongWordsWrap);

                if (currentPart != "")
                {
                    firstPart = new PdfFlowTableStringCell(this);
                    firstPart.content = currentPart;
                    firstPart.InnerMargins.Bottom = 0;
                    firstPart.ColSpan = ColSpan;
                    firstPart.RowSpan = RowSpan;

                    secondPart = new PdfFlowTableStringCell(this);
                    // This assumes the fitted text is a prefix of content. If "Hello world" fits
                    // as "Hello ", the second part continues with "world".
                    secondPart.content = content.Substring(currentPart.Length);
                    secondPart.InnerMargins.Top = 0;
                    secondPart.ColSpan = ColSpan;
                    secondPart.RowSpan = RowSpan;
                }
                else
                {
                    // When nothing fits, the first part is an empty placeholder flagged with
                    // ProcessXmlFile, and the whole text moves to the second part.
                    firstPart = new PdfFlowTableStringCell(this);
                    firstPart.content = "";
                    firstPart.InnerMargins.Bottom = 0;
                    firstPart.ColSpan = ColSpan;
                    firstPart.RowSpan = RowSpan;
                    firstPart.ProcessXmlFile = true;

                    secondPart = new PdfFlowTableStringCell(this);
                    secondPart.InnerMargins.Top = 0;
                    secondPart.ColSpan = ColSpan;
                    secondPart.RowSpan = RowSpan;
                }
            }
            else
            {
                // A single-line cell is never split mid-text: it either fits whole, or moves whole
                // to the second part. The comparison is strict, so a height equal to the limit
                // moves on.
                double cellContentHeight = this.FreeConfig(width);
                if (cellContentHeight < height && cellHeight > 0)
                {
                    firstPart = new PdfFlowTableStringCell(this);
                    firstPart.InnerMargins.Bottom = 0;
                    firstPart.ColSpan = ColSpan;
                    firstPart.RowSpan = RowSpan;

                    secondPart = new PdfFlowTableStringCell(this);
                    secondPart.content = "";
                    secondPart.InnerMargins.Top = 0;
                    secondPart.ColSpan = ColSpan;
                    secondPart.RowSpan = RowSpan;
                    // After the whole text fits, the remaining part is an empty placeholder
                    // carrying the same flag as the empty first part in the other branches.
                    secondPart.ProcessXmlFile = true;
                }
                else
                {
                    firstPart = new PdfFlowTableStringCell(this);
                    firstPart.content = "";
                    firstPart.InnerMargins.Bottom = 0;
                    firstPart.ColSpan = ColSpan;
                    firstPart.RowSpan = RowSpan;
                    firstPart.ProcessXmlFile = true;

                    secondPart = new PdfFlowTableStringCell(this);
                    secondPart.InnerMargins.Top = 0;
                    secondPart.ColSpan = ColSpan;
                    secondPart.RowSpan = RowSpan;
                }

            }

            if (firstPart != null)
            {
                // Both parts keep the original structure element, so text drawn from either part
                // is tagged under the same parent.
                firstPart.StructureElement = structureElement;
            }
            if (secondPart != null)
            {
                secondPart.StructureElement = structureElement;
            }

            return new PdfFlowTableCell[] { firstPart, secondPart };
        }

        /// <summary>
        /// Calls UnregisterDeployment and then ViewAssistant with the four pens and the cell
        /// rectangle before drawing the text. Text is drawn only when content, font and color are
        /// all non-null, so an empty string is still passed to DrawString.
        /// </summary>
        internal override void SelectConfig(PdfGraphics graphics, int index, double x, double y, double width, double height)
        {
            this.UnregisterDeployment(graphics, index, x, y, width, height);

            var topPen = this.PublishDirectory();
            double topBorderWidth = topPen != null ? topPen.Width / 2 : 0;

            var rightPen = this.ToggleSelection();
            double rightBorderWidth = rightPen != null ? rightPen.Width / 2 : 0;

            var bottomPen = this.ExtractDeployment();
            double bottomBorderWidth = bottomPen != null ? bottomPen.Width / 2 : 0;

            var leftPen = this.ListResource();
            double leftBorderWidth = leftPen != null ? leftPen.Width / 2 : 0;

            this.ViewAssistant(graphics, topPen, rightPen, bottomPen, leftPen, x, y, width, height);

            // Single-line text with NoOverflow is clipped to the rectangle inside the half border
            // widths. The graphics state is saved first so the clip can be undone at the end.
            if (this.overflowMode == PdfFlowTableStringCellOverflowMode.NoOverflow && !this.multiline)
            {
                graphics.SaveGraphicsState();

                var clipPath = new PdfPath();
                clipPath.AddRectangle(x + leftBorderWidth, y + topBorderWidth, width - leftBorderWidth - rightBorderWidth, height - topBorderWidth - bottomBorderWidth);
                graphics.SetClip(clipPath);
            }

            if (this.content != null && this.font != null && this.color != null)
            {
                var appearance = new PdfStringAppearanceOptions();
                appearance.Brush = this.color;
                appearance.Font = this.font;

                var layout = new PdfStringLayoutOptions();
                layout.X = x + InnerMargins.Left + leftBorderWidth;
                layout.Y = y + InnerMargins.Top + topBorderWidth;

                // Alignment is read for this index. Wrapped text keeps X at the left content edge
                // and relies on the layout width, while a single line moves its anchor point
                // instead.
                var horizontalAlign = this.HideActivator(index);
                switch (horizontalAlign)
                {
                    case PdfGraphicAlign.Near:
                        layout.HorizontalAlign = PdfStringHorizontalAlign.Left;
                        break;
                    case PdfGraphicAlign.Center:
                        layout.HorizontalAlign = PdfStringHorizontalAlign.Center;
                        if (!this.multiline)
                        {
                            // A centered single line is anchored at the cell's midpoint, which
                            // ignores the margins and borders.
                            layout.X = x + width / 2;
                        }
                        break;
                    case PdfGraphicAlign.Far:
                        layout.HorizontalAlign = PdfStringHorizontalAlign.Right;
                        if (!this.multiline)
                        {
                            // A right-aligned single line is anchored at the right content edge:
                            // the cell's right side minus the right margin and half the right pen.
                            layout.X = x + width - InnerMargins.Right - rightBorderWidth;
                        }
                        break;
                }

                var verticalAlign = this.SaveOptions(index);
                switch (verticalAlign)
                {
                    case PdfGraphicAlign.Near:
                        layout.VerticalAlign = PdfStringVerticalAlign.Top;
                        break;
                    case PdfGraphicAlign.Center:
                        layout.VerticalAlign = PdfStringVerticalAlign.Middle;
                        if (!this.multiline)
                        {
                            // Vertical centering for a single line likewise anchors at the cell's
                            // mid-height, ignoring margins and borders.
                            layout.Y = y + height / 2;
                        }
                        break;
                    case PdfGraphicAlign.Far:
                        layout.VerticalAlign = PdfStringVerticalAlign.Bottom;
                        if (!this.multiline)
                        {
                            layout.Y = y + height - InnerMargins.Bottom - bottomBorderWidth;
                        }
                        break;
                }

                // Only wrapped text gets a layout box; its height removes both margins and both
                // half borders, unlike the split step, which leaves out the bottom ones.
                if (this.multiline)
                {
                    layout.Width = width - InnerMargins.Left - InnerMargins.Right - leftBorderWidth - rightBorderWidth;
                    layout.Height = height - InnerMargins.Top - InnerMargins.Bottom - topBorderWidth - bottomBorderWidth;
                    layout.ForceLongWordsWrap = this.forceLongWordsWrap;
                }

                PdfStructureElement paragraph = null;
                if (this.structureElement != null)
                {
                    // Each draw appends a new "P" child, so a cell drawn once per part adds one
                    // paragraph per part.
                    paragraph = new PdfStructureElement("P");
                    this.structureElement.AppendChild(paragraph);
                }

                graphics.DrawString(content, appearance, layout, paragraph);
            }

            // This uses the same condition as the save above, so each SaveGraphicsState is paired
            // with one restore and the clip does not carry over to later drawing.
            if (this.overflowMode == PdfFlowTableStringCellOverflowMode.NoOverflow && !this.multiline)
            {
                graphics.RestoreGraphicsState();
            }
        }
    }
}
