using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Represent the base content of the PDF flow document.
    /// </summary>
    public abstract class PdfFlowContent
    {
        #region private fields

        /// <summary>
        /// Cache for GetContentHeight, valid only for the width stored in widthForContentHeight.
        /// Setting widthForContentHeight to 0 marks it stale unless the next width is also 0.
        /// </summary>
        protected double contentHeight;
        protected double widthForContentHeight;
        private PdfFlowContentMargins innerMargins;
        private PdfFlowContentMargins outerMargins;
        private PdfBrush background;
        private string destinationName;
        private object tag;
        protected PdfStructureElement structureElement;
        private EventHandler<PdfFlowContentDrawEventArgs> beforeContentDraw;
        private EventHandler<PdfFlowContentDrawEventArgs> afterContentDraw;

        #endregion

        #region constructs

        /// <summary>
        /// Represent the base content of the PDF flow document.
        /// </summary>
        public PdfFlowContent()
        {
            // Margins are never null; the setters below reject null, so layout code reads them
            // without checks.
            innerMargins = new PdfFlowContentMargins();
            outerMargins = new PdfFlowContentMargins();
        }
        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets inner margins.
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
        /// Gets or sets outer margins.
        /// </summary>
        public PdfFlowContentMargins OuterMargins
        {
            get { return outerMargins; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("OuterMargins");
                }
                outerMargins = value;
            }
        }

        /// <summary>
        /// Gets or sets the background of the content.
        /// </summary>
        public PdfBrush Background
        {
            get { return background; }
            set { background = value; }
        }

        /// <summary>
        /// Gets or sets the destination name.
        /// </summary>
        /// <remarks>If the destination is set, the content will be visible in document outline.</remarks>
        public string DestinationName
        {
            get { return destinationName; }
            set { destinationName = value; }
        }

        /// <summary>
        /// Gets or sets user data.
        /// </summary>
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        /// <summary>
        /// Gets or sets logical structure element associated with content.
        /// </summary>
        /// <remarks>If this property is set, the content will be accessible and can be translate if it is needed.</remarks>
        public PdfStructureElement StructureElement
        {
            get { return structureElement; }
            set { structureElement = value; }
        }
        #endregion

        #region public events

        /// <summary>
        /// Occurs before content will be draw on page.
        /// </summary>
        public event EventHandler<PdfFlowContentDrawEventArgs> BeforeContentDraw
        {
            add
            {
                // Lock-free subscribe: the combined delegate is stored only if the field has not
                // changed since it was read. Otherwise the loop retries with the newer value.
                EventHandler<PdfFlowContentDrawEventArgs> currentHandler = beforeContentDraw;
                EventHandler<PdfFlowContentDrawEventArgs> previousHandler;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler<PdfFlowContentDrawEventArgs> updatedHandler = (EventHandler<PdfFlowContentDrawEventArgs>)System.Delegate.Combine(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref beforeContentDraw, updatedHandler, previousHandler);
                } while (currentHandler != previousHandler);
            }
            remove
            {
                EventHandler<PdfFlowContentDrawEventArgs> currentHandler = beforeContentDraw;
                EventHandler<PdfFlowContentDrawEventArgs> previousHandler;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler<PdfFlowContentDrawEventArgs> updatedHandler = (EventHandler<PdfFlowContentDrawEventArgs>)System.Delegate.Remove(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref beforeContentDraw, updatedHandler, previousHandler);
                } while (currentHandler != previousHandler);
            }
        }

        /// <summary>
        /// Occurs after content draw on page.
        /// </summary>
        public event EventHandler<PdfFlowContentDrawEventArgs> AfterContentDraw
        {
            add
            {
                EventHandler<PdfFlowContentDrawEventArgs> currentHandler = afterContentDraw;
                EventHandler<PdfFlowContentDrawEventArgs> previousHandler;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler<PdfFlowContentDrawEventArgs> updatedHandler = (EventHandler<PdfFlowContentDrawEventArgs>)System.Delegate.Combine(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref afterContentDraw, updatedHandler, previousHandler);
                } while (currentHandler != previousHandler);
            }
            remove
            {
                EventHandler<PdfFlowContentDrawEventArgs> currentHandler = afterContentDraw;
                EventHandler<PdfFlowContentDrawEventArgs> previousHandler;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler<PdfFlowContentDrawEventArgs> updatedHandler = (EventHandler<PdfFlowContentDrawEventArgs>)System.Delegate.Remove(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref afterContentDraw, updatedHandler, previousHandler);
                } while (currentHandler != previousHandler);
            }
        }
        #endregion

        #region internal methods

        internal virtual PdfGraphicAlign SortActivator()
        {
            return PdfGraphicAlign.Near;
        }

        internal virtual void AttachPath()
        {

        }

        /// <summary>
        /// Raise event is need.
        /// </summary>
        /// <param name="page">PDF page.</param> 
        /// <param name="contentBounds">Content bounds.</param>
        protected void OnBeforeContentDraw(PdfPage page, PdfVisualRectangle[] contentBounds)
        {
            // Reads the field twice, so a handler removed on another thread between the check and
            // the call can leave a null invocation.
            if (beforeContentDraw != null)
            {
                PdfFlowContentDrawEventArgs e = new PdfFlowContentDrawEventArgs(page, this);
                // Before-draw handlers get copies of the boxes, so edits to them do not move the
                // content.
                e.ContentBounds = new PdfVisualRectangle(contentBounds[0]);
                e.ContentInnerBounds = new PdfVisualRectangle(contentBounds[1]);
                e.ContentOuterBounds = new PdfVisualRectangle(contentBounds[2]);
                beforeContentDraw(this, e);
            }
        }

        /// <summary>
        /// Raise event is need.
        /// </summary>
        /// <param name="page">PDF page.</param> 
        /// <param name="contentBounds">Content bounds.</param>
        protected void OnAfterContentDraw(PdfPage page, PdfVisualRectangle[] contentBounds)
        {
            if (afterContentDraw != null)
            {
                PdfFlowContentDrawEventArgs e = new PdfFlowContentDrawEventArgs(page, this);
                // After-draw handlers get the same rectangle objects used for layout, with no
                // copies.
                e.ContentBounds = contentBounds[0];
                e.ContentInnerBounds = contentBounds[1];
                e.ContentOuterBounds = contentBounds[2];
                afterContentDraw(this, e);
            }
        }

        /// <summary>
        /// Called before draw content on page.
        /// </summary>
        /// <param name="left">The left of the content.</param>
        /// <param name="top">The top of the content.</param>
        /// <param name="availableWidth">The available width.</param>
        /// <param name="availableHeight">The available height.</param>
        /// <param name="contentArea">Content area on page.</param>
        /// <param name="drawnHeight">The height of the content.</param>
        /// <returns>1 if the content can be draw on the current page, 0 if the content must move to next page, otherwise -1.</returns>
        internal virtual int HideActivator(double left, double top, double availableWidth, double availableHeight, PdfVisualRectangle[] contentArea, ref double drawnHeight)
        {
            // Base content always reports that it fits and draws nothing.
            return 1;
        }

        internal virtual void SaveOptions(PdfGraphics graphics, double left, double top, double width, double height, PdfVisualRectangle[] contentArea)
        {
        }
        #endregion

        #region public methods

        /// <summary>
        /// Gets the content height for given content width.
        /// </summary>
        /// <param name="width">Width of draw area.</param> 
        /// <returns>The content height for given content width.</returns>
        public virtual double GetContentHeight(double width)
        {
            return 0;
        }

        /// <summary>
        /// Gets the content height for given content width.
        /// </summary>
        /// <param name="width">Width of draw area.</param> 
        /// <param name="recalculate">True if content height must be recalculate, false otherwise.</param> 
        /// <returns>The content height for given content width.</returns>
        public double GetContentHeight(double width, bool recalculate)
        {
            if (recalculate)
            {
                // Forces the next GetContentHeight(width) to measure again, unless width is itself
                // 0, which matches the cleared cache.
                widthForContentHeight = 0;
            }
            return GetContentHeight(width);
        }
        #endregion

        #region internal methods

        internal virtual PdfFlowContent[] ListResource(double width, double height)
        {
            // Base content has no split result; callers get null.
            return null;
        }

        internal virtual void SortPath(PdfStructureElement parent)
        {
        }

        /// <summary>
        /// Lays the content out at left, top and draws it; returns the height it used. A content
        /// that does not fit on the first pass is placed by a second pass, which always places it.
        /// </summary>
        internal double Draw(PdfGraphics graphics, double left, double top, double width, double height)
        {
            PdfVisualRectangle[] contentArea = new PdfVisualRectangle[3] { new PdfVisualRectangle(), new PdfVisualRectangle(), new PdfVisualRectangle() };
            double drawnHeight = 0;
            AttachPath();
            if (HideActivator(left, top, width, height, contentArea, ref drawnHeight) == -1)
            {
                HideActivator(left, top, width, height, contentArea, ref drawnHeight);
            }
            SaveOptions(graphics, left, top, width, height, contentArea);
            return drawnHeight;
        }

        /// <summary>
        /// Sets the content areas of a content as wide as the width whose inner part is height
        /// tall: the inner part, the part with inner margins and the whole with outer margins.
        /// Returns the height of the whole.
        /// </summary>
        internal double SetContentArea(PdfVisualRectangle[] contentArea, double left, double top, double width, double height)
        {
            contentArea[2] = new PdfVisualRectangle(left, top, width, height + GetMarginsHeight());
            contentArea[1] = new PdfVisualRectangle(left + outerMargins.Left, top + outerMargins.Top, width - outerMargins.Left - outerMargins.Right, height + innerMargins.Top + innerMargins.Bottom);
            contentArea[0] = new PdfVisualRectangle(contentArea[1].Left + innerMargins.Left, contentArea[1].Top + innerMargins.Top, contentArea[1].Width - innerMargins.Left - innerMargins.Right, height);
            return contentArea[2].Height;
        }

        /// <summary>
        /// The width inside both margins of a content as wide as the width.
        /// </summary>
        internal double GetInnerWidth(double width)
        {
            return width - innerMargins.Left - innerMargins.Right - outerMargins.Left - outerMargins.Right;
        }

        /// <summary>
        /// The height of the top and bottom margins, inner and outer.
        /// </summary>
        internal double GetMarginsHeight()
        {
            return innerMargins.Top + innerMargins.Bottom + outerMargins.Top + outerMargins.Bottom;
        }

        /// <summary>
        /// Fills the area with the background, marked as an artifact so it stays out of the
        /// tagged content.
        /// </summary>
        internal void DrawBackground(PdfGraphics graphics, PdfVisualRectangle area)
        {
            if (background != null)
            {
                graphics.BeginArtifactMarkedContent();
                graphics.DrawRectangle(background, area.Left, area.Top, area.Width, area.Height);
                graphics.EndMarkedContent();
            }
        }

        /// <summary>
        /// Gives a part of a split content the margins and background of the content.
        /// </summary>
        internal void CopyLayout(PdfFlowContent source)
        {
            innerMargins = new PdfFlowContentMargins(source.innerMargins);
            outerMargins = new PdfFlowContentMargins(source.outerMargins);
            background = source.background;
        }
        #endregion
    }
}
