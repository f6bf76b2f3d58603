namespace Mivoza.Pdf.PdfFunctions
{
    /// <summary>
    /// Specifies the interpolation mode used to map sampling function output to intermediate function.
    /// </summary>
    public enum PdfFunctionInterpolationMode
    {
        /// <summary>
        /// The output is a linear interpolation of sample values.
        /// </summary>
        Linear = 1,
        /// <summary>
        /// The output is computed as specified by a cubic spline interpolation of sample values.
        /// </summary>
        CubicSpline = 3
    }
}
