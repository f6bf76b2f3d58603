/*
 * Turns BMP data into a PDF image XObject. A BmpDecoder loads the bytes and builds the image
 * stream, which replaces the base CosBase, and the color space object is rebuilt from that
 * stream's ColorSpace entry. PdfImage.Load tries IsBmpImage last, after the GIF, JPEG, JPEG 2000,
 * PNG and TIFF checks.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    public class PdfBmpImage : PdfImage
    {
        #region #Constructors (2)

        public PdfBmpImage(Stream stream)
        {
            ReadImage(stream);
        }

        public PdfBmpImage(string fileName)
        {
            // The file is opened read-only and closed as soon as ReadImage returns.
            using (FileStream fileStream = File.OpenRead(fileName))
            {
                ReadImage(fileStream);
            }
        }

        #endregion

        #region #Methods (4)

        internal void ReadImage(Stream stream)
        {
            BmpDecoder decoder = new BmpDecoder();
            decoder.Load(stream);

            CosBase = decoder.CreateImageStream();
            // Setting the protected field directly keeps the ColorSpace property in line with the
            // decoded stream without writing the entry back again.
            colorSpace = PdfColorSpace.CreateFromCosColorSpace(CosBase[PdfNames.ColorSpace]);
        }

        #endregion

        #region #Properties (4)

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

        internal static bool IsBmpImage(Stream stream)
        {
            byte[] header = new byte[2];
            int count = stream.Read(header, 0, 2);
            // Seeking back two bytes leaves the stream where it was, so the decoder later reads
            // from the first byte; this needs a seekable stream.
            long initialPosition = stream.Seek(-2, SeekOrigin.Current);

            return (header[0] == 0x42 && header[1] == 0x4D);
        }

        #endregion
    }
}
