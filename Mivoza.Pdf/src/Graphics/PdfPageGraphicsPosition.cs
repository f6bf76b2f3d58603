namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Where new page graphics go relative to the existing content.
    /// </summary>
    public enum PdfPageGraphicsPosition
    {
        OverExistingPageContent = 0,
        UnderExistingPageContent = 1
    }
}
