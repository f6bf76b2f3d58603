/*
 * Event data that carries the page an event concerns, set once at construction and read-only
 * afterwards.
 */
namespace Mivoza.Pdf.FlowDocument
{
    public class PdfFlowPageEventArgs : System.EventArgs
    {
        private PdfPage _page;

        internal PdfFlowPageEventArgs(PdfPage p)
        {
            _page = p;
        }

        public PdfPage Page
        {
            get
            {
                return _page;
            }
        }
    }
}
