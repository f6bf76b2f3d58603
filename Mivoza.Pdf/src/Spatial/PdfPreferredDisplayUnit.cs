namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Specifies the preferred measurement unit used to present the result of a measurement.
    /// </summary>
    public enum PdfPreferredDisplayUnit
    {
        /// <summary>
        /// Specifies the metre unit.
        /// </summary>
        Metre = 1,

        /// <summary>
        /// Specifies the kilometre unit.
        /// </summary>
        Kilometre,

        /// <summary>
        /// Specifies the foot unit.
        /// </summary>
        Foot,

        /// <summary>
        /// Specifies the US foot unit.
        /// </summary>
        USFoot,

        /// <summary>
        /// Specifies the mile unit.
        /// </summary>
        Mile,

        /// <summary>
        /// Specifies the nautical mile unit.
        /// </summary>
        NauticalMile,

        /// <summary>
        /// Specifies the square metre unit.
        /// </summary>
        SquareMetre = 101,

        /// <summary>
        /// Specifies the hectare unit.
        /// </summary>
        Hectare,

        /// <summary>
        /// Specifies the square kilometre unit.
        /// </summary>
        SquareKilometre,

        /// <summary>
        /// Specifies the square US foot unit.
        /// </summary>
        SquareUSFoot,

        /// <summary>
        /// Specifies the acre unit.
        /// </summary>
        Acre,

        /// <summary>
        /// Specifies the square mile unit.
        /// </summary>
        SquareMile,

        /// <summary>
        /// Specifies the degree unit.
        /// </summary>
        Degree = 201,

        /// <summary>
        /// Specifies the grad unit.
        /// </summary>
        Grad
    }
}
