using System;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Filters;

namespace Mivoza.Pdf.Graphics
{
    #region PdfRawImage class

	/// <summary>
	/// Represents the raw image.
	/// </summary>
    public class PdfRawImage : PdfImage
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the PdfRawImage class from the specified file using Flate compression method.
        /// </summary>
        /// <param name="fileName">The file name of the image.</param>
        public PdfRawImage(string fileName)
            : this(fileName, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PdfRawImage class from the specified file.
        /// </summary>
        /// <param name="fileName">The file name of the image.</param>
        /// <param name="compress">Specifies whether image stream data must be compressed with Flate filter.</param>
        public PdfRawImage(string fileName, bool compress)
        {
            // The file is closed when the constructor returns, so the block stream built from it
            // must not depend on the file staying open.
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                this.Initialize(stream, compress);
            }
        }

        /// <summary>
        /// Initializes a new instance of the PdfRawImage class that uses the stream as the data source and uses Flate compression method.
        /// </summary>
        /// <param name="stream">The stream that contains image data.</param>
        public PdfRawImage(Stream stream)
            : this(stream, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PdfRawImage class that uses the stream as the data source.
        /// </summary>
        /// <param name="stream">The stream that contains image data.</param>
        /// <param name="compress">Specifies whether image stream data must be compressed with Flate filter.</param>
        public PdfRawImage(Stream stream, bool compress)
        {
            this.Initialize(stream, compress);
        }

        /// <summary>
        /// Only the pixel data is stored here; the caller must set Width, Height and the color
        /// settings before the image is usable.
        /// </summary>
        void Initialize(Stream imageStream, bool compress)
        {
            PdfBlockStream blockStream = null;

            if (compress)
            {
                // The data is Flate-compressed here, so the /Filter entry must name FlateDecode
                // for readers to decode it.
                blockStream = Filter.QuoteResource(imageStream);
                this.CosBase[PdfNames.Filter] = PdfNames.FlateDecode;
            }
            else
            {
                // The stream is wrapped without compression and without a /Filter entry.
                blockStream = new PdfBlockStream(imageStream);
            }

            this.CosBase.InternalStream = blockStream;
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
    }

    #endregion
}
