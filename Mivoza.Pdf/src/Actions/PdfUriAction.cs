/*
 * Wraps a PDF action dictionary whose /S entry is URI and exposes its target through the URI
 * property. New actions are stamped with that type in the parameterless constructor, while the
 * internal constructor adopts an existing dictionary as it is. Writing a null address throws.
 */
using System;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    public class PdfUriAction : PdfAction
    {
        public PdfUriAction()
        {
            this.CosAction[PdfNames.S] = PdfNames.URI;
        }

        public PdfUriAction(string uri)
            : this()
        {
            this.URI = uri;
        }

        internal PdfUriAction(PdfCosDictionary lastVariable)
            : base(lastVariable)
        {
        }

        public string URI
        {
            get
            {
                string str = "";
                PdfCosString pdfCosString = this.CosAction[PdfNames.URI] as PdfCosString;
                if (pdfCosString != null)
                {
                    // Raw bytes, when the string holds them, take precedence and are decoded as
                    // UTF-8; otherwise the text value is returned.
                    if (pdfCosString.BinaryValue != null)
                        str = Encoding.UTF8.GetString(pdfCosString.BinaryValue, 0, pdfCosString.BinaryValue.Length);
                    else
                        str = pdfCosString.Value;
                }
                return str;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("URI");
                else
                    this.CosAction[PdfNames.URI] = new PdfCosString(value);
            }
        }
    }
}
