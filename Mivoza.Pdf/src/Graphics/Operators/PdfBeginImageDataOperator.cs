using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    ///     Represents PDF BI content stream operator.
    /// </summary>
    public class PdfBeginImageDataOperator : PdfContentStreamOperator
    {
        /// <summary>
        ///     Initializes a new instance fo the PdfBeginImageDataOperator class.
        /// </summary>
        public PdfBeginImageDataOperator()
            : base(PdfContentStreamOperatorType.BeginImageData)
        {
        }

        /// <summary>   
        /// Initializes a new instance fo the PdfBeginImageDataOperator class.
        /// </summary>
        /// <param name="imageDictionary"><see cref="PdfCosDictionary">PdfCosDictionary</see> object that represents the image</param>
        /// <param name="imageData">The byte array that represents image data</param>
        public PdfBeginImageDataOperator(PdfCosDictionary imageDictionary, byte[] imageData)
            : base(PdfContentStreamOperatorType.BeginImageData)
        {
            // Neither argument is checked for null here, unlike the ImageDictionary setter.
            this.imageDictionary = imageDictionary;
            this.imageData = imageData;
        }

        /// <summary>
        ///     Gets or sets PdfCosDictionary object that represents image dictionary that uses indexed colorspace.
        /// </summary>
        public PdfCosDictionary ImageDictionary
        {
            get => this.imageDictionary;
            set
            {
                if (value == null)
                    throw new ArgumentNullException("ImageDictionary");

                this.imageDictionary = value;
            }
        }

        /// <summary>
        ///     Gets or sets value of the colorspace in the colorspace dictionary that was consumed by color space filter.
        /// </summary>
        public PdfCosName OriginalColorSpaceID { get => this.originalColorSpaceID; set => this.originalColorSpaceID = value; }

        /// <summary>
        ///     Gets or sets colorspace in the colorspace consumed by color space filter.
        /// </summary>
        public PdfCosObject OriginalColorSpace { get => this.originalColorSpace; set => this.originalColorSpace = value; }

        /// <summary>
        ///     Gets or sets image data.
        /// </summary>
        public byte[] ImageData { get => this.imageData; set => this.imageData = value; }

        internal override void ProcessPackage(Stream stream)
        {
            // Dictionary can be null when operator was parsed by parser and should be emited back as is

            if (this.imageDictionary != null)
            {
                // The color space is restored only when it is still the exact object recorded as
                // the substitute, so a value changed in between is kept.
                if (ReferenceEquals(this.imageDictionary[PdfNames.ColorSpace], this.originalColorSpace) && (this.originalColorSpaceID != null))
                {
                    // Bring back indexed colorspace (indexed color space was subsitute when it is handled by color space filter or user directly set original color space

                    this.imageDictionary[PdfNames.ColorSpace] = this.originalColorSpaceID;
                }

                // Operator text is written with newline separators so BI, each key and ID sit on
                // their own lines.
                PdfTokenWriter.ConnectPage(stream, "BI\n");

                var dicom = new PdfSaveContext(0, stream, new PassThroughSecurityHandler(), false);

                // Each entry is written as key, a space, the value and a newline.
                foreach (var pair in this.imageDictionary.DeleteDisk)
                {
                    PdfTokenWriter.ConnectPage(stream, pair.Key.Value);
                    stream.WriteByte(0x20);

                    var value = pair.Value as PdfCosDictionaryContainer;
                    // Indirect dictionaries are written as a reference with generation 0, not
                    // inline.
                    if (value != null)
                    {
                        PdfTokenWriter.WriteIntegers(stream, new long[] { value.ExtractDeployment });
                        PdfTokenWriter.ConnectPage(stream, "0 R");
                    }
                    else
                    {
                        // Direct values are written inline through the serializer built above.
                        pair.Value.Save(dicom, 0);
                    }

                    stream.WriteByte(0x0A);
                }

                PdfTokenWriter.ConnectPage(stream, "ID\n");
                // The raw image bytes follow ID; the newline after them separates the data from
                // EI.
                stream.Write(this.imageData, 0, this.imageData.Length);
                stream.WriteByte(0x0A);
                PdfTokenWriter.ConnectPage(stream, "EI\n");
            }
        }

        private PdfCosDictionary imageDictionary;

        private PdfCosName originalColorSpaceID;

        private PdfCosObject originalColorSpace;

        private byte[] imageData;
    }
}
