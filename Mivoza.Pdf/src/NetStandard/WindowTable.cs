/*
 * Holds per-document state: page count, document stream, object-stream flag and security handler
 * set at construction, plus a settable standards formatter and cross-reference positions.
 */
using System;
using System.IO;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.Standards;

namespace Mivoza.Pdf.NetStandard
{
    internal class WindowTable
    {

        private PdfStandardFormatter m_pdfStandardFormatter;

        PdfSecurityHandler m_pdfSecurityHandler;

        private int m_pageCount;

        Stream m_documentStream;

        long[] m_xrefPositions;
        long m_xrefPosition;
        bool m_useObjectStream;
        /// <summary>
        /// The formatter and the position array start null and XrefPosition starts at 0 until set.
        /// </summary>
        internal WindowTable(int pageCount, Stream documentStream, PdfSecurityHandler pdfSecurityHandler, bool useObjectStream)
        {
            this.m_pageCount = pageCount;
            m_documentStream = documentStream;
            m_useObjectStream = useObjectStream;
            this.m_pdfSecurityHandler = pdfSecurityHandler;
        }
        internal Standards.PdfStandardFormatter PdfStandardsProcessor
        {
            get
            {
                return m_pdfStandardFormatter;
            }
            set
            {
                m_pdfStandardFormatter = value;
            }
        }

        internal int PageCount
        {
            get
            {
                return m_pageCount;
            }
        }

        internal Stream DocumentStream
        {
            get
            {
                return m_documentStream;
            }
        }

        internal PdfSecurityHandler PdfSecurityHandler
        {
            get
            {
                return m_pdfSecurityHandler;
            }
            set
            {
                m_pdfSecurityHandler = value;
            }
        }
        /// <summary>
        /// The getter returns the stored array itself, so changes made by a caller also change the
        /// array held here. The setter replaces the whole array.
        /// </summary>
        internal long[] XrefPositions
        {
            get
            {
                return m_xrefPositions;
            }
            set
            {
                m_xrefPositions = value;
            }
        }

        internal long XrefPosition
        {
            get
            {
                return m_xrefPosition;
            }
            set
            {
                m_xrefPosition = value;
            }
        }

        internal bool UseObjectStream
        {
            get
            {
                return m_useObjectStream;
            }
        }

        /// <summary>
        /// Resizes to contentLength + 1 entries, so indices 0 through contentLength are valid. For
        /// example, 5 gives six entries. Existing entries are kept up to the new length and new
        /// ones are 0. If the array is still null, a new one is created. The long is cast to int
        /// before resizing.
        /// </summary>
        internal void ModifyXrefPositions(long contentLength)
        {
            Array.Resize(ref m_xrefPositions, (int)(contentLength + 1));
        }

    }
}
