/*
 * Wraps a GoTo action and turns its /D entry into a destination object and back. When read, an
 * array whose first element is a number becomes a page-number destination, any other array a
 * direct page destination, and a string a named destination; any other /D leaves Destination null.
 * The setter writes named destinations as their CopyAction value and all other destinations as
 * their UpdateAspect value.
 */
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Destinations;

namespace Mivoza.Pdf.Actions
{
    public class PdfGoToAction : PdfAction
    {
        private PdfDestination destination;

        public PdfGoToAction() : base()
        {
            this.CosAction[PdfNames.S] = PdfNames.GoTo;
        }

        internal PdfGoToAction(PdfCosDictionary cosDictionary) : base(cosDictionary)
        {
            PdfCosArray d = cosDictionary[PdfNames.D] as PdfCosArray;
            if (d != null)
            {
                // For example, an array that starts with 0 is taken as a page-number destination,
                // while one that starts with a page object reference is not.
                if (d[0] is PdfCosNumber)
                {
                    destination = new PdfPageNumberDestination(d);
                }
                else
                {
                    destination = new PdfPageDirectDestination(d);
                }
            }
            else
            {
                PdfCosString destinationName = cosDictionary[PdfNames.D] as PdfCosString;
                if (destinationName != null)
                {
                    destination = new PdfNamedDestination();
                    (destination as PdfNamedDestination).CopyAction = destinationName;
                }
            }
        }

        public PdfDestination Destination
        {
            get { return destination; }

            set
            {
                // Only a different instance rewrites /D. Assigning the object already held, even
                // after changing it, leaves the dictionary as it was.
                if (destination != value)
                {
                    destination = value;

                    if (destination == null)
                    {
                        this.CosAction[PdfNames.D] = null;
                    }
                    else
                    {
                        PdfNamedDestination namedDestination = destination as PdfNamedDestination;
                        if (namedDestination != null)
                        {
                            this.CosAction[PdfNames.D] = namedDestination.CopyAction;
                        }
                        else
                        {
                            this.CosAction[PdfNames.D] = destination.UpdateAspect;
                        }
                    }
                }
            }
        }
    }
}
