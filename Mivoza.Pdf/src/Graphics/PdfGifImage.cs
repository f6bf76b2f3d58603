using System;
using System.IO;
using Mivoza.Pdf.Imaging.Gif;
using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Implements a concrete instance of PDF Image object in the document.
    /// </summary>
    public class PdfGifImage : PdfImage
    {
        #region #Fields (3)

        GifDecoder _gifData;
        int _frameCount = 0;
        int _frameIndex = 0;

        #endregion

        #region #Constructors (4)

        /// <summary>
        /// Initializes a new instance of the PdfGifImage class.
        /// </summary>
        /// <param name="fileName">A string representing the GIF image file name.</param>
        public PdfGifImage(string fileName) :
            this(fileName, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PdfGifImage class.
        /// </summary>
        /// <param name="fileName">A string representing the GIF image file name.</param>
        public PdfGifImage(string fileName, int frameIndex)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                ReadImage(stream, frameIndex);
            }
        }

        /// <summary>
        /// Initializes a new instance of the PdfGifImage class.
        /// </summary>
        /// <param name="stream">A stream representing the GIF image data.</param>
        public PdfGifImage(Stream stream)
            : this(stream, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PdfGifImage class.
        /// </summary>
        /// <param name="stream">A stream representing the GIF image data.</param>
        public PdfGifImage(Stream stream, int frameIndex)
        {
            ReadImage(stream, frameIndex);
        }

        #endregion

        #region #Methods (1)

        internal void ReadImage(Stream stream, int frameIndex)
        {
            _gifData = new GifDecoder();
            _gifData.Decode(stream);
            _frameCount = _gifData.CopyAction.Count;
            // Starting at -1 ensures the ActiveFrame setter sees a change even when frameIndex is
            // 0, so the first frame is always loaded.
            _frameIndex = -1;
            ActiveFrame = frameIndex;
        }

        #endregion

        #region #Properties (5)

        /// <summary>
        /// Gets the image frame count.
        /// </summary>
        public int FrameCount
        {
            get { return _frameCount; }
        }

        /// <summary>
        /// Gets or sets the image active frame index.
        /// </summary>
        public int ActiveFrame
        {
            get { return _frameIndex; }
            set
            {
                if (value != _frameIndex)
                {
                    _frameIndex = value;
                    // Out-of-range indexes are clamped instead of rejected. With 5 frames, 9
                    // becomes 4 and -3 becomes 0.
                    if (_frameIndex > _gifData.CopyAction.Count - 1)
                    {
                        _frameIndex = _gifData.CopyAction.Count - 1;
                    }
                    if (_frameIndex < 0)
                    {
                        _frameIndex = 0;
                    }

                    GifImageFrame frame = _gifData.CopyAction[_frameIndex];
                    int width = frame.Width; int height = frame.Height;
                    // The product is zero when either side is zero, so an empty frame fails here
                    // before any stream is built.
                    if (width * height == 0)
                    {
                        throw new GifDecodeException("Invalid GIF image, width or height is zero.");
                    }
                    // Each frame change replaces the whole CosBase. Mask, alternates and other
                    // entries set on the previous stream are not carried over.
                    this.CosBase = frame.CreateImageXObject(false);
                    colorSpace = PdfColorSpace.CreateFromCosColorSpace(this.CosBase[PdfNames.ColorSpace]);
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

        internal static bool IsGifImage(Stream stream)
        {
            // The position is restored so that later probes and the decoder see the same start.
            long position = stream.Position;
            bool isGifImage = GifDecoder.SplitControl(stream);
            stream.Position = position;
            return isGifImage;
        }

        #endregion
    }
}
