namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Defines the header fields of a PFM (Printer Font Metrics) file.
    /// </summary>
    internal class PfmHeader
    {
        internal ushort version;
        internal ulong size;
        internal byte[] copyright;
        internal ushort type;
        internal ushort points;
        internal ushort vertRes;
        internal ushort horizRes;
        internal ushort ascent;
        internal ushort internalLeading;
        internal ushort externalLeading;
        internal byte italic;
        internal byte underline;
        internal byte strikeOut;
        internal ushort weight;
        internal byte charSet;
        internal ushort pixWidth;
        internal ushort pixHeight;
        internal byte pitchAndFamily;
        internal ushort avgWidth;
        internal ushort maxWidth;
        internal byte firstChar;
        internal byte lastChar;
        internal byte defaultChar;
        internal byte breakChar;
        internal ushort widthBytes;
        internal ulong device;
        internal ulong face;
        internal ulong bitsPointer;
        internal ulong bitsOffset;
        internal ushort sizeFields;
        internal ulong extMetricsOffset;
        internal ulong extentTable;
        internal ulong originTable;
        internal ulong pairKernTable;
        internal ulong trackKernTable;
        internal ulong driverInfo;
    }
}
