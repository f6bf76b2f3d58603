/*
 * Keeps a JavaScript action's script in a /JS stream. The internal constructor turns a /JS that is
 * not already a stream into one, so the Script getter then finds a stream there; the setter also
 * creates the stream when it is absent. Text is encoded as UTF-16 big-endian with a leading
 * byte-order mark. Longer encodings go through Filter.QuoteResource, and /Filter is then set to
 * /FlateDecode.
 */
using System.IO;
using System.Linq;
using System.Text;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;

namespace Mivoza.Pdf.Actions
{
    public class PdfJavaScriptAction : PdfAction
    {
        public PdfJavaScriptAction() : base()
        {
            this.CosAction[PdfNames.S] = PdfNames.JavaScript;
        }

        internal PdfJavaScriptAction(PdfCosDictionary cosDictionary) : base(cosDictionary)
        {
            PdfCosStream scriptStream = cosDictionary[PdfNames.JS] as PdfCosStream;
            if (scriptStream == null)
            {
                scriptStream = new PdfCosStream();
                string script = cosDictionary.SelectSolution("/JS", "");
                if (script != "")
                {
                    // The encoding is the mark plus two bytes per UTF-16 unit. A 31-character
                    // script gives 2 + 62 = 64 bytes and is stored plain, while 32 characters give
                    // 66 bytes and take the filtered path.
                    byte[] scriptBytes = Encoding.BigEndianUnicode.GetBytes("\uFEFF" + script);

                    if (scriptBytes.Length > 64)
                    {
                        scriptStream.InternalStream = Filter.QuoteResource(new MemoryStream(scriptBytes));
                        scriptStream[PdfNames.Filter] = PdfNames.FlateDecode;
                    }
                    else
                    {
                        scriptStream.Stream = scriptBytes;
                    }
                }

                cosDictionary[PdfNames.JS] = scriptStream;
            }
        }

        public string Script
        {
            get
            {
                byte[] scriptBytes = ((((this.CosAction[PdfNames.JS] as PdfCosStream).DecodedStream) as PdfBlockStream)).ToArray();
                return Mivoza.Pdf.NetStandard.PdfValueConverter.DecodeTextString(scriptBytes, 0, scriptBytes.Length);
            }

            set
            {
                if (value == null)
                {
                    value = "";
                }

                PdfCosStream scriptStream = this.CosAction[PdfNames.JS] as PdfCosStream;
                if (scriptStream == null)
                {
                    scriptStream = new PdfCosStream();
                    this.CosAction[PdfNames.JS] = scriptStream;
                }

                byte[] scriptBytes = Encoding.BigEndianUnicode.GetBytes("\uFEFF" + value);

                // Once a stream carries a /Filter, it keeps taking the filtered path even for
                // short scripts, so the stored bytes keep matching the /FlateDecode entry written
                // here.
                if (scriptBytes.Length > 64 || scriptStream[PdfNames.Filter] != null)
                {
                    scriptStream.InternalStream = Filter.QuoteResource(new MemoryStream(scriptBytes));
                    scriptStream[PdfNames.Filter] = PdfNames.FlateDecode;
                }
                else
                {
                    // The short path is only taken when the stream has no /Filter entry, so the
                    // plain bytes are read back as they are.
                    scriptStream.InternalStream = new PdfBlockStream();
                    scriptStream.InternalStream.Write(scriptBytes, 0, scriptBytes.Length);
                }
            }
        }
    }
}
