/*
 * Builds a QR code symbol from raw bytes or from the Data string and draws it as filled squares in
 * a PDF content stream. The height, width and render paths each re-encode the current input
 * through the encoder's UpdateRegistry and store the result in the symbol field, so each call
 * reflects the settings in force at that moment. Binary data takes precedence over text. UTF-8
 * text is sent as bytes with the encoding preamble in front; every other character set is sent as
 * a string together with that set. Sizes are module counts multiplied by xDimension.
 */
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents QR barcode.  Specification:ISO/IEC 18004
    /// </summary>
    public class PdfQrBarcode : Pdf2DBarcode
    {
        private QrCodeEncoder encoder;
        /// <summary>
        /// Matrix from the most recent encode. Height, width and Render each overwrite it, so a
        /// value read here may be stale after a setting changes.
        /// </summary>
        private ByteMatrix symbol;
        private PdfQrBarcodeErrorCorrectionLevel errorCorrectionLevel;
        private PdfQrBarcodeCharacterSet characterSet;

        /// <summary>
        /// Initialize new instance of PdfQrBarcode class.
        /// </summary>
        public PdfQrBarcode()
        {
            errorCorrectionLevel = PdfQrBarcodeErrorCorrectionLevel.L;           
            characterSet = PdfQrBarcodeCharacterSet.ISO88591;
            // Data starts as a single space rather than an empty string.
            data = " ";
            encoder = new QrCodeEncoder();
            // Quiet zones default to four modules on every side. Each side is passed to the
            // encoder through an (int) cast, so a fractional value such as 4.7 is truncated to 4.
            QuietZones.Left = QuietZones.Right = QuietZones.Top = QuietZones.Bottom = 4;
        }

        /// <summary>
        /// Gets or sets barcode error correction level.
        /// </summary>
        public PdfQrBarcodeErrorCorrectionLevel ErrorCorrectionLevel
        {
            get
            {
                return errorCorrectionLevel;
            }
            set
            {
                errorCorrectionLevel = value;
            }
        }

        /// <summary>
        /// Character set default value is ISO88591. Note that PDF file viewer may be unable to read bar code encoded with UTF8 character set.
        /// </summary>
        public PdfQrBarcodeCharacterSet CharacterSet
        {
            get
            {
                return characterSet;
            }
            set
            {
                characterSet = value;
            }
        }

        /// <summary>
        /// Method is serving to returns barcode height in points.
        /// </summary>
        /// <returns>Returns barcode height in points.</returns>
        protected override double GetActualHeight()
        {
            // Any non-null binaryData overrides both Data and the character set.
            if (binaryData != null)
            {
                symbol = encoder.UpdateRegistry(binaryData, errorCorrectionLevel, (int)QuietZones.Left, (int)QuietZones.Right, (int)QuietZones.Top, (int)QuietZones.Bottom);

                // Height is the matrix row count times xDimension. For example, 33 rows with an
                // xDimension of 2 gives 66 points.
                return xDimension * symbol.GetHeight();
            }

            if (characterSet == PdfQrBarcodeCharacterSet.UTF8)
            {
                byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(Data);

                // For Encoding.UTF8 this is the three-byte UTF-8 byte order mark. It is placed in
                // front of the text bytes, so "AB" is encoded as five bytes.
                byte[] preamble = System.Text.Encoding.UTF8.GetPreamble();
                byte[] characterDataWithPreamble = new byte[preamble.Length + utf8Bytes.Length];

                System.Array.Copy(preamble, characterDataWithPreamble, preamble.Length);
                System.Array.Copy(utf8Bytes, 0, characterDataWithPreamble, preamble.Length, utf8Bytes.Length);

                symbol = encoder.UpdateRegistry(characterDataWithPreamble, errorCorrectionLevel, (int)QuietZones.Left, (int)QuietZones.Right, (int)QuietZones.Top, (int)QuietZones.Bottom);
            }
            else
            {
                // Non-UTF-8 sets pass the string and the set to the encoder, which does the byte
                // conversion itself.
                symbol = encoder.UpdateRegistry(Data, errorCorrectionLevel, characterSet, (int)QuietZones.Left, (int)QuietZones.Right, (int)QuietZones.Top, (int)QuietZones.Bottom);
            }

            return xDimension * symbol.GetHeight();
        }

        /// <summary>
        /// Method is serving to returns barcode width in points.
        /// </summary>
        /// <returns>Returns barcode width in points.</returns>
        protected override double GetActualWidth()
        {
            // Mirrors GetActualHeight but measures matrix columns, and re-encodes independently,
            // so the two results agree only if no setting changes between the calls.
            if (binaryData != null)
            {
                symbol = encoder.UpdateRegistry(binaryData, errorCorrectionLevel, (int)QuietZones.Left, (int)QuietZones.Right, (int)QuietZones.Top, (int)QuietZones.Bottom);

                return xDimension * symbol.GetWidth();
            }

            if (characterSet == PdfQrBarcodeCharacterSet.UTF8)
            {
                byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(Data);

                byte[] preamble = System.Text.Encoding.UTF8.GetPreamble();
                byte[] characterDataWithPreamble = new byte[preamble.Length + utf8Bytes.Length];

                System.Array.Copy(preamble, characterDataWithPreamble, preamble.Length);
                System.Array.Copy(utf8Bytes, 0, characterDataWithPreamble, preamble.Length, utf8Bytes.Length);

                symbol = encoder.UpdateRegistry(characterDataWithPreamble, errorCorrectionLevel, (int)QuietZones.Left, (int)QuietZones.Right, (int)QuietZones.Top, (int)QuietZones.Bottom);
            }
            else
            {
                symbol = encoder.UpdateRegistry(Data, errorCorrectionLevel, characterSet, (int)QuietZones.Left, (int)QuietZones.Right, (int)QuietZones.Top, (int)QuietZones.Bottom);
            }

            return xDimension * symbol.GetWidth();
        }

        /// <summary>
        /// Render barcode.
        /// </summary>
        protected internal override void Render()
        {
            // Same three-way choice of input as the sizing methods, repeated here so Render does
            // not depend on a size having been queried first.
            if (binaryData != null)
            {
                symbol = encoder.UpdateRegistry(binaryData, errorCorrectionLevel, (int)QuietZones.Left, (int)QuietZones.Right, (int)QuietZones.Top, (int)QuietZones.Bottom);
            }
            else if (characterSet == PdfQrBarcodeCharacterSet.UTF8)
            {
                byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(Data);

                byte[] preamble = System.Text.Encoding.UTF8.GetPreamble();
                byte[] characterDataWithPreamble = new byte[preamble.Length + utf8Bytes.Length];

                System.Array.Copy(preamble, characterDataWithPreamble, preamble.Length);
                System.Array.Copy(utf8Bytes, 0, characterDataWithPreamble, preamble.Length, utf8Bytes.Length);
                symbol = encoder.UpdateRegistry(characterDataWithPreamble, errorCorrectionLevel, (int)QuietZones.Left, (int)QuietZones.Right, (int)QuietZones.Top, (int)QuietZones.Bottom);
            }
            else
            {
                symbol = encoder.UpdateRegistry(Data, errorCorrectionLevel, characterSet, (int)QuietZones.Left, (int)QuietZones.Right, (int)QuietZones.Top, (int)QuietZones.Bottom);
            }

            // Jagged array indexed as [row][column]; row i maps to the vertical offset and column
            // j to the horizontal one.
            sbyte[][] modules = symbol.GetArray();

            if (backgroundColor != null)
            {
                // The background is filled over the whole symbol area, quiet zones included in the
                // matrix size, before any modules are drawn on top.
                currentName.FillRectangle(left, lockToken, symbol.GetWidth() * xDimension, symbol.GetHeight() * xDimension, backgroundColor);
            }

            if (barColor != null)
            {
                // All dark modules are added as rectangles to one path and filled once, which
                // keeps the content stream to a single fill operation.
                PdfContentStream contentStream = new PdfContentStream(currentName.Graphics);

                contentStream.SetFillColorSpace(barColor.ColorSpace);
                contentStream.SetFillColor(barColor.ShowServer);

                for (int i = 0; i < modules.Length; ++i)
                {
                    for (int j = 0; j < modules[i].Length; ++j)
                    {
                        // Only modules equal to 0 receive a bar-colour square; any other value is
                        // left showing the background. For example, row 2, column 5 with an
                        // xDimension of 1.5 is drawn at left + 7.5, lockToken + 3.
                        if (modules[i][j] == 0)
                        {
                            contentStream.Rectangle(left + (j * xDimension), lockToken + (i * xDimension), xDimension, xDimension);
                        }
                    }
                }

                // The squares sit edge to edge and never overlap, so the non-zero winding rule
                // fills each one solidly.
                contentStream.FillPath(PdfFillMode.NonZeroWinding);
            }
        }
    }
}
