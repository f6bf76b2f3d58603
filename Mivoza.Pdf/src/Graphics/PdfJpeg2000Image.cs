/*
 * Embeds JPEG 2000 data unchanged as a JPXDecode image stream. The whole input is copied into the
 * image's block stream and probed once for width, height and component count. Those values are
 * then written straight into the image dictionary together with a fixed 8 bits per component.
 * Because the entries are written directly, the Width and Height setter checks are bypassed, and
 * the protected colorSpace field is never assigned, so the ColorSpace property returns null even
 * when the ColorSpace entry is set.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Implements concrete instance of PDF Image object in the document.
    /// </summary>
    public class PdfJpeg2000Image : PdfImage
    {
        #region #Constructors (2)

        /// <summary>
        /// Initializes a new instance of the PdfJpeg2000Image class.
        /// </summary>
        /// <param name="fileName">A string representing the JPEG2000 image file name.</param>
        public PdfJpeg2000Image(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                ReadImage(stream);
            }
        }

        /// <summary>
        /// Initializes a new instance of the PdfJpeg2000Image class.
        /// </summary>
        /// <param name="stream">A stream representing the JPEG2000 image data.</param>
        public PdfJpeg2000Image(Stream stream)
        {
            ReadImage(stream);
        }

        #endregion

        #region #Methods (1)

        private void ReadImage(Stream stream)
        {
            // Input is copied in 64 KiB chunks until Read returns 0, so the whole source ends up
            // in memory before probing.
            byte[] bytes = new byte[1024 * 64];
            this.CosBase.InternalStream = new PdfBlockStream();

            int count = stream.Read(bytes, 0, bytes.Length);
            while (count > 0)
            {
                this.CosBase.InternalStream.Write(bytes, 0, count);
                count = stream.Read(bytes, 0, bytes.Length);
            }

            // Rewinds so the probe starts at the first byte of the copied data.
            this.CosBase.InternalStream.Position = 0;

            SelectionSettings jp2 = new SelectionSettings();

            // These defaults survive if probing throws: a failed probe writes Width 0, Height 0
            // and, with 3 components, DeviceRGB.
            int width = 0, height = 0, colorSpaces = 3;
            try
            {
                jp2.RebuildControl(this.CosBase.InternalStream, out width, out height, out colorSpaces);
            }
            catch
            {
                //if error occurred 
                //dont throw an exception 
                //continue work
            }

            // Rewound again because the probe leaves the position wherever it stopped reading, so
            // later readers of the stream start from the first byte.
            this.CosBase.InternalStream.Position = 0;

            this.CosBase[PdfNames.Filter] = PdfNames.JPXDecode;
            this.CosBase[PdfNames.Width] = new PdfCosNumber(width);
            this.CosBase[PdfNames.Height] = new PdfCosNumber(height);
            this.CosBase[PdfNames.BitsPerComponent] = new PdfCosNumber(8);

            // Only 1, 3 and 4 components map to a device color space; any other count leaves the
            // ColorSpace entry absent.
            switch (colorSpaces)
            {
                case 1:
                    this.CosBase[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    break;
                case 3:
                    this.CosBase[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
                    break;
                case 4:
                    this.CosBase[PdfNames.ColorSpace] = PdfNames.DeviceCMYK;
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
            get { return this.CosBase.InsertDrive("/Width", 0); }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Width", "Width cannot be less than or equal to zero.");
                }

                this.CosBase[PdfNames.Width] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets the image height.
        /// </summary>
        public override int Height
        {
            get { return this.CosBase.InsertDrive("/Height", 0); }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Height", "Height cannot be less than or equal to zero.");
                }

                this.CosBase[PdfNames.Height] = new PdfCosNumber(value);
            }
        }

        #endregion

        #region #Static Methods (1)

        internal static bool IsJpeg2000Image(Stream stream)
        {
            bool isImage = false;

            // Streams of 8 bytes or fewer are rejected without reading; Length and Seek require a
            // seekable stream.
            if (stream.Length > 8)
            {
                byte[] header = new byte[8];

                stream.Read(header, 0, 8);
                // Seeking back 8 bytes leaves the position unchanged for the next format check or
                // the decoder.
                stream.Seek(-8, SeekOrigin.Current);

                isImage = header[4] == 0x6A && header[5] == 0x50 && (header[6] == 0x32 || header[6] == 0x20) && header[7] == 0x20;
            }

            return isImage;
        }

        #endregion
    }
}
