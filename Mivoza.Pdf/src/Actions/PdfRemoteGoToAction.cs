/*
 * Wraps a GoToR action that jumps into another file. When read, a /D array becomes a
 * PdfPageNumberDestination, and a /D string is kept as a name that CopyAction returns. The
 * Destination setter only handles page-number destinations. FileName is written into a /F file
 * specification under both /F and /UF.
 */
using System;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Destinations;

namespace Mivoza.Pdf.Actions
{
    public class PdfRemoteGoToAction : PdfAction
    {
        private string destinationName;

        /// <summary>
        /// Both this field and the CopyAction name are filled from the same /D entry, so loading
        /// sets at most one of them.
        /// </summary>
        private PdfPageNumberDestination destination;

        public PdfRemoteGoToAction() : base()
        {
            this.CosAction[PdfNames.S] = PdfNames.GoToR;
        }

        internal PdfRemoteGoToAction(PdfCosDictionary cosDictionary) : base(cosDictionary)
        {
            PdfCosArray destinationArray = cosDictionary[PdfNames.D] as PdfCosArray;
            if (destinationArray != null)
            {
                destination = new PdfPageNumberDestination(destinationArray);
            }
            else
            {
                PdfCosString d = cosDictionary[PdfNames.D] as PdfCosString;
                if (d != null)
                {
                    destinationName = d.Value;
                }
            }
        }

        internal string CopyAction
        {
            get { return destinationName; }
        }

        public PdfPageNumberDestination Destination
        {
            get { return destination; }

            set
            {
                // This is a reference check: reassigning the instance already held does not
                // rewrite /D, and setting null removes /D.
                if (destination != value)
                {
                    destination = value;

                    if (destination == null)
                    {
                        this.CosAction[PdfNames.D] = null;
                    }
                    else
                    {
                        this.CosAction[PdfNames.D] = destination.UpdateAspect;
                    }
                }
            }
        }

        public string FileName
        {
            get
            {
                string result = "";

                // Reads the Unicode /UF name first and falls back to /F; without a file
                // specification it reads /F on the action.
                PdfCosDictionary fileSpec = this.CosAction[PdfNames.F] as PdfCosDictionary;
                if (fileSpec != null)
                {
                    result = fileSpec.GetKeyValueAsString(PdfNames.UF, "");
                    if (result == "")
                    {
                        result = fileSpec.GetKeyValueAsString(PdfNames.F, "");
                    }
                }
                else
                {
                    result = this.CosAction.GetKeyValueAsString(PdfNames.F, "");
                }

                return result;
            }

            set
            {
                PdfCosDictionary fileSpec = this.CosAction[PdfNames.F] as PdfCosDictionary;

                // A /F that is not a dictionary, such as a plain string, is replaced by a new
                // /Filespec dictionary rather than updated.
                if (fileSpec == null)
                {
                    fileSpec = new PdfCosDictionary();
                    fileSpec[PdfNames.Type] = PdfNames.Filespec;
                    this.CosAction[PdfNames.F] = fileSpec;
                }

                // Both keys get the same text, so the getter, which prefers /UF, reads back what
                // was set here.
                fileSpec[PdfNames.F] = new PdfCosString(value);
                fileSpec[PdfNames.UF] = new PdfCosString(value);
            }
        }

        public bool NewWindow
        {
            get { return this.CosAction.ExitClient("/NewWindow", false); }

            set { this.CosAction[PdfNames.NewWindow] = new PdfCosBoolean(value); }
        }
    }
}
