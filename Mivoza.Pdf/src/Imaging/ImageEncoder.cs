using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// Image encoder.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class ImageEncoder
    {
        #region FIELDS

        /// <summary>
        /// Stores width.
        /// </summary>
        protected int width;

        /// <summary>
        /// Stores height.
        /// </summary>
        protected int height;

        /// <summary>
        /// Stores bits per component.
        /// </summary>
        protected int bitsPerComponent;

        /// <summary>
        /// Stores input stream.
        /// </summary>
        protected PdfStream input;

        /// <summary>
        /// Stores image data provider.
        /// </summary>
        protected IImageDataProvider imageDataProvider;
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes new instance of ImageEncoder class.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="input">Input stream.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public ImageEncoder(int width, int height, PdfStream input)
        {
            // Only one source is set by each constructor, so input or imageDataProvider is null
            // depending on which was used. bitsPerComponent keeps its default of 0 until it is set
            // through its property.
            this.width = width;
            this.height = height;
            this.input = input;
        }

        /// <summary>
        /// Initializes new instance of ImageEncoder class.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="imageDataProvider">Image data provider.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public ImageEncoder(int width, int height, IImageDataProvider imageDataProvider)
        {
            // This constructor leaves input null, so code that reads Input must handle an encoder
            // built from a data provider.
            this.width = width;
            this.height = height;
            this.imageDataProvider = imageDataProvider;
        }
        #endregion
        #region PROPERTIES

        /// <summary>
        /// Gets or sets width.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        /// <summary>
        /// Gets or sets height.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        /// <summary>
        /// Gets or sets bits per component.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public int BitsPerComponent
        {
            get
            {
                return bitsPerComponent;
            }
            set
            {
                bitsPerComponent = value;
            }
        }

        /// <summary>
        /// Gets or sets input stream.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public PdfStream Input
        {
            get
            {
                return input;
            }
            set
            {
                input = value;
            }
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Encodes image.
        /// </summary>
        /// <param name="outputStream">Output stream.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual void Encode(System.IO.Stream outputStream)
        {
        }
        #endregion
    }
}
