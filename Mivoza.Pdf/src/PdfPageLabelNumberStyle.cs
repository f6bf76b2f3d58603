namespace Mivoza.Pdf
{
    /// <summary>
    /// Page label numbering styles.
    /// </summary>
    public enum PdfPageLabelNumberStyle
    {
        None = 0,
        Arabic = 1,
        LowercaseLetter = 2,
        LowercaseRoman = 3,
        UppercaseLetter = 4,
        UppercaseRoman = 5
    }
}
