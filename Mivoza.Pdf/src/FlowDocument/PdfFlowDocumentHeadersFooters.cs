/*
 * Stores main, even-page and first-page variants of the header and footer, and picks the one that
 * applies to a page from its first and even flags. Setting a main entry overwrites both of its
 * variants, so variants must be assigned after the main one to survive. CopyStream and CopyAction
 * then give the first-page variant priority over the even-page one.
 */
namespace Mivoza.Pdf.FlowDocument
{
    public class PdfFlowDocumentHeadersFooters
    {
        private PdfFlowDocumentHeader _header;
        private PdfFlowDocumentHeader _evenHeader;
        private PdfFlowDocumentHeader _firstHeader;
        private PdfFlowDocumentFooter _footer;
        private PdfFlowDocumentFooter _evenFooter;
        private PdfFlowDocumentFooter _firstFooter;

        public PdfFlowDocumentHeadersFooters()
        {
        }

        public PdfFlowDocumentHeader MainHeader
        {
            get
            {
                return _header;
            }
            // Assigning here also replaces the even and first variants, e.g. setting
            // FirstPageHeader and then MainHeader leaves the first page with the main header.
            set
            {
                _header = value;
                _evenHeader = value;
                _firstHeader = value;
            }
        }

        public PdfFlowDocumentHeader EvenPagesHeader
        {
            get
            {
                return _evenHeader;
            }
            set
            {
                _evenHeader = value;
            }
        }

        public PdfFlowDocumentHeader FirstPageHeader
        {
            get
            {
                return _firstHeader;
            }
            set
            {
                _firstHeader = value;
            }
        }

        public PdfFlowDocumentFooter MainFooter
        {
            get
            {
                return _footer;
            }
            set
            {
                _footer = value;
                _evenFooter = value;
                _firstFooter = value;
            }
        }

        public PdfFlowDocumentFooter EvenPagesFooter
        {
            get
            {
                return _evenFooter;
            }
            set
            {
                _evenFooter = value;
            }
        }

        public PdfFlowDocumentFooter FirstPageFooter
        {
            get
            {
                return _firstFooter;
            }
            set
            {
                _firstFooter = value;
            }
        }

        /// <summary>
        /// Returns null when nothing was assigned, since the fields start null. A page that is both
        /// first and even gets the first-page header, and only pages that are neither fall back to
        /// the main one.
        /// </summary>
        internal PdfFlowDocumentHeader CopyStream(bool firstPage, bool evenPage)
        {
            PdfFlowDocumentHeader header = _header;

            if (firstPage)
            {
                header = _firstHeader;
            }
            else if (evenPage)
            {
                header = _evenHeader;
            }

            return header;
        }

        /// <summary>
        /// Same selection as CopyStream, applied to footers.
        /// </summary>
        internal PdfFlowDocumentFooter CopyAction(bool firstPage, bool evenPage)
        {
            PdfFlowDocumentFooter footer = _footer;

            if (firstPage)
            {
                footer = _firstFooter;
            }
            else if (evenPage)
            {
                footer = _evenFooter;
            }

            return footer;
        }
    }
}
