namespace Mivoza.Pdf.Core.Encodings
{
    /// <summary>
    /// Font character encodings.
    /// </summary>
    public enum PdfFontEncoding
    {
        /// <summary>
        /// None is zero, the value of an unset field. The rest follow in name order with explicit
        /// numbers.
        /// </summary>
        None = 0,
        AdobeCustom = 1,
        AdobeExpert = 2,
        AdobeStandard = 3,
        Big5 = 4,
        Custom = 5,
        GB2312 = 6,
        Johab = 7,
        JohabKorean = 8,
        MacRoman = 9,
        MicrosoftSymbol = 10,
        PRC = 11,
        PlatformDefault = 12,
        ShiftJis = 13,
        SoftString = 14,
        Symbol = 15,
        Unicode = 16,
        UnicodeUCS2 = 17,
        Wansung = 18,
        WansungKorean = 19,
        WinAnsi = 20,
        Windows = 21
    }
}
