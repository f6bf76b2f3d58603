namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Specifies how fraction values should be displayed.
    /// </summary>
    public enum PdfFractionDisplay
    {
        /// <summary>
        /// The fraction should be displayed as a decimal value.
        /// </summary>
        Decimal = 0,

        /// <summary>
        /// The fraction should be displayed as appropriate numerator over denominator.
        /// </summary>
        Fraction,

        /// <summary>
        /// The fraction should be rounded to the nearest value with the given precision before displaying.
        /// </summary>
        Round,

        /// <summary>
        /// The fraction should be truncated to the given precision before displaying.
        /// </summary>
        Truncate
    }
}
