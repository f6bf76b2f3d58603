/*
 * An ordered, index-addressable list of content stream operators with the default Collection<T>
 * behavior.
 */
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfContentStreamOperatorCollection : Collection<PdfContentStreamOperator>
    {
        public PdfContentStreamOperatorCollection()
        { 
        }
    }
}
