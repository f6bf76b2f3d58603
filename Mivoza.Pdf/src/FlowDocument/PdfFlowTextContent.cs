using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Represent PDF flow text content: formatted text laid out in lines inside the margins, which
    /// is divided between its lines where it runs past the bottom of a page.
    /// </summary>
    public class PdfFlowTextContent : PdfFlowContent
    {
        #region fields

        protected PdfFormattedContent formattedContent;

        #endregion

        #region constructs

        /// <summary>
        /// Represent PDF flow text content.
        /// </summary>
        /// <param name="content">The formatted text.</param>
        public PdfFlowTextContent(PdfFormattedContent content)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            formattedContent = content;
        }
        #endregion

        #region internal properties

        /// <summary>
        /// The formatted text of the content.
        /// </summary>
        internal PdfFormattedContent FreeResource
        {
            get { return formattedContent; }
        }
        #endregion

        #region public methods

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
                contentHeight = formattedContent.GetHeight(GetInnerWidth(width)) + GetMarginsHeight();
            }
            return contentHeight;
        }
        #endregion

        #region internal methods

        /// <summary>
        /// Returns the lines that fit in the height and the rest as two contents; {this, null}
        /// when all fit and {null, this} when no line does.
        /// </summary>
        internal override PdfFlowContent[] ListResource(double width, double height)
        {
            PdfFormattedContent[] parts = formattedContent.Split(GetInnerWidth(width), height - GetMarginsHeight());
            if (parts[1] == null || parts[0] == null)
            {
                return new PdfFlowContent[] { parts[0] != null ? this : null, parts[1] != null ? this : null };
            }
            PdfFlowTextContent first = new PdfFlowTextContent(parts[0]);
            first.CopyLayout(this);
            PdfFlowTextContent rest = new PdfFlowTextContent(parts[1]);
            rest.CopyLayout(this);
            return new PdfFlowContent[] { first, rest };
        }

        /// <summary>
        /// The text takes the full width and is as high as its lines; the page driver divides the
        /// text before, so it always reports that it fits.
        /// </summary>
        internal override int HideActivator(double left, double top, double availableWidth, double availableHeight, PdfVisualRectangle[] contentArea, ref double drawnHeight)
        {
            drawnHeight = SetContentArea(contentArea, left, top, availableWidth, formattedContent.GetHeight(GetInnerWidth(availableWidth)));
            return 1;
        }

        internal override void SaveOptions(PdfGraphics graphics, double left, double top, double width, double height, PdfVisualRectangle[] contentArea)
        {
            PdfPage page = graphics.BuildBuilder as PdfPage;
            OnBeforeContentDraw(page, contentArea);
            DrawBackground(graphics, contentArea[1]);
            formattedContent.Draw(graphics, contentArea[0].Left, contentArea[0].Top, contentArea[0].Width);
            OnAfterContentDraw(page, contentArea);
        }

        #endregion
    }
}
