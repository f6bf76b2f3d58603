/*
 * Groups several PDF/A exceptions under one error code and message, and exposes them as a
 * read-only collection.
 */
using System.Collections.Generic;

namespace Mivoza.Pdf.Standards
{
    public class PdfAAggregateException : PdfAException
    {
        PdfAExceptionCollection _innerExceptions;

        internal PdfAAggregateException(PdfAError error, string message, List<PdfAException> exceptions) : base(error, message)
        {
            // The collection wraps the list that is passed in.
            _innerExceptions = new PdfAExceptionCollection(exceptions);
        }

        public PdfAExceptionCollection InnerExceptions { get { return _innerExceptions; } }
    }
}
