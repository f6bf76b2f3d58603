namespace Mivoza.Pdf.NetStandard
{
  internal class JpegComponent
  {

    internal int lastVariable;
    internal int valuesPosition;
    internal int variableCache;
    internal int variableLength;
    internal int userDataID;
  }

  /// <summary>
  /// Each array holds four entries, one per slot, matching at most four image components.
  /// </summary>
  internal class JpegScanHeader
  {

    internal int valuesPosition;
    internal int userDataID;
    internal int categoryDisposed;
    internal int parentColor;
    internal int nodePosition;

    internal bool[] lastVariable = new bool[4];
    internal int[] variableCache = new int[4];
    internal int[] variableLength = new int[4];

  }

  /// <summary>
  /// Seventeen-entry arrays alongside a 256-entry array suit JPEG Huffman tables indexed by code
  /// length and by byte value.
  /// </summary>
  internal class JpegHuffmanTable
  {
    internal int[] lastVariable = new int[17];
    internal short[] valuesPosition = new short[17];
    internal short[] variableCache = new short[17];
    internal int[] variableLength = new int[256];
  }
}
