/*
 * Draws a digits-only one-dimensional barcode that brackets the data with two special start and
 * stop characters and can append one weighted check digit. Initialize fills the character table
 * that both measuring and drawing read: InsertAction asks each entry for its total width, and
 * ReplaceContext walks the same pattern to paint the bars. Both use wideToNarrowRatio, so changing
 * it changes the measured and the drawn widths together.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Graphics
{
    public class PdfCode25Barcode : Pdf1DBarcode
    {
        /// <summary>
        /// Multiplier applied to pattern entries greater than 1 when measuring and drawing;
        /// Initialize sets it to 3.0.
        /// </summary>
        protected double wideToNarrowRatio;

        public PdfCode25Barcode()
        {
        }

        public PdfCode25Barcode(string data) : base(data)
        {
        }

        public double WideToNarrowRatio
        {
            get
            {
                return wideToNarrowRatio;
            }
            set
            {
                wideToNarrowRatio = value;
            }
        }

        protected override void Initialize()
        {
            startSymbol = 'þ';
            stopSymbol = 'ÿ';
            allowedSymbols = "0123456789";
            wideToNarrowRatio = 3.0;
            // ReplaceContext draws even positions of each pattern as bars and odd positions as
            // gaps; the start and stop entries have five elements, not nine.
            managerCount['0'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('0', 0, new byte[9] { 1, 1, 1, 1, 3, 1, 3, 1, 1 });
            managerCount['1'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('1', 1, new byte[9] { 3, 1, 1, 1, 1, 1, 1, 1, 3 });
            managerCount['2'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('2', 2, new byte[9] { 1, 1, 3, 1, 1, 1, 1, 1, 3 });
            managerCount['3'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('3', 3, new byte[9] { 3, 1, 3, 1, 1, 1, 1, 1, 1 });
            managerCount['4'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('4', 4, new byte[9] { 1, 1, 1, 1, 3, 1, 1, 1, 3 });
            managerCount['5'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('5', 5, new byte[9] { 3, 1, 1, 1, 3, 1, 1, 1, 1 });
            managerCount['6'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('6', 6, new byte[9] { 1, 1, 3, 1, 3, 1, 1, 1, 1 });
            managerCount['7'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('7', 7, new byte[9] { 1, 1, 1, 1, 1, 1, 3, 1, 3 });
            managerCount['8'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('8', 8, new byte[9] { 3, 1, 1, 1, 1, 1, 3, 1, 1 });
            managerCount['9'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('9', 9, new byte[9] { 1, 1, 3, 1, 1, 1, 3, 1, 1 });
            managerCount['þ'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('þ', 0, new byte[5] { 3, 1, 3, 1, 1 });
            managerCount['ÿ'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('ÿ', 0, new byte[5] { 3, 1, 1, 1, 3 });
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            if (enableCheckSum)
            {
                char[] array = new char[1];
                int num = 0;
                bool flag = true;
                // Weights alternate 3 and 1, starting from the rightmost digit; for data "12", '2'
                // gives 6 and '1' gives 1, so the sum is 7 and the check digit is 10 - 7 = 3.
                for (int num2 = data.Length - 1; num2 >= 0; num2--)
                {
                    int num3 = flag ? 3 : 1;
                    // Subtracting 48 maps the characters '0' to '9' onto 0 to 9.
                    int num4 = data[num2] - 48;
                    num += num4 * num3;
                    flag = !flag;
                }

                // A sum already divisible by 10 yields '0' rather than the character for 10.
                if (num % 10 == 0)
                {
                    array[0] = '0';
                }
                else
                {
                    array[0] = (char)(48 + (10 - num % 10));
                }

                return array;
            }

            // Null means no check symbols when checksums are disabled.
            return null;
        }

        internal override double InsertAction(char symbol)
        {
            Mivoza.Pdf.NetStandard.BarcodeCharacter value = managerCount[symbol];
            // A symbol with no table entry adds zero width.
            if (value == null)
            {
                return 0.0;
            }

            return value.GetWidth(wideToNarrowRatio);
        }

        internal override double ReplaceContext(char symbol, double x, double y, double height, double narrowBarWidth)
        {
            Mivoza.Pdf.NetStandard.BarcodeCharacter value = managerCount[symbol];
            // num keeps the caller-relative start, so the return value excludes the left offset
            // added below.
            double num = x;
            x = left + x;
            if (value != null)
            {
                for (int i = 0; i < value.Pattern.Length; i++)
                {
                    // Even indexes paint a bar; odd indexes only advance over a gap.
                    if (i % 2 == 0)
                    {
                        if (value.Pattern[i] > 1)
                        {
                            // The bar is narrowed by barWidthReduction and shifted by half of it,
                            // which keeps it centered in its slot while the advance stays the full
                            // slot width.
                            currentName.FillRectangle(x + barWidthReduction / 2.0, y, narrowBarWidth * wideToNarrowRatio - barWidthReduction, height, barColor);
                            x += narrowBarWidth * wideToNarrowRatio;
                        }
                        else
                        {
                            currentName.FillRectangle(x + barWidthReduction / 2.0, y, narrowBarWidth - barWidthReduction, height, barColor);
                            x += narrowBarWidth;
                        }
                    }
                    else if (value.Pattern[i] > 1)
                    {
                        x += narrowBarWidth * wideToNarrowRatio;
                    }
                    else
                    {
                        x += narrowBarWidth;
                    }
                }
            }

            // Returns the horizontal advance. For the pattern 3,1,3,1,1 with narrow width 1 and
            // ratio 3, this is 3+1+3+1+1 = 9.
            return x - left - num;
        }
    }
}
