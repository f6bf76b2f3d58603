using System.IO.Compression;










using Mivoza.Pdf.Core.Cos;




namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Each constant is the four-letter chunk name in its comment read as a big-endian 32-bit
    /// integer, for comparing chunk codes as ints.
    /// </summary>
    internal class PngChunkTypeCodes
    {
        internal const int idLength = 1229472850; // IHDR

        internal const int parentGenerator = 1347179589; // PLTE

        internal const int previousKeywords = 1229209940; // IDAT

        internal const int childKeywords = 1229278788; // IEND

        internal const int addressCollection = 1951551059; // tRNS

        public PngChunkTypeCodes()
        {
        }
    }
}
