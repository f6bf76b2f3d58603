using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents USPS FIM barcode.
    /// </summary>
    public class PdfUspsFimBarcode : Pdf1DBarcode
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUspsFimBarcode"/> class.
        /// </summary>
        public PdfUspsFimBarcode()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUspsFimBarcode"/> class with the specified data to encode.
        /// </summary>
        /// <param name="data">The data to encode using Universal Product Code (USPS FIM). Available symbols: A,B,C,D.</param>
        public PdfUspsFimBarcode(string data)
            :
            base(data)
        {

        }

        #endregion
        #region Methods

        /// <summary>
        /// Performs additional custom actions when the Barcode object creates.
        /// </summary>
        protected override void Initialize()
        {
            // FIM has no start or stop symbols, no check digit and no printed text; the single
            // letter alone selects the bar pattern.
            startSymbol = '\0';
            stopSymbol = '\0';
            enableCheckSum = false;
            showCheckSum = false;
            allowedSymbols = "ABCD";
            intercharacterGapSize = 0;
            // Exactly one character, one of A, B, C or D.
            requiredLength = new int[] { 1 };
            barcodeTextPosition = PdfBarcodeTextPosition.None;

            // Each letter maps to a fixed pattern of element widths; patterns differ in length, so
            // the four codes have different total widths.
            managerCount['A'] = new BarcodeCharacter('A', 0, new byte[] { 1, 1, 1, 5, 1, 5, 1, 1, 1 });
            managerCount['B'] = new BarcodeCharacter('B', 1, new byte[] { 1, 3, 1, 1, 1, 3, 1, 1, 1, 3, 1 });
            managerCount['C'] = new BarcodeCharacter('C', 2, new byte[] { 1, 1, 1, 3, 1, 3, 1, 3, 1, 1, 1 });
            managerCount['D'] = new BarcodeCharacter('D', 3, new byte[] { 1, 1, 1, 1, 1, 3, 1, 3, 1, 1, 1, 1, 1 });
        }

        #endregion
    }
}
