using System.Linq;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Decodes an embedded JBIG2 stream into a 1-bit page. Optional JBIG2Globals segments are
    /// shared by every Decode call.
    /// </summary>
    internal class Jbig2Filter
    {
        internal Jbig2Filter(Mivoza.Pdf.Core.Cos.PdfCosDictionary decodeParameters)
        {
            _globalsDecoder = null;
            if (decodeParameters != null)
            {
                Mivoza.Pdf.Core.Cos.PdfCosStream jbig2Globals = decodeParameters[Mivoza.Pdf.Core.PdfNames.JBIG2Globals] as Mivoza.Pdf.Core.Cos.PdfCosStream;
                if (jbig2Globals != null)
                {
                    byte[] globalsStreamBuffer = (jbig2Globals.DecodedStream as Mivoza.Pdf.Core.PdfBlockStream).ToArray();
                    // Globals are decoded once, here, and passed as the parent context to each
                    // page decode.
                    _globalsDecoder = Jbig2Decoding.CreateContext(Jbig2Options.Embedded, null);
                    int processingResult = Jbig2Decoding.AddData(_globalsDecoder, globalsStreamBuffer);
                }
            }
        }

        internal Mivoza.Pdf.Core.PdfBlockStream Decode(Stream stream)
        {
            Mivoza.Pdf.Core.PdfBlockStream destinationStream = new Mivoza.Pdf.Core.PdfBlockStream();
            Decode(stream, destinationStream);
            return destinationStream;
        }

        internal void Decode(Stream stream, Mivoza.Pdf.Core.PdfStream destinationStream)
        {
            // Reads the whole input at once, which needs a stream that reports Length. A single
            // Read may return fewer bytes than Length.
            byte[] buffer = new byte[stream.Length];
            int read = stream.Read(buffer, 0, buffer.Length);
            Jbig2Context decoder = Jbig2Decoding.CreateContext(Jbig2Options.Embedded, _globalsDecoder);
            int processingResult = Jbig2Decoding.AddData(decoder, buffer);

            int itemsCount = Jbig2PageDecoder.DecodePage(decoder);

            Jbig2Page directByte = Jbig2PageDecoder.GetPage(decoder);
            for (int i = 0; i < directByte.data.Length; i++)
            {
                // Inverts every byte, flipping each pixel's bit, so the output has the opposite
                // bit sense to the decoder's page buffer.
                directByte.data[i] = (byte)(directByte.data[i] ^ 0xFF);
            }
            destinationStream.Write(directByte.data, 0, directByte.data.Length);
            // Rewound so the caller can read the page from the start.
            destinationStream.Position = 0;
        }

        private Jbig2Context _globalsDecoder;
    }
}
