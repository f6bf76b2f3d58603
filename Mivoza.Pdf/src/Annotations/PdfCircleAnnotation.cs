/*
 * Draws a circle or ellipse annotation by regenerating its normal appearance stream, a Form
 * XObject, whenever its look changes. The public constructor, InteriorColor, Border and the
 * rectangle setter each call DeployNode, which rebuilds the content from the current rectangle,
 * rotation, opacity, border and colours and replaces /AP. The border object shares its dictionary
 * with the /BS entry and receives this annotation as owner, so its colour is the annotation's
 * stroke colour. Interior colour is stored only in /IC and is read again on each access.
 */
using System;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents circle or ellipse annotation.
    /// </summary>
    public class PdfCircleAnnotation : PdfMarkupAnnotation
    {
        /// <summary>
        /// Only the Border setter assigns this. While it is null, DeployNode uses width 0, so no
        /// outline is stroked.
        /// </summary>
        private PdfAnnotationBorder pdfAnnotationBorder;

        /// <summary>
        /// Creates new circle annotation.
        /// </summary>
        public PdfCircleAnnotation()
        {
            this.DisposeToolbar[PdfNames.Subtype] = PdfNames.Circle;
            // The defaults are a 1×1 rectangle and a red stroke colour [1 0 0]; DeployNode then
            // builds a first appearance from them.
            this.DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
            this.DisposeToolbar[PdfNames.C] = new PdfCosArray(new double[] { 1, 0, 0 });
            this.annotationType = PdfAnnotationType.Circle;
            this.DeployNode();
        }

        internal PdfCircleAnnotation(PdfCosDictionary pdfCosAnnotationDictionary) : base(pdfCosAnnotationDictionary)
        {
            // DeployNode is not called here, so the dictionary's existing appearance stays until a
            // property change rebuilds it.
            this.annotationType = PdfAnnotationType.Circle;
        }

        /// <summary>
        /// Gets or sets color used to fill the interior of the circle or ellipse.
        /// </summary>
        public PdfColor InteriorColor
        {
            get 
            {
                PdfColor interiorColor = null;
                PdfCosArray IC = this.DisposeToolbar[PdfNames.IC] as PdfCosArray;
                if (IC != null)
                {
                    double[] components = IC.ReplaceContext();
                    // The component count picks the colour space. An array of any other length,
                    // such as 0, 2 or 5, gives null.
                    switch (components.Length)
                    {
                        case 1:
                            interiorColor = new PdfGrayColor(components[0]);
                            break;
                        case 3:
                            // RGB components in 0–1 become rounded bytes: 0.5 gives 255*0.5+0.5 =
                            // 128.
                            interiorColor = new PdfRgbColor((byte)(255 * components[0] + 0.5), (byte)(255 * components[1] + 0.5), (byte)(255 * components[2] + 0.5));
                            break;
                        case 4:
                            interiorColor = new PdfCmykColor(components[0], components[1], components[2], components[3]);
                            break;
                    }
                }
                return interiorColor;
            }
            set 
            {
                // The appearance is rebuilt only when the new colour differs from the one read
                // from /IC.
                if (this.InteriorColor != value)
                {
                    if (value != null)
                    {
                        if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb && value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
                        {
                            throw new ArgumentOutOfRangeException("InteriorColor", "InteriorColor must be Gray, RGB or CMYK.");
                        }
                        double[] components = value.ShowServer;
                        this.DisposeToolbar[PdfNames.IC] = new PdfCosArray(components);
                    }
                    else
                    {
                        // Null clears the interior, so DeployNode then skips the fill and paints
                        // with S or nothing.
                        this.DisposeToolbar[PdfNames.IC] = null;
                    }
                    this.DeployNode();
                }
            }
        }

        /// <summary>
        /// Gets or sets the circle or ellipse border.
        /// </summary>
        public PdfAnnotationBorder Border 
        {
            get 
            {
                return this.pdfAnnotationBorder;
            }
            set 
            { 
                this.pdfAnnotationBorder = value;
                if (this.pdfAnnotationBorder != null)
                {
                    // Sharing the border's own dictionary under /BS keeps later Width, Style and
                    // DashPattern edits in the file. Setting SearchPartition afterwards moves any
                    // pending border colour onto this annotation before the redraw.
                    this.DisposeToolbar[PdfNames.BS] = this.pdfAnnotationBorder.SearchPlugin;
                    this.pdfAnnotationBorder.SearchPartition = this;
                    this.DeployNode();
                }
                else
                {
                    // Removing the border does not call DeployNode, so the old outline stays in
                    // /AP until the next rebuild.
                    this.DisposeToolbar.HideServer("/BS");
                }
            }
        }

        internal override PdfStandardRectangle HideServer
        {
            get
            {
                return base.HideServer;
            }
            set
            {
                // The base value is set first, so DeployNode reads the new rectangle.
                base.HideServer = value;
                this.DeployNode(); 
            }
        }

        /// <summary>
        /// Builds a fresh Form XObject every time and replaces the whole /AP dictionary with one /N
        /// entry, so any other appearance states are dropped.
        /// </summary>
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
            // The ExtGState is added only for opacities in [0, 1). At 0.5, for example, both
            // stroke (CA) and fill (ca) alpha become 0.5 through a resource named /Opacity.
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

            PdfStandardRectangle annotationRectangle = this.HideServer;

            double annotationWidth = annotationRectangle.Width;
            double annotationHeight = annotationRectangle.Height;

            int rotation = this.Rotation; ;
            // For quarter turns the box is drawn in unrotated space. A 200×100 rectangle at 90°
            // gets BBox 0 0 100 200, and the Matrix built from it maps the result back onto the
            // page rectangle.
            if (rotation == 90 || rotation == -90 || rotation == 270 || rotation == -270)
            {
                annotationWidth = annotationRectangle.Height;
                annotationHeight = annotationRectangle.Width;
            }

            double[] bBox = new double[] { 0, 0, annotationWidth, annotationHeight };
            cosStream[PdfNames.BBox] = new PdfCosArray(bBox);

            double[] matrix = PdfOperatorWriter.BuildPageRotationMatrix(bBox, rotation);
            cosStream[PdfNames.Matrix] = new PdfCosArray(matrix);

            cosStream.InternalStream = new PdfBlockStream();

            // The gs operator comes first so the transparency covers both the stroke and the fill.
            PdfTokenWriter.ConnectPage(cosStream.InternalStream, opacityOperator);

            // The index sums 2 for a stroke and 1 for a fill. Stroke only gives S, fill only gives
            // f, both give B, and neither leaves index 0, which writes no painting operator.
            string[] strokeInteriorOperator = new string[] { "", "f", "S", "B" };
            int strokeOperatorIndex = 0;

            double b = 0;
            PdfAnnotationBorderStyle borderStyle = PdfAnnotationBorderStyle.Solid;
            double[] borderDashPattern = null;

            if (this.pdfAnnotationBorder != null)
            {
                b = this.pdfAnnotationBorder.Width;
                borderStyle = this.pdfAnnotationBorder.Style;
                borderDashPattern = this.pdfAnnotationBorder.DashPattern;
            }

            PdfColor strokeColor = this.FreeResource();
            // Stroking needs both a colour and a positive width; a border of width 0 draws no
            // outline even if a colour is set.
            if (strokeColor != null && b > 0)
            {
                // The colour's components go into the shared doubleBuffer, and the returned value
                // is passed to WriteColor with it; true selects the stroking colour.
                int strokingColorIndex = strokeColor.AllocateAspect(this.doubleBuffer, 0);
                PdfTokenWriter.WriteColor(cosStream.InternalStream, this.doubleBuffer, 0, strokingColorIndex, true);
                strokeOperatorIndex = 2;
            }

            if (this.InteriorColor != null)
            {
                int nonStrokingColorIndex = this.InteriorColor.AllocateAspect(this.doubleBuffer, 0);
                PdfTokenWriter.WriteColor(cosStream.InternalStream, this.doubleBuffer, 0, nonStrokingColorIndex, false);
                strokeOperatorIndex++;
            }

            // The line width is emitted only when positive, so a border-less circle keeps the
            // viewer's default width.
            if (b > 0)
            {
                PdfTokenWriter.WriteNumbers(cosStream.InternalStream, new double[] { b });
                PdfTokenWriter.ConnectPage(cosStream.InternalStream, "w\n");
            }

            if (borderStyle == PdfAnnotationBorderStyle.Dashed)
            {
                if (borderDashPattern == null)
                {
                    // A dashed border with no /D pattern uses 3 on, 3 off, written as "[3 3] 0 d".
                    borderDashPattern = new double[] { 3, 3};
                }
                PdfTokenWriter.ConnectPage(cosStream.InternalStream, "[");
                PdfTokenWriter.WriteNumbers(cosStream.InternalStream, borderDashPattern);
                PdfTokenWriter.ConnectPage(cosStream.InternalStream, "] 0 d\n");
            }

            // This is the usual constant for approximating a quarter ellipse with one cubic Bézier
            // curve, about 4(√2−1)/3.
            const double c = 0.552299976348877; //Magic. 0.552299976348877 is Bezier curve coef.
            double x = annotationWidth / 2d;
            double y = annotationHeight / 2d;
            // The radii shrink by half the line width so the stroke stays inside the BBox, plus
            // one more unit of margin. For 200×100 with b = 2, the centre is (100, 50) and the
            // radii are 98 and 48.
            double w = (annotationWidth - b) / 2d - 1;
            double h = (annotationHeight - b) / 2d - 1;

            // The path starts at the rightmost point and runs four quarter curves
            // counter-clockwise through top, left and bottom back to the start.
            PdfTokenWriter.WriteNumbers(cosStream.InternalStream, new double[] { x + w, y });
            PdfTokenWriter.ConnectPage(cosStream.InternalStream, "m\n");
            PdfTokenWriter.WriteNumbers(cosStream.InternalStream, new double[] { x + w, y + h * c, x + w * c, y + h, x, y + h });
            PdfTokenWriter.ConnectPage(cosStream.InternalStream, "c\n");
            PdfTokenWriter.WriteNumbers(cosStream.InternalStream, new double[] { x - w * c, y + h, x - w, y + h * c, x - w, y });
            PdfTokenWriter.ConnectPage(cosStream.InternalStream, "c\n");
            PdfTokenWriter.WriteNumbers(cosStream.InternalStream, new double[] { x - w, y - h * c, x - w * c, y - h, x, y - h });
            PdfTokenWriter.ConnectPage(cosStream.InternalStream, "c\n");
            PdfTokenWriter.WriteNumbers(cosStream.InternalStream, new double[] { x + w * c, y - h, x + w, y - h * c, x + w, y });
            PdfTokenWriter.ConnectPage(cosStream.InternalStream, "c\n");

            PdfTokenWriter.ConnectPage(cosStream.InternalStream, strokeInteriorOperator[strokeOperatorIndex] + "\n");

            // The stream passes through Filter.QuoteResource and is tagged /FlateDecode; the
            // filter name must match what that call produces.
            cosStream.InternalStream = Filter.QuoteResource(cosStream.InternalStream);
            cosStream[PdfNames.Filter] = PdfNames.FlateDecode;

            PdfCosDictionary apDictionary = new PdfCosDictionary();
            apDictionary[PdfNames.N] = cosStream;
            this.DisposeToolbar[PdfNames.AP] = apDictionary;

            // The cached appearance wrapper is replaced so it points to the same new stream stored
            // under /AP /N.
            this.appearance = new PdfAnnotationAppearance(cosStream);
        }
    }
}
