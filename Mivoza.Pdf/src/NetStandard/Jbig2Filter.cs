using System.Linq;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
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
                    _globalsDecoder = Jbig2Decoding.RebuildControl(Jbig2Options.lastVariable, null);
                    int processingResult = Jbig2Decoding.SearchPlugin(_globalsDecoder, globalsStreamBuffer);
                }
            }
        }

        internal Mivoza.Pdf.Core.PdfBlockStream UpdateRegistry(Stream stream)
        {
            Mivoza.Pdf.Core.PdfBlockStream destinationStream = new Mivoza.Pdf.Core.PdfBlockStream();
            UpdateRegistry(stream, destinationStream);
            return destinationStream;
        }

        internal void UpdateRegistry(Stream stream, Mivoza.Pdf.Core.PdfStream destinationStream)
        {
            byte[] buffer = new byte[stream.Length];
            int read = stream.Read(buffer, 0, buffer.Length);
            Jbig2Context decoder = Jbig2Decoding.RebuildControl(Jbig2Options.lastVariable, _globalsDecoder);
            int processingResult = Jbig2Decoding.SearchPlugin(decoder, buffer);

            int itemsCount = Jbig2PageDecoder.JoinSymbol(decoder);

            Jbig2Page directByte = Jbig2PageDecoder.SearchOutline(decoder);
            for (int i = 0; i < directByte.variableLength.Length; i++)
            {
                directByte.variableLength[i] = (byte)(directByte.variableLength[i] ^ 0xFF);
            }
            destinationStream.Write(directByte.variableLength, 0, directByte.variableLength.Length);
            destinationStream.Position = 0;
        }

        private Jbig2Context _globalsDecoder;
    }
}
