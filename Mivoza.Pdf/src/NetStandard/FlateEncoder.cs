using System.IO;

namespace Mivoza.Pdf.NetStandard
{
  internal class FlateEncoder
  {
    private Stream stream;
    private ZlibStreamCodec processOptions;
    private byte[] buffer = new byte[16384];

    internal FlateEncoder(Stream stream)
    {
      this.stream = stream;

      processOptions =
          new ZlibStreamCodec(stream, ZlibCodecMode.Compress, DeflateCompressionLevel.Default);
    }

    /// <summary>
    /// Reads in 16384-byte chunks until Read returns 0, so an empty source feeds nothing to the
    /// compressor.
    /// </summary>
    internal void SearchPlugin(Stream source)
    {
      int length = source.Read(buffer, 0, buffer.Length);
      while (length > 0)
      {
        int processedLenght = processOptions.ChangePlugin(buffer, 0, length);
        length = source.Read(buffer, 0, buffer.Length);
      }
    }
    
    internal void SearchPlugin(byte[] data, int offset, int count)
    {
      this.processOptions.ChangePlugin(data, offset, count);
    }

    /// <summary>
    /// Finishes the compressor before rewinding; Position is reset to 0 so the caller can read the
    /// result from the start, which requires a seekable stream.
    /// </summary>
    internal void SearchPartition()
    {
      processOptions.JoinSymbol();
      processOptions.SortConnection();
      stream.Position = 0;
    }
  }
}
