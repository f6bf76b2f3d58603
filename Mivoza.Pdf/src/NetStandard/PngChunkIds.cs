namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Compared with the big-endian chunk type read by PngImageReader; the values match
    /// PngChunkType.
    /// </summary>
    class PngChunkIds
    {
        internal const int categoryInstance = 0x49484452;
        internal const int fontEnabled = 0x504C5445;
        internal const int userDataCollection = 0x49444154;
        internal const int rootId = 0x49454E44;
        internal const int parentUrl = 0x74524E53;
    }
}
