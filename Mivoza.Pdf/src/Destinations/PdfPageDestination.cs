/*
 * Reads and writes the zoom mode and view coordinates of an explicit PDF destination array, [page
 * mode args...], held in the base class. ZoomMode decodes the mode name in slot 1, and setting a
 * new mode reshapes the array to the length that mode uses. Each coordinate property maps the
 * current mode to its slot, as in [page /XYZ left top zoom] or [page /FitR left bottom right top].
 * A property the current mode has no slot for reads 0 and ignores writes.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Destinations
{
    /// <summary>
    /// Represents a PDF file destination.
    /// </summary>
    public abstract class PdfPageDestination : PdfDestination
    {
        /// <summary>
        /// Initializes a new instance of PDF destination.
        /// </summary>
        public PdfPageDestination() { }
        /// <summary>
        /// Gets or sets the <see cref="PdfDestination"/> zoom mode.
        /// </summary>
        public PdfDestinationZoomMode ZoomMode
        {
            get
            {
                PdfDestinationZoomMode result = PdfDestinationZoomMode.XYZ;
                // A missing or unknown mode name reads as XYZ.
                PdfCosName opt = UpdateAspect[1] as PdfCosName;
                if (opt != null)
                {
                    string mode = opt.Value;
                    if (mode == "/XYZ") { result = PdfDestinationZoomMode.XYZ; }
                    else if (mode == "/Fit") { result = PdfDestinationZoomMode.Fit; }
                    else if (mode == "/FitH") { result = PdfDestinationZoomMode.FitH; }
                    else if (mode == "/FitV") { result = PdfDestinationZoomMode.FitV; }
                    else if (mode == "/FitB") { result = PdfDestinationZoomMode.FitB; }
                    else if (mode == "/FitR") { result = PdfDestinationZoomMode.FitR; }
                    else if (mode == "/FitBH") { result = PdfDestinationZoomMode.FitBH; }
                    else if (mode == "/FitBV") { result = PdfDestinationZoomMode.FitBV; }
                }
                return result;
            }
            set
            {
                if (value != ZoomMode)
                {
                    // The enum member name becomes the PDF name, so FitBH writes /FitBH. The array
                    // is then reshaped for the new mode.
                    UpdateAspect[1] = new PdfCosName("/" + value.ToString());
                    SplitControl();
                }
            }
        }
        /// <summary>
        /// Gets or sets a top coordinate on the specified page, which should be displayed in window, when the gives argument is set to false, bottom.
        /// </summary>
        public virtual double Top
        {
            get
            {
                double result = 0;
                // XYZ keeps top in slot 3, FitH and FitBH keep it in slot 2, and FitR keeps it in
                // slot 5. Fit, FitB, FitV and FitBV have no top and read 0.
                switch (ZoomMode)
                {
                    case PdfDestinationZoomMode.XYZ:
                        result = UpdateAspect.GetElementAsNumber(3);
                        break;
                    case PdfDestinationZoomMode.FitH:
                    case PdfDestinationZoomMode.FitBH:
                        result = UpdateAspect.GetElementAsNumber(2);
                        break;
                    case PdfDestinationZoomMode.FitR:
                        result = UpdateAspect.GetElementAsNumber(5);
                        break;
                }
                return result;
            }
            set
            {
                switch (ZoomMode)
                {
                    case PdfDestinationZoomMode.XYZ:
                        UpdateAspect[3] = new PdfCosNumber(value);
                        break;
                    case PdfDestinationZoomMode.FitH:
                    case PdfDestinationZoomMode.FitBH:
                        UpdateAspect[2] = new PdfCosNumber(value);
                        break;
                    case PdfDestinationZoomMode.FitR:
                        UpdateAspect[5] = new PdfCosNumber(value);
                        break;
                }
            }
        }
        /// <summary>
        /// Gets or sets a left X-coordinate on the specified page, which should be displayed in window.
        /// </summary>
        public double Left
        {
            get
            {
                double result = 0;
                // Left is slot 2 in every mode that has one.
                switch (ZoomMode)
                {
                    case PdfDestinationZoomMode.XYZ:
                    case PdfDestinationZoomMode.FitV:
                    case PdfDestinationZoomMode.FitR:
                    case PdfDestinationZoomMode.FitBV:
                        result = UpdateAspect.GetElementAsNumber(2);
                        break;
                }
                return result;
            }
            set
            {
                switch (ZoomMode)
                {
                    case PdfDestinationZoomMode.XYZ:
                    case PdfDestinationZoomMode.FitV:
                    case PdfDestinationZoomMode.FitR:
                    case PdfDestinationZoomMode.FitBV:
                        UpdateAspect[2] = new PdfCosNumber(value);
                        break;
                }
            }
        }
        /// <summary>
        /// Gets or sets a bottom coordinate on the specified page, which should be displayed in window.
        /// </summary>
        public double Bottom
        {
            get
            {
                double result = 0;
                // Only FitR has a bottom edge, in slot 3.
                switch (ZoomMode)
                {
                    case PdfDestinationZoomMode.FitR:
                        result = UpdateAspect.GetElementAsNumber(3);
                        break;
                }
                return result;
            }
            set
            {
                switch (ZoomMode)
                {
                    case PdfDestinationZoomMode.FitR:
                        UpdateAspect[3] = new PdfCosNumber(value);
                        break;
                }
            }
        }
        /// <summary>
        /// Gets or sets a right coordinate on the specified page, which should be displayed in the window.
        /// </summary>
        public double Right
        {
            get
            {
                double result = 0;
                // Only FitR has a right edge, in slot 4.
                switch (ZoomMode)
                {
                    case PdfDestinationZoomMode.FitR:
                        result = UpdateAspect.GetElementAsNumber(4);
                        break;
                }
                return result;
            }
            set
            {
                switch (ZoomMode)
                {
                    case PdfDestinationZoomMode.FitR:
                        UpdateAspect[4] = new PdfCosNumber(value);
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value, which represents a zoom on the specified page.
        /// </summary>
        public double Zoom
        {
            get
            {
                double result = 0;
                switch (ZoomMode)
                {
                    case PdfDestinationZoomMode.XYZ:
                        result = UpdateAspect.GetElementAsNumber(4);
                        break;
                }
                // The zoom is stored as a factor and shown as a percentage, so a stored 1.5 reads
                // as 150.
                return result * 100;
            }
            set
            {
                // Negative values clamp to 0, and 150 is stored as 1.5. Modes other than XYZ
                // ignore the value.
                if (value < 0) { value = 0; }
                switch (ZoomMode)
                {
                    case PdfDestinationZoomMode.XYZ:
                        UpdateAspect[4] = new PdfCosNumber(value / 100);
                        break;
                }
            }
        }
        /// <summary>
        /// Pads with zeros or trims from the end so the array has the slots the current mode reads.
        /// Values in kept slots survive: switching [p /XYZ 10 700 1] to FitR appends one 0, giving
        /// left 10, bottom 700, right 1 and top 0.
        /// </summary>
        void SplitControl()
        {
            switch (ZoomMode)
            {
                case PdfDestinationZoomMode.XYZ:
                    while (UpdateAspect.Length > 5) { UpdateAspect.RemoveAt(UpdateAspect.Length - 1); }
                    while (UpdateAspect.Length < 5) { UpdateAspect.Add(new PdfCosNumber(0)); }
                    break;

                case PdfDestinationZoomMode.Fit:
                case PdfDestinationZoomMode.FitB:
                    // Fit and FitB keep only the page and the mode; a shorter array is not padded.
                    while (UpdateAspect.Length > 2) { UpdateAspect.RemoveAt(UpdateAspect.Length - 1); }
                    break;

                case PdfDestinationZoomMode.FitH:
                case PdfDestinationZoomMode.FitV:
                case PdfDestinationZoomMode.FitBH:
                case PdfDestinationZoomMode.FitBV:
                    while (UpdateAspect.Length > 3) { UpdateAspect.RemoveAt(UpdateAspect.Length - 1); }
                    while (UpdateAspect.Length < 3) { UpdateAspect.Add(new PdfCosNumber(0)); }
                    break;

                case PdfDestinationZoomMode.FitR:
                    // FitR is only padded, never trimmed.
                    while (UpdateAspect.Length < 6) { UpdateAspect.Add(new PdfCosNumber(0)); }
                    break;
            }
        }
    }
}
