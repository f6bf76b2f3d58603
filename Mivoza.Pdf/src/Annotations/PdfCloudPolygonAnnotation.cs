using System;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents polygon annotation with cloud effect.
    /// </summary>
    public class PdfCloudPolygonAnnotation : PdfPolygonAnnotation
    {
        /// <summary>
        /// Creates new cloud polygon annotation.
        /// </summary>
        public PdfCloudPolygonAnnotation()
        {
            this.annotationType = PdfAnnotationType.CloudPolygon;
            PdfCosDictionary BE = new PdfCosDictionary();
            BE[PdfNames.S] = PdfNames.C;
            // The new cloud starts at intensity 2, the largest value the setter allows.
            BE[PdfNames.I] = new PdfCosNumber(2);
            this.DisposeToolbar[PdfNames.BE] = BE;
            this.DisposeToolbar[PdfNames.IT] = new PdfCosName("/PolygonCloud");
            this.DeployNode();
        }

        internal PdfCloudPolygonAnnotation(PdfCosDictionary pdfCosAnnotationDictionary) : base(pdfCosAnnotationDictionary)
        {
            this.annotationType = PdfAnnotationType.CloudPolygon;
        }

        /// <summary>
        /// Gets or sets the intensity of cloudy border effect.
        /// </summary>
        /// <remarks>
        /// Valid values are 1 or larger.
        /// </remarks>
        public int Intensity
        {
            get
            {
                // -1 means /BE or its /I is absent; drawing treats it like intensity 2.
                int intensity = -1; //the client is responsible to set the correct default value
                PdfCosDictionary BE = this.DisposeToolbar[PdfNames.BE] as PdfCosDictionary;
                if (BE != null)
                {
                    intensity = BE.InsertDrive(PdfNames.I, -1);
                }
                return intensity;
            }
            set
            { 
                // Values are clamped to 1..2 rather than rejected, so 0 becomes 1 and 5 becomes 2.
                if (value < 1)
                {
                    value = 1;
                }
                if (value > 2)
                {
                    value = 2;
                }

                PdfCosDictionary BE = this.DisposeToolbar[PdfNames.BE] as PdfCosDictionary;
                if (BE == null)
                {
                    // A missing /BE is recreated with style C before the intensity is stored.
                    BE = new PdfCosDictionary();
                    BE[PdfNames.S] = PdfNames.C;
                    this.DisposeToolbar[PdfNames.BE] = BE;
                }
                BE[PdfNames.I] = new PdfCosNumber(value);
                this.DeployNode();
                
            }
        }

        internal override void DeployNode()
        {
            PdfCosStream cosStream = new PdfCosStream();
            cosStream[PdfNames.Type] = PdfNames.XObject;
            cosStream[PdfNames.Subtype] = PdfNames.Form;
            cosStream[PdfNames.FormType] = new PdfCosNumber(1.0);

            PdfCosArray resourcesProcSetArray = new PdfCosArray();
            resourcesProcSetArray.Add(PdfNames.PDF);
            PdfCosDictionary resourcesDictionary = new PdfCosDictionary();
            resourcesDictionary[PdfNames.ProcSet] = resourcesProcSetArray;

            string opacityOperator = "";
            if (Opacity < 1.0 && Opacity >= 0)
            {
                PdfCosDictionaryContainer gsDictionary = new PdfCosDictionaryContainer();
                gsDictionary[PdfNames.Type] = PdfNames.ExtGState;
                gsDictionary[PdfNames.CA] = new PdfCosNumber(this.Opacity);
                gsDictionary[PdfNames.ca] = new PdfCosNumber(this.Opacity);

                PdfCosDictionary gsResourcesDictionary = new PdfCosDictionary();
                gsResourcesDictionary["/Opacity"] = gsDictionary;

                resourcesDictionary[PdfNames.ExtGState] = gsResourcesDictionary;
                opacityOperator = "/Opacity gs\r\n";
            }

            cosStream[PdfNames.Resources] = resourcesDictionary;

            cosStream.InternalStream = new PdfBlockStream();

            PdfTokenWriter.ConnectPage(cosStream.InternalStream, opacityOperator);

            PdfStandardRectangle annotationRectangle = this.HideServer;

            double annotationWidth = annotationRectangle.Width;
            double annotationHeight = annotationRectangle.Height;

            int rotation = this.Rotation; ;
            if (rotation == 90 || rotation == -90 || rotation == 270 || rotation == -270)
            {
                annotationWidth = annotationRectangle.Height;
                annotationHeight = annotationRectangle.Width;
                // After the swap the scale factors are reciprocal ratios. For example, for a
                // 200x100 rectangle scaleX = 200/100 = 2 and scaleY = 100/200 = 0.5.
                double scaleX = (double)annotationRectangle.Width / annotationWidth;
                double scaleY = (double)annotationRectangle.Height / annotationHeight;
                //work around to swap annotation width and height. Draw cloud functionality does not support rotate.
                PdfTokenWriter.WriteNumbers(cosStream.InternalStream, new double[] { scaleY, 0, 0, scaleX});
                // This cm is written before any drawing, so it scales every cloud coordinate
                // emitted afterwards.
                PdfTokenWriter.ConnectPage(cosStream.InternalStream, "0 0 cm\n");
            }

            double[] bBox = new double[] { 0, 0, annotationWidth, annotationHeight };
            cosStream[PdfNames.BBox] = new PdfCosArray(bBox);

            double[] matrix = PdfOperatorWriter.BuildPageRotationMatrix(bBox, rotation);
            cosStream[PdfNames.Matrix] = new PdfCosArray(matrix);

            //stream is is generated with coordinate system is relative to the bottom left corner, 
            //while /BBox dimensions specify annotation rectangle, which is defined relative to
            //the lever left corned. 
            //Here we translate the polygon vertices to have compatible coordinate system.
            //
            //the DrawCloud in the PdfFormXObject assumes the provided coordinates use images coordinates
            //where 0,0 is top upper corner. In order to have correct coordinate system offset operation
            //is require after translate_vertically(vertex_coordinate_y, annotaiton_height) to move
            //The annotation height top edge back to 0 position.
            //After the DrawCloud method is called we translate the stream resulting stream coordinates to
            //have the same coordinate system we use for main content streams, i.e. top left corner is 0,0.
            PdfFormXObject XObjectFormFieldAppearance = new PdfFormXObject(cosStream);

            // no registration is needed since this is just a temporary object
            XObjectFormFieldAppearance.UnregisterDeployment();

            double b = 0;
            PdfAnnotationBorderStyle borderStyle = PdfAnnotationBorderStyle.Solid;
            double[] borderDashPattern = null;

            // The border comes from the base polygon class here, not from a field of this class.
            if (this.border != null)
            {
                b = this.border.Width;
                borderStyle = this.border.Style;
                borderDashPattern = this.border.DashPattern;
            }

            PdfPen strokePen = null;

            PdfColor strokeColor = this.FreeResource();
            // With zero width or no colour, strokePen stays null and only a fill, if any, is
            // drawn.
            if (strokeColor != null && b > 0)
            {
                strokePen = new PdfPen(strokeColor, b);
                if (borderStyle == PdfAnnotationBorderStyle.Dashed)
                {
                    if (borderDashPattern == null)
                    {
                        borderDashPattern = new double[] { 3, 3};
                    }
                    strokePen.DashPattern = borderDashPattern;
                }
            }

            PdfBrush nonStrokingBrush = null;
            if (this.InteriorColor != null)
            {
                nonStrokingBrush = new PdfBrush(this.InteriorColor);
            }

            PdfCosArray vertices = this.DisposeToolbar[PdfNames.Vertices] as PdfCosArray;
            if (vertices != null)
            {
                // An empty or missing /Vertices array leaves only the opacity and scaling
                // operators in the stream.
                if (vertices.Length > 0)
                {
                    double[] vertexCoordinates = vertices.ReplaceContext();
                    int intensity = this.Intensity;
                    // Intensity 2 or unset gives a 10-unit cloud spacing and intensity 1 gives 5;
                    // it is then capped at a fifth of the smaller side. For example, a 30x100 box
                    // caps it at 6.
                    double intensityProximity = (intensity == -1 || intensity == 2) ? 10 : 5; //-1 is reserved for initial setting
                    intensityProximity = Math.Min(Math.Min(annotationWidth / 5, annotationHeight / 5), intensityProximity);
                    // A trailing odd coordinate is dropped by the integer division.
                    PdfPoint[] drawCloudPoints = new PdfPoint[vertexCoordinates.Length / 2];
                    for (int pointIndex = 0; pointIndex < drawCloudPoints.Length; pointIndex++)
                    {
                        // Vertices are shifted to the rectangle origin and the y axis is flipped,
                        // because DrawCloud expects y to grow downward from the top edge.
                        drawCloudPoints[pointIndex] = new PdfPoint(vertexCoordinates[2 * pointIndex] - annotationRectangle.LLX, annotationHeight - (vertexCoordinates[2 * pointIndex + 1] - annotationRectangle.LLY));
                    }
                    XObjectFormFieldAppearance.Graphics.DrawCloud(strokePen, nonStrokingBrush, drawCloudPoints, intensityProximity, 25, true); //link radius is set to 25
                }
            }

            // Compression runs only after DrawCloud has written into the stream.
            cosStream.InternalStream = Filter.QuoteResource(cosStream.InternalStream);
            cosStream[PdfNames.Filter] = PdfNames.FlateDecode;

            PdfCosDictionary apDictionary = new PdfCosDictionary();
            apDictionary[PdfNames.N] = cosStream;
            this.DisposeToolbar[PdfNames.AP] = apDictionary;

            this.appearance = new PdfAnnotationAppearance(cosStream);
        }
    }
}
