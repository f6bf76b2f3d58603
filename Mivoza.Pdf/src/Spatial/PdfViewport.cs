using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents a viewport.
    /// </summary>
    public class PdfViewport
    {
        /// <summary>
        /// Backing dictionary that all properties write through to; the cached wrappers below must
        /// stay in step with its entries.
        /// </summary>
        PdfCosDictionary cosViewport;
        PdfStandardRectangle bounds;
        PdfMeasure measure;
        PdfPointData pointData;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfViewport"/> class.
        /// </summary>
        public PdfViewport()
        {
            cosViewport = new PdfCosDictionaryContainer();
            cosViewport[PdfNames.Type] = PdfNames.Viewport;
            // Goes through the setter so BBox is written to the dictionary at once; a new viewport
            // therefore always has a zero-sized BBox.
            Bounds = new PdfStandardRectangle(0, 0, 0, 0);
        }

        internal PdfViewport(PdfCosDictionary cosViewport)
        {
            this.cosViewport = cosViewport;
            PdfCosArray boundsArray = cosViewport[PdfNames.BBox] as PdfCosArray;
            // A missing or non-array BBox leaves Bounds null for wrapped viewports, unlike new
            // ones.
            if (boundsArray != null)
            {
                this.bounds = new PdfStandardRectangle();
                this.bounds.Array = boundsArray;
            }

            PdfCosDictionary measureDictionary = cosViewport[PdfNames.Measure] as PdfCosDictionary;
            if (measureDictionary != null)
            {
                // The factory chooses the measure wrapper type from the dictionary's contents.
                this.measure = PdfMeasure.FromCosDictionary(measureDictionary);
            }

            PdfCosDictionary ptDataDictionary = cosViewport[PdfNames.PtData] as PdfCosDictionary;
            if (ptDataDictionary != null)
            {
                this.pointData = new PdfPointData(ptDataDictionary);
            }
        }

        internal PdfCosDictionary SearchPartition
        {
            get { return cosViewport; }
        }

        /// <summary>
        /// Gets or sets the rectangle that specifies the viewport’s location on the page.
        /// </summary>
        public PdfStandardRectangle Bounds
        {
            get
            {
                return bounds;
            }
            set
            {
                // Bounds refuses null, so BBox cannot be removed through this setter.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(Bounds));
                }
                bounds = value;
                cosViewport[PdfNames.BBox] = value.Array;
            }
        }

        /// <summary>
        /// Gets or sets the viewport name to be displayed in the navigation user interface.
        /// </summary>
        public string Name
        {
            get
            {
                return cosViewport.SelectSolution("/Name", null);
            }
            set
            {
                // Setting null removes Name; reading an absent Name gives null.
                if (value != null)
                {
                    cosViewport[PdfNames.Name] = new PdfCosString(value);
                }
                else
                {
                    cosViewport[PdfNames.Name] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the measure dictionary that specifies the scale of the graphical content within a measurable rectangular area.
        /// </summary>
        public PdfMeasure Measure
        {
            get
            {
                return measure;
            }
            set
            {
                measure = value;
                if (measure != null)
                {
                    cosViewport[PdfNames.Measure] = measure.CosDictionary;
                }
                else
                {
                    cosViewport[PdfNames.Measure] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets point data used in conjunction with the Measure attribute to provide additional geospatial information.
        /// </summary>
        public PdfPointData PointData
        {
            get
            {
                return pointData;
            }
            set
            {
                pointData = value;
                if (pointData != null)
                {
                    cosViewport[PdfNames.PtData] = pointData.UpdateRegistry;
                }
                else
                {
                    cosViewport[PdfNames.PtData] = null;
                }
            }
        }
    }
}
