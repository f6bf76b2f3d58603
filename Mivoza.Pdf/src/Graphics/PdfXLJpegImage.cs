using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using System;
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    public class PdfXLJpegImage : PdfImage
    {
        #region #Constructors (2)

        public PdfXLJpegImage(Stream stream) : this(stream, false)
        {
        }

        /// <summary>
        /// With disposeStream true, the stream is handed to IndirectLengthStream together with
        /// that flag.
        /// </summary>
        public PdfXLJpegImage(Stream stream, bool disposeStream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            ReadImage(stream, disposeStream);
        }

        #endregion

        #region #Methods (2)

        private void ReadImage(Stream stream, bool disposeStream)
        {
            // The position is saved so the same stream can be parsed here and then read again from
            // the same point by the wrapper.
            long position = stream.Position;

            IndirectLengthStream xlJpegStream = new IndirectLengthStream(stream, disposeStream);

            xlJpegStream.childId += OnWriteData;

            // The wrapper stream becomes the image stream. Its data is supplied through childId
            // when the document is written.
            CosBase = xlJpegStream;

            CosBase[PdfNames.Subtype] = PdfNames.Image;
            CosBase[PdfNames.Filter] = PdfNames.DCTDecode;

            // This parses the caller's stream directly, not a copy, which is why the position is
            // restored right after.
            JpegParser jpg = new JpegParser(stream);

            bool jpgParsed = jpg.Parse();//parse jpeg image to set the right values

            stream.Position = position;

            int decodeDefault = 0;
            int decodeInc = 1;

            // Adobe four-component JPEGs get an inverted Decode pair of [1 0]. Other JPEGs get [0
            // 1]. For example, one component gives [0 1].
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

            Orientation = (PdfImageOrientation)jpg.Orientation;
            // These setters throw if the parser reports a zero dimension.
            Width = jpg.Width;
            Height = jpg.Height;

            CosBase[PdfNames.BitsPerComponent] = new PdfCosNumber(8);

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

        /// <summary>
        /// Called during writing with the JPEG source stream, the save context and the object
        /// number. The source bytes go through the save's security handler into the file.
        /// </summary>
        private void OnWriteData(Stream source, PdfSaveContext entry, long objectNumber)
        {
            entry.SecurityHandler.CloseActivator((int)objectNumber, 0);
            byte[] buffer = new byte[65536];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                entry.SecurityHandler.DeployClient(buffer, 0, read, entry.Stream);
            }
            entry.SecurityHandler.FormatDrive(entry.Stream);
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

        #region Override Methods (1)

        /// <summary>
        /// Applying a filter is not supported for XL JPEG images.
        /// </summary>
        /// <param name="pdfFilter">PDF filter used for encoding.</param>
        /// <exception cref="NotSupportedException">Apply filter not supported for XL JPEG images.</exception>
        public override void ApplyFilter(PdfFilterType pdfFilter)
        {
            // The data is streamed straight through at write time, so there is no in-memory stream
            // to re-encode.
            throw new NotSupportedException("ApplyFilter method is not supported for XL JPEG images");
        }

        #endregion
    }
}
