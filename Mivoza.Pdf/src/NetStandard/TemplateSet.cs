/*
 * Wraps a PDF file specification dictionary, reading and writing its file name, its description
 * and its /EF entry. The /EF dictionary is wrapped in a ConnectionToken once, either at
 * construction or through the RegisterFunction setter. That setter writes the token's dictionary
 * back under /EF, so the field and the dictionary stay in step.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.FileStructure;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    internal class TemplateSet
    {
        private PdfCosDictionary lastNames;
        private ConnectionToken childUrl;


        internal TemplateSet()
            : this(new PdfCosDictionaryContainer())
        {
            // The chained constructor runs first on an empty dictionary, so no token is created,
            // and /Type /Filespec is added afterwards.
            lastNames[PdfNames.Type] = PdfNames.Filespec;
        }

        internal TemplateSet(PdfCosDictionary lastNames)
        {
            this.lastNames = lastNames;
            var embeddedFilesDictionary = lastNames[PdfNames.EF] as PdfCosDictionary;
            if (embeddedFilesDictionary != null)
            {
                childUrl = new ConnectionToken(embeddedFilesDictionary);
            }
        }

        internal PdfCosDictionary HideDisk
        {
            get
            {
                return lastNames;
            }
        }

        internal string ClearDialog
        {
            get
            {
                // /UF is preferred and /F is the fallback; a dictionary with neither returns "".
                string value = lastNames.SelectSolution("/UF", null);
                if (value == null)
                {
                    value = lastNames.SelectSolution("/F", "");
                }

                return value;
            }

            set
            {
                // Null and empty names are both rejected, and /F and /UF always receive the same
                // value.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("FileName");
                }

                lastNames[PdfNames.F] = new PdfCosString(value);
                lastNames[PdfNames.UF] = new PdfCosString(value);
            }
        }

        internal string EditClient
        {
            get
            {
                return lastNames.SelectSolution("/Desc", "");
            }

            set
            {
                if (value != null)
                {
                    lastNames[PdfNames.Desc] = new PdfCosString(value);
                }
                else
                {
                    // A null description is written as null rather than as an empty string.
                    lastNames[PdfNames.Desc] = null;
                }
            }
        }

        internal ConnectionToken RegisterFunction
        {
            get
            {
                return childUrl;
            }

            set
            {
                childUrl = value;
                if (childUrl != null)
                {
                    lastNames[PdfNames.EF] = childUrl.HideDisk;
                }
                else
                {
                    lastNames[PdfNames.EF] = null;
                }
            }
        }
    }
}
