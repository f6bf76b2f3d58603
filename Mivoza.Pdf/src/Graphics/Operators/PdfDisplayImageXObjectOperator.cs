/*
 * Models a content-stream display operator that names an entry to draw and may carry that entry's
 * stream. The image is decoded lazily from the stream on first access and then cached. When
 * serialized, the name is written first, then a space, then the base output. Nothing is written
 * when no name is set.
 */
namespace Mivoza.Pdf.Graphics.Operators
{
    using Content;
    using Core.Cos;
    using Imaging;
    using NetStandard;
    using System;
    using System.IO;
    #region Class PdfDisplayImageXObjectOperator
    /// <summary>
    /// Represents Do operator from PDF stream.
    /// </summary>
    public class PdfDisplayImageXObjectOperator: PdfContentStreamOperator
    {
        #region Private section
        #region Private instance fields
        private PdfCosStream    imageStream;
        private PdfCosName      imageId;
        private PdfVisualImage  image;
        #endregion
        #endregion
        #region Public section
        #region Public constructors
        /// <summary>
        /// Leaves the name null, so ProcessPackage writes nothing until ImageID is assigned.
        /// </summary>
        public PdfDisplayImageXObjectOperator() : base(PdfContentStreamOperatorType.DisplayXObject)
        {
        }
        /// <summary>
        /// Initializes new instanve of PdfDisplayImageXObjectOperator class.
        /// </summary>
        public PdfDisplayImageXObjectOperator(PdfCosName imageID) : this(imageID, (PdfCosStream)null)
        {
        }

        /// <summary>
        /// The stream may be null (the public name-only constructor passes null), in which case
        /// Image stays null. Unlike the setter, this accepts a null name.
        /// </summary>
        internal PdfDisplayImageXObjectOperator(PdfCosName imageIdValue, PdfCosStream imageStreamValue) : base(PdfContentStreamOperatorType.DisplayXObject)
        {
            imageId = imageIdValue;
            imageStream = imageStreamValue;
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Gets or sets image ID in resources dictionary which should be displayed.
        /// </summary>
        public PdfCosName ImageID
        {
            get
            {
                return imageId;
            }
            set
            {
                // Only the setter rejects null; the constructors can still leave the name null.
                if (value == null)
                    throw new ArgumentNullException(nameof(ImageID));

                imageId = value;
            }
        }

        /// <summary>
        /// Gets image which sould be displayed.
        /// </summary>
        public PdfVisualImage Image
        {
            get
            {
                // The decoded result is cached. If decoding yields null, it is retried on each
                // read.
                if (image == null)
                {
                    if (imageStream != null)
                        image = PdfImageDecoder.RebuildControl(imageStream);
                }

                return image;
            }
        }
        #endregion
        #region Internal instance methods

        internal override void ProcessPackage(Stream stream)
        {
            // Without a name, the whole operator is skipped, including the base output.
            if (imageId != null)
            {
                PdfTokenWriter.ConnectPage(stream, imageId.Value);
                
                // Separates the written name from what the base method writes next.
                stream.WriteByte((byte)' ');
                
                base.ProcessPackage(stream);
            }
        }
        #endregion
        #endregion
    }
    #endregion
}
