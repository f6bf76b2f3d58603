/*
 * Configures the shared EAN encoder for 8-digit symbols, with a required data length of 7, groups
 * of four digits, no first digit and its own data layout.
 */
using System.Text;

namespace Mivoza.Pdf.Graphics
{
    public class PdfEan8Barcode : PdfEanBarcode
    {
        public PdfEan8Barcode() : base ()
        {
        }

        public PdfEan8Barcode(string data) : base (data)
        {
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            separateCheckDigit = false;
            splitData = true;
            requiredLength = new int[] { 7 };
            groupEncodeCount = 4;
            groupDisplayCount = 4;
        }

        protected override string GetFirstDigit()
        {
            return "";
        }

        /// <summary>
        /// Turns the first four digit characters into raw values by subtracting 48, the code of
        /// '0', so '7' (55) becomes char 7; then appends middleSymbol and the rest unchanged. Input
        /// under four characters throws.
        /// </summary>
        protected override string GetDataToEncode(string originalData)
        {
            StringBuilder dataBuilder = new StringBuilder();
            for (int i = 0; i < 4; i++)
            {
                int barcodeValue = ((int) originalData[i]) - 48;
                dataBuilder.Append((char) barcodeValue);
            }
            dataBuilder.Append(middleSymbol);
            dataBuilder.Append(originalData.Substring(4));
            return dataBuilder.ToString();
        }
    }
}
