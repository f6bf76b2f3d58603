using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Graphics.FormattedContent
{
    /// <summary>
    /// The blocks of a formatted paragraph or line, in order.
    /// </summary>
    public class PdfFormattedBlockCollection : Collection<PdfFormattedBlock>
    {
        public PdfFormattedBlockCollection()
        {
        }
    }
}
