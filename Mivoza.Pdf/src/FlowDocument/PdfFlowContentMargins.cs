using System;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Represents margins for flow contents.
    /// </summary>
    public class PdfFlowContentMargins
    {
        private double left;
        private double right;
        private double top;
        private double bottom;

        /// <summary>
        /// Initializes new instance of the PdfFlowContentMargins class.
        /// </summary>
        public PdfFlowContentMargins()
            : this(0)
        {
        }

        /// <summary>
        /// Initializes new instance of the PdfFlowContentMargins class.
        /// </summary>
        /// <param name="margins">Margins for each side.</param>
        public PdfFlowContentMargins(double margins)
            : this(margins, margins, margins, margins)
        {
        }

        /// <summary>
        /// Initializes new instance of the PdfFlowContentMargins class.
        /// </summary>
        /// <param name="left">Left margin.</param>
        /// <param name="right">Right margin.</param>
        /// <param name="top">Top margin.</param>
        /// <param name="bottom">Bottom margin.</param>
        public PdfFlowContentMargins(double left, double right, double top, double bottom)
        {
            // The values are stored as given, with no check, so negative or NaN margins are
            // accepted here.
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        /// <summary>
        /// Initializes new instance of the PdfFlowContentMargins class.
        /// </summary>
        /// <param name="margins">Margins values to copy.</param>
        public PdfFlowContentMargins(PdfFlowContentMargins margins)
        {
            // A null source is rejected up front rather than failing with a NullReferenceException
            // on the first field read.
            if (margins == null)
                throw new ArgumentNullException("margins");

            // The four doubles are copied by value, so later changes to either instance leave the
            // other unchanged.
            this.left = margins.left;
            this.right = margins.right;
            this.top = margins.top;
            this.bottom = margins.bottom;
        }

        /// <summary>
        /// Gets or sets the left margin of the content.
        /// </summary>
        public double Left
        {
            // The setters also skip validation, and changes to one instance affect every holder of
            // the same reference.
            get { return this.left; }
            set { this.left = value; }
        }

        /// <summary>
        /// Gets or sets the right margin of the content.
        /// </summary>
        public double Right
        {
            get { return this.right; }
            set { this.right = value; }
        }

        /// <summary>
        /// Gets or sets the top margin of the content.
        /// </summary>
        public double Top
        {
            get { return this.top; }
            set { this.top = value; }
        }

        /// <summary>
        /// Gets or sets the bottom margin of the content.
        /// </summary>
        public double Bottom
        {
            get { return this.bottom; }
            set { this.bottom = value; }
        }
    }
}
