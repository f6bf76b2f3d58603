using System;
using System.IO;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Lays flow contents out top to bottom on the pages of a PDF document, inside the page
    /// margins. Content that runs past the bottom margin goes on a new page, divided where it can
    /// be; each new page gets its header and footer.
    /// </summary>
    public class PdfFlowDocument
    {
        #region fields

        private PdfFixedDocument document;
        private PdfFlowDocumentDefaults defaults;
        private PdfFlowDocumentHeadersFooters headersFooters;
        private PdfPage page;
        private PdfFlowPageDefaults pageDefaults;
        /// <summary>
        /// The top of the free space on the current page.
        /// </summary>
        private double currentTop;

        #endregion

        #region constructs

        /// <summary>
        /// Represent a PDF flow document with default page settings.
        /// </summary>
        public PdfFlowDocument()
            : this(new PdfFlowDocumentDefaults())
        {
        }

        /// <summary>
        /// Represent a PDF flow document.
        /// </summary>
        /// <param name="defaults">The document defaults.</param>
        public PdfFlowDocument(PdfFlowDocumentDefaults defaults)
        {
            if (defaults == null)
            {
                throw new ArgumentNullException("defaults");
            }
            this.defaults = defaults;
            document = new PdfFixedDocument();
            headersFooters = new PdfFlowDocumentHeadersFooters();
        }
        #endregion

        #region public properties

        /// <summary>
        /// Gets the document defaults.
        /// </summary>
        public PdfFlowDocumentDefaults Defaults
        {
            get { return defaults; }
        }

        /// <summary>
        /// Gets the headers and footers of the pages.
        /// </summary>
        public PdfFlowDocumentHeadersFooters HeadersFooters
        {
            get { return headersFooters; }
        }
        #endregion

        #region public events

        /// <summary>
        /// Occurs when a page is created; the page defaults in the event data apply to that page.
        /// </summary>
        public event EventHandler<PdfFlowPageCreatedEventArgs> PageCreated;
        #endregion

        #region public methods

        /// <summary>
        /// Lays the content out below the content added before.
        /// </summary>
        /// <param name="content">The content to add.</param>
        public void AddContent(PdfFlowContent content)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            if (page == null)
            {
                NewPage();
            }

            double left = pageDefaults.Margins.Left;
            double width = page.Width - pageDefaults.Margins.Left - pageDefaults.Margins.Right;
            while (content != null)
            {
                double height = page.Height - pageDefaults.Margins.Bottom - currentTop;
                PdfFlowContent[] parts = content.ListResource(width, height);
                PdfFlowContent part = parts != null ? parts[0] : content;
                PdfFlowContent rest = parts != null ? parts[1] : null;
                if (part == null)
                {
                    if (currentTop > pageDefaults.Margins.Top)
                    {
                        NewPage();
                        continue;
                    }
                    // Too large even for an empty page: drawn whole, running past the bottom
                    // margin.
                    part = content;
                    rest = null;
                }
                currentTop += part.Draw(page.Graphics, left, currentTop, width, height);
                content = rest;
                if (content != null)
                {
                    NewPage();
                }
            }
        }

        /// <summary>
        /// Saves the document to the stream.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        public void Save(Stream stream)
        {
            document.Save(stream);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Adds a page with a copy of the page defaults, which PageCreated handlers may change,
        /// and draws its header and footer.
        /// </summary>
        private void NewPage()
        {
            page = document.Pages.Add();
            pageDefaults = new PdfFlowPageDefaults(defaults.PageDefaults);
            if (PageCreated != null)
            {
                PageCreated(this, new PdfFlowPageCreatedEventArgs(page, pageDefaults));
            }
            page.Rotation = pageDefaults.Rotation;
            page.Width = pageDefaults.Width;
            page.Height = pageDefaults.Height;
            currentTop = pageDefaults.Margins.Top;

            bool firstPage = document.Pages.Count == 1;
            bool evenPage = document.Pages.Count % 2 == 0;
            PdfFlowDocumentHeader header = headersFooters.CopyStream(firstPage, evenPage);
            if (header != null)
            {
                DrawBand(header.Content, header.TopMargin, pageDefaults.Margins.Top, header.ExtendLeft, header.ExtendRight);
            }
            PdfFlowDocumentFooter footer = headersFooters.CopyAction(firstPage, evenPage);
            if (footer != null)
            {
                double width = page.Width - pageDefaults.Margins.Left - pageDefaults.Margins.Right + footer.ExtendLeft + footer.ExtendRight;
                double height = 0;
                for (int i = 0; i < footer.Content.Count; i++)
                {
                    height += footer.Content[i].GetContentHeight(width);
                }
                double bottom = page.Height - footer.BottomMargin;
                DrawBand(footer.Content, bottom - height, bottom, footer.ExtendLeft, footer.ExtendRight);
            }
        }

        /// <summary>
        /// Draws header or footer contents from top to bottom, across the width between the page
        /// margins widened by the extents.
        /// </summary>
        private void DrawBand(PdfFlowContentCollection content, double top, double bottom, double extendLeft, double extendRight)
        {
            double left = pageDefaults.Margins.Left - extendLeft;
            double width = page.Width - pageDefaults.Margins.Left - pageDefaults.Margins.Right + extendLeft + extendRight;
            for (int i = 0; i < content.Count; i++)
            {
                top += content[i].Draw(page.Graphics, left, top, width, bottom - top);
            }
        }
        #endregion
    }
}
