namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Specifies the portfolio attributes definition predefines field name constants.
    /// </summary>
    public enum PdfPortfolioAttributeDefinitionType
    {
        /// <summary>
        /// Specifies the field does not exist.
        /// </summary>
        NoType = -2,

        /// <summary>
        /// Specifies that the field is unknown.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Specifies the field type as string.
        /// </summary>
        String = 0,

        /// <summary>
        /// Specifies the field type as date.
        /// </summary>
        Date = 1,

        /// <summary>
        /// Specifies the field type as number.
        /// </summary>
        Number = 2,

        /// <summary>
        /// Specifies the field type as file name.
        /// </summary>
        FileName = 3,

        /// <summary>
        /// Specifies the field type as description.
        /// </summary>
        Description = 4,

        /// <summary>
        /// Specifies the field type as modified date.
        /// </summary>
        ModDate = 5,

        /// <summary>
        /// Specifies the field type as creation date.
        /// </summary>
        CreationDate = 6,

        /// <summary>
        /// Specifies the field type as size.
        /// </summary>
        Size = 7
    }
}
