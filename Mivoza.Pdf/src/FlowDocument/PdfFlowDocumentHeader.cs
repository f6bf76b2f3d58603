/*
 * Mirrors the footer holder for headers: a content collection created once and filled in place, a
 * top margin, and left and right extensions.
 */
namespace Mivoza.Pdf.FlowDocument
{
    public class PdfFlowDocumentHeader
    {
        private PdfFlowContentCollection _content;
        private double _topMargin;
        private double _extendLeft;
        private double _extendRight;

        public PdfFlowDocumentHeader()
        {
            _content = new PdfFlowContentCollection();
        }

        public PdfFlowContentCollection Content
        {
            get
            {
                return _content;
            }
        }

        /// <summary>
        /// Like the other two setters, this accepts any double without range checks, and the field
        /// starts at zero.
        /// </summary>
        public double TopMargin
        {
            get
            {
                return _topMargin;
            }
            set
            {
                _topMargin = value;
            }
        }

        public double ExtendLeft
        {
            get
            {
                return _extendLeft;
            }
            set
            {
                _extendLeft = value;
            }
        }

        public double ExtendRight
        {
            get
            {
                return _extendRight;
            }
            set
            {
                _extendRight = value;
            }
        }
    }
}
