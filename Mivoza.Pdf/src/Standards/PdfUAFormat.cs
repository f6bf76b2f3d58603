namespace Mivoza.Pdf.Standards
{
    /// <summary>
    /// Specifies the PDF/UA document format.
    /// </summary>
    public enum PdfUAFormat
    {
        /// <summary>
        /// Specifies the PDF/UA-1 document format.
        /// </summary>
        PdfUA1 = 0,
    }
}
