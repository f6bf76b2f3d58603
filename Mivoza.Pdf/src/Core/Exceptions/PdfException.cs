/*
 * Exception type with internal constructors, so it is created inside the library and can
 * optionally wrap a causing exception.
 */
using System;

namespace Mivoza.Pdf.Core.Exceptions
{
    public class PdfException : Exception
    {
        /// <summary>
        /// Chains to the two-argument constructor with no inner exception.
        /// </summary>
        internal PdfException(string message)
            : this(message, null) { }

        internal PdfException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
