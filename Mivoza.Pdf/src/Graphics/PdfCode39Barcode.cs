namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Code 39: the digits, capital letters, space and "-.$/+%", each symbol nine elements of
    /// which three are wide, framed by '*' and separated by a narrow gap. The optional check
    /// character is the sum of the symbol values modulo 43.
    /// </summary>
    public class PdfCode39Barcode : Pdf1DBarcode
    {
        /// <summary>
        /// This is set to 3.0 in Initialize. It scales both the measured width and the drawn width,
        /// so the two always agree.
        /// </summary>
        protected double wideToNarrowRatio;

        public PdfCode39Barcode()
        {
        }

        public PdfCode39Barcode(string data) : base(data)
        {
        }

        /// <summary>
        /// How many times a narrow element a wide one is; 3 by default.
        /// </summary>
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
            startSymbol = '*';
            stopSymbol = '*';
            // '*' is left out of this list because it only frames the data.
            allowedSymbols = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
            wideToNarrowRatio = 3.0;
            // Each entry holds the character, its check value and its nine elements, bar first;
            // 3 marks a wide element. The start/stop '*' takes no part in the check sum.
            managerCount['0'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('0', 0, new byte[9] { 1, 1, 1, 3, 3, 1, 3, 1, 1 });
            managerCount['1'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('1', 1, new byte[9] { 3, 1, 1, 3, 1, 1, 1, 1, 3 });
            managerCount['2'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('2', 2, new byte[9] { 1, 1, 3, 3, 1, 1, 1, 1, 3 });
            managerCount['3'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('3', 3, new byte[9] { 3, 1, 3, 3, 1, 1, 1, 1, 1 });
            managerCount['4'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('4', 4, new byte[9] { 1, 1, 1, 3, 3, 1, 1, 1, 3 });
            managerCount['5'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('5', 5, new byte[9] { 3, 1, 1, 3, 3, 1, 1, 1, 1 });
            managerCount['6'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('6', 6, new byte[9] { 1, 1, 3, 3, 3, 1, 1, 1, 1 });
            managerCount['7'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('7', 7, new byte[9] { 1, 1, 1, 3, 1, 1, 3, 1, 3 });
            managerCount['8'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('8', 8, new byte[9] { 3, 1, 1, 3, 1, 1, 3, 1, 1 });
            managerCount['9'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('9', 9, new byte[9] { 1, 1, 3, 3, 1, 1, 3, 1, 1 });
            managerCount['A'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('A', 10, new byte[9] { 3, 1, 1, 1, 1, 3, 1, 1, 3 });
            managerCount['B'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('B', 11, new byte[9] { 1, 1, 3, 1, 1, 3, 1, 1, 3 });
            managerCount['C'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('C', 12, new byte[9] { 3, 1, 3, 1, 1, 3, 1, 1, 1 });
            managerCount['D'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('D', 13, new byte[9] { 1, 1, 1, 1, 3, 3, 1, 1, 3 });
            managerCount['E'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('E', 14, new byte[9] { 3, 1, 1, 1, 3, 3, 1, 1, 1 });
            managerCount['F'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('F', 15, new byte[9] { 1, 1, 3, 1, 3, 3, 1, 1, 1 });
            managerCount['G'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('G', 16, new byte[9] { 1, 1, 1, 1, 1, 3, 3, 1, 3 });
            managerCount['H'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('H', 17, new byte[9] { 3, 1, 1, 1, 1, 3, 3, 1, 1 });
            managerCount['I'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('I', 18, new byte[9] { 1, 1, 3, 1, 1, 3, 3, 1, 1 });
            managerCount['J'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('J', 19, new byte[9] { 1, 1, 1, 1, 3, 3, 3, 1, 1 });
            managerCount['K'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('K', 20, new byte[9] { 3, 1, 1, 1, 1, 1, 1, 3, 3 });
            managerCount['L'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('L', 21, new byte[9] { 1, 1, 3, 1, 1, 1, 1, 3, 3 });
            managerCount['M'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('M', 22, new byte[9] { 3, 1, 3, 1, 1, 1, 1, 3, 1 });
            managerCount['N'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('N', 23, new byte[9] { 1, 1, 1, 1, 3, 1, 1, 3, 3 });
            managerCount['O'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('O', 24, new byte[9] { 3, 1, 1, 1, 3, 1, 1, 3, 1 });
            managerCount['P'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('P', 25, new byte[9] { 1, 1, 3, 1, 3, 1, 1, 3, 1 });
            managerCount['Q'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('Q', 26, new byte[9] { 1, 1, 1, 1, 1, 1, 3, 3, 3 });
            managerCount['R'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('R', 27, new byte[9] { 3, 1, 1, 1, 1, 1, 3, 3, 1 });
            managerCount['S'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('S', 28, new byte[9] { 1, 1, 3, 1, 1, 1, 3, 3, 1 });
            managerCount['T'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('T', 29, new byte[9] { 1, 1, 1, 1, 3, 1, 3, 3, 1 });
            managerCount['U'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('U', 30, new byte[9] { 3, 3, 1, 1, 1, 1, 1, 1, 3 });
            managerCount['V'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('V', 31, new byte[9] { 1, 3, 3, 1, 1, 1, 1, 1, 3 });
            managerCount['W'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('W', 32, new byte[9] { 3, 3, 3, 1, 1, 1, 1, 1, 1 });
            managerCount['X'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('X', 33, new byte[9] { 1, 3, 1, 1, 3, 1, 1, 1, 3 });
            managerCount['Y'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('Y', 34, new byte[9] { 3, 3, 1, 1, 3, 1, 1, 1, 1 });
            managerCount['Z'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('Z', 35, new byte[9] { 1, 3, 3, 1, 3, 1, 1, 1, 1 });
            managerCount['-'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('-', 36, new byte[9] { 1, 3, 1, 1, 1, 1, 3, 1, 3 });
            managerCount['.'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('.', 37, new byte[9] { 3, 3, 1, 1, 1, 1, 3, 1, 1 });
            managerCount[' '] = new Mivoza.Pdf.NetStandard.BarcodeCharacter(' ', 38, new byte[9] { 1, 3, 3, 1, 1, 1, 3, 1, 1 });
            managerCount['$'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('$', 39, new byte[9] { 1, 3, 1, 3, 1, 3, 1, 1, 1 });
            managerCount['/'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('/', 40, new byte[9] { 1, 3, 1, 3, 1, 1, 1, 3, 1 });
            managerCount['+'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('+', 41, new byte[9] { 1, 3, 1, 1, 1, 3, 1, 3, 1 });
            managerCount['%'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('%', 42, new byte[9] { 1, 1, 1, 3, 1, 3, 1, 3, 1 });
            // '*' has value 43. A remainder modulo 43 runs from 0 to 42, so '*' can never be
            // picked as the check character.
            managerCount['*'] = new Mivoza.Pdf.NetStandard.BarcodeCharacter('*', 43, new byte[9] { 1, 3, 1, 1, 3, 1, 3, 1, 1 });
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            if (enableCheckSum)
            {
                int total = 0;
                string codedData = GetDataToEncode(data);
                // Characters missing from managerCount add nothing to the total.
                for (int index = 0; index < codedData.Length; index++)
                {
                    Mivoza.Pdf.NetStandard.BarcodeCharacter value;
                    if (managerCount.TryGetValue(codedData[index], out value))
                    {
                        total += value.Value;
                    }
                }

                // For "CODE" the total is 12 + 24 + 13 + 14 = 63, and 63 % 43 = 20, which the
                // table gives to 'K'.
                char checkSymbol = GetSymbolByValue(total % 43);
                // A zero char is taken to mean no symbol, and then no check character is added.
                if (checkSymbol != 0)
                {
                    return new char[] { checkSymbol };
                }
            }

            return null;
        }

        internal override double InsertAction(char symbol)
        {
            Mivoza.Pdf.NetStandard.BarcodeCharacter value;
            if (!managerCount.TryGetValue(symbol, out value) || value == null)
            {
                // A symbol that is not in the table takes no width.
                return 0.0;
            }

            return value.GetWidth(wideToNarrowRatio);
        }

        internal override double ReplaceContext(char symbol, double x, double y, double height, double narrowBarWidth)
        {
            Mivoza.Pdf.NetStandard.BarcodeCharacter value = managerCount[symbol];
            double start = x;
            // x is moved into absolute position by adding left. The start value is kept so the
            // return value is the advance alone.
            x = left + x;
            if (value != null)
            {
                for (int i = 0; i < value.Pattern.Length; i++)
                {
                    // Elements above 1 are wide and take the ratio times the narrow width; even
                    // positions are bars, odd positions spaces.
                    double width = value.Pattern[i] > 1 ? narrowBarWidth * wideToNarrowRatio : narrowBarWidth;
                    // Bars are narrowed by barWidthReduction and centred in their slot. A bar no
                    // wider than the reduction is not drawn, but x still advances so the spacing
                    // is kept.
                    if (i % 2 == 0 && width - barWidthReduction > 0)
                    {
                        currentName.FillRectangle(x + barWidthReduction / 2.0, y, width - barWidthReduction, height, barColor);
                    }
                    x += width;
                }
            }

            // This returns the advance for the symbol. With a narrow width of 1 and a ratio of 3,
            // six narrow and three wide elements give 6 + 9 = 15.
            return x - left - start;
        }
    }
}
