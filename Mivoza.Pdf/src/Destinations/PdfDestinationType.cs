namespace Mivoza.Pdf.Destinations
{
    /// <summary>
    /// Destination kinds.
    /// </summary>
    public enum PdfDestinationType
    {
        /// <summary>
        /// Zero is NamedDestination, so an unset value reads as a named destination.
        /// </summary>
        NamedDestination = 0,
        PageDestination = 1,
        PageNumberDestination = 2
    }
}
