/*
 * Wraps a point-data dictionary, created with Type PtData and Subtype Cloud, and exposes its Names
 * array as point types and its XPTS array as rows of doubles. Both properties read and write the
 * dictionary directly with nothing cached, so a read always reflects its current content.
 * UpdateRegistry hands out the same dictionary so that an owning viewport can store it.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents point data for geospatial features.
    /// </summary>
    public class PdfPointData
    {
        /// <summary>
        /// The only state; every property reads and writes this dictionary.
        /// </summary>
        PdfCosDictionary cosPointData;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfPointData"/> class.
        /// </summary>
        public PdfPointData()
        {
            cosPointData = new PdfCosDictionaryContainer();
            cosPointData[PdfNames.Type] = PdfNames.PtData;
            cosPointData[PdfNames.Subtype] = PdfNames.Cloud;
        }

        /// <summary>
        /// Adopts an existing dictionary as is, without checking its Type or Subtype.
        /// </summary>
        internal PdfPointData(PdfCosDictionary cosPointData)
        {
            this.cosPointData = cosPointData;
        }

        internal PdfCosDictionary UpdateRegistry
        {
            get { return cosPointData; }
        }

        /// <summary>
        /// Gets or sets the names of point types.
        /// </summary>
        public PdfPointDataType[] PointTypes
        {
            get
            {
                // Stays null when Names is missing or is not an array.
                PdfPointDataType[] pointTypeArray = null;
                PdfCosArray namesArray = cosPointData[PdfNames.Names] as PdfCosArray;
                if (namesArray != null)
                {
                    // Sized to match Names, so a name other than the three handled here leaves its
                    // slot at the enum's default value.
                    pointTypeArray = new PdfPointDataType[namesArray.Length];
                    for (int i = 0; i < pointTypeArray.Length; i++)
                    {
                        string pointType = namesArray.GetElementAsString(i);
                        if (pointType == "/LAT")
                        {
                            pointTypeArray[i] = PdfPointDataType.Latitude;
                        }
                        else if (pointType == "/LON")
                        {
                            pointTypeArray[i] = PdfPointDataType.Longitude;
                        }
                        else if (pointType == "/ALT")
                        {
                            pointTypeArray[i] = PdfPointDataType.Altitude;
                        }
                    }
                }
                return pointTypeArray;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(PointTypes));
                }
                // Values other than the three handled members are skipped, so the stored array can
                // be shorter than the input; for example, {Latitude, Longitude} is stored as two
                // names.
                PdfCosArray namesArray = new PdfCosArray();
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] == PdfPointDataType.Latitude)
                    {
                        namesArray.Add(PdfNames.LAT);
                    }
                    else if (value[i] == PdfPointDataType.Longitude)
                    {
                        namesArray.Add(PdfNames.LON);
                    }
                    else if (value[i] == PdfPointDataType.Altitude)
                    {
                        namesArray.Add(PdfNames.ALT);
                    }
                }
                // Replaces any existing Names array entirely.
                cosPointData[PdfNames.Names] = namesArray;
            }
        }

        /// <summary>
        /// Gets or sets the extended point values. Each index of the array represents a set of extended values.
        /// </summary>
        public double[][] ExtendedPoints
        {
            get
            {
                double[][] pointExtendedValues = null;
                PdfCosArray xPTSArray = cosPointData[PdfNames.XPTS] as PdfCosArray;
                if (xPTSArray != null)
                {
                    // Sized to match XPTS, so an entry that is not an array leaves a null row and
                    // later rows keep their indices.
                    pointExtendedValues = new double[xPTSArray.Length][];
                    for (int i = 0; i < xPTSArray.Length; i++)
                    {
                        PdfCosArray doublesArray = xPTSArray[i] as PdfCosArray;
                        if (doublesArray != null)
                        {
                            pointExtendedValues[i] = doublesArray.ReplaceContext();
                        }
                    }
                }
                return pointExtendedValues;
            }
            set
            {
                if (value == null)
                {
                    // Null is rejected, while an empty array stores an empty XPTS entry.
                    throw new ArgumentNullException(nameof(ExtendedPoints));
                }
                PdfCosArray xPTSArray = new PdfCosArray();
                // Any previous XPTS array is replaced before the new one is filled.
                cosPointData[PdfNames.XPTS] = xPTSArray;
                for (int i = 0; i < value.Length; i++)
                {
                    double[] points = value[i];
                    if (points != null)
                    {
                        // Null rows are skipped rather than stored, so {a, null, b} is stored as
                        // two rows and reads back with length 2, with b at index 1.
                        xPTSArray.Add(new PdfCosArray(points));
                    }
                }
            }
        }
    }
}
