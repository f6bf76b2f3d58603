namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Specifies the point data entry type.
    /// </summary>
    public enum PdfPointDataType
    {
        /// <summary>
        /// Specifies the latitude data entry type.
        /// </summary>
        Latitude = 0,

        /// <summary>
        /// Specifies the longitude data entry type.
        /// </summary>
        Longitude = 1,

        /// <summary>
        /// Specifies the altitude data entry type.
        /// </summary>
        Altitude = 2,
    }
}
