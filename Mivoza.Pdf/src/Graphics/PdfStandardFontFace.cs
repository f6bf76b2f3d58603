namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// The standard 14 fonts. The values index the metric tables of StandardFontMetrics, in the order
    /// Helvetica, Times, Courier (regular, bold, italic, bold italic), Symbol, ZapfDingbats.
    /// </summary>
    public enum PdfStandardFontFace
    {
        Helvetica = 0,
        HelveticaBold = 1,
        HelveticaItalic = 2,
        HelveticaBoldItalic = 3,
        TimesRoman = 4,
        TimesRomanBold = 5,
        TimesRomanItalic = 6,
        TimesRomanBoldItalic = 7,
        Courier = 8,
        CourierBold = 9,
        CourierItalic = 10,
        CourierBoldItalic = 11,
        Symbol = 12,
        ZapfDingbats = 13
    }
}
