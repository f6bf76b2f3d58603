using System;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Represents the event's data for PdfFlowContent processing.
    /// </summary>
    public class PdfFlowContentDrawEventArgs : EventArgs
    {
        private PdfPage page;
        private PdfFlowContent content;
        private PdfVisualRectangle contentBounds;
        private PdfVisualRectangle contentInnerBounds;
        private PdfVisualRectangle contentOuterBounds;

        /// <summary>
        /// Only the page and content are known at creation; the three bounds keep their default
        /// value until the library assigns them through the internal setters.
        /// </summary>
        internal PdfFlowContentDrawEventArgs(PdfPage page, PdfFlowContent content)
        {
            this.page = page;
            this.content = content;
        }

        /// <summary>
        /// Gets the page on which current PdfFlowContent processing occurs.
        /// </summary>
        public PdfPage Page
        {
            get { return this.page; }
        }

        /// <summary>
        /// Gets the current PdfFlowContent object been processed.
        /// </summary>
        public PdfFlowContent Content
        {
            get { return this.content; }
        }

        /// <summary>
        /// Gets the current PdfFlowContent bounds on the provided page.
        /// </summary>
        public PdfVisualRectangle ContentBounds
        {
            get { return this.contentBounds; }
            // The setter is internal so handlers can read the bounds but only the library can set
            // them.
            internal set { this.contentBounds = value; }
        }

        /// <summary>
        /// Gets the current PdfFlowContent inner bouunds on the provided page.
        /// </summary>
        public PdfVisualRectangle ContentInnerBounds
        {
            // Inner and outer bounds are set independently of ContentBounds, and nothing here ties
            // them together.
            get { return this.contentInnerBounds; }
            internal set { this.contentInnerBounds = value; }
        }

        /// <summary>
        /// Gets the current PdfFlowContent outer bounds on the provided page.
        /// </summary>
        public PdfVisualRectangle ContentOuterBounds
        {
            get { return this.contentOuterBounds; }
            internal set { this.contentOuterBounds = value; }
        }
    }
}
