/*
 * Page event data that also carries the page defaults object passed in by the caller, exposed
 * read-only by reference.
 */
namespace Mivoza.Pdf.FlowDocument
{
    public class PdfFlowPageCreatedEventArgs : PdfFlowPageEventArgs
    {
        private PdfFlowPageDefaults _pageDefaults;

        internal PdfFlowPageCreatedEventArgs(PdfPage p, PdfFlowPageDefaults pageDefaults) : base(p)
        {
            _pageDefaults = pageDefaults;
        }

        public PdfFlowPageDefaults PageDefaults
        {
            get
            {
                return _pageDefaults;
            }
        }
    }
}
