namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Defines a TTFParser that provides constant context for new instances of the TTFParser class.
    /// </summary>
    internal class PfmExtendedMetrics
    {
        internal ushort numTables = 0x0000;
        internal byte[] searchVal;
        internal ushort entrySelector = 0x0000;
        internal ushort rangeShift = 0x0000;
        internal ushort majorVersion = 0x0000;
        internal ushort minorVersion = 0x0000;
        internal short ascender = 0x0000;
        internal short descender = 0x0000;
        internal short linegap = 0x0000;
        internal short advanceWidthMax = 0x0000;
        internal short minLeftSideBearing = 0x0000;
        internal short minRightSideBearing = 0x0000;
        internal short xMaxExtent = 0x0000;
    }
}
