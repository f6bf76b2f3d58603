namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Check box and radio button check styles.
    /// </summary>
    public enum PdfCheckStyle
    {
        Unknown = 0,
        Check = 1,
        Circle = 2,
        Cross = 3,
        Diamond = 4,
        Square = 5,
        Star = 6
    }
}
