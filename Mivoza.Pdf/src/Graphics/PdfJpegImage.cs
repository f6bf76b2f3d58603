/*
 * Wraps JPEG data as a DCTDecode image stream without re-encoding. The bytes are placed in a fresh
 * COS stream and parsed once with JpegParser for size, orientation, component count and the Adobe
 * marker. Those results fill the Decode, Width, Height, BitsPerComponent and ColorSpace entries.
 * Data that fails to parse raises JpegDecodeException, and a width or height of zero raises
 * ArgumentOutOfRangeException through the overridden setters.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Implements concrete instance of PDF Image object in the document.
    /// </summary>
    public class PdfJpegImage : PdfImage
    {
        #region #Constructors (2)

        /// <summary>
        /// Initializes a new instance of the PdfJpegImage class.
        /// </summary>
        /// <param name="fileName">A string representing the JPEG image file name.</param>
        public PdfJpegImage(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                ReadImage(stream);
            }
        }

        /// <summary>
        /// Initializes a new instance of the PdfJpegImage class.
        /// </summary>
        /// <param name="stream">A stream representing the JPEG image data.</param>
        public PdfJpegImage(Stream stream)
        {
            ReadImage(stream);
        }

        #endregion

        #region #Methods (1)

        private void ReadImage(Stream stream)
        {
            // A new stream replaces the one made by the base constructor, so Subtype has to be set
            // again on it.
            CosBase = new PdfCosStream();

            CosBase[PdfNames.Subtype] = PdfNames.Image;

            PdfBlockStream image = stream as PdfBlockStream;

            if (image != null)
            {
                // A PdfBlockStream input is used itself, not copied, and parsing starts at its
                // current position.
                CosBase.InternalStream = image;
            }
            else
            {
                byte[] bytes = new byte[1024 * 64];
                CosBase.InternalStream = new PdfBlockStream();

                int count = stream.Read(bytes, 0, bytes.Length);
                while (count > 0)
                {
                    CosBase.InternalStream.Write(bytes, 0, count);
                    count = stream.Read(bytes, 0, bytes.Length);
                }

                // Copied data is rewound so parsing starts at its first byte.
                CosBase.InternalStream.Position = 0;
            }

            CosBase[PdfNames.Filter] = PdfNames.DCTDecode;

            long position = CosBase.InternalStream.Position;
            JpegParser jpg = new JpegParser(CosBase.InternalStream);

            if (!jpg.Parse())
            {
                throw new JpegDecodeException("Invalid JPEG image");
            }

            // Restores the position read before parsing so the stream data is again read from that
            // point.
            CosBase.InternalStream.Position = position;

            int decodeDefault = 0;
            int decodeInc = 1;

            // With Adobe data and four components each component gets Decode [1 0] instead of [0
            // 1], which inverts the samples; a CMYK image gets [1 0 1 0 1 0 1 0], an RGB one [0 1
            // 0 1 0 1].
            if (jpg.IsAdobe && jpg.ComponentCount == 4)
            {
                decodeDefault = 1;
                decodeInc = 0;
            }

            PdfCosArray decodeArray = new PdfCosArray();

            for (int i = 0; i < jpg.ComponentCount; i++)
            {
                decodeArray.Add(new PdfCosNumber(decodeDefault));
                decodeArray.Add(new PdfCosNumber(decodeInc));
            }

            CosBase[PdfNames.Decode] = decodeArray;

            // Orientation is cast straight from the parser's value, so the parser's numbering has
            // to match PdfImageOrientation; LogicalWidth and LogicalHeight swap sides for the
            // rotated cases.
            Orientation = (PdfImageOrientation)jpg.Orientation;
            Width = jpg.Width;
            Height = jpg.Height;

            CosBase[PdfNames.BitsPerComponent] = new PdfCosNumber(8);

            // The ColorSpace setter also writes the space into the dictionary; counts other than
            // 1, 3 or 4 leave no color space.
            switch (jpg.ComponentCount)
            {
                case 1:
                    ColorSpace = new PdfGrayColorSpace();
                    break;

                case 3:
                    ColorSpace = new PdfRgbColorSpace();
                    break;

                case 4:
                    ColorSpace = new PdfCmykColorSpace();
                    break;

                default:
                    break;
            }
        }

        #endregion

        #region #Properties (2)

        /// <summary>
        /// Gets or sets the image width.
        /// </summary>
        public override int Width
        {
            get { return CosBase.InsertDrive("/Width", 0); }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Width", "Width cannot be less than or equal to zero.");
                }

                CosBase[PdfNames.Width] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets the image height.
        /// </summary>
        public override int Height
        {
            get { return CosBase.InsertDrive("/Height", 0); }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Height", "Height cannot be less than or equal to zero.");
                }

                CosBase[PdfNames.Height] = new PdfCosNumber(value);
            }
        }

        #endregion

        #region #Static Methods (1)

        /// <summary>
        /// A full parse serves as the format test; the saved position is restored so the next check
        /// or the constructor reads from the same point.
        /// </summary>
        internal static bool IsJpegImage(Stream stream)
        {
            long position = stream.Position;
            JpegParser parser = new JpegParser(stream);
            bool isJpegImage = parser.Parse();
            stream.Position = position;
            return isJpegImage;
        }

        #endregion
    }
}
