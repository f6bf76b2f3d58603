/*
 * Reads and writes a Launch action's target file, its parameters and its new-window flag. The file
 * name is written twice, into a /F file specification dictionary and into the /Win dictionary, and
 * the getter looks in /Win first. Parameters are kept only in /Win, under /P.
 */
using System;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    public class PdfLaunchAction : PdfAction
    {
        public PdfLaunchAction() : base()
        {
            this.CosAction[PdfNames.S] = PdfNames.Launch;
        }

        internal PdfLaunchAction(PdfCosDictionary cosDictionary) : base(cosDictionary)
        {
        }

        public string FileName
        {
            get
            {
                string result = "";

                PdfCosDictionary win = this.CosAction[PdfNames.Win] as PdfCosDictionary;
                if (win != null)
                {
                    result = win.SelectSolution("/F", "");
                }

                // This path runs when /Win is missing or its /F gave "". A /F dictionary is read
                // for its own /F; otherwise the action's own /F is read, as when /F is not a
                // dictionary.
                if (result == "")
                {
                    PdfCosDictionary f = this.CosAction[PdfNames.F] as PdfCosDictionary;
                    if (f != null)
                    {
                        result = f.SelectSolution("/F", "");
                    }
                    else
                    {
                        result = this.CosAction.SelectSolution("/F", "");
                    }
                }

                return result;
            }

            set
            {
                PdfCosDictionary f = this.CosAction[PdfNames.F] as PdfCosDictionary;

                // A /F that is not a dictionary, such as a bare string, is replaced here by a new
                // dictionary marked /Type /Filespec.
                if (f == null)
                {
                    f = new PdfCosDictionary();
                    f[PdfNames.Type] = PdfNames.Filespec;
                    this.CosAction[PdfNames.F] = f;
                }

                f[PdfNames.F] = new PdfCosString(value);

                PdfCosDictionary win = this.CosAction[PdfNames.Win] as PdfCosDictionary;
                // Both setters create /Win on demand. Setting only Parameters therefore creates
                // /Win without /F, and in that case FileName's getter falls through to /F.
                if (win == null)
                {
                    win = new PdfCosDictionary();
                    this.CosAction[PdfNames.Win] = win;
                }

                win[PdfNames.F] = new PdfCosString(value);
            }
        }

        public string Parameters
        {
            get
            {
                string result = "";

                PdfCosDictionary win = this.CosAction[PdfNames.Win] as PdfCosDictionary;
                if (win != null)
                {
                    result = win.SelectSolution("/P", "");
                }

                return result;
            }

            set
            {
                PdfCosDictionary win = this.CosAction[PdfNames.Win] as PdfCosDictionary;
                if (win == null)
                {
                    win = new PdfCosDictionary();
                    this.CosAction[PdfNames.Win] = win;
                }

                win[PdfNames.P] = new PdfCosString(value);
            }
        }

        public bool NewWindow
        {
            get { return this.CosAction.ExitClient("/NewWindow", false); }

            set { this.CosAction[PdfNames.NewWindow] = new PdfCosBoolean(value); }
        }
    }
}
