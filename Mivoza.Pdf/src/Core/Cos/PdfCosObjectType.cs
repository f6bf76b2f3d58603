namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// Kinds of COS objects.
    /// </summary>
    public enum PdfCosObjectType
    {
        /// <summary>
        /// Values are fixed explicitly and kept in name order.
        /// </summary>
        Array = 0,
        Bool = 1,
        Cos = 2,
        CosContainer = 3,
        Dictionary = 4,
        IndirectReference = 5,
        Name = 6,
        Null = 7,
        Number = 8,
        String = 9
    }
}
