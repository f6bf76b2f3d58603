/*
 * Wraps a PDF JavaScript action dictionary whose /S is /JavaScript and whose /JS entry is kept as
 * a stream, so SourceCode can read and write the script as stream bytes. A separate string object
 * holds the block's name, which the owning collection stores next to the dictionary. Loading an
 * existing dictionary copies only its /JS entry into a newly built dictionary and turns an inline
 * string script into a stream.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf
{
    public class PdfJavaScriptBlock
    {
        private PdfCosDictionary def;
        private PdfCosString name;

        public PdfJavaScriptBlock()
        {
            var stream = new PdfCosStream();
            def = new PdfCosDictionaryContainer();
            def[PdfNames.S] = PdfNames.JavaScript;
            def[PdfNames.JS] = stream;

            name = new PdfCosString();
        }

        public PdfJavaScriptBlock(string javaScript)
            : this()
        {
            SourceCode = javaScript;
        }

        /// <summary>
        /// Only /JS is taken from the given dictionary, and this() supplies /S. A missing entry
        /// stays the empty stream. A string is moved into a new stream through SourceCode. Any
        /// other object is reused as is.
        /// </summary>
        internal PdfJavaScriptBlock(PdfCosDictionary def)
            : this()
        {
            var actionData = def[PdfNames.JS];
            if (actionData is null)
            {
                actionData = new PdfCosStream();
                this.def[PdfNames.JS] = actionData;
            }
            else
            {
                var str = actionData as PdfCosString;
                if (str is object)
                {
                    actionData = new PdfCosStream();
                    this.def[PdfNames.JS] = actionData;
                    SourceCode = str.Value;
                }
                else
                {
                    this.def[PdfNames.JS] = actionData;
                }
            }
        }

        internal PdfCosDictionary CosObject { get { return def; } }

        internal PdfCosString CosName { get { return name; } set { name = value; } }

        public string Name
        {
            get { return name.Value; }
            set
            {
                // Both null and empty are rejected, because an empty name is what the collection
                // treats as unnamed.
                if (string.IsNullOrEmpty(value))
                {
                    throw new System.ArgumentNullException("Name");
                }
                name.Value = value;
            }
        }

        public string SourceCode
        {
            get
            {
                // Reads the decoded bytes of the /JS stream and turns them into a string with PDF
                // text-string decoding.
                var scriptData = ((def[PdfNames.JS] as PdfCosStream).DecodedStream as PdfBlockStream).ToArray();
                return PdfValueConverter.DecodeTextString(scriptData, 0, scriptData.Length);
            }
            set
            {
                if (value is null)
                {
                    throw new System.ArgumentNullException("Script", "script cannot be null.");
                }

                var data = WinAnsiEncoding.DeployMenuItem.SortConnection(value);
                var scriptStream = new PdfBlockStream();
                scriptStream.Write(data, 0, data.Length);
                data = null;

                var actionStream = def[PdfNames.JS] as PdfCosStream;

                // Scripts over 32 bytes are replaced by the result of Filter.QuoteResource and
                // marked /FlateDecode. Shorter ones are stored unchanged with any earlier /Filter
                // removed, so the entry matches the stored bytes.
                if (scriptStream.Length > 32)
                {
                    scriptStream = Filter.QuoteResource(scriptStream);
                    actionStream[PdfNames.Filter] = PdfNames.FlateDecode;
                }
                else
                {
                    actionStream[PdfNames.Filter] = null;
                }
                actionStream.InternalStream = scriptStream;
            }
        }
    }
}
