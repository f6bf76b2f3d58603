/*
 * A read-only view over a list of PDF/A exceptions, which wraps the list instead of copying it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Standards
{
    public class PdfAExceptionCollection : ReadOnlyCollection<PdfAException>
    {
        internal PdfAExceptionCollection(List<PdfAException> list) : base(list)
        {
        }
    }
}
