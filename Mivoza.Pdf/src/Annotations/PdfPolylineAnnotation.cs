/*
 * Maintains a polyline annotation's dictionary, keeping its Vertices, Rect, IC and BS entries
 * consistent and rebuilding its normal appearance stream whenever geometry or style changes.
 * Points are converted through PageHelper against the owning page, so the annotation must be on a
 * page before Points is set; Rect is then derived from the points with a 25-unit margin.
 * DeployNode reads Rect, Rotation, Opacity, the border field, the stroke and interior colors and
 * the stored vertices, and writes a form XObject under AP /N. VisualRectangle cannot be set, so
 * Rect only follows Points.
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
    /// Represents a polyline annotation.
    /// </summary>
    public class PdfPolylineAnnotation : PdfMarkupAnnotation
    {
        /// <summary>
        /// Read by DeployNode for line width, style and dash pattern; the Border getter returns
        /// this field rather than the BS entry, and the dictionary-based constructor leaves it
        /// null.
        /// </summary>
        protected PdfAnnotationBorder border;

        /// <summary>
        /// Creates a new instance of the Mivoza.Pdf.Annotations.PdfPolylineAnnotation class.
        /// </summary>
        public PdfPolylineAnnotation()
        {
            DisposeToolbar[PdfNames.Subtype] = PdfNames.PolyLine;
            DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
            // A three-entry C array, which PDF reads as an RGB stroke color; DeployNode strokes
            // with it only when a border wider than zero is set.
            DisposeToolbar[PdfNames.C] = new PdfCosArray(new double[] { 1, 0, 0 });
            annotationType = PdfAnnotationType.Polyline;
            // Builds an initial appearance at once, so a new annotation already has an AP entry
            // even before any points are given.
            DeployNode();
        }

        /// <summary>
        /// Wraps an existing dictionary and does not call DeployNode itself, so any stored
        /// appearance is kept until a setter rebuilds it.
        /// </summary>
        internal PdfPolylineAnnotation(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            annotationType = PdfAnnotationType.Polyline;
        }

        /// <summary>
        /// Polyline annotation points.
        /// </summary>
        public PdfPoint[] Points
        {
            get
            {
                PdfPoint[] points = null;
                PdfCosArray vertices = DisposeToolbar[PdfNames.Vertices] as PdfCosArray;
                if (vertices != null)
                {
                    // A missing or empty Vertices array makes the getter return null, not an empty
                    // array.
                    if (vertices.Length > 0)
                    {
                        // Integer division pairs the numbers, so a trailing odd number is ignored:
                        // five numbers give two points.
                        points = new PdfPoint[vertices.Length / 2];
                        for (int i = 0; i < points.Length; i++)
                        {
                            double x = vertices.GetElementAsNumber(2 * i);
                            double y = vertices.GetElementAsNumber(2 * i + 1);
                            // With a page, each stored pair goes through
                            // PageHelper.RebuildControl; without one, the raw stored numbers are
                            // returned.
                            if (Page != null)
                            {
                                points[i] = PageHelper.RebuildControl(new PdfPoint(x, y), Page);
                            }
                            else
                            {
                                points[i] = new PdfPoint(x, y);
                            }
                        }
                    }
                }
                return points;
            }
            set
            {
                // A page is required because each point is converted with
                // PageHelper.UpdateRegistry against it.
                if (Page == null)
                {
                    throw new ArgumentException("You must add the annotation to a page before setting the Points property.");
                }

                if (value == null)
                {
                    // On this path neither Rect nor the appearance is rebuilt.
                    DisposeToolbar[PdfNames.Vertices] = null;
                }
                else
                {
                    // Starting extremes that the first non-null point replaces.
                    double llx = 999999;
                    double lly = 999999;
                    double urx = -999999;
                    double ury = -999999;
                    bool found = false;

                    PdfCosArray vertices = new PdfCosArray();
                    // The new array is stored before it is filled, so it replaces the old vertices
                    // even when every point is null.
                    DisposeToolbar[PdfNames.Vertices] = vertices;

                    for (int i = 0; i < value.Length; i++)
                    {
                        // Null entries are skipped entirely and do not affect the bounds.
                        if (value[i] != null)
                        {
                            // Bounds are taken from the converted coordinates, the same values
                            // stored in Vertices.
                            PdfPoint p = PageHelper.UpdateRegistry(value[i], Page);
                            vertices.Add(new PdfCosNumber(p.X));
                            vertices.Add(new PdfCosNumber(p.Y));

                            if (p.X < llx)
                            {
                                llx = p.X;
                            }
                            if (p.X > urx)
                            {
                                urx = p.X;
                            }
                            if (p.Y < lly)
                            {
                                lly = p.Y;
                            }
                            if (p.Y > ury)
                            {
                                ury = p.Y;
                            }
                            found = true;
                        }
                    }
                    // If every entry was null, Rect keeps its old value and Vertices ends up
                    // empty.
                    if (found)
                    {
                        // Pads the bounds by 25 on each side; points (100,200) and (300,50) give
                        // Rect [75 25 325 225].
                        DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { llx - 25, lly - 25, urx + 25, ury + 25 });
                    }
                    // Rebuilds the appearance from the new vertices and the new Rect.
                    DeployNode();
                }
            }
        }

        /// <summary>
        /// The VisualRectangle property cannot be set directly. Use the Points property instead.
        /// </summary>
        public override PdfVisualRectangle VisualRectangle
        {
            get
            {
                return base.VisualRectangle;
            }
            set
            {
                // Rect is derived from the points in the Points setter, so direct assignment is
                // refused.
                throw new InvalidOperationException("VisualRectangle property cannot be set for polyline / polygon annotations, use the Points property instead.");
            }
        }

        /// <summary>
        /// Gets or sets the fill color used to fill interior area.
        /// </summary>
        public PdfColor InteriorColor
        {
            get
            {
                PdfColor color = null;
                PdfCosArray c = DisposeToolbar[PdfNames.IC] as PdfCosArray;
                if (c != null)
                {
                    double[] arr = c.ReplaceContext();
                    // The number of components picks the color type; any other length, such as 0
                    // or 2, returns null.
                    switch (arr.Length)
                    {
                        case 1:
                            color = new PdfGrayColor(arr[0]);
                            break;
                        case 3:
                            // Each component in 0..1 is scaled to a byte with rounding: 0.5 gives
                            // 128 and 1 gives 255.
                            color = new PdfRgbColor((byte)(255 * arr[0] + 0.5), (byte)(255 * arr[1] + 0.5), (byte)(255 * arr[2] + 0.5));
                            break;
                        case 4:
                            color = new PdfCmykColor(arr[0], arr[1], arr[2], arr[3]);
                            break;
                    }
                }
                return color;
            }
            set
            {
                // The appearance is rebuilt only when this comparison finds the value changed.
                if (InteriorColor != value)
                {
                    if (value != null)
                    {
                        // Only these three spaces map onto the 1, 3 or 4 entry IC array the getter
                        // can read back.
                        if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb && value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
                        {
                            throw new ArgumentOutOfRangeException("InteriorColor", "InteriorColor must be Gray, RGB or CMYK.");
                        }
                        double[] v = value.ShowServer;
                        DisposeToolbar[PdfNames.IC] = new PdfCosArray(v);
                    }
                    else
                    {
                        DisposeToolbar[PdfNames.IC] = null;
                    }
                    DeployNode();
                }
            }
        }

        /// <summary>
        /// Gets or sets the annotation border.
        /// </summary>
        public PdfAnnotationBorder Border
        {
            get
            {
                return border;
            }
            set
            {
                border = value;
                if (border != null)
                {
                    DisposeToolbar[PdfNames.BS] = border.SearchPlugin;
                    // Links the border back to this annotation, and writes its BS entry into the
                    // dictionary.
                    border.SearchPartition = this;
                    DeployNode();
                }
                else
                {
                    // Removes BS, but the appearance is not rebuilt here, so it keeps the old line
                    // settings until another setter calls DeployNode.
                    DisposeToolbar.HideServer("/BS");
                }
            }
        }

        /// <summary>
        /// Rebuilds the appearance from scratch each time and replaces the whole AP dictionary with
        /// one holding only the normal appearance.
        /// </summary>
        internal override void DeployNode()
        {
            PdfCosStream ap = new PdfCosStream();
            ap[PdfNames.Type] = PdfNames.XObject;
            ap[PdfNames.Subtype] = PdfNames.Form;
            ap[PdfNames.FormType] = new PdfCosNumber(1);

            PdfCosArray procset = new PdfCosArray();
            procset.Add(PdfNames.PDF);

            PdfCosDictionary res = new PdfCosDictionary();
            res[PdfNames.ProcSet] = procset;

            string opacityPreludeOperator = "";

            // An opacity in [0,1) adds an ExtGState named /Opacity with both stroke (CA) and fill
            // (ca) alpha, and the stream opens with a gs operator selecting it; 1 or values
            // outside the range add nothing.
            if (Opacity < 1 && Opacity >= 0)
            {
                PdfCosDictionaryContainer opacityDic = new PdfCosDictionaryContainer();
                opacityDic[PdfNames.Type] = PdfNames.ExtGState;
                opacityDic[PdfNames.CA] = new PdfCosNumber(Opacity);
                opacityDic[PdfNames.ca] = new PdfCosNumber(Opacity);
                PdfCosDictionary extgstateDict = new PdfCosDictionary();
                extgstateDict["/Opacity"] = opacityDic;
                res[PdfNames.ExtGState] = extgstateDict;
                opacityPreludeOperator = "/Opacity gs\r\n";
            }
            ap[PdfNames.Resources] = res;

            ap.InternalStream = new PdfBlockStream();
            PdfTokenWriter.ConnectPage(ap.InternalStream, opacityPreludeOperator);

            // The current Rect sets the form size and the origin that vertices are shifted to.
            PdfStandardRectangle rect = HideServer;
            double w = rect.Width;
            double h = rect.Height;
            int rotate = Rotation;
            // For quarter turns the form's width and height swap and a scaling cm is written; Rect
            // 200 by 100 at 90 degrees gives w 100, h 200, and "0.5 0 0 2 0 0 cm".
            if (rotate == 90 || rotate == -90 || rotate == 270 || rotate == -270)
            {
                w = rect.Height;
                h = rect.Width;
                double scaleX = rect.Width / w;
                double scaleY = rect.Height / h;
                PdfTokenWriter.WriteNumbers(ap.InternalStream, new double[] { scaleY, 0, 0, scaleX });
                PdfTokenWriter.ConnectPage(ap.InternalStream, "0 0 cm\n");
            }

            // BBox starts at the origin, matching the vertices shifted by Rect's lower-left
            // corner.
            double[] bboxKey = new double[] { 0, 0, w, h };

            ap[PdfNames.BBox] = new PdfCosArray(bboxKey);
            // The Matrix entry carries the rotation for the given BBox.
            double[] m = PdfOperatorWriter.BuildPageRotationMatrix(bboxKey, rotate);
            ap[PdfNames.Matrix] = new PdfCosArray(m);

            // Indexed by bit flags: bit 1 for fill and bit 2 for stroke, so 1 gives f, 2 gives S,
            // 3 gives B and 0 gives no painting operator.
            string[] operators = new string[] { "", "f", "S", "B" };
            int operatorIndex = 0;
            double borderWidth = 0.0;
            PdfAnnotationBorderStyle borderStyle = PdfAnnotationBorderStyle.Solid;
            double[] dashPattern = null;
            if (border != null)
            {
                borderWidth = border.Width;
                borderStyle = border.Style;
                dashPattern = border.DashPattern;
            }

            PdfColor strokecolor = FreeResource();
            // Stroking is enabled only when there is a stroke color and a border wider than zero;
            // with no border set the width is 0 and nothing is stroked.
            if (strokecolor != null && borderWidth > 0)
            {
                // AllocateAspect writes the components into doubleBuffer and returns their count
                // for WriteColor.
                int index = strokecolor.AllocateAspect(doubleBuffer, 0);

                PdfTokenWriter.WriteColor(ap.InternalStream, doubleBuffer, 0, index, true);
                operatorIndex |= 2;
            }
            // The fill color is written independently of the border, so an interior color alone
            // selects f.
            if (InteriorColor != null)
            {
                int index = InteriorColor.AllocateAspect(doubleBuffer, 0);

                PdfTokenWriter.WriteColor(ap.InternalStream, doubleBuffer, 0, index, false);
                operatorIndex |= 1;
            }

            if (borderWidth > 0)
            {
                PdfTokenWriter.WriteNumbers(ap.InternalStream, new double[] { borderWidth });
                PdfTokenWriter.ConnectPage(ap.InternalStream, "w\n");
            }

            // A dashed border with no pattern falls back to a 3-on, 3-off dash.
            if (borderStyle == PdfAnnotationBorderStyle.Dashed)
            {
                if (dashPattern == null)
                {
                    dashPattern = new double[] { 3, 3 };
                }
                PdfTokenWriter.ConnectPage(ap.InternalStream, "[");
                PdfTokenWriter.WriteNumbers(ap.InternalStream, dashPattern);
                PdfTokenWriter.ConnectPage(ap.InternalStream, "] 0 d\n");
            }

            PdfCosArray vertices = DisposeToolbar[PdfNames.Vertices] as PdfCosArray;
            if (vertices != null)
            {
                if (vertices.Length > 0)
                {
                    double[] pointArray = vertices.ReplaceContext();
                    if (pointArray.Length > 1)
                    {
                        // Vertices are stored in page space and shifted into form space; Rect [75
                        // 25 ...] turns (100,200) into (25,175).
                        double x = pointArray[0] - rect.LLX;
                        double y = pointArray[1] - rect.LLY;
                        PdfTokenWriter.WriteNumbers(ap.InternalStream, new double[] { x, y });
                        PdfTokenWriter.ConnectPage(ap.InternalStream, "m\n");
                    }
                    // Every pair after the first adds a line segment with l.
                    for (int j = 2; j < pointArray.Length; j = j + 2)
                    {
                        double x = pointArray[j] - rect.LLX;
                        double y = pointArray[j + 1] - rect.LLY;
                        PdfTokenWriter.WriteNumbers(ap.InternalStream, new double[] { x, y });
                        PdfTokenWriter.ConnectPage(ap.InternalStream, "l\n");
                    }
                    // A painting operator is written only when there are at least two points, that
                    // is, more than three numbers.
                    if (pointArray.Length > 3)
                    {
                        // The same code serves the polygon type, which closes the path with h
                        // before painting.
                        if (annotationType == PdfAnnotationType.Polygon)
                        {
                            PdfTokenWriter.ConnectPage(ap.InternalStream, "h ");
                        }
                        PdfTokenWriter.ConnectPage(ap.InternalStream, operators[operatorIndex] + "\n");
                    }
                }
            }

            // The Filter entry declares FlateDecode for the data QuoteResource returns.
            ap.InternalStream = Filter.QuoteResource(ap.InternalStream);
            ap[PdfNames.Filter] = PdfNames.FlateDecode;

            PdfCosDictionary n = new PdfCosDictionary();
            n[PdfNames.N] = ap;
            // Replaces any existing AP dictionary, so other appearance states stored there are
            // dropped.
            DisposeToolbar[PdfNames.AP] = n;

            // Keeps the cached appearance object in step with the newly written stream.
            appearance = new PdfAnnotationAppearance(ap);
        }
    }
}
