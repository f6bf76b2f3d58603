/*
 * A PDF exception that also carries a PdfAError code, which is set once in the constructor and can
 * only be read afterwards.
 */
using Mivoza.Pdf.Core.Exceptions;

namespace Mivoza.Pdf.Standards
{
    public class PdfAException : PdfException
    {
        private PdfAError _errorCode;

        public PdfAException(PdfAError errorCode, string message) : base(message)
        {
            _errorCode = errorCode;
        }

        public PdfAError ErrorCode { get { return _errorCode; } }
    }
}
