using System;

namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// Represents PDF image decoder context.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class PdfImageDecoderContext
    {
        #region FIELDS

        /// <summary>
        /// Stores buffer.
        /// </summary>
        byte[] buffer;

        /// <summary>
        /// Stores use buffer flag.
        /// </summary>
        bool useBuffer;

        /// <summary>
        /// Stores decode for rendering flag.
        /// </summary>
        bool decodeForRendering;

        /// <summary>
        /// Stores native jpeg support flag.
        /// </summary>
        bool isNativeJpegSupportAvailable;

        /// <summary>
        /// Stores decode for next gen engine flag.
        /// </summary>
        bool decodeForNextGenEngine;

        /// <summary>
        /// Stores decode for next gen native engine flag.
        /// </summary>
        bool decodeForNextGenNativeEngine;

        /// <summary>
        /// Stores decode to bgra flag.
        /// </summary>
        bool decodeToBgra;

        /// <summary>
        /// Stores align stride to 4 bytes flag.
        /// </summary>
        bool alignStrideTo4Bytes;

        /// <summary>
        /// Stores force 32 bits images flag.
        /// </summary>
        bool force32BitImages;
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes new instance of PdfImageDecoderContext class.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public PdfImageDecoderContext()
        {
            // The buffer starts as an empty array rather than null, so its Length can be read
            // without a null check. useBuffer and alignStrideTo4Bytes are not set here and keep
            // the default of false.
            buffer = new byte[0];
            decodeForRendering = false;
            decodeToBgra = false;
            decodeForNextGenEngine = false;
            decodeForNextGenNativeEngine = false;
            force32BitImages = false;
            isNativeJpegSupportAvailable = false;
        }
        #endregion

        #region PROPERTIES

        /// <summary>
        /// Gets or sets buffer.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public byte[] Buffer
        {
            get
            {
                return buffer;
            }
            set
            {
                // Null is accepted, which removes the empty-array guarantee the constructor gives.
                buffer = value;
            }
        }

        /// <summary>
        /// Gets or sets use buffer flag.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool UseBuffer
        {
            get
            {
                return useBuffer;
            }
            set
            {
                useBuffer = value;
            }
        }

        /// <summary>
        /// Gets or sets decode for rendering flag.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool DecodeForRendering
        {
            get
            {
                return decodeForRendering;
            }
            set
            {
                decodeForRendering = value;
            }
        }

        /// <summary>
        /// Gets or sets is native jpeg support available.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool IsNativeJpegSupportAvailable
        {
            get
            {
                return isNativeJpegSupportAvailable;
            }
            set
            {
                isNativeJpegSupportAvailable = value;
            }
        }

        /// <summary>
        /// Gets or sets decode for next gen.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool DecodeForNextGenEngine
        {
            get
            {
                return decodeForNextGenEngine;
            }
            set
            {
                decodeForNextGenEngine = value;
            }
        }

        /// <summary>
        /// Gets or sets decode for next gen native engine flag.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool DecodeForNextGenNativeEngine
        {
            get
            {
                return decodeForNextGenNativeEngine;
            }
            set
            {
                decodeForNextGenNativeEngine = value;
            }
        }

        /// <summary>
        /// Gets or sets decode to bgra flag.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool DecodeToBgra
        {
            get
            {
                return decodeToBgra;
            }
            set
            {
                decodeToBgra = value;
            }
        }

        /// <summary>
        /// Gets or sets align stride to 4 bytes.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool AlignStrideTo4Bytes
        {
            get
            {
                return alignStrideTo4Bytes;
            }
            set
            {
                alignStrideTo4Bytes = value;
            }
        }

        /// <summary>
        /// Gets or sets force 32 bits images.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool Force32BitImages
        {
            get
            {
                return force32BitImages;
            }
            set
            {
                force32BitImages = value;
            }
        }
        #endregion
    }
}
