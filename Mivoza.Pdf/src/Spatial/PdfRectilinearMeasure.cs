using System;
using System.Linq;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents a rectilinear measure system for certain geospatial features.
    /// </summary>
    public class PdfRectilinearMeasure : PdfMeasure
    {
        /// <summary>
        /// Cached wrappers for the format collections; each setter also stores the wrapped
        /// dictionary, keeping cache and measure dictionary in step.
        /// </summary>
        PdfNumberFormatCollection xFormat;
        PdfNumberFormatCollection yFormat;
        PdfNumberFormatCollection distanceFormat;
        PdfNumberFormatCollection areaFormat;
        PdfNumberFormatCollection angleFormat;
        PdfNumberFormatCollection slopeFormat;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfRectilinearMeasure"/> class.
        /// </summary>
        public PdfRectilinearMeasure()
        {
            cosMeasure[PdfNames.Subtype] = PdfNames.RL;
        }

        /// <summary>
        /// Adopts an existing dictionary as is, leaving Subtype unchecked, and rebuilds the cached
        /// formats from its X, Y, D, A, T and S arrays; an absent entry leaves its format null.
        /// </summary>
        internal PdfRectilinearMeasure(PdfCosDictionary cosDictionary)
        {
            this.cosMeasure = cosDictionary;
            xFormat = LoadFormat(PdfNames.X);
            yFormat = LoadFormat(PdfNames.Y);
            distanceFormat = LoadFormat(PdfNames.D);
            areaFormat = LoadFormat(PdfNames.A);
            angleFormat = LoadFormat(PdfNames.T);
            slopeFormat = LoadFormat(PdfNames.S);
        }

        /// <summary>
        /// Wraps the format array stored under the given key, or returns null when there is none.
        /// </summary>
        private PdfNumberFormatCollection LoadFormat(PdfCosName key)
        {
            PdfCosArray formatArray = cosMeasure[key] as PdfCosArray;
            return formatArray != null ? new PdfNumberFormatCollection(formatArray) : null;
        }

        /// <summary>
        /// Gets or sets the scale ratio. It is suggested to provide the actual chosen ratio for the display and for the corresponding value in real-world units.
        /// </summary>
        public string ScaleRatio
        {
            get
            {
                // Returns null when R is absent.
                return cosMeasure.SelectSolution("/R", null);
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(ScaleRatio));
                }
                cosMeasure[PdfNames.R] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the display line for the X axis.
        /// </summary>
        public PdfNumberFormatCollection X
        {
            get
            {
                return xFormat;
            }
            set
            {
                // X, Distance and Area refuse null, so their entries can be replaced but never
                // removed through these setters.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(X));
                }
                xFormat = value;
                cosMeasure[PdfNames.X] = xFormat.CosArray;
            }
        }
        /// <summary>
        /// Gets or sets the display line for the Y axis.
        /// </summary>
        public PdfNumberFormatCollection Y
        {
            get
            {
                return yFormat;
            }
            set
            {
                // Y, Angle and Slope accept null and then clear their entry in the dictionary.
                yFormat = value;
                if (yFormat != null)
                {
                    cosMeasure[PdfNames.Y] = yFormat.CosArray;
                }
                else
                {
                    cosMeasure[PdfNames.Y] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the distribution of distance along display lines.
        /// </summary>
        public PdfNumberFormatCollection Distance
        {
            get
            {
                return distanceFormat;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(Distance));
                }
                distanceFormat = value;
                cosMeasure[PdfNames.D] = distanceFormat.CosArray;
            }
        }

        /// <summary>
        /// Gets or sets the distribution of area measurement.
        /// </summary>
        public PdfNumberFormatCollection Area
        {
            get
            {
                return areaFormat;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(Area));
                }
                areaFormat = value;
                cosMeasure[PdfNames.A] = areaFormat.CosArray;
            }
        }

        /// <summary>
        /// Gets or sets the distribution of angle display.
        /// </summary>
        public PdfNumberFormatCollection Angle
        {
            get
            {
                return angleFormat;
            }
            set
            {
                angleFormat = value;
                if (angleFormat != null)
                {
                    cosMeasure[PdfNames.T] = angleFormat.CosArray;
                }
                else
                {
                    cosMeasure[PdfNames.T] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the distribution of slope display.
        /// </summary>
        public PdfNumberFormatCollection Slope
        {
            get
            {
                return slopeFormat;
            }
            set
            {
                slopeFormat = value;
                if (slopeFormat != null)
                {
                    cosMeasure[PdfNames.S] = slopeFormat.CosArray;
                }
                else
                {
                    cosMeasure[PdfNames.S] = null;
                }
            }
        }

        /// <summary>
        /// Gets the measurement origin in the default user space of the page. The origin always corresponds to the (0, 0) point in the measurement coordinate system.
        /// </summary>
        public PdfPoint Origin
        {
            get
            {
                PdfPoint origin = null;
                PdfCosArray oArray = cosMeasure[PdfNames.O] as PdfCosArray;
                if (oArray != null)
                {
                    // Only an array of exactly two numbers gives a point; any other length, or no
                    // O entry, gives null.
                    double[] doubles = oArray.ReplaceContext();
                    if (doubles.Length == 2)
                    {
                        origin = new PdfPoint(doubles[0], doubles[1]);
                    }
                }
                return origin;
            }
        }

        /// <summary>
        /// Gets or sets the angle in degrees counterclockwise from the Origin to the positive X axis of the viewport.
        /// </summary>
        public double CXY
        {
            get
            {
                // Reads as 0 when CXY is absent.
                return cosMeasure.DeployNode("/CXY", 0);
            }
            set
            {
                cosMeasure[PdfNames.CXY] = new PdfCosNumber(value);
            }
        }
    }
}
