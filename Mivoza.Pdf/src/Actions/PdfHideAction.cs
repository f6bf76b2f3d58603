/*
 * Exposes a Hide action's target field name (/T, stored as a text string) and its /H flag. Both
 * setters write an explicit entry, and the getters pass "" and true to the dictionary lookups.
 */
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    public class PdfHideAction : PdfAction
    {
        public PdfHideAction() : base()
        {
            this.CosAction[PdfNames.S] = PdfNames.Hide;
        }

        internal PdfHideAction(PdfCosDictionary cosDictionary) : base(cosDictionary)
        {
        }

        public string FieldName
        {
            get { return this.CosAction.SelectSolution("/T", ""); }

            set { this.CosAction[PdfNames.T] = new PdfCosString(value); }
        }

        public bool Hide
        {
            get { return this.CosAction.ExitClient("/H", true); }

            set { this.CosAction[PdfNames.H] = new PdfCosBoolean(value); }
        }
    }
}
