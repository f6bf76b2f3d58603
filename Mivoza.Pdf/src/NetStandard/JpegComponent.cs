/*
 * Plain mutable holders for JPEG decoding state: component sampling, quantization and DC
 * prediction values, scan header settings and Huffman table arrays, with no behavior of their own.
 */
namespace Mivoza.Pdf.NetStandard
{
  internal class JpegComponent
  {

    internal int id;
    internal int horizontalSampling;
    internal int verticalSampling;
    internal int quantTableIndex;
    internal int dcPrediction;
  }

  internal class JpegScanHeader
  {

    internal int componentCount;
    internal int spectralStart;
    internal int spectralEnd;
    internal int approxHigh;
    internal int approxLow;

    /// <summary>
    /// These three arrays have four slots each, so any index of four or more is out of range.
    /// </summary>
    internal bool[] inScan = new bool[4];
    internal int[] dcTableIndex = new int[4];
    internal int[] acTableIndex = new int[4];

  }

  internal class JpegHuffmanTable
  {
    /// <summary>
    /// Sized 17, so valid indices run 0 through 16.
    /// </summary>
    internal int[] valueOffset = new int[17];
    internal short[] minCode = new short[17];
    internal short[] codeCount = new short[17];
    internal int[] values = new int[256];
  }
}
