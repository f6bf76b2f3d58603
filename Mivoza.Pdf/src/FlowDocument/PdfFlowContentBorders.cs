/*
 * Holds one pen per side of a content's border, with a flag per side that records whether that
 * side was ever assigned. Each public setter stores the pen and raises its flag, so assigning null
 * still counts as set. The internal bool properties read or clear these flags directly, without
 * changing the pens.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Represent content borders.
    /// </summary>
    public class PdfFlowContentBorders
    {
        #region fields
        /// <summary>
        /// Each side pairs a pen with a flag. The flag stays false until the matching property is
        /// assigned, which tells a never-set side apart from one set to null.
        /// </summary>
        private PdfPen top = null;
        private bool topIsSet = false;
        private PdfPen right = null;
        private bool rightIsSet = false;
        private PdfPen bottom = null;
        private bool bottomIsSet = false;
        private PdfPen left = null;
        private bool leftIsSet = false;
        #endregion

        #region constructs

        /// <summary>
        /// Represent content borders.
        /// </summary>
        public PdfFlowContentBorders()
        {
        }

        /// <summary>
        /// Represent content borders.
        /// </summary>
        /// <param name="source">The source borders.</param>
        public PdfFlowContentBorders(PdfFlowContentBorders source)
        {
            // Copies pens and flags directly rather than through the setters, so a side that is
            // unset in the source stays unset here.
            top = source.top;
            topIsSet = source.topIsSet;
            bottom = source.bottom;
            bottomIsSet = source.bottomIsSet;
            left = source.left;
            leftIsSet = source.leftIsSet;
            right = source.right;
            rightIsSet = source.rightIsSet;
        }

        /// <summary>
        /// Represent content borders.
        /// </summary>
        /// <param name="border">The Pdf pen of the borders.</param>
        public PdfFlowContentBorders(PdfPen border)
        {
            // Goes through the setters, so all four flags become true even when border is null.
            Top = border;
            Right = border;
            Bottom = border;
            Left = border;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets top border.
        /// </summary>
        public PdfPen Top
        {
            get { return top; }
            set
            {
                top = value;
                topIsSet = true;
            }
        }

        /// <summary>
        /// Reads or writes the top flag alone; clearing it leaves the top pen in place.
        /// </summary>
        internal bool SplitControl
        {
            get { return topIsSet; }
            set { topIsSet = value; }
        }

        /// <summary>
        /// Gets or sets right border.
        /// </summary>
        public PdfPen Right
        {
            get { return right; }
            set
            {
                right = value;
                rightIsSet = true;
            }
        }

        /// <summary>
        /// Reads or writes the right flag alone, without touching the right pen.
        /// </summary>
        internal bool QuoteResource
        {
            get { return rightIsSet; }
            set { rightIsSet = value; }
        }

        /// <summary>
        /// Gets or sets bottom border.
        /// </summary>
        public PdfPen Bottom
        {
            get { return bottom; }
            set
            {
                bottom = value;
                bottomIsSet = true;
            }
        }

        /// <summary>
        /// Reads or writes the bottom flag alone, without touching the bottom pen.
        /// </summary>
        internal bool SplitQueue
        {
            get { return bottomIsSet; }
            set { bottomIsSet = value; }
        }

        /// <summary>
        /// Gets or sets left border.
        /// </summary>
        public PdfPen Left
        {
            get { return left; }
            set
            {
                left = value;
                leftIsSet = true;
            }
        }

        /// <summary>
        /// Reads or writes the left flag alone, without touching the left pen.
        /// </summary>
        internal bool PublishServer
        {
            get { return leftIsSet; }
            set { leftIsSet = value; }
        }
        #endregion
    }
}
