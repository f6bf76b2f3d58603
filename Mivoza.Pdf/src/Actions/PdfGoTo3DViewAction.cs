/*
 * Builds and edits a GoTo3DView action dictionary, and the default constructor sets /S. The View,
 * ViewIndex and ViewName setters all write the same /V key, so whichever was set last decides the
 * target view. Each of them removes /V when given null or, for ViewIndex, a negative number. View
 * and TargetAnnotation return the objects last assigned to them, which are held in fields and are
 * not refreshed when /V or /TA change by other routes.
 */
using Mivoza.Pdf;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    public class PdfGoTo3DViewAction : PdfAction
    {
        private Pdf3DView view;

        private Pdf3DAnnotation targetAnnotation;

        public PdfGoTo3DViewAction() : base()
        {
            this.CosAction[PdfNames.S] = PdfNames.GoTo3DView;
        }

        internal PdfGoTo3DViewAction(PdfCosDictionary cosDictionary) : base(cosDictionary)
        {
        }

        public Pdf3DView View
        {
            get { return view; }

            set
            {
                view = value;
                if (value != null)
                {
                    this.CosAction[PdfNames.V] = value.CopyAction;
                }
                else
                {
                    this.CosAction[PdfNames.V] = null;
                }
            }
        }

        public int ViewIndex
        {
            get { return this.CosAction.InsertDrive("/V", -1); }

            set
            {
                if (value >= 0)
                {
                    this.CosAction[PdfNames.V] = new PdfCosNumber(value);
                }
                else
                {
                    this.CosAction[PdfNames.V] = null;
                }
            }
        }

        public string ViewName
        {
            get { return this.CosAction.SelectSolution("/V", ""); }

            set
            {
                if (value != null)
                {
                    // These five values are stored as PDF names, so "/F" becomes the name /F. Any
                    // other string, such as "Front", is stored as a text string.
                    if (value == "/F" || value == "/L" || value == "/N" || value == "/P" || value == "/D")
                    {
                        this.CosAction[PdfNames.V] = new PdfCosName(value);
                    }
                    else
                    {
                        this.CosAction[PdfNames.V] = new PdfCosString(value);
                    }
                }
                else
                {
                    this.CosAction[PdfNames.V] = null;
                }
            }
        }

        public Pdf3DAnnotation TargetAnnotation
        {
            get { return targetAnnotation; }

            set
            {
                targetAnnotation = value;
                if (targetAnnotation != null)
                {
                    // /TA receives the annotation's DisposeToolbar value, not the annotation
                    // wrapper itself.
                    this.CosAction[PdfNames.TA] = targetAnnotation.DisposeToolbar;
                }
                else
                {
                    this.CosAction[PdfNames.TA] = null;
                }
            }
        }
    }
}
