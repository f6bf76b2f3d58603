namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Represents PDF function type.
    /// </summary>
    internal enum AddinService
    {
        /// <summary>
        /// Members keep their declared order, so each value is its zero-based position starting at
        /// zero.
        /// </summary>
        idLength,
        parentGenerator,
        previousKeywords,
        childKeywords,
        addressCollection
    }
}
