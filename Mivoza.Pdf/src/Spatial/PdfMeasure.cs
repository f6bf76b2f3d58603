using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Abstract base class for PDF measure.
    /// </summary>
    public abstract class PdfMeasure
    {
        protected PdfCosDictionary cosMeasure;

        /// <summary>
        /// Initializes new instance of PdfMeasure class.
        /// </summary>
        public PdfMeasure()
        {
            // The container type is created here for every new measure. Subclasses then add their
            // own entries, such as /Subtype.
            this.cosMeasure = new PdfCosDictionaryContainer();
            this.cosMeasure[PdfNames.Type] = PdfNames.Measure;
        }

        /// <summary>
        /// The setter swaps the whole backing dictionary. The cached coordinate systems in a
        /// subclass are not rebuilt.
        /// </summary>
        internal PdfCosDictionary CosDictionary
        {
            get
            {
                return this.cosMeasure;
            }
            set
            {
                this.cosMeasure = value;
            }
        }

        /// <summary>
        /// The GEO and RL subtypes are recognized. A missing or other subtype returns null.
        /// </summary>
        internal static PdfMeasure FromCosDictionary(PdfCosDictionary cosDictionary)
        {
            PdfMeasure measure = null;

            PdfCosName subtype = cosDictionary[PdfNames.Subtype] as PdfCosName;
            if (subtype != null)
            {
                if (subtype.Value == "/GEO")
                {
                    measure = new PdfGeospatialMeasure(cosDictionary);
                }
                else if (subtype.Value == "/RL")
                {
                    measure = new PdfRectilinearMeasure(cosDictionary);
                }
            }

            return measure;
        }
    }
}
