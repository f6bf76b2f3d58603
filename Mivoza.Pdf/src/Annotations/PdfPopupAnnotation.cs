using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a popup annotation.
    /// </summary>
    public class PdfPopupAnnotation : PdfAnnotation
    {
        private PdfAnnotation _parent;

        /// <summary>
        /// Creates a new instance of the Mivoza.Pdf.Annotations.PdfPopupAnnotation class.
        /// </summary>
        public PdfPopupAnnotation()
        {
            DisposeToolbar[PdfNames.Subtype] = PdfNames.Popup;
            // Default 20x20 rectangle at the page origin.
            DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 20, 20 });
            annotationType = PdfAnnotationType.Popup;
        }

        internal PdfPopupAnnotation(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            annotationType = PdfAnnotationType.Popup;
        }

        /// <summary>
        /// Popup parent annotation. The parent annotation and popup annotation always share the same page.
        /// </summary>
        public PdfAnnotation Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                // The old parent's link is cleared first so no annotation keeps pointing at this
                // popup after the change.
                if (_parent != null)
                {
                    _parent.Popup = null;
                }
                _parent = value;
                if (_parent != null)
                {
                    _parent.Popup = this;
                }
            }
        }

        /// <summary>
        /// Clears the /Parent entry and the field without touching the parent's Popup property.
        /// </summary>
        internal void DeleteAssembly()
        {
            DisposeToolbar[PdfNames.Parent] = null;
            _parent = null;
        }

        /// <summary>
        /// Sets /Parent to the parent's dictionary and stores the field without setting the
        /// parent's Popup property.
        /// </summary>
        internal void ProcessDrive(PdfAnnotation parent)
        {
            DisposeToolbar[PdfNames.Parent] = parent.DisposeToolbar;
            _parent = parent;
        }
    }
}
