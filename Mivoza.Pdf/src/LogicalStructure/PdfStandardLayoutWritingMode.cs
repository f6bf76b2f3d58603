namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Standard layout attribute WritingMode.
    /// </summary>
    public enum PdfStandardLayoutWritingMode
    {
        /// <summary>
        /// The values run in alphabetical order of the names, starting at zero.
        /// </summary>
        BottomToTopLeftToRight = 0,
        BottomToTopRightToLeft = 1,
        LeftToRightBottomToTop = 2,
        LeftToRightTopToBottom = 3,
        RightToLeftBottomToTop = 4,
        RightToLeftTopToBottom = 5,
        TopToBottomLeftToRight = 6,
        TopToBottomRightToLeft = 7
    }
}
