namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Form data formats.
    /// </summary>
    public enum PdfFormDataFormat
    {
        FDF = 0,
        XFDF = 1,
        XML = 2
    }
}
