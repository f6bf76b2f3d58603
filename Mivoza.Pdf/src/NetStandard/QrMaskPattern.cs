namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// The QR mask patterns, numbered 0 to 7.
    /// </summary>
    internal static class QrMaskPattern
    {
        internal const int MaskPatternCount = 8;

        /// <summary>
        /// Whether the number names one of the eight mask patterns.
        /// </summary>
        internal static bool SelectConfig(int maskPattern)
        {
            return maskPattern >= 0 && maskPattern < MaskPatternCount;
        }
    }
}
