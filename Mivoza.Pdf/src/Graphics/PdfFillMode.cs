namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Path fill rules.
    /// </summary>
    public enum PdfFillMode
    {
        /// <summary>
        /// Several names share a value, so they compare equal and ToString may return any of them.
        /// </summary>
        Alternate = 0,
        EvenOdd = 0,
        Winding = 1,
        NonZeroWinding = 1,
        NonZero = 1,
        Nonzero = 1,
        Clip = 2
    }
}
