using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// A Flate (zlib) compressing or decompressing writer, as TIFF strips and the content
    /// compression of PdfStreamFilters use it: the data written to it is compressed, or
    /// decompressed, into the output stream. ZlibStreamCodec is that writer; these members hand
    /// on to it.
    /// </summary>
    internal partial class FlateWriter
    {
        private ZlibStreamCodec flate;

        /// <summary>
        /// mode Compress compresses, Decompress decompresses; level is the zlib level.
        /// </summary>
        internal FlateWriter(Stream output, FlateMode mode, FlateCompressionLevel level)
        {
            flate = new ZlibStreamCodec(output, mode == FlateMode.Decompress ? ZlibCodecMode.Decompress : ZlibCodecMode.Compress, (DeflateCompressionLevel)level);
        }

        /// <summary>
        /// Writes count bytes of buffer; when decompressing, the number of them after the end of
        /// the compressed data.
        /// </summary>
        internal int Write(byte[] buffer, int offset, int count)
        {
            return flate.ChangePlugin(buffer, offset, count);
        }

        /// <summary>
        /// Writes out what is left.
        /// </summary>
        internal void Flush()
        {
            flate.JoinSymbol();
        }

        /// <summary>
        /// Ends the stream.
        /// </summary>
        internal void End()
        {
            flate.SortConnection();
        }
    }
}
