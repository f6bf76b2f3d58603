/*
 * Explicit destination that points at a page object, writing the page's object into slot 0 of the
 * destination array. Top is given as a distance from the page's top edge and converted to PDF's
 * bottom-up coordinates. When a page is set, its rotation decides whether the value goes to Top or
 * to Left.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Destinations
{
    /// <summary>
    /// Represents a PDF file direct destination.
    /// </summary>
    public class PdfPageDirectDestination : PdfPageDestination
    {
        PdfPage userDataID;

        /// <summary>
        /// Initializes a new instance of PDF destination.
        /// </summary>
        public PdfPageDirectDestination() { type = PdfDestinationType.PageDestination; }

        internal PdfPageDirectDestination(PdfCosArray lastVariable)
        {
            UpdateAspect = lastVariable;
            type = PdfDestinationType.PageDestination;
        }

        /// <summary>
        /// Gets or sets a destination page.
        /// </summary>
        public PdfPage Page
        {
            get { return userDataID; }
            set
            {
                if (userDataID != value)
                {
                    userDataID = value;
                    // Clearing the page writes a COS null, so the array keeps its length.
                    if (userDataID == null) { UpdateAspect[0] = new PdfCosNull(); }
                    else { UpdateAspect[0] = userDataID.ContentStreamContainer; }
                }
            }
        }
        /// <summary>
        /// Gets or sets a top coordinate on the specified page, which should be displayed in window.
        /// </summary>
        public override double Top
        {
            get
            {
                double result = base.Top;
                // Example: on a page 792 high, a stored 700 reads as 92. Without a page, the
                // stored value is returned as is.
                if (Page != null) { result = Page.Height - result; }
                return result;
            }
            set
            {
                // Rotations other than 0, 90, 180 and 270 store a top of 0 and keep the current
                // Left.
                double valueY = 0;
                double valueX = Left;
                if (Page != null)
                {
                    switch (Page.Rotation)
                    {
                        case 0:
                            valueY = Page.Height - value;
                            break;
                        case 90:
                            valueX = value;
                            valueY = 0;
                            break;
                        case 180:
                            valueX = Page.Width;
                            valueY = value;
                            break;
                        case 270:
                            valueY = Page.Width;
                            valueX = Page.Height - value;
                            break;
                    }
                }
                else { valueY = value; }
                // Left is written after Top, and only lands in modes that have a left slot.
                base.Top = valueY;
                Left = valueX;
            }
        }
    }
}
