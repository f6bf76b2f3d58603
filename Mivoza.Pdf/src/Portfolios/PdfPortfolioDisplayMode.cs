namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Specifies the portfolio display modes.
    /// </summary>
    public enum PdfPortfolioDisplayMode
    {
        /// <summary>
        /// Specifies the portfolio child documents details display mode.
        /// </summary>
        Details = 0,

        /// <summary>
        /// Specifies the portfolio child documents titles display mode.
        /// </summary>
        Tile = 1,

        /// <summary>
        /// Specifies the portfolio child documents hidden display mode.
        /// </summary>
        Hidden = 2
    }
}
