namespace Mivoza.Pdf
{
    /// <summary>
    /// Output intent subtypes.
    /// </summary>
    public enum PdfOutputIntentType
    {
        Unknown = 0,
        PdfA1 = 1,
        PdfX = 2
    }
}
