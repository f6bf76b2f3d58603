/*
 * Maps a Named action's /N entry to the PdfActionName enum, and the default constructor sets /S
 * and selects NextPage.
 */
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    public class PdfNamedAction : PdfAction
    {
        public PdfNamedAction() : base()
        {
            this.CosAction[PdfNames.S] = PdfNames.Named;
            NamedAction = PdfActionName.NextPage;
        }

        internal PdfNamedAction(PdfCosDictionary cosDictionary) : base(cosDictionary)
        {
        }

        public PdfActionName NamedAction
        {
            get
            {
                // Any name that matches none of the strings below leaves the result at FirstPage.
                PdfActionName result = PdfActionName.FirstPage;
                string name = this.CosAction.SelectSolution("/N", "");
                if (name == "/FirstPage")
                {
                    result = PdfActionName.FirstPage;
                }
                else if (name == "/LastPage")
                {
                    result = PdfActionName.LastPage;
                }
                else if (name == "/NextPage")
                {
                    result = PdfActionName.NextPage;
                }
                else if (name == "/PrevPage")
                {
                    result = PdfActionName.PrevPage;
                }
                else if (name == "/Print")
                {
                    result = PdfActionName.Print;
                }

                return result;
            }

            // The enum member's name becomes the PDF name, so PdfActionName.PrevPage is written as
            // /PrevPage. The getter only recognises the five names it lists.
            set { this.CosAction[PdfNames.N] = PdfNames.GetMatchingName("/" + value.ToString()); }
        }
    }
}
