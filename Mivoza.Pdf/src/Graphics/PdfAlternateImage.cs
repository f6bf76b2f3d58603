using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the alternate image in the alternates array of the parent image.
    /// </summary>
    public class PdfAlternateImage
    {
        #region #Fields (2)

        private PdfCosDictionary _cosDictionary;
        private PdfImage _image;

        #endregion

        #region #Constructors (1)

        /// <summary>
        /// Initializes the new instance of the PdfAlternateImage class.
        /// </summary>
        /// <param name="image">Alternative image readed from stream.</param>
        /// <exception cref="System.ArgumentNullException">The image parameter is null.</exception>
        public PdfAlternateImage(
            PdfImage image)
        {
            // The dictionary must exist before Image is assigned, because the Image setter writes
            // into it.
            _cosDictionary = new PdfCosDictionary();

            Image = image;
        }

        #endregion

        #region #Properties (3)

        /// <summary>
        /// Gets the cos dictionary of the PdfAlternateImage object.
        /// </summary>
        internal PdfCosDictionary CosDictionary
        {
            get { return _cosDictionary; }
        }

        /// <summary>
        /// Gets or sets the image object associated with the alternate image stream.
        /// </summary>
        public PdfImage Image
        {
            get { return _image; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Image");
                }

                _image = value;
                // The entry holds the image's CosBase object as it is at this moment. If the image
                // later gets a new CosBase, this entry still points at the earlier one.
                _cosDictionary[PdfNames.Image] = _image.CosBase;
            }
        }

        /// <summary>
        /// Gets or sets if alternate image should be used for for printing. An application should choose the appropriate image accordingly. 
        /// </summary>
        public bool DefaultForPrinting
        {
            // A missing entry reads as false.
            get { return _cosDictionary.ExitClient("/DefaultForPrinting", false); }
            set { _cosDictionary[PdfNames.DefaultForPrinting] = new PdfCosBoolean(value); }
        }

        #endregion
    }
}
