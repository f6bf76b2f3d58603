using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;



namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Abstract base class for PDF coordinate system.
    /// </summary>
    public abstract class PdfCoordinateSystem
    {
        /// <summary>
        /// Every property of the coordinate system reads and writes this dictionary directly. No
        /// separate copy of the values is kept.
        /// </summary>
        protected PdfCosDictionary cosCoodinateSystem;

        /// <summary>
        /// Initializes new instance of PdfCoordinateSystem class.
        /// </summary>
        public PdfCoordinateSystem()
        {
            this.cosCoodinateSystem = new PdfCosDictionary();
        }

        /// <summary>
        /// Owners such as PdfGeospatialMeasure store this same dictionary instance. Later edits
        /// through this object therefore show up in the owner.
        /// </summary>
        internal PdfCosDictionary CosDictionary
        {
            get { return this.cosCoodinateSystem; }
        }

        /// <summary>
        /// Gets or sets the EPSG dataset code number.
        /// </summary>
        public int EPSG
        {
            get { return this.cosCoodinateSystem.InsertDrive("/EPSG", 0); }
            set { this.cosCoodinateSystem[PdfNames.EPSG] = new PdfCosNumber(value); }
        }

        /// <summary>
        /// Gets or sets the Well-Known Text representation string.
        /// </summary>
        public string WellKnownText
        {
            get { return this.cosCoodinateSystem.SelectSolution("/WKT", null); }
            set
            {
                // A null value removes the WKT entry rather than storing an empty string.
                if (value != null)
                {
                    this.cosCoodinateSystem[PdfNames.WKT] = new PdfCosString(value);
                }
                else
                {
                    this.cosCoodinateSystem[PdfNames.WKT] = null;
                }
            }
        }

        /// <summary>
        /// Creates a coordinate system from the specified coordinate system dictionary.
        /// </summary>
        /// <param name="cosDictionary">The coordinate system dictionary.</param>
        /// <returns>Instance of geo coordinate system or null.</returns>
        internal static PdfCoordinateSystem FromCosDictionary(PdfCosDictionary cosDictionary)
        {
            PdfCoordinateSystem coordinateSystem = null;

            PdfCosName type = cosDictionary[PdfNames.Type] as PdfCosName;
            if (type != null)
            {
                if (type.Value == "/GEOGCS")
                {
                    coordinateSystem = new PdfGeographicCoordinateSystem(cosDictionary);
                }
                else if (type.Value == "/PROJCS")
                {
                    coordinateSystem = new PdfProjectedCoordinateSystem(cosDictionary);
                }
            }

            return coordinateSystem;
        }
    }

    /// <summary>
    /// Represents PDF geographic coordinate system.
    /// </summary>
    public class PdfGeographicCoordinateSystem : PdfCoordinateSystem
    {
        /// <summary>
        /// Initializes new instance of PdfGeographicCoordinateSystem class.
        /// </summary>
        public PdfGeographicCoordinateSystem()
        {
            // A new geographic system is tagged GEOGCS so FromCosDictionary rebuilds it as the
            // same type.
            this.cosCoodinateSystem[PdfNames.Type] = PdfNames.GEOGCS;
        }

        /// <summary>
        /// Wraps an existing dictionary without adding /Type, so the parsed content is kept as it
        /// was.
        /// </summary>
        internal PdfGeographicCoordinateSystem(PdfCosDictionary cosDictionary)
        {
            this.cosCoodinateSystem = cosDictionary;
        }
    }
}
