/*
 * Wraps a dictionary container built with /S set to /MCD and a /P dictionary whose /TF is
 * "TEMPACCESS", and exposes entries of it as properties. The /N and /CT properties read as empty
 * strings when those entries are absent.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    internal class StreamSite
    {
        private PdfCosDictionaryContainer container;
        private BitmapInfo bitmapInfo;

        internal StreamSite()
        {
            container = new PdfCosDictionaryContainer();
            container[PdfNames.S] = PdfNames.MCD;

            PdfCosDictionary dictionary_reference = new PdfCosDictionary();
            dictionary_reference[PdfNames.TF] = new PdfCosString("TEMPACCESS");
            container[PdfNames.P] = dictionary_reference;
        }

        internal PdfCosDictionaryContainer ViewLine
        {
            get
            {
                return container;
            }
            // Replacing the container sends every later property read and write to the new one.
            set
            {
                container = value;
            }
        }

        internal string UnregisterStream
        {
            get
            {
                return container.AttachPciture("/N", "");
            }
            set
            {
                container[PdfNames.N] = (PdfCosObject)new PdfCosString(value);
            }
        }

        public string AddStore
        {
            get
            {
                return container.AttachPciture("/CT", "");
            }
            set
            {
                container[PdfNames.CT] = (PdfCosObject)new PdfCosString(value);
            }
        }

        internal BitmapInfo UnregisterResource
        {
            get
            {
                return bitmapInfo;
            }
            set
            {
                // The object is kept here, and its ViewLine value is stored under /D; a null value
                // stores null under /D.
                bitmapInfo = value;
                if (bitmapInfo != null)
                {
                    container[PdfNames.D] = bitmapInfo.ViewLine;
                }
                else
                {
                    container[PdfNames.D] = (PdfCosObject)null;
                }
            }
        }
    }
}
