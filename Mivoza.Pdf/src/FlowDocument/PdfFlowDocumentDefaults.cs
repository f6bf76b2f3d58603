/*
 * Groups document-wide settings: a page defaults object created once and exposed without a setter,
 * so callers edit it in place, plus a tagging switch that starts off.
 */
namespace Mivoza.Pdf.FlowDocument
{
    public class PdfFlowDocumentDefaults
    {
        private PdfFlowPageDefaults _pageDefaults;
        private bool _tagged;

        public PdfFlowDocumentDefaults()
        {
            _pageDefaults = new PdfFlowPageDefaults();
        }

        public PdfFlowPageDefaults PageDefaults
        {
            get
            {
                return _pageDefaults;
            }
        }

        public bool EnableAutomaticTagging
        {
            get
            {
                return _tagged;
            }
            set
            {
                _tagged = value;
            }
        }
    }
}
