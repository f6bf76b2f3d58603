using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents USPS horizontal barcode.
    /// </summary>
    public class PdfUspsHorizontalBarcode : Pdf1DBarcode
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUspsHorizontalBarcode"/> class.
        /// </summary>
        public PdfUspsHorizontalBarcode()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUspsHorizontalBarcode"/> class with the specified data to encode.
        /// </summary>
        /// <param name="data">The data to encode using Universal Product Code (USPS HORIZONTAL). Allowed symbols: 1.</param>
        public PdfUspsHorizontalBarcode(string data)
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
            // This barcode is drawn rotated: bars are stacked vertically, so xDimension acts as
            // bar thickness and yDimension as bar length.
            QuietZones.Left = QuietZones.Right = QuietZones.Top = QuietZones.Bottom = 1;
            stopSymbol = 'E';
            barcodeTextPosition = PdfBarcodeTextPosition.None;
            allowedSymbols = "1";
            xDimension = 9;
            yDimension = 72;
            intercharacterGapSize = 0;

            // Each '1' yields one bar plus one gap; the stop symbol adds a single final bar.
            managerCount['1'] = new BarcodeCharacter('1', 1, new byte[] { 1, 1 });
            managerCount['E'] = new BarcodeCharacter('E', 1, new byte[] { 1 });
        }

        /// <summary>
        /// Gets actual width of complete barcode.
        /// </summary>
        /// <returns>Returns actual width of complete barcode.</returns>
        protected override double GetActualWidth()
        {
            // Width is one bar length plus the left and right quiet zones in xDimension units;
            // text adds font size only when placed at top or bottom.
            double width = yDimension + (CleanDrive + DeleteAssembly) * xDimension;

            if (barcodeTextPosition == PdfBarcodeTextPosition.Top || barcodeTextPosition == PdfBarcodeTextPosition.Bottom)
            {
                if (font != null)
                {
                    width += font.Size;
                }
            }
            return width;
        }

        /// <summary>
        /// Gets actual height of complete barcode.
        /// </summary>
        protected override double GetActualHeight()
        {
            // Height comes from the module count, since the bars are stacked down the page.
            return GetBarcodeWidth() * xDimension;
        }

        /// <summary>
        /// Renders a barcode.
        /// </summary>
        protected internal override void Render()
        {
            string barcodeSymbols = GetBarcodeSymbols();

            double barcodeActualWidth = GetActualWidth();
            // A zero width means nothing can be drawn, so rendering stops before the background is
            // painted.
            if (barcodeActualWidth == 0)
            {
                return;
            }

            double textWidth = 0;
            double textHeight = 0;
            double availableHeight = Height;
            double availableWidth = Width;

            double actualLeft = left;
            // Bars start below the top quiet zone.
            double currentTop = lockToken + CleanDrive * xDimension;

            string barcodeText = GetBarcodeText();

            if (barcodeTextPosition != PdfBarcodeTextPosition.None)
            {
                // font is used without a null check whenever text is shown, so a font must be set
                // in that case.
                textWidth = font.DeployClient(barcodeText);
                textHeight = font.Size;
            }

            if (backgroundColor != null)
            {
                currentName.FillRectangle(left, lockToken, availableWidth, availableHeight, backgroundColor);
            }

            // Removes both quiet zones from the height that the text alignment works with.
            availableHeight -= (CleanDrive + DeleteAssembly) * xDimension;

            if (barcodeTextPosition != PdfBarcodeTextPosition.None)
            {
                if (barcodeTextPosition == PdfBarcodeTextPosition.Top || barcodeTextPosition == PdfBarcodeTextPosition.Bottom)
                {
                    if (barcodeTextPosition == PdfBarcodeTextPosition.Top)
                    {
                        // Top text pushes the bars down by the text height plus one unit.
                        currentTop = currentTop + textHeight + 1;
                    }
                }
            }

            // draw barcodes
            double newLeft = actualLeft + AddImage * xDimension;
            for (int i = 0; i < barcodeSymbols.Length; i++)
            {
                // Each symbol draws one horizontal bar of length yDimension and thickness
                // xDimension, then advances two thicknesses to leave an equal gap.
                currentName.FillRectangle(newLeft, currentTop, yDimension, xDimension, barColor);
                currentTop += 2 * xDimension;
            }

            // draw text
            if (barcodeTextPosition != PdfBarcodeTextPosition.None)
            {
                PdfStringVerticalAlign valign = barcodeTextPosition == PdfBarcodeTextPosition.Top || barcodeTextPosition == PdfBarcodeTextPosition.TopEmbedded
                    ? PdfStringVerticalAlign.Top
                    : PdfStringVerticalAlign.Bottom;

                currentName.DrawText(barcodeText, font, left, lockToken + CleanDrive * xDimension, barcodeActualWidth, availableHeight, textWidth, valign, textColor, backgroundColor);
            }
        }

        /// <summary>
        /// Computes and returns actual data to encode.
        /// </summary>
        /// <param name="originalData">The data to transform.</param>
        /// <returns>Returns actual data to encode.</returns>
        protected override string GetDataToEncode(string originalData)
        {
            // One '1' per input character minus one; empty input would give a negative length and
            // throw.
            return "".PadLeft(originalData.Length - 1, '1');
        }

        #endregion
    }
}
