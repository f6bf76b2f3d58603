using System;
using System.Diagnostics;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.Spatial;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the image contents of the PDF document.
    /// </summary>
    [DebuggerDisplay("Width={Width}, Height={Height}")]
    public class PdfImage
    {
        #region #Fields (8)

        private PdfCosStream _cosStream;
        private PdfImageOrientation _imageOrientation;
        protected PdfColorSpace colorSpace;
        private PdfImageMask _imageMask;
        private PdfAlternateImageCollection _alternatevImageCollection;
        private PdfMeasure _measure;
        private PdfPointData _pointData;
        private PdfStructureElement _structureElement;

        #endregion

        #region #Constructors (1)

        /// <summary>
        /// Only subclasses and this assembly create images. Every image stream starts as Subtype
        /// Image with no rotation or flip.
        /// </summary>
        internal PdfImage()
        {
            _cosStream = new PdfCosStream();
            _cosStream[PdfNames.Subtype] = PdfNames.Image;

            _imageOrientation = PdfImageOrientation.TopLeft;
        }
        #endregion

        #region #Properties (14)

        /// <summary>
        /// Gets the PDF COS stream object linked to the image.
        /// </summary>
        internal PdfCosStream CosBase
        {
            get { return _cosStream; }
            set { _cosStream = value; }
        }

        /// <summary>
        /// Gets the image orientation.
        /// </summary>
        public PdfImageOrientation Orientation
        {
            get { return _imageOrientation; }
            internal set { _imageOrientation = value; }
        }

        /// <summary>
        /// Gets the actual image width in the document.
        /// </summary>
        /// <remarks>Changes in document because of orientation.</remarks>
        public int LogicalWidth
        {
            get
            {
                // The width and height swap for the four orientations that begin with Left or
                // Right. For example, a 640x480 image with RightTop gives LogicalWidth 480 and
                // LogicalHeight 640.
                switch (_imageOrientation)
                {
                    case PdfImageOrientation.TopLeft:
                    case PdfImageOrientation.TopRight:
                    case PdfImageOrientation.BottomRight:
                    case PdfImageOrientation.BottomLeft:
                        return Width;

                    case PdfImageOrientation.LeftTop:
                    case PdfImageOrientation.RightTop:
                    case PdfImageOrientation.RightBottom:
                    case PdfImageOrientation.LeftBottom:
                        return Height;

                    default:
                        return Width;
                }
            }
        }

        /// <summary>
        /// Gets the actual image height in the document.
        /// </summary>
        /// <remarks>Changes in document because of orientation.</remarks>
        public int LogicalHeight
        {
            get
            {
                switch (_imageOrientation)
                {
                    case PdfImageOrientation.TopLeft:
                    case PdfImageOrientation.TopRight:
                    case PdfImageOrientation.BottomRight:
                    case PdfImageOrientation.BottomLeft:
                        return Height;

                    case PdfImageOrientation.LeftTop:
                    case PdfImageOrientation.RightTop:
                    case PdfImageOrientation.RightBottom:
                    case PdfImageOrientation.LeftBottom:
                        return Width;

                    default:
                        return Height;
                }
            }
        }

        /// <summary>
        /// Gets the image dictionary.
        /// </summary>
        public PdfCosDictionary CosDictionary
        {
            get { return _cosStream; }
        }

        /// <summary>
        /// Gets or sets the image width.
        /// </summary>
        public virtual int Width
        {
            get { return _cosStream.InsertDrive("/Width", 0); }
            // The base setter ignores the value. Format subclasses override it to write the Width
            // entry.
            set { }
        }

        /// <summary>
        /// Gets or sets the image height.
        /// </summary>
        public virtual int Height
        {
            get { return _cosStream.InsertDrive("/Height", 0); }
            set { }
        }

        /// <summary>
        /// Gets or sets whether image should be interpolated when drawn.
        /// </summary>
        public bool Interpolate
        {
            get { return _cosStream.ExitClient("/Interpolate", false); }
            set { _cosStream[PdfNames.Interpolate] = new PdfCosBoolean(value); }
        }

        /// <summary>
        /// Gets or sets the image color space.
        /// </summary>
        public PdfColorSpace ColorSpace
        {
            get { return colorSpace; }
            set
            {
                colorSpace = value;
                if (colorSpace != null)
                {
                    // A null color space removes the entry instead of writing an empty one.
                    CosBase[PdfNames.ColorSpace] = colorSpace.CosObject;
                }
                else
                {
                    CosBase[PdfNames.ColorSpace] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the image bits per component.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The value is not one of: 1, 2, 4, 8 or 16.</exception>
        public int BitsPerComponent
        {
            get { return CosBase.InsertDrive("/BitsPerComponent", 0); }
            set
            {
                switch (value)
                {
                    case 1:
                    case 2:
                    case 4:
                    case 8:
                    case 16:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("BitsPerComponent", "BitsPerComponent must be 1, 2, 4, 8 or 16.");
                }

                CosBase[PdfNames.BitsPerComponent] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets the image mask.
        /// </summary>
        public PdfImageMask Mask
        {
            get { return _imageMask; }
            set
            {
                // Both entries are cleared first. Switching between a soft and a plain mask then
                // never leaves both set, and assigning null removes the mask.
                _cosStream[PdfNames.Mask] = null;
                _cosStream[PdfNames.SMask] = null;

                _imageMask = value;

                if (_imageMask != null)
                {
                    // If the mask has no COS object, no entry is written, but the Mask property
                    // still returns the mask.
                    PdfCosObject maskStream = _imageMask.BuildBuilder();

                    if (maskStream != null)
                    {
                        if (_imageMask is PdfSoftMask)
                        {
                            _cosStream[PdfNames.SMask] = maskStream;
                        }
                        else
                        {
                            PdfCosStream simplaMask = maskStream as PdfCosStream;
                            if (simplaMask != null)
                            {
                                // The plain mask's own stream is changed: it is marked as a
                                // stencil mask and its color space is removed.
                                simplaMask[PdfNames.ImageMask] = new PdfCosBoolean(true);
                                simplaMask[PdfNames.ColorSpace] = null;
                            }

                            _cosStream[PdfNames.Mask] = maskStream;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the alternates array, which lets the image be specified in alternate forms.
        /// </summary>
        public PdfAlternateImageCollection AlternateImages
        {
            get { return _alternatevImageCollection; }
            set
            {
                // The collection's COS array is shared. Items added to the collection later show
                // up in the Alternates entry.
                _alternatevImageCollection = value;
                if (_alternatevImageCollection == null)
                {
                    _cosStream[PdfNames.Alternates] = null;
                }
                else
                {
                    _cosStream[PdfNames.Alternates] = _alternatevImageCollection.CosArray;
                }
            }
        }

        /// <summary>
        /// Gets or sets the image measure dictionary. Specifies the scale and units that shall apply to the image data in the image as defined in ISO 32000 specification chapter 8.9
        /// </summary>
        public PdfMeasure Measure
        {
            get { return _measure; }
            set
            {
                _measure = value;
                if (_measure != null)
                {
                    _cosStream[PdfNames.Measure] = _measure.CosDictionary;
                }
                else
                {
                    _cosStream[PdfNames.Measure] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the point data. An array of dictionaries containing additional geospatial information associated with the image. Each dictionary is called a Registered Point.
        /// </summary>
        public PdfPointData PointData
        {
            get { return _pointData; }
            set
            {
                _pointData = value;
                if (_pointData != null)
                {
                    _cosStream[PdfNames.PtData] = _pointData.UpdateRegistry;
                }
                else
                {
                    _cosStream[PdfNames.PtData] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets image semantic content structure element. If supported, the structure element must be on the structure tree path and the logical structure tree must be tagged.
        /// </summary>
        public PdfStructureElement StructureElement
        {
            get { return _structureElement; }
            set { _structureElement = value; }
        }

        #endregion

        #region #Methods (2)

        /// <summary>
        /// Reads image from stream.
        /// </summary>
        /// <param name="stream">Image data stream.</param>
        /// <returns>Instance of PdfImage class which represents loaded image.</returns>
        public static PdfImage Load(Stream stream)
        {
            PdfImage image = null;

            // Formats are probed in this order, and the first match wins. If nothing matches, the
            // result is null. The stream must be seekable, because each probe reads ahead and then
            // moves back.
            if (PdfGifImage.IsGifImage(stream))
            {
                image = new PdfGifImage(stream, 0);
            }
            else if (PdfJpegImage.IsJpegImage(stream))
            {
                image = new PdfJpegImage(stream);
            }
            else if (PdfJpeg2000Image.IsJpeg2000Image(stream))
            {
                image = new PdfJpeg2000Image(stream);
            }
            else if (PdfPngImage.TestStream(stream))
            {
                image = new PdfPngImage(stream);
            }
            else if (PdfTiffImage.TestStream(stream))
            {
                image = new PdfTiffImage(stream);
            }
            else if (PdfBmpImage.IsBmpImage(stream))
            {
                image = new PdfBmpImage(stream);
            }

            return image;
        }

        /// <summary>
        /// Reads image from file.
        /// </summary>
        /// <param name="fileName">Image file name.</param>
        /// <returns>Instance of PdfImage class which represents loaded image.</returns>
        public static PdfImage Load(string fileName)
        {
            using (FileStream fileStream = File.OpenRead(fileName))
            {
                return Load(fileStream);
            }
        }

        /// <summary>
        /// Resulted data stream is encoded with specified filter.
        /// The flate and LZW filters only allowed. Strongly recommended to use the flate filter as preferred.
        /// </summary>
        /// <param name="pdfFilter">PDF filter used for encoding.</param>
        public virtual void ApplyFilter(PdfFilterType pdfFilter)
        {
            PdfCosName filterName = null;
            // Encoding starts from the beginning of the stream, whatever was read before.
            _cosStream.InternalStream.Position = 0;

            switch (pdfFilter)
            {
                case PdfFilterType.FlateDecode:

                    filterName = PdfNames.FlateDecode;

                    _cosStream.InternalStream = Filter.QuoteResource(_cosStream.InternalStream);
                    break;

                case PdfFilterType.LZWDecode:

                    filterName = PdfNames.LZWDecode;

                    LzwFilter lzwFilter = new LzwFilter(new PdfCosDictionary());

                    PdfBlockStream encodedStream = new PdfBlockStream();

                    lzwFilter.Encode(_cosStream.InternalStream, encodedStream);

                    _cosStream.InternalStream = encodedStream;
                    break;

                default:
                    break;
            }

            // The newest filter goes first, because it was applied last and must be decoded first.
            // For example, an existing DCTDecode name becomes [FlateDecode DCTDecode].
            PdfCosArray filters = _cosStream[PdfNames.Filter] as PdfCosArray;
            if (filters == null)
            {
                filters = new PdfCosArray();

                PdfCosName filterCosName = _cosStream[PdfNames.Filter] as PdfCosName;
                if (filterCosName != null)
                {
                    filters.Add(filterCosName);
                }

                _cosStream[PdfNames.Filter] = filters;
            }

            filters.Insert(0, filterName);
        }

        #endregion
    }
}
