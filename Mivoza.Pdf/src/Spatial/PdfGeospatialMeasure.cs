/*
 * Wraps a geospatial measure dictionary and exposes its entries as typed properties that read and
 * write that dictionary directly; only the two coordinate-system objects are cached in fields. The
 * loading constructor adopts an existing dictionary and builds those objects from its GCS and DCS
 * entries. The public constructor starts from the base class's new dictionary and adds the GEO
 * subtype. Point properties store flat number arrays with two numbers per point. The three
 * preferred display units share one three-slot PDU array: distance in slot 0, area in slot 1 and
 * angle in slot 2.
 */
using System;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;



namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents PDF geospatial measure.
    /// </summary>
    public class PdfGeospatialMeasure : PdfMeasure
    {
        /// <summary>
        /// Cached wrapper for the GCS entry, set only by the loading constructor and the
        /// CoordinateSystem setter; it stays null when the entry is absent or its Type is neither
        /// GEOGCS nor PROJCS.
        /// </summary>
        private PdfCoordinateSystem coordinateSystem;
        private PdfCoordinateSystem displayCoordinateSystem;

        /// <summary>
        /// Initializes new instance of PdfGeospatialMeasure class.
        /// </summary>
        public PdfGeospatialMeasure()
        {
            // The base constructor has already created the dictionary and set its Type, so only
            // the subtype is added here.
            cosMeasure[PdfNames.Subtype] = PdfNames.GEO;
        }

        /// <summary>
        /// Keeps the passed dictionary itself rather than a copy, so edits made through this object
        /// reach every other holder of that dictionary.
        /// </summary>
        internal PdfGeospatialMeasure(PdfCosDictionary cosDictionary)
        {
            this.cosMeasure = cosDictionary;
            PdfCosDictionary d = this.cosMeasure[PdfNames.GCS] as PdfCosDictionary;
            if (d != null)
            {
                // FromCosDictionary returns null for an unrecognized Type, which leaves the field
                // null while the GCS entry itself stays in the dictionary.
                this.coordinateSystem = PdfCoordinateSystem.FromCosDictionary(d);
            }
            // The same lookup runs for the display system; a missing DCS entry simply leaves that
            // field null.
            d = this.cosMeasure[PdfNames.DCS] as PdfCosDictionary;
            if (d != null)
            {
                this.displayCoordinateSystem = PdfCoordinateSystem.FromCosDictionary(d);
            }
        }

        /// <summary>
        /// Gets or sets the array of points representing the geospatial bounds.
        /// </summary>
        public PdfPoint[] Bounds
        {
            get
            {
                PdfPoint[] points = null;
                // A missing or non-array Bounds entry makes the getter return null rather than an
                // empty array.
                PdfCosArray cosArray = this.cosMeasure[PdfNames.Bounds] as PdfCosArray;
                if (cosArray != null)
                {
                    double[] coordinates = cosArray.ReplaceContext();
                    // Integer division pairs the numbers, so an odd count drops the last number:
                    // five numbers give two points.
                    points = new PdfPoint[coordinates.Length / 2];
                    for (int i = 0; i < points.Length; i++)
                    {
                        points[i] = new PdfPoint(coordinates[2 * i], coordinates[2 * i + 1]);
                    }
                }
                return points;
            }
            set
            {
                if (value != null)
                {
                    // Null elements in the input keep both of their slots at 0, so {(1, 2), null}
                    // is written as [1, 2, 0, 0].
                    double[] coordinates = new double[2 * value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (value[i] != null)
                        {
                            coordinates[2 * i] = value[i].X;
                            coordinates[2 * i + 1] = value[i].Y;
                        }
                    }
                    // The whole entry is replaced by a new array, so no earlier Bounds numbers
                    // survive a set.
                    this.cosMeasure[PdfNames.Bounds] = new PdfCosArray(coordinates);
                }
                else
                {
                    this.cosMeasure[PdfNames.Bounds] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the geographic coordinate system.
        /// </summary>
        public PdfCoordinateSystem CoordinateSystem
        {
            get
            {
                return this.coordinateSystem;
            }
            set
            {
                if (value == null)
                {
                    // Unlike DisplayCoordinateSystem, the geographic system cannot be cleared
                    // through this property.
                    throw new ArgumentNullException("CoordinateSystem");
                }
                this.coordinateSystem = value;
                // Stores the coordinate system's own dictionary, so later EPSG or WellKnownText
                // changes on that object appear in this measure's GCS entry.
                this.cosMeasure[PdfNames.GCS] = this.coordinateSystem.CosDictionary;
            }
        }

        /// <summary>
        /// Gets or sets the display coordinates system.
        /// </summary>
        public PdfCoordinateSystem DisplayCoordinateSystem
        {
            get
            {
                return this.displayCoordinateSystem;
            }
            set
            {
                // Null is accepted here, and the else branch then writes null to the DCS entry
                // instead of a dictionary.
                this.displayCoordinateSystem = value;
                if (this.displayCoordinateSystem != null)
                {
                    this.cosMeasure[PdfNames.DCS] = this.displayCoordinateSystem.CosDictionary;
                }
                else
                {
                    this.cosMeasure[PdfNames.DCS] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the preferred distance measure display unit.
        /// </summary>
        public PdfPreferredDisplayUnit PreferredDistanceDisplayUnit
        {
            get
            {
                // Metre is returned when the PDU entry is missing, is not an array, is empty, or
                // holds an unrecognized name in slot 0.
                PdfPreferredDisplayUnit unit = PdfPreferredDisplayUnit.Metre;
                PdfCosArray preferredUnits = this.cosMeasure[PdfNames.PDU] as PdfCosArray;
                if (preferredUnits != null)
                {
                    if (preferredUnits.Length > 0)
                    {
                        // Slot 0 holds the distance unit; slots 1 and 2 are read by the area and
                        // angle properties.
                        string unitName = preferredUnits.GetElementAsString(0);
                        if (unitName == "/M")
                        {
                            unit = PdfPreferredDisplayUnit.Metre;
                        }
                        else if (unitName == "/KM")
                        {
                            unit = PdfPreferredDisplayUnit.Kilometre;
                        }
                        else if (unitName == "/FT")
                        {
                            unit = PdfPreferredDisplayUnit.Foot;
                        }
                        else if (unitName == "/USFT")
                        {
                            unit = PdfPreferredDisplayUnit.USFoot;
                        }
                        else if (unitName == "/MI")
                        {
                            unit = PdfPreferredDisplayUnit.Mile;
                        }
                        else if (unitName == "/NM")
                        {
                            unit = PdfPreferredDisplayUnit.NauticalMile;
                        }
                    }
                }
                return unit;
            }
            set
            {
                // The range test depends on the enum declaring the distance units contiguously
                // from Metre to NauticalMile; an area or angle unit outside that span throws here.
                if (value < PdfPreferredDisplayUnit.Metre || value > PdfPreferredDisplayUnit.NauticalMile)
                {
                    throw new ArgumentOutOfRangeException("PreferredDistanceDisplayUnit");
                }
                PdfCosArray preferredUnits = this.cosMeasure[PdfNames.PDU] as PdfCosArray;
                // A missing array is created with all three slots filled with default names, so
                // setting only the distance unit still leaves names in the area and angle slots.
                if (preferredUnits == null)
                {
                    preferredUnits = new PdfCosArray();
                    // Default units: metres, square metres, degrees
                    preferredUnits.Add(PdfNames.M);
                    preferredUnits.Add(PdfNames.SQM);
                    preferredUnits.Add(PdfNames.DEG);
                    this.cosMeasure[PdfNames.PDU] = preferredUnits;
                }
                else
                {
                    // An existing array shorter than three is padded with null objects, so the
                    // indexed write below and the writes in the other two unit setters always find
                    // their slot.
                    while (preferredUnits.Length < 3)
                    {
                        preferredUnits.Add(PdfCosNull.FormatNode);
                    }
                }
                // The null object is kept only if a value inside the checked range matches none of
                // the branches below.
                PdfCosObject unitName = PdfCosNull.FormatNode;
                if (value == PdfPreferredDisplayUnit.Metre)
                {
                    unitName = PdfNames.M;
                }
                else if (value == PdfPreferredDisplayUnit.Kilometre)
                {
                    unitName = PdfNames.KM;
                }
                else if (value == PdfPreferredDisplayUnit.Foot)
                {
                    unitName = PdfNames.FT;
                }
                else if (value == PdfPreferredDisplayUnit.USFoot)
                {
                    unitName = PdfNames.USFT;
                }
                else if (value == PdfPreferredDisplayUnit.Mile)
                {
                    unitName = PdfNames.MI;
                }
                else if (value == PdfPreferredDisplayUnit.NauticalMile)
                {
                    unitName = PdfNames.NM;
                }
                // Only slot 0 is overwritten, so the area and angle slots keep whatever they held
                // before.
                preferredUnits[0] = unitName;
            }
        }

        /// <summary>
        /// Gets or sets the preferred area measure display unit.
        /// </summary>
        public PdfPreferredDisplayUnit PreferredAreaDisplayUnit
        {
            get
            {
                // SquareMetre is returned when the PDU entry is missing, is not an array, is
                // empty, or holds an unrecognized name in slot 1.
                PdfPreferredDisplayUnit unit = PdfPreferredDisplayUnit.SquareMetre;
                PdfCosArray preferredUnits = this.cosMeasure[PdfNames.PDU] as PdfCosArray;
                if (preferredUnits != null)
                {
                    if (preferredUnits.Length > 0)
                    {
                        // Slot 1 holds the area unit; the name "/SQFT" is mapped to SquareUSFoot.
                        string unitName = preferredUnits.GetElementAsString(1);
                        if (unitName == "/SQM")
                        {
                            unit = PdfPreferredDisplayUnit.SquareMetre;
                        }
                        else if (unitName == "/HA")
                        {
                            unit = PdfPreferredDisplayUnit.Hectare;
                        }
                        else if (unitName == "/SQKM")
                        {
                            unit = PdfPreferredDisplayUnit.SquareKilometre;
                        }
                        else if (unitName == "/SQFT")
                        {
                            unit = PdfPreferredDisplayUnit.SquareUSFoot;
                        }
                        else if (unitName == "/A")
                        {
                            unit = PdfPreferredDisplayUnit.Acre;
                        }
                        else if (unitName == "/SQMI")
                        {
                            unit = PdfPreferredDisplayUnit.SquareMile;
                        }
                    }
                }
                return unit;
            }
            set
            {
                // The same contiguous-range reliance as the distance setter, here spanning
                // SquareMetre to SquareMile.
                if (value < PdfPreferredDisplayUnit.SquareMetre || value > PdfPreferredDisplayUnit.SquareMile)
                {
                    throw new ArgumentOutOfRangeException("PreferredAreaDisplayUnit");
                }
                // Creation and padding work as in the distance setter, so the three unit
                // properties can be set in any order.
                PdfCosArray preferredUnits = this.cosMeasure[PdfNames.PDU] as PdfCosArray;
                if (preferredUnits == null)
                {
                    preferredUnits = new PdfCosArray();
                    // Default units: metres, square metres, degrees
                    preferredUnits.Add(PdfNames.M);
                    preferredUnits.Add(PdfNames.SQM);
                    preferredUnits.Add(PdfNames.DEG);
                    this.cosMeasure[PdfNames.PDU] = preferredUnits;
                }
                else
                {
                    while (preferredUnits.Length < 3)
                    {
                        preferredUnits.Add(PdfCosNull.FormatNode);
                    }
                }
                PdfCosObject unitName = PdfCosNull.FormatNode;
                if (value == PdfPreferredDisplayUnit.SquareMetre)
                {
                    unitName = PdfNames.SQM;
                }
                else if (value == PdfPreferredDisplayUnit.Hectare)
                {
                    unitName = PdfNames.HA;
                }
                else if (value == PdfPreferredDisplayUnit.SquareKilometre)
                {
                    unitName = PdfNames.SQKM;
                }
                else if (value == PdfPreferredDisplayUnit.SquareUSFoot)
                {
                    unitName = PdfNames.SQFT;
                }
                else if (value == PdfPreferredDisplayUnit.Acre)
                {
                    unitName = PdfNames.A;
                }
                else if (value == PdfPreferredDisplayUnit.SquareMile)
                {
                    unitName = PdfNames.SQMI;
                }
                // Only slot 1 is overwritten; the distance and angle slots are left as they were.
                preferredUnits[1] = unitName;
            }
        }

        /// <summary>
        /// Gets or sets the preferred angle measure display unit.
        /// </summary>
        public PdfPreferredDisplayUnit PreferredAngularDisplayUnit
        {
            get
            {
                PdfPreferredDisplayUnit unit = PdfPreferredDisplayUnit.Degree;
                PdfCosArray preferredUnits = this.cosMeasure[PdfNames.PDU] as PdfCosArray;
                if (preferredUnits != null)
                {
                    if (preferredUnits.Length > 0)
                    {
                        // Slot 2 holds the angle unit; only "/DEG" and "/GRD" are recognized, and
                        // any other name leaves the Degree default.
                        string unitName = preferredUnits.GetElementAsString(2);
                        if (unitName == "/DEG")
                        {
                            unit = PdfPreferredDisplayUnit.Degree;
                        }
                        else if (unitName == "/GRD")
                        {
                            unit = PdfPreferredDisplayUnit.Grad;
                        }
                    }
                }
                return unit;
            }
            set
            {
                // Only the two angle units, from Degree to Grad in enum order, pass this check.
                if (value < PdfPreferredDisplayUnit.Degree || value > PdfPreferredDisplayUnit.Grad)
                {
                    throw new ArgumentOutOfRangeException("PreferredAngularDisplayUnit");
                }
                PdfCosArray preferredUnits = this.cosMeasure[PdfNames.PDU] as PdfCosArray;
                if (preferredUnits == null)
                {
                    preferredUnits = new PdfCosArray();
                    // Default units: metres, square metres, degrees
                    preferredUnits.Add(PdfNames.M);
                    preferredUnits.Add(PdfNames.SQM);
                    preferredUnits.Add(PdfNames.DEG);
                    this.cosMeasure[PdfNames.PDU] = preferredUnits;
                }
                else
                {
                    while (preferredUnits.Length < 3)
                    {
                        preferredUnits.Add(PdfCosNull.FormatNode);
                    }
                }
                PdfCosObject unitName = PdfCosNull.FormatNode;
                if (value == PdfPreferredDisplayUnit.Degree)
                {
                    unitName = PdfNames.DEG;
                }
                else if (value == PdfPreferredDisplayUnit.Grad)
                {
                    unitName = PdfNames.GRD;
                }
                // Only slot 2 is overwritten; the distance and area slots are left as they were.
                preferredUnits[2] = unitName;
            }
        }

        /// <summary>
        /// Gets or sets the points in geographic coordinate system.
        /// </summary>
        public PdfPoint[] GeographicPoints
        {
            get
            {
                PdfPoint[] points = null;
                PdfCosArray cosArray = this.cosMeasure[PdfNames.GPTS] as PdfCosArray;
                if (cosArray != null)
                {
                    double[] coordinates = cosArray.ReplaceContext();
                    // As with Bounds, an odd count of numbers drops the last one.
                    points = new PdfPoint[coordinates.Length / 2];
                    for (int i = 0; i < points.Length; i++)
                    {
                        // Stored pairs hold Y before X, so the getter swaps them back: the numbers
                        // [50, 10] become the point with X 10 and Y 50.
                        points[i] = new PdfPoint(coordinates[2 * i + 1], coordinates[2 * i]);
                    }
                }
                return points;
            }
            set
            {
                if (value == null)
                {
                    // Unlike Bounds and LocalPoints, this entry cannot be cleared by assigning
                    // null.
                    throw new ArgumentNullException("GeographicPoints");
                }
                double[] coordinates = new double[2 * value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] != null)
                    {
                        // The write order is the inverse of the getter, so the point with X 10 and
                        // Y 50 is stored as [50, 10] and reads back unchanged; null elements stay
                        // at (0, 0).
                        coordinates[2 * i] = value[i].Y;
                        coordinates[2 * i + 1] = value[i].X;
                    }
                }
                this.cosMeasure[PdfNames.GPTS] = new PdfCosArray(coordinates);
            }
        }

        /// <summary>
        /// Gets or sets the points in local coordinate system.
        /// </summary>
        public PdfPoint[] LocalPoints
        {
            get
            {
                PdfPoint[] points = null;
                PdfCosArray cosArray = this.cosMeasure[PdfNames.LPTS] as PdfCosArray;
                if (cosArray != null)
                {
                    double[] coordinates = cosArray.ReplaceContext();
                    points = new PdfPoint[coordinates.Length / 2];
                    for (int i = 0; i < points.Length; i++)
                    {
                        // Local points use the same X-then-Y order as Bounds, with no swap.
                        points[i] = new PdfPoint(coordinates[2 * i], coordinates[2 * i + 1]);
                    }
                }
                return points;
            }
            set
            {
                if (value != null)
                {
                    // Null elements are written as (0, 0), as in Bounds.
                    double[] coordinates = new double[2 * value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (value[i] != null)
                        {
                            coordinates[2 * i] = value[i].X;
                            coordinates[2 * i + 1] = value[i].Y;
                        }
                    }
                    this.cosMeasure[PdfNames.LPTS] = new PdfCosArray(coordinates);
                }
                else
                {
                    // Assigning null clears the local points, as with Bounds.
                    this.cosMeasure[PdfNames.LPTS] = null;
                }
            }
        }
    }
}
