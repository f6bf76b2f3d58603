namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// Formats a submit-form action sends.
    /// </summary>
    public enum PdfSubmitDataFormat
    {
        FDF = 0,
        HTML = 1,
        Pdf = 2,
        XFDF = 3
    }
}
