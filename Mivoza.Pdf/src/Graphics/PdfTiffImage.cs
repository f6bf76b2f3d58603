using System;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Imaging.Tiff;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    #region PdfTiffImage class

	/// <summary>
	/// Represents the TIFF image.
	/// </summary>
	public class PdfTiffImage : PdfImage
	{
        #region Private fields

        /// <summary>
        /// The reader stays alive so ActiveFrame can later switch to another frame without reading
        /// the file again.
        /// </summary>
        TiffReader tiffReader;

        int frameCount;
        int activeFrame;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the PdfTiffImage class from the specified file.
        /// </summary>
        /// <param name="fileName">The file name of the image.</param>
        public PdfTiffImage(string fileName)
            : this(fileName, 0)
		{

		}

        /// <summary>
        /// Initializes a new instance of the PdfTiffImage class from the specified file.
        /// </summary>
        /// <param name="fileName">The file name of the image.</param>
        /// <param name="frameIndex">The index of the TIFF image frame.</param>
        public PdfTiffImage(string fileName, int frameIndex)
        {
            using (Stream imageStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                this.Initialize(imageStream, frameIndex);
            }
		}

        /// <summary>
        /// Initializes a new instance of the PdfTiffImage class that uses the stream as the data source.
        /// </summary>
        /// <param name="stream">The stream that contains image data.</param>
        public PdfTiffImage(Stream stream)
            : this(stream, 0)
		{

		}

        /// <summary>
        /// Initializes a new instance of the PdfTiffImage class that uses the stream as the data source.
        /// </summary>
        /// <param name="stream">The stream that contains image data.</param>
        /// <param name="frameIndex">The index of the TIFF image frame.</param>
        public PdfTiffImage(Stream stream, int frameIndex)
		{
            this.Initialize(stream, frameIndex);
		}

        void Initialize(Stream imageStream, int frameIndex)
        {
            this.tiffReader = new TiffReader();
            this.tiffReader.Read(imageStream);

            this.frameCount = this.tiffReader.Frames.Count;

            // Setting -1 first makes the setter below always run, even when frameIndex equals the
            // field's default of 0.
            this.activeFrame = -1;

            this.ActiveFrame = frameIndex;
		}

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the count of TIFF image frames.
        /// </summary>
        public int FrameCount
        {
            get { return this.frameCount; }
        }  

        /// <summary>
        /// Gets or sets the active TIFF image frame.
        /// </summary>
        public int ActiveFrame
        {
            get
            {
                return this.activeFrame;
            }
            set
            {
                // Setting the current frame again does nothing, so the image dictionary and any
                // Width or Height changes made on it are kept.
                if (value != this.activeFrame)
                {
                    this.activeFrame = value;

                    // Out-of-range values are clamped: with 4 frames, 10 becomes 3 and -5 becomes
                    // 0.
                    if (this.activeFrame > this.tiffReader.Frames.Count - 1)
                    {
                        this.activeFrame = this.tiffReader.Frames.Count - 1;
                    }

                    if (this.activeFrame < 0)
                    {
                        this.activeFrame = 0;
                    }

                    TiffImageFrame tiffHeader = this.tiffReader.Frames[this.activeFrame];

                    // The activeFrame field is already updated before this check, so if it throws,
                    // ActiveFrame reports a frame whose dictionary was never built.
                    if (tiffHeader.Entries.ContainsKey(TiffTagCode.Compression))
                    {
                        var compressionMode = (TiffCompression)(int)tiffHeader.Entries[TiffTagCode.Compression].ValueOrOffset;

                        if (compressionMode == TiffCompression.JPEG
                            || compressionMode == TiffCompression.JPEG2
                            || compressionMode == TiffCompression.PackBits)
                        {
                            throw new TiffDecodeException("Unsupported compression mode in TIFF image.");
                        }
                    }

                    int width = tiffHeader.Width;
                    int height = tiffHeader.Height;

                    if (width * height == 0)
                    {
                        throw new TiffDecodeException("Invalid TIFF image, width or height is zero.");
                    }

                    // Each switch builds a new dictionary and color space, which drops any earlier
                    // Width or Height changes.
                    this.CosBase = tiffHeader.CreateImageStream(false);
                    this.colorSpace = PdfColorSpace.CreateFromCosColorSpace(this.CosBase[PdfNames.ColorSpace]);
                }
            }
        } 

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

        /// <summary>
        /// Gets the image XResolution value.
        /// </summary>
        public double SourceXResolution
        {
            get { return this.tiffReader.Frames[this.activeFrame].XResolution; }
        }

        /// <summary>
        /// Gets the image YResolution value.
        /// </summary>
        public double SourceYResolution
        {
            get { return this.tiffReader.Frames[this.activeFrame].YResolution; }
        }

        #endregion

        #region Interenal methods

        /// <summary>
        /// The four bytes read are stepped back, so the stream is left where it was; this needs a
        /// seekable stream.
        /// </summary>
        internal static bool TestStream(Stream imageStream)
        {
            var buffer = new byte[4];
            int n = imageStream.Read(buffer, 0, 4);
            imageStream.Seek(-n, SeekOrigin.Current);

            // The first two bytes must be a matching byte-order pair and the next two must hold
            // 0x2A in either byte order.
            return ((buffer[0] == 0x49 && buffer[1] == 0x49) || (buffer[0] == 0x4d && buffer[1] == 0x4d)) &&
                    ((buffer[2] == 0x2a && buffer[3] == 0x00) || (buffer[2] == 0x00 && buffer[3] == 0x2a));
        }

        #endregion
    }

    #endregion
}
