using System;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Destinations
{
    /// <summary>
    /// Represents a PDF file page number destination.
    /// </summary>
    public class PdfPageNumberDestination : PdfPageDestination
    {
        /// <summary>
        /// Initializes a new instance of PDF destination.
        /// </summary>
        public PdfPageNumberDestination() { type = PdfDestinationType.PageNumberDestination; }

        internal PdfPageNumberDestination(PdfCosArray lastVariable)
        {
            UpdateAspect = lastVariable;
            type = PdfDestinationType.PageNumberDestination;
        }

        /// <summary>
        /// Gets or sets a destination page number.
        /// </summary>
        public int PageNumber
        {
            // This throws when slot 0 is not a number, for example on the default null page slot.
            get { return (int)(UpdateAspect[0] as PdfCosNumber).Value; }
            set
            {
                // Page numbers start at 0; a non-number in slot 0 is replaced with a new number
                // object.
                if (value < 0) { throw new ArgumentOutOfRangeException("PageNumber", "PageNumber cannot be less than 0."); }
                PdfCosNumber cnumobj = UpdateAspect[0] as PdfCosNumber;
                if (cnumobj == null)
                {
                    cnumobj = new PdfCosNumber();
                    UpdateAspect[0] = cnumobj;
                }
                cnumobj.Value = value;
            }
        }
    }
}
