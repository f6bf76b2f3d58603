using System;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Imaging.Tiff;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    #region PdfXLTiffImage class

	/// <summary>
	/// Represents the XL TIFF image.
	/// </summary>
    public class PdfXLTiffImage : PdfImage
	{
        #region Private fields

        /// <summary>
        /// The reader is kept for the object's lifetime because the resolution getters read the
        /// active frame's header from it after construction.
        /// </summary>
        TiffReader tiffReader;

        int xlFrameCount;
        int activeFrame;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the PdfXLTiffImage class that uses the stream as the data source.
        /// </summary>
        /// <param name="stream">The stream that contains image data.</param>
        public PdfXLTiffImage(Stream stream)
            : this(stream, 0)
		{

		}

        /// <summary>
        /// Initializes a new instance of the PdfXLTiffImage class that uses the stream as the data source.
        /// </summary>
        /// <param name="stream">The stream that contains image data.</param>
        /// <param name="disposeStream">The value that indicates whether stream must be disposed after image parsing.</param>
        public PdfXLTiffImage(Stream stream, bool disposeStream)
            : this(stream, 0, disposeStream)
        {

        }

        /// <summary>
        /// Initializes a new instance of the PdfXLTiffImage class that uses the stream as the data source.
        /// </summary>
        /// <param name="stream">The stream that contains image data.</param>
        /// <param name="frameIndex">The index of the XL TIFF image frame.</param>
        public PdfXLTiffImage(Stream stream, int frameIndex)
            : this(stream, frameIndex, false)
		{

		}

        /// <summary>
        /// Initializes a new instance of the PdfXLTiffImage class that uses the stream as the data source.
        /// </summary>
        /// <param name="stream">The stream that contains image data.</param>
        /// <param name="frameIndex">The index of the XL TIFF image frame.</param>
        /// <param name="disposeStream">The value that indicates whether stream must be disposed after image parsing.</param>
        public PdfXLTiffImage(Stream stream, int frameIndex, bool disposeStream)
        {
            this.Initialize(stream, frameIndex, disposeStream);
        }

        /// <summary>
        /// The reader reads every frame header up front, so the frame count is known before a frame
        /// is chosen.
        /// </summary>
        void Initialize(Stream imageStream, int frameIndex, bool disposeStream)
        {
            this.tiffReader = new TiffReader();
            this.tiffReader.Read(imageStream, 0, false, true);

            this.xlFrameCount = this.tiffReader.Frames.Count;

            // The disposeStream flag is passed on as the force argument of
            // CreateImageStreamDictionary, so it controls how the selected frame's data is taken
            // from the stream.
            this.SetActiveFrame(frameIndex, disposeStream);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the count of XL TIFF image frames.
        /// </summary>
        public int FrameCount
        {
            get { return this.xlFrameCount; }
        }

        /// <summary>
        /// Gets or sets the image width.
        /// </summary>
        public override int Width
        {
            // Width and Height read the image dictionary, so after a setter runs they no longer
            // match the TIFF header values.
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
            // This uses the clamped active frame, so it never indexes past the frames that were
            // read.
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

        #region Private methods

        /// <summary>
        /// Out-of-range indexes are clamped rather than rejected: with 3 frames, an index of 7
        /// selects frame 2 and an index of -1 selects frame 0.
        /// </summary>
        void SetActiveFrame(int frameIndex, bool force)
        {
            if (frameIndex > this.tiffReader.Frames.Count - 1)
            {
                frameIndex = this.tiffReader.Frames.Count - 1;
            }

            // This check runs after the upper clamp, so a file with no headers ends with index 0
            // and the header lookup below throws.
            if (frameIndex < 0)
            {
                frameIndex = 0;
            }

            this.activeFrame = frameIndex;

            TiffImageFrame tiffHeader = this.tiffReader.Frames[frameIndex];

            // JPEG and PackBits frames are refused before any image dictionary is built, so a
            // failed call leaves the previous dictionary in place.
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

            // A zero product means one dimension is zero; the frame is refused rather than
            // producing an empty image.
            if (width * height == 0)
            {
                throw new TiffDecodeException("Invalid TIFF image, width or height is zero.");
            }

            this.CosBase = tiffHeader.CreateImageStream(force);
            this.colorSpace = PdfColorSpace.CreateFromCosColorSpace(this.CosBase[PdfNames.ColorSpace]);
        }

        #endregion

        #region Overrided methods

        /// <summary>
        /// Specifies filtering algorithm to apply to image data before sending it to the output device.
        /// </summary>
        /// <param name="pdfFilter">The PDF filter to apply to image data.</param>
        public override void ApplyFilter(PdfFilterType pdfFilter)
        {
            // Image data for this type comes straight from the TIFF frame, so no extra filter can
            // be applied afterwards.
            throw new NotSupportedException(@"ApplyFilter method is not supported for XL TIFF images");
        }

        #endregion
    }

    #endregion
}
