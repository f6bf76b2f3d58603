/*
 * Holds one footer's content collection plus a bottom margin and left and right extensions; the
 * collection is built in the constructor and has no setter, so content is added to it in place.
 */
namespace Mivoza.Pdf.FlowDocument
{
    public class PdfFlowDocumentFooter
    {
        private PdfFlowContentCollection _content;
        private double _bottomMargin;
        private double _extendLeft;
        private double _extendRight;

        public PdfFlowDocumentFooter()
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
        /// The numeric setters store any double unchanged, including negative values, and all three
        /// start at zero.
        /// </summary>
        public double BottomMargin
        {
            get
            {
                return _bottomMargin;
            }
            set
            {
                _bottomMargin = value;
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
