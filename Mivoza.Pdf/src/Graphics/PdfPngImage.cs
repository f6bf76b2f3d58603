using System;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Imaging.Png;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    #region PdfPngImage class

	/// <summary>
	/// Represents the PNG image.
	/// </summary>
    public class PdfPngImage : PdfImage
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the PdfPngImage class with from the specified file.
        /// </summary>
        /// <param name="fileName">The file name of the image.</param>
        public PdfPngImage(string fileName)
        {
            // The file is opened only for decoding and is closed when the constructor returns, so
            // the decoder must have taken everything it needs by then.
            using(var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                this.Initialize(stream);
            }
        }

        /// <summary>
        /// Initializes a new instance of the PdfPngImage class that uses the stream as the data source.
        /// </summary>
        /// <param name="stream">The stream that contains image data.</param>
        public PdfPngImage(Stream stream)
		{
            this.Initialize(stream);
		}

        void Initialize(Stream imageStream)
        {
            var decoder = new PngDecoder();
            decoder.Decode(imageStream);

            // The color space is built from the dictionary the decoder produced, so this
            // assignment must come first.
            this.CosBase = decoder.CreateImageStream();

            this.colorSpace = PdfColorSpace.CreateFromCosColorSpace(this.CosBase[PdfNames.ColorSpace]);
        }

        #endregion

        #region Public properties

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
                    throw new ArgumentOutOfRangeException("Width", @"Width cannot be less than or equal to zero.");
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
                    throw new ArgumentOutOfRangeException("Height", @"Height cannot be less than or equal to zero.");
                }

                this.CosBase[PdfNames.Height] = new PdfCosNumber(value);
            }
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// The stream position is restored after probing, so a caller can test several formats in
        /// turn on the same stream.
        /// </summary>
        internal static bool TestStream(Stream imageStream)
        {
            var currentPosition = imageStream.Position;

            // If the probe throws, the position is not restored.
            bool result = PngDecoder.HasPngSignature(imageStream);

            imageStream.Position = currentPosition;

            return result;
        }

        #endregion
    }

    #endregion
}
