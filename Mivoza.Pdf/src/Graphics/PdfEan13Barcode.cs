/*
 * Configures the shared EAN encoder for 13-digit symbols: a required data length of 12, splitting
 * enabled, and groups of six digits both encoded and displayed.
 */
namespace Mivoza.Pdf.Graphics
{
    public class PdfEan13Barcode : PdfEanBarcode
    {
        public PdfEan13Barcode() : base ()
        {
        }

        public PdfEan13Barcode(string data) : base (data)
        {
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            separateCheckDigit = false;
            splitData = true;
            requiredLength = new int[] { 12 };
            groupEncodeCount = 6;
            groupDisplayCount = 6;
        }
    }
}
