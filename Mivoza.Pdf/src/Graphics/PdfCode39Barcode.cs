namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Code 39: the digits, capital letters, space and "-.$/+%", each symbol nine elements of
    /// which three are wide, framed by '*' and separated by a narrow gap. The optional check
    /// character is the sum of the symbol values modulo 43.
    /// </summary>
    public class PdfCode39Barcode : Pdf1DBarcode
    {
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
            allowedSymbols = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
            wideToNarrowRatio = 3.0;
            // Each entry holds the character, its check value and its nine elements, bar first;
            // 3 marks a wide element. The start/stop '*' takes no part in the check sum.
            managerCount['0'] = new Mivoza.Pdf.NetStandard.ClientResolver('0', 0, new byte[9] { 1, 1, 1, 3, 3, 1, 3, 1, 1 });
            managerCount['1'] = new Mivoza.Pdf.NetStandard.ClientResolver('1', 1, new byte[9] { 3, 1, 1, 3, 1, 1, 1, 1, 3 });
            managerCount['2'] = new Mivoza.Pdf.NetStandard.ClientResolver('2', 2, new byte[9] { 1, 1, 3, 3, 1, 1, 1, 1, 3 });
            managerCount['3'] = new Mivoza.Pdf.NetStandard.ClientResolver('3', 3, new byte[9] { 3, 1, 3, 3, 1, 1, 1, 1, 1 });
            managerCount['4'] = new Mivoza.Pdf.NetStandard.ClientResolver('4', 4, new byte[9] { 1, 1, 1, 3, 3, 1, 1, 1, 3 });
            managerCount['5'] = new Mivoza.Pdf.NetStandard.ClientResolver('5', 5, new byte[9] { 3, 1, 1, 3, 3, 1, 1, 1, 1 });
            managerCount['6'] = new Mivoza.Pdf.NetStandard.ClientResolver('6', 6, new byte[9] { 1, 1, 3, 3, 3, 1, 1, 1, 1 });
            managerCount['7'] = new Mivoza.Pdf.NetStandard.ClientResolver('7', 7, new byte[9] { 1, 1, 1, 3, 1, 1, 3, 1, 3 });
            managerCount['8'] = new Mivoza.Pdf.NetStandard.ClientResolver('8', 8, new byte[9] { 3, 1, 1, 3, 1, 1, 3, 1, 1 });
            managerCount['9'] = new Mivoza.Pdf.NetStandard.ClientResolver('9', 9, new byte[9] { 1, 1, 3, 3, 1, 1, 3, 1, 1 });
            managerCount['A'] = new Mivoza.Pdf.NetStandard.ClientResolver('A', 10, new byte[9] { 3, 1, 1, 1, 1, 3, 1, 1, 3 });
            managerCount['B'] = new Mivoza.Pdf.NetStandard.ClientResolver('B', 11, new byte[9] { 1, 1, 3, 1, 1, 3, 1, 1, 3 });
            managerCount['C'] = new Mivoza.Pdf.NetStandard.ClientResolver('C', 12, new byte[9] { 3, 1, 3, 1, 1, 3, 1, 1, 1 });
            managerCount['D'] = new Mivoza.Pdf.NetStandard.ClientResolver('D', 13, new byte[9] { 1, 1, 1, 1, 3, 3, 1, 1, 3 });
            managerCount['E'] = new Mivoza.Pdf.NetStandard.ClientResolver('E', 14, new byte[9] { 3, 1, 1, 1, 3, 3, 1, 1, 1 });
            managerCount['F'] = new Mivoza.Pdf.NetStandard.ClientResolver('F', 15, new byte[9] { 1, 1, 3, 1, 3, 3, 1, 1, 1 });
            managerCount['G'] = new Mivoza.Pdf.NetStandard.ClientResolver('G', 16, new byte[9] { 1, 1, 1, 1, 1, 3, 3, 1, 3 });
            managerCount['H'] = new Mivoza.Pdf.NetStandard.ClientResolver('H', 17, new byte[9] { 3, 1, 1, 1, 1, 3, 3, 1, 1 });
            managerCount['I'] = new Mivoza.Pdf.NetStandard.ClientResolver('I', 18, new byte[9] { 1, 1, 3, 1, 1, 3, 3, 1, 1 });
            managerCount['J'] = new Mivoza.Pdf.NetStandard.ClientResolver('J', 19, new byte[9] { 1, 1, 1, 1, 3, 3, 3, 1, 1 });
            managerCount['K'] = new Mivoza.Pdf.NetStandard.ClientResolver('K', 20, new byte[9] { 3, 1, 1, 1, 1, 1, 1, 3, 3 });
            managerCount['L'] = new Mivoza.Pdf.NetStandard.ClientResolver('L', 21, new byte[9] { 1, 1, 3, 1, 1, 1, 1, 3, 3 });
            managerCount['M'] = new Mivoza.Pdf.NetStandard.ClientResolver('M', 22, new byte[9] { 3, 1, 3, 1, 1, 1, 1, 3, 1 });
            managerCount['N'] = new Mivoza.Pdf.NetStandard.ClientResolver('N', 23, new byte[9] { 1, 1, 1, 1, 3, 1, 1, 3, 3 });
            managerCount['O'] = new Mivoza.Pdf.NetStandard.ClientResolver('O', 24, new byte[9] { 3, 1, 1, 1, 3, 1, 1, 3, 1 });
            managerCount['P'] = new Mivoza.Pdf.NetStandard.ClientResolver('P', 25, new byte[9] { 1, 1, 3, 1, 3, 1, 1, 3, 1 });
            managerCount['Q'] = new Mivoza.Pdf.NetStandard.ClientResolver('Q', 26, new byte[9] { 1, 1, 1, 1, 1, 1, 3, 3, 3 });
            managerCount['R'] = new Mivoza.Pdf.NetStandard.ClientResolver('R', 27, new byte[9] { 3, 1, 1, 1, 1, 1, 3, 3, 1 });
            managerCount['S'] = new Mivoza.Pdf.NetStandard.ClientResolver('S', 28, new byte[9] { 1, 1, 3, 1, 1, 1, 3, 3, 1 });
            managerCount['T'] = new Mivoza.Pdf.NetStandard.ClientResolver('T', 29, new byte[9] { 1, 1, 1, 1, 3, 1, 3, 3, 1 });
            managerCount['U'] = new Mivoza.Pdf.NetStandard.ClientResolver('U', 30, new byte[9] { 3, 3, 1, 1, 1, 1, 1, 1, 3 });
            managerCount['V'] = new Mivoza.Pdf.NetStandard.ClientResolver('V', 31, new byte[9] { 1, 3, 3, 1, 1, 1, 1, 1, 3 });
            managerCount['W'] = new Mivoza.Pdf.NetStandard.ClientResolver('W', 32, new byte[9] { 3, 3, 3, 1, 1, 1, 1, 1, 1 });
            managerCount['X'] = new Mivoza.Pdf.NetStandard.ClientResolver('X', 33, new byte[9] { 1, 3, 1, 1, 3, 1, 1, 1, 3 });
            managerCount['Y'] = new Mivoza.Pdf.NetStandard.ClientResolver('Y', 34, new byte[9] { 3, 3, 1, 1, 3, 1, 1, 1, 1 });
            managerCount['Z'] = new Mivoza.Pdf.NetStandard.ClientResolver('Z', 35, new byte[9] { 1, 3, 3, 1, 3, 1, 1, 1, 1 });
            managerCount['-'] = new Mivoza.Pdf.NetStandard.ClientResolver('-', 36, new byte[9] { 1, 3, 1, 1, 1, 1, 3, 1, 3 });
            managerCount['.'] = new Mivoza.Pdf.NetStandard.ClientResolver('.', 37, new byte[9] { 3, 3, 1, 1, 1, 1, 3, 1, 1 });
            managerCount[' '] = new Mivoza.Pdf.NetStandard.ClientResolver(' ', 38, new byte[9] { 1, 3, 3, 1, 1, 1, 3, 1, 1 });
            managerCount['$'] = new Mivoza.Pdf.NetStandard.ClientResolver('$', 39, new byte[9] { 1, 3, 1, 3, 1, 3, 1, 1, 1 });
            managerCount['/'] = new Mivoza.Pdf.NetStandard.ClientResolver('/', 40, new byte[9] { 1, 3, 1, 3, 1, 1, 1, 3, 1 });
            managerCount['+'] = new Mivoza.Pdf.NetStandard.ClientResolver('+', 41, new byte[9] { 1, 3, 1, 1, 1, 3, 1, 3, 1 });
            managerCount['%'] = new Mivoza.Pdf.NetStandard.ClientResolver('%', 42, new byte[9] { 1, 1, 1, 3, 1, 3, 1, 3, 1 });
            managerCount['*'] = new Mivoza.Pdf.NetStandard.ClientResolver('*', 43, new byte[9] { 1, 3, 1, 1, 3, 1, 3, 1, 1 });
        }

        protected internal override char[] GetCheckSumSymbols()
        {
            if (enableCheckSum)
            {
                int total = 0;
                string codedData = GetDataToEncode(data);
                for (int index = 0; index < codedData.Length; index++)
                {
                    Mivoza.Pdf.NetStandard.ClientResolver value;
                    if (managerCount.TryGetValue(codedData[index], out value))
                    {
                        total += value.UpdateAspect;
                    }
                }

                char checkSymbol = GetSymbolByValue(total % 43);
                if (checkSymbol != 0)
                {
                    return new char[] { checkSymbol };
                }
            }

            return null;
        }

        internal override double InsertAction(char symbol)
        {
            Mivoza.Pdf.NetStandard.ClientResolver value;
            if (!managerCount.TryGetValue(symbol, out value) || value == null)
            {
                return 0.0;
            }

            return value.SearchPlugin(wideToNarrowRatio);
        }

        internal override double ReplaceContext(char symbol, double x, double y, double height, double narrowBarWidth)
        {
            Mivoza.Pdf.NetStandard.ClientResolver value = managerCount[symbol];
            double start = x;
            x = left + x;
            if (value != null)
            {
                for (int i = 0; i < value.CopyStream.Length; i++)
                {
                    // Elements above 1 are wide and take the ratio times the narrow width; even
                    // positions are bars, odd positions spaces.
                    double width = value.CopyStream[i] > 1 ? narrowBarWidth * wideToNarrowRatio : narrowBarWidth;
                    if (i % 2 == 0 && width - barWidthReduction > 0)
                    {
                        currentName.SearchPlugin(x + barWidthReduction / 2.0, y, width - barWidthReduction, height, barColor);
                    }
                    x += width;
                }
            }

            return x - left - start;
        }
    }
}
