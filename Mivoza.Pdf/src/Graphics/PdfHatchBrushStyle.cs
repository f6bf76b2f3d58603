namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Hatch brush patterns.
    /// </summary>
    public enum PdfHatchBrushStyle
    {
        /// <summary>
        /// Values run from 0 to 12 with no gaps, so any int in that range casts to a named style.
        /// </summary>
        BackwardDiagonal = 0,
        CheckerBoard = 1,
        Cross = 2,
        DiagonalCross = 3,
        ForwardDiagonal = 4,
        Horizontal = 5,
        LargeCircle = 6,
        LargeDiamond = 7,
        LargeDisc = 8,
        SmallCircle = 9,
        SmallDiamond = 10,
        SmallDisc = 11,
        Vertical = 12
    }
}
