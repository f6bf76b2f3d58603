/*
 * Configures the two-of-five base barcode for a digits-only variant, with its own start and stop
 * symbols, a wide-to-narrow ratio of 2 and a width pattern for each digit. Initialize does not
 * call base.Initialize, so every setting used here is assigned directly.
 */
namespace Mivoza.Pdf.Graphics
{
    public class PdfCoop25Barcode : PdfCode25Barcode
    {
        public PdfCoop25Barcode() : base ()
        {
        }

        public PdfCoop25Barcode(string data) : base (data)
        {
        }

        protected override void Initialize()
        {
            startSymbol = 'þ';
            stopSymbol = 'ÿ';
            allowedSymbols = "0123456789";
            wideToNarrowRatio = 2d;
            // Each entry holds the character, its numeric value and its element widths; every
            // digit's five widths contain exactly two 2s and three 1s, as in 5 with 1,2,1,2,1.
            managerCount['0'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('0', 0, new byte[] { 2, 2, 1, 1, 1 });
            managerCount['1'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('1', 1, new byte[] { 1, 1, 1, 2, 2 });
            managerCount['2'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('2', 2, new byte[] { 1, 1, 2, 1, 2 });
            managerCount['3'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('3', 3, new byte[] { 1, 1, 2, 2, 1 });
            managerCount['4'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('4', 4, new byte[] { 1, 2, 1, 1, 2 });
            managerCount['5'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('5', 5, new byte[] { 1, 2, 1, 2, 1 });
            managerCount['6'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('6', 6, new byte[] { 1, 2, 2, 1, 1 });
            managerCount['7'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('7', 7, new byte[] { 2, 1, 1, 1, 2 });
            managerCount['8'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('8', 8, new byte[] { 2, 1, 1, 2, 1 });
            managerCount['9'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('9', 9, new byte[] { 2, 1, 2, 1, 1 });
            // Start and stop carry value 0 and three widths each, 2,1,2 and 1,2,2.
            managerCount['þ'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('þ', 0, new byte[] { 2, 1, 2 });
            managerCount['ÿ'] = new global::Mivoza.Pdf.NetStandard.BarcodeCharacter('ÿ', 0, new byte[] { 1, 2, 2 });
        }
    }
}
