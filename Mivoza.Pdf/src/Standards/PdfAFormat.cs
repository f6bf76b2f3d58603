namespace Mivoza.Pdf.Standards
{
    /// <summary>
    /// Specifies the PDF/A document format.
    /// </summary>
    public enum PdfAFormat
    {
        /// <summary>
        /// Specifies the PDF/A-1b document format.
        /// </summary>
        PdfA1b = 0,
        /// <summary>
        /// Specifies the PDF/A-2a document format.
        /// </summary>
        PdfA2a,
        /// <summary>
        /// Specifies the PDF/A-2b document format.
        /// </summary>
        PdfA2b,
        /// <summary>
        /// Specifies the PDF/A-2u document format.
        /// </summary>
        PdfA2u,
        /// <summary>
        /// Specifies the PDF/A-3a document format.
        /// </summary>
        PdfA3a,
        /// <summary>
        /// Specifies the PDF/A-3b document format.
        /// </summary>
        PdfA3b,
        /// <summary>
        /// Specifies the PDF/A-3u document format.
        /// </summary>
        PdfA3u,
    }
}
