using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Destinations
{
    /// <summary>
    /// Represents a PDF destination base.
    /// </summary>
    public abstract class PdfDestination
    {
        PdfCosArray lastVariable;
        /// <summary>
        /// Represents a PDF destination type.
        /// </summary>
        protected PdfDestinationType type;

        /// <summary>
        /// Initializes a new instance of destination.
        /// </summary>
        public PdfDestination()
        {
            // The default destination array is [page, /XYZ, left, top, zoom]; slot 0 stays null
            // until a page or page number is assigned.
            lastVariable = new PdfCosArray();
            lastVariable.Add(PdfCosNull.FormatNode);
            lastVariable.Add(PdfNames.XYZ);
            lastVariable.Add(new PdfCosNumber(0));
            // Top starts at 792 and zoom at 1, which the Zoom getter reports as 100.
            lastVariable.Add(new PdfCosNumber(792));
            lastVariable.Add(new PdfCosNumber(1));
        }

        /// <summary>
        /// Raw destination array shared with the document; page destinations read and write their
        /// view settings through fixed slots of it.
        /// </summary>
        internal PdfCosArray UpdateAspect
        {
            get { return lastVariable; }
            set { lastVariable = value; }
        }

        /// <summary>
        /// Represents the PDF destination type.
        /// </summary>
        public PdfDestinationType Type
        {
            get { return type; }
        }
    }
}
