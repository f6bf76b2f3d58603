namespace Mivoza.Pdf.Graphics
{
    using System.Text;
    using Mivoza.Pdf.NetStandard;

    /// <summary>
    /// Represents Pharmacode barcode symbology.
    /// </summary>
    public class PdfPharmacodeBarcode : Pdf1DBarcode
    {
        /// <summary>
        /// Wide to narrow ratio.
        /// </summary>
        protected double wideToNarrowRatio;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfPharmacodeBarcode"/> class.
        /// </summary>
        public PdfPharmacodeBarcode()
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfPharmacodeBarcode"/> class.
        /// </summary>
        /// <param name="data">Barcode data.</param>
        public PdfPharmacodeBarcode(string data)
            : base(data)
        {
        }

        /// <summary>
        /// Gets or sets a <see cref="double"/> value representing wide to narrow ratio.
        /// </summary>
        public double WideToNarrowRatio
		{
			get
			{
				return this.wideToNarrowRatio;
			}

			set
			{
				this.wideToNarrowRatio = value;
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="double"/> value representing intercharacter gap space.
		/// </summary>
		public double IntercharacterSpaceSize
		{
			get
			{
				return this.intercharacterGapSize;
			}

			set
			{
				this.intercharacterGapSize = value;
			}
		}

		/// <summary>
		/// Initializes barcode fields.
		/// </summary>
		protected override void Initialize()
		{
			this.startSymbol = (char)0;
			this.stopSymbol = (char)0;

			this.xDimension = 1.44f;
			// Bars of pattern value 3 are drawn three times the x dimension wide.
			this.wideToNarrowRatio = 3.0f;

			// Gap between bars; Pharmacode has no start or stop symbols, so the gap separates
			// every bar.
			this.intercharacterGapSize = 2.8f;

			this.allowedSymbols = "0123456789";

			// Only '0' and '1' are drawn: '0' as a wide bar and '1' as a narrow bar. The encoded
			// data uses only these two characters.
			managerCount['0'] = new BarcodeCharacter('0', 0, new byte[] { 3 });
			managerCount['1'] = new BarcodeCharacter('1', 1, new byte[] { 1});
		}

		internal override double ReplaceContext(char symbol, double position, double y, double height, double barWidth)
        {
            var pattern = managerCount[symbol];

            var startPosition = position;

            // The left offset is added for drawing and removed again so the caller gets only the
            // advance width.
            position += this.left;

            if (pattern.Pattern[0] > 1)
            {
                // Half of the width reduction goes on each side so the bar stays centered in its
                // slot.
                currentName.FillRectangle(position + (this.barWidthReduction / 2), y, (barWidth * wideToNarrowRatio) - this.barWidthReduction, height, this.barColor);
                position += barWidth * wideToNarrowRatio;
            }
            else
            {
                currentName.FillRectangle(position + (this.barWidthReduction / 2), y, barWidth - this.barWidthReduction, height, this.barColor);
                position += barWidth;
            }

            return position - this.left - startPosition;
        }

        /// <summary>
        /// Encode originalData to data which should replace original data. (This data wont be shown to user.) 
        /// </summary>
        /// <param name="originalData">Original data.</param>
        /// <returns>Data to encode.</returns>
        protected override string GetDataToEncode(string originalData)
		{
			StringBuilder stringBuilder = new StringBuilder();

			// Parsing throws for empty or non numeric input, so ValidateData must pass first.
			int source = int.Parse(originalData);

			// Bijective base two, where even steps take a wide bar and odd steps a narrow one, and
			// the most significant is placed first. Example: 3 gives "1" then source 1 gives "1",
			// so "11".
			while (source != 0)
			{
				if (source % 2 == 0)
				{
					stringBuilder.Insert(0, "0");
					source = (source - 2) / 2;
				}
				else
				{
					stringBuilder.Insert(0, "1");
					source = (source - 1) / 2;
				}
			}

			return stringBuilder.ToString();
		}

        /// <summary>
        /// Validate data.
        /// </summary>
        /// <returns>True if data is valid otherwise false.</returns>
        protected internal override bool ValidateData(string rawData)
        {
            bool result = base.ValidateData(rawData);

            if (result)
            {
                int intValue = int.Parse(rawData);
                // 3 is two narrow bars and 131070 is sixteen wide bars, the shortest and longest
                // codes.
                result = intValue >= 3 && intValue <= 131070;
            }

            return result;
        }
    }
}
