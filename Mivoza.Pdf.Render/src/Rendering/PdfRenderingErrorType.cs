// ReSharper disable InconsistentNaming

namespace Mivoza.Pdf.Rendering
{
    public enum PdfRenderingErrorType
    {
        #region Generic errors

        /// <summary>
        /// GenericError is 0, and the generic errors take the values 0 to 2.
        /// </summary>
        GenericError,
        MissingObject,
        InvalidObjectType,

        #endregion

        #region Page content errors

        /// <summary>
        /// Page content errors start at 101, so the next two members are 102 and 103.
        /// </summary>
        InvalidPageContentToken = 101,
        InvalidPageContentOperator,
        TooManyGraphicsStateRestores,

        #endregion

        #region Image errors

        /// <summary>
        /// Image errors start at 201, which makes InsufficientImageData 202.
        /// </summary>
        MissingImageData = 201,
        InsufficientImageData

        #endregion
    }
}
