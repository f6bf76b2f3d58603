/*
 * Check box widget that adds no members to PdfCheckWidget; one constructor creates a new widget,
 * the other wraps an existing dictionary.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Annotations;


namespace Mivoza.Pdf.Forms
{
	public class PdfCheckBoxWidget : PdfCheckWidget
	{
        public PdfCheckBoxWidget()
        {
        }

        internal PdfCheckBoxWidget(PdfCosDictionary widgetDictionary)
            : base(widgetDictionary)
        {
        }
	}
}
