/*
 * Defines page content whose constructor hands its layer dictionary unchanged to the
 * PdfPageContent base.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content
{
    public class PdfPageOptionalContent : PdfPageContent
    {
        internal PdfPageOptionalContent(PdfCosDictionary layerDictionary) : base(layerDictionary)
        {
        }
    }
}
