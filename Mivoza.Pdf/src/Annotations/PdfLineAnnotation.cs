/*
 * Models a PDF line annotation whose state lives in the DisposeToolbar dictionary: L holds the two
 * end points, C and IC the line and interior colors, BS the border width, LE the two ending styles
 * and Rect the bounds. Each public setter writes its entry, recomputes Rect where the geometry
 * changes, and then calls DeployNode, which rebuilds the normal appearance stream from the current
 * entries. DeployNode writes opacity, colors and width, then asks BuildStartSymbol and
 * BuildEndSymbol to draw each ending shape and report where the straight segment should begin and
 * end, and finally draws that segment. BuildArrow and BuildCircle size their shapes from the line
 * length and LineWidth.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a line annotation. 
    /// </summary>
    public class PdfLineAnnotation : PdfMarkupAnnotation
    {
        /// <summary>
        /// Creates a line annotation.
        /// </summary>
        public PdfLineAnnotation()
            : base()
        {
            //set annotation subtype to line.
            DisposeToolbar[PdfNames.Subtype] = PdfNames.Line;

            //set annotation's default line color.
            DisposeToolbar[PdfNames.C] = new PdfCosArray(new double[] { 1, 0, 0 }); //red color

            //set annotation's default bounding rectangle.
            DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });

            //set annotation's default line points.
            DisposeToolbar[PdfNames.L] = new PdfCosArray(new double[] { 0, 0, 1, 1 });

            //set type of annotation to Line.
            annotationType = PdfAnnotationType.Line;

            //deploy Node to annotation dictionary.
            DeployNode();
        }

        /// <summary>
        /// Creates a line annotation from PdfCosDictionary.
        /// </summary>
        internal PdfLineAnnotation(PdfCosDictionary annotationDictionary)
            : base(annotationDictionary)
        {
            // Only the type tag is set here; this constructor writes no dictionary entries and
            // does not call DeployNode, so the entries stay as they are in the given dictionary.
            annotationType = PdfAnnotationType.Line;
        }

        #region --- Public properties ---

        /// <summary>
        /// Gets or sets the annotation's interior color.
        /// </summary>
        public PdfColor InteriorColor
        {
            get
            {
                PdfColor color = null;

                // IC is read as an array of color components; when it is missing or not an array,
                // the property returns null, meaning no interior color.
                PdfCosArray cosInteriorColor = DisposeToolbar[PdfNames.IC] as PdfCosArray;
                if (cosInteriorColor != null)
                {
                    double[] colorValues = cosInteriorColor.ReplaceContext();

                    // The component count picks the color space: 1 is gray, 3 is RGB and 4 is
                    // CMYK; any other count falls through and leaves null.
                    switch (colorValues.Length)
                    {
                        case 1:// gray color.
                            {
                                color = new PdfGrayColor(colorValues[0]);
                                break;
                            }
                        case 3: // RGB color.
                            {
                                // RGB components are stored as 0..1 fractions and scaled to bytes
                                // with rounding, e.g. 0.5 becomes 255*0.5+0.5 = 128.5, truncated
                                // to 128.
                                color = new PdfRgbColor((byte)(255.0 * colorValues[0] + .5), (byte)(255.0 * colorValues[1] + .5), (byte)(255.0 * colorValues[2] + .5));
                                break;
                            }
                        case 4: // CMYK color.
                            {
                                color = new PdfCmykColor(colorValues[0], colorValues[1], colorValues[2], colorValues[3]);
                                break;
                            }
                    }
                }

                return color;
            }
            set
            {
                // The getter builds a new object on every call, so this reference check returns
                // early only when both the current value and the new one are null.
                if (object.ReferenceEquals(InteriorColor, value)) // no change.
                {
                    return;
                }

                // Only gray, RGB and CMYK can be written as a plain component array, matching the
                // three cases the getter decodes.
                if (value != null &&
                    value.ColorSpace.Type != PdfColorSpaceType.Gray &&
                    value.ColorSpace.Type != PdfColorSpaceType.Rgb &&
                    value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
                {
                    throw new ArgumentOutOfRangeException("InteriorColor", "InteriorColor must be Gray, RGB or CMYK.");
                }

                if (value != null)
                {
                    // ShowServer supplies the component values that are stored in IC as an array.
                    double[] colorValues = value.ShowServer;

                    DisposeToolbar[PdfNames.IC] = new PdfCosArray(colorValues);
                }
                else //no interior color.
                {
                    // Assigning null to the key is how the interior color is cleared; the getter
                    // then returns null and DeployNode adds no fill.
                    DisposeToolbar[PdfNames.IC] = null;
                }

                //deploy Node to annotation dictionary.
                DeployNode();
            }
        }

        /// <summary>
        /// Gets or sets annotation's  line color.
        /// </summary>
        public PdfColor LineColor
        {
            get
            {
                PdfColor color = null;

                // Same decoding as InteriorColor but from C; the constructor puts 1,0,0 there, so
                // a new annotation starts with a red line.
                PdfCosArray cosLineColor = DisposeToolbar[PdfNames.C] as PdfCosArray;
                if (cosLineColor != null)
                {
                    double[] colorValues = cosLineColor.ReplaceContext();

                    switch (colorValues.Length)
                    {
                        case 1:// gray color.
                            {
                                color = new PdfGrayColor(colorValues[0]);
                                break;
                            }
                        case 3: // RGB color.
                            {
                                color = new PdfRgbColor((byte)(255.0 * colorValues[0] + .5), (byte)(255.0 * colorValues[1] + .5), (byte)(255.0 * colorValues[2] + .5));
                                break;
                            }
                        case 4: // CMYK color.
                            {
                                color = new PdfCmykColor(colorValues[0], colorValues[1], colorValues[2], colorValues[3]);
                                break;
                            }
                    }
                }

                return color;
            }
            set
            {
                // Unlike InteriorColor, this setter has no early return, so every accepted value
                // rewrites C and rebuilds the appearance, even an equal color.
                if (value != null &&
                    value.ColorSpace.Type != PdfColorSpaceType.Gray &&
                    value.ColorSpace.Type != PdfColorSpaceType.Rgb &&
                    value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
                {
                    throw new ArgumentOutOfRangeException("LineColor", "LineColor must be Gray, RGB or CMYK.");
                }

                if (value != null)
                {
                    double[] colorValues = value.ShowServer;

                    DisposeToolbar[PdfNames.C] = new PdfCosArray(colorValues);
                }
                else //no line color.
                {
                    // With C cleared, DeployNode writes no stroking color and leaves the stroke
                    // part of its operator index off.
                    DisposeToolbar[PdfNames.C] = null;
                }

                //deploy Node to annotation dictionary.
                DeployNode();
            }
        }

        /// <summary>
        /// Gets or sets the annotation's border width/
        /// </summary>
        public double LineWidth
        {
            get
            {
                // The width defaults to 1.0 both when BS is absent and, through the default passed
                // to the dictionary's DeployNode, when BS has no W entry.
                double lineWidth = 1.0;

                PdfCosDictionary cosBorderStyle = DisposeToolbar[PdfNames.BS] as PdfCosDictionary;
                if (cosBorderStyle != null)
                {
                    lineWidth = cosBorderStyle.DeployNode("/W", 1.0);
                }

                return lineWidth;
            }
            set
            {
                // Zero is accepted; DeployNode then skips both the stroking color and the w
                // operator.
                if (value < 0.0)
                {
                    throw new ArgumentOutOfRangeException("BorderWidth");
                }

                // Exact equality with the current width, including the 1.0 default, skips all
                // writes and the appearance rebuild.
                if (value == LineWidth) // no change.
                {
                    return;
                }

                //get/create border style dictionary.
                PdfCosDictionary cosBorderStyle = DisposeToolbar[PdfNames.BS] as PdfCosDictionary;
                // A new border style dictionary is created only when none exists; an existing one
                // keeps its other entries and only W is replaced.
                if (cosBorderStyle == null)
                {
                    cosBorderStyle = new PdfCosDictionary();
                    DisposeToolbar[PdfNames.BS] = cosBorderStyle;

                    //set border style as solid.
                    cosBorderStyle[PdfNames.S] = PdfNames.S;
                }

                //set border width.
                cosBorderStyle[PdfNames.W] = new PdfCosNumber(value);


                //--- update bounding width ---

                PdfCosArray linePoints = DisposeToolbar[PdfNames.L] as PdfCosArray;
                // Rect is padded by five widths on every side so the ending symbols, which are at
                // most five widths in size, stay inside; a line from (10,20) to (100,50) with
                // width 2 gives Rect 0,10,110,60. When L does not hold exactly four numbers, Rect
                // is left unchanged.
                if (linePoints != null)
                {
                    if (linePoints.Length == 4)
                    {
                        //get line points.
                        double x1 = linePoints.GetElementAsNumber(0);
                        double y1 = linePoints.GetElementAsNumber(1);
                        double x2 = linePoints.GetElementAsNumber(2);
                        double y2 = linePoints.GetElementAsNumber(3);

                        // LineWidth is read back after the W write above, so it returns the new
                        // value.
                        double lineWidth = LineWidth;

                        //set Rect array to just contains all line points.
                        DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { Math.Min(x1, x2) - 5 * lineWidth,
                                                                            Math.Min(y1, y2) - 5 * lineWidth,
                                                                            Math.Max(x1, x2) + 5 * lineWidth,
                                                                            Math.Max(y1, y2) + 5 * lineWidth });
                    }
                }

                //deploy Node to annotation dictionary.
                DeployNode();
            }
        }

        /// <summary>
        /// Gets or sets line's start symbol.
        /// </summary>
        public PdfLineEndSymbol StartLineSymbol
        {
            get
            {
                PdfLineEndSymbol value = PdfLineEndSymbol.None;

                // ListCommand returns the LE array, or the given null default when the key is
                // missing; its first element is the start style.
                PdfCosArray cosLineEndingStyles = DisposeToolbar.ListCommand("/LE", null);
                if (cosLineEndingStyles != null)
                {
                    // Names are compared including their leading slash; any name other than the
                    // four listed leaves the result at None.
                    string lineStartSymbol = (cosLineEndingStyles[0] as PdfCosName).Value;

                    if (lineStartSymbol == "/None")
                    {
                        value = PdfLineEndSymbol.None;
                    }
                    else if (lineStartSymbol == "/Circle")
                    {
                        value = PdfLineEndSymbol.Circle;
                    }
                    else if (lineStartSymbol == "/ClosedArrow")
                    {
                        value = PdfLineEndSymbol.ClosedArrow;
                    }
                    else if (lineStartSymbol == "/OpenArrow")
                    {
                        value = PdfLineEndSymbol.OpenArrow;
                    }
                }

                return value;
            }
            set
            {
                // Setting the current value does nothing, so no appearance rebuild happens.
                if (value != StartLineSymbol)
                {
                    PdfCosArray cosLineEndingStyles = DisposeToolbar[PdfNames.LE] as PdfCosArray;
                    // When LE is missing, both styles start as None, so setting only the start
                    // symbol leaves the end undecorated.
                    if (cosLineEndingStyles == null) //create new line ending styles array.
                    {
                        cosLineEndingStyles = new PdfCosArray();
                        cosLineEndingStyles.Add(new PdfCosName("/None")); //add line start symbol style name.
                        cosLineEndingStyles.Add(new PdfCosName("/None")); //add line end symbol style name.

                        DisposeToolbar[PdfNames.LE] = cosLineEndingStyles;
                    }

                    // The stored name is the enum member name with a slash, e.g. ClosedArrow
                    // becomes /ClosedArrow, which the getter maps back.
                    cosLineEndingStyles[0] = new PdfCosName("/" + value.ToString());

                    //deploy Node to annotation dictionary.
                    DeployNode();
                }
            }
        }

        /// <summary>
        /// Gets or sets line's end symbol.
        /// </summary>
        public PdfLineEndSymbol EndLineSymbol
        {
            get
            {
                PdfLineEndSymbol value = PdfLineEndSymbol.None;

                PdfCosArray cosLineEndingStyles = DisposeToolbar.ListCommand("/LE", null);
                if (cosLineEndingStyles != null)
                {
                    // The second LE element is the end style, decoded with the same four names as
                    // the start style.
                    string lineStartSymbol = (cosLineEndingStyles[1] as PdfCosName).Value;

                    if (lineStartSymbol == "/None")
                    {
                        value = PdfLineEndSymbol.None;
                    }
                    else if (lineStartSymbol == "/Circle")
                    {
                        value = PdfLineEndSymbol.Circle;
                    }
                    else if (lineStartSymbol == "/ClosedArrow")
                    {
                        value = PdfLineEndSymbol.ClosedArrow;
                    }
                    else if (lineStartSymbol == "/OpenArrow")
                    {
                        value = PdfLineEndSymbol.OpenArrow;
                    }
                }

                return value;
            }
            set
            {
                if (value != EndLineSymbol)
                {
                    PdfCosArray cosLineEndingStyles = DisposeToolbar[PdfNames.LE] as PdfCosArray;
                    if (cosLineEndingStyles == null) //create new line ending styles array.
                    {
                        cosLineEndingStyles = new PdfCosArray();
                        cosLineEndingStyles.Add(new PdfCosName("/None")); //add line start symbol style name.
                        cosLineEndingStyles.Add(new PdfCosName("/None")); //add line end symbol style name.

                        DisposeToolbar[PdfNames.LE] = cosLineEndingStyles;
                    }

                    // Only index 1 is replaced, so a start style set earlier is kept.
                    cosLineEndingStyles[1] = new PdfCosName("/" + value.ToString());

                    //deploy Node to annotation dictionary.
                    DeployNode();
                }
            }
        }

        /// <summary>
        /// Sets and retrieves line annotation's visual rectangle.
        /// </summary>
        public override PdfVisualRectangle VisualRectangle
        {
            get
            {
                return base.VisualRectangle;
            }
            set
            {
                // The rectangle is derived from the end points by the point setters, so direct
                // assignment is refused.
                throw new InvalidOperationException("VisualRectangle property cannot be set for line annotations, use the StartPoint / EndPoint properties instead.");
            }
        }

        /// <summary>
        /// Gets or sets line's start point inside the set page. 
        /// </summary>
        public PdfPoint StartPoint
        {
            get
            {
                PdfPoint startPoint = null;

                PdfCosArray linePoints = DisposeToolbar[PdfNames.L] as PdfCosArray;
                if (linePoints != null)
                {
                    // A missing L, or one without exactly four numbers, yields null instead of a
                    // point.
                    if (linePoints.Length == 4)
                    {
                        //construct start point.
                        startPoint = new PdfPoint();
                        startPoint.X = linePoints.GetElementAsNumber(0);
                        startPoint.Y = linePoints.GetElementAsNumber(1);

                        //fix start point in the page.
                        if (Page != null)
                        {
                            // The stored coordinates pass through PageHelper.RebuildControl with
                            // the page before being returned; the setter passes its input through
                            // PageHelper.UpdateRegistry before storing it.
                            startPoint = PageHelper.RebuildControl(startPoint, Page);
                        }
                    }
                }

                return startPoint;
            }
            set
            {
                // A page is required first because the input point is converted with that page
                // before it is stored.
                if (Page == null)
                {
                    throw new ArgumentException("The annotation must be added to a page before setting the StartPoint property.");
                }

                if (value == null)
                {
                    throw new ArgumentNullException("StartPoint");
                }

                PdfCosArray linePoints = DisposeToolbar[PdfNames.L] as PdfCosArray;
                // If L is missing or malformed, a default 0,0,1,1 array supplies the end point
                // used for the bounds below.
                if (linePoints == null || linePoints.Length != 4)
                {
                    linePoints = new PdfCosArray();
                    linePoints.Add(new PdfCosNumber(0)); //x1
                    linePoints.Add(new PdfCosNumber(0)); //y1
                    linePoints.Add(new PdfCosNumber(1)); //x2
                    linePoints.Add(new PdfCosNumber(1)); //y2
                }

                //update start point in the page.
                value = PageHelper.UpdateRegistry(value, Page);

                //set start line point coordinates.
                linePoints[0] = new PdfCosNumber(value.X);
                // Only indexes 0 and 1 change; the end point at indexes 2 and 3 is kept.
                linePoints[1] = new PdfCosNumber(value.Y);

                //--- update bounding width ---

                double x1 = value.X;
                double y1 = value.Y;
                double x2 = linePoints.GetElementAsNumber(2);
                double y2 = linePoints.GetElementAsNumber(3);

                // The bounds use the same five-width padding as the LineWidth setter, e.g. start
                // (0,0), end (40,30) and width 1 give Rect -5,-5,45,35.
                double lineWidth = LineWidth;

                //set Rect array to just contains all line points.
                DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { Math.Min(x1, x2) - 5 * lineWidth,
                                                                      Math.Min(y1, y2) - 5 * lineWidth,
                                                                      Math.Max(x1, x2) + 5 * lineWidth,
                                                                      Math.Max(y1, y2) + 5 * lineWidth });


                //deploy Node to annotation dictionary.
                DeployNode();
            }
        }

        /// <summary>
        /// Gets or sets line's end point inside the set page. 
        /// </summary>
        public PdfPoint EndPoint
        {
            get
            {
                PdfPoint endPoint = null;

                PdfCosArray linePoints = DisposeToolbar[PdfNames.L] as PdfCosArray;
                if (linePoints != null)
                {
                    if (linePoints.Length == 4)
                    {
                        //construct end point.
                        endPoint = new PdfPoint();
                        endPoint.X = linePoints.GetElementAsNumber(2);
                        endPoint.Y = linePoints.GetElementAsNumber(3);

                        //fix end point in the page.
                        if (Page != null)
                        {
                            endPoint = PageHelper.RebuildControl(endPoint, Page);
                        }
                    }
                }

                return endPoint;
            }
            set
            {
                if (Page == null)
                {
                    throw new ArgumentException("The annotation must be added to a page before setting the EndPoint property.");
                }

                if (value == null)
                {
                    throw new ArgumentNullException("EndPoint");
                }

                PdfCosArray linePoints = DisposeToolbar[PdfNames.L] as PdfCosArray;
                // If L is missing or malformed, a default 0,0,1,1 array supplies the start point
                // used for the bounds below.
                if (linePoints == null || linePoints.Length != 4)
                {
                    linePoints = new PdfCosArray();
                    linePoints.Add(new PdfCosNumber(0)); //x1
                    linePoints.Add(new PdfCosNumber(0)); //y1
                    linePoints.Add(new PdfCosNumber(1)); //x2
                    linePoints.Add(new PdfCosNumber(1)); //y2
                }

                //update end point in the page.
                value = PageHelper.UpdateRegistry(value, Page);

                //set end line point coordinates.
                linePoints[2] = new PdfCosNumber(value.X);
                // Only indexes 2 and 3 change; the start point at indexes 0 and 1 is kept.
                linePoints[3] = new PdfCosNumber(value.Y);

                //--- update bounding width ---

                double x1 = linePoints.GetElementAsNumber(0);
                double y1 = linePoints.GetElementAsNumber(1);
                double x2 = value.X;
                double y2 = value.Y;

                // Padding is five widths on each side, e.g. start (10,10), end (20,60) and width 2
                // give Rect 0,0,30,70.
                double lineWidth = LineWidth;

                //set Rect array to just contains all line points.
                DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { Math.Min(x1, x2) - 5 * lineWidth,
                                                                      Math.Min(y1, y2) - 5 * lineWidth,
                                                                      Math.Max(x1, x2) + 5 * lineWidth,
                                                                      Math.Max(y1, y2) + 5 * lineWidth });

                //deploy Node to annotation dictionary.
                DeployNode();
            }
        }
        #endregion

        #region --- Internal methods ---

        /// <summary>
        /// Deploys annotation node to the annotation dictionary.
        /// </summary>
        internal override void DeployNode()
        {
            //init normal appearance stream.
            PdfCosStream normalAppearanceStream = new PdfCosStream();

            //set normal appearance stream properties.
            normalAppearanceStream[PdfNames.Type] = PdfNames.XObject;
            // The appearance is a form XObject, so it carries its own BBox, Matrix and Resources,
            // which are set below.
            normalAppearanceStream[PdfNames.Subtype] = PdfNames.Form;
            normalAppearanceStream[PdfNames.FormType] = new PdfCosNumber(1);

            //init stream resources.
            PdfCosArray resourceProcSet = new PdfCosArray();
            // ProcSet lists only PDF because the stream uses only graphics-state and path
            // operators, with no text or images.
            resourceProcSet.Add(PdfNames.PDF);

            PdfCosDictionary streamResources = new PdfCosDictionary();
            streamResources[PdfNames.ProcSet] = resourceProcSet;

            //set appearance stream opacity.
            string opacityCommand = "";
    
            // An ExtGState is added only for opacity from 0 up to but not including 1; at 1, or
            // outside that range, no gs command is written and the stream paints opaque.
            if (Opacity < 1 && Opacity >= 0)
            {
                PdfCosDictionaryContainer extGState = new PdfCosDictionaryContainer();
                extGState[PdfNames.Type] = PdfNames.ExtGState;
                extGState[PdfNames.CA] = new PdfCosNumber(Opacity); //stroking opacity.
                extGState[PdfNames.ca] = new PdfCosNumber(Opacity); //non stroking opacity.

                PdfCosDictionary extGStates = new PdfCosDictionary();
                // The resource is registered under the name Opacity, which the gs command below
                // refers to, so the two names must match.
                extGStates["/Opacity"] = extGState;
                streamResources[PdfNames.ExtGState] = extGStates;

                opacityCommand = "/Opacity gs\r\n";
            }

            //set stream resources.
            normalAppearanceStream[PdfNames.Resources] = streamResources;

            //initialize stream.
            normalAppearanceStream.InternalStream = new PdfBlockStream();

            //set opacity command in stream.
            PdfTokenWriter.ConnectPage(normalAppearanceStream.InternalStream, opacityCommand);

            //--- Set bounding box and matrix ---

            PdfStandardRectangle hiddenRectangle = HideServer;
            // HideServer gives the rectangle whose size becomes the form's BBox and whose
            // lower-left corner is subtracted from the line points below.
            double width = hiddenRectangle.Width;
            double height = hiddenRectangle.Height;
            int rotation = Rotation;

            //apply required path transfrom.
            if (rotation == 90 || rotation == -90 || rotation == 270 || rotation == -270)
            {
                width = hiddenRectangle.Height;
                height = hiddenRectangle.Width;

                // For quarter-turn rotations, width and height swap, and a scale of D = H/W and A
                // = W/H is written as D 0 0 A 0 0 cm; e.g. a 100 by 50 rectangle gives A = 2 and D
                // = 0.5.
                double A = hiddenRectangle.Width / width;
                double D = hiddenRectangle.Height / height;

                //apply scale.
                PdfTokenWriter.WriteNumbers(normalAppearanceStream.InternalStream, new double[] { D, 0, 0, A });

                PdfTokenWriter.ConnectPage(normalAppearanceStream.InternalStream, "0 0 cm\n");
            }

            //set BBox.
            double[] boundingBox = { 0, 0, width, height };
            // The BBox starts at 0,0, which is why the line points are shifted by LLX and LLY
            // before drawing.
            normalAppearanceStream[PdfNames.BBox] = new PdfCosArray(boundingBox);

            //set matrix.
            double[] matrix = PdfOperatorWriter.BuildPageRotationMatrix(boundingBox, rotation);
            // BuildPageRotationMatrix turns the BBox and rotation into the form Matrix.
            normalAppearanceStream[PdfNames.Matrix] = new PdfCosArray(matrix);

            //--- build appearance command stream ---

            double lineWidth = LineWidth;
            // The operator index is a sum: 2 when the line is stroked plus 1 when an interior
            // color fills, giving f for fill only, S for stroke only and B for both; 0 appends no
            // painting operator.
            string[] paintOperators = { "", "f", "S", "B" };
            int paintOperatorIndex = 0;

            // The stroking color is written only when there is a line color and the width is
            // positive.
            if (LineColor != null && lineWidth > 0)
            {
                // AllocateAspect fills doubleBuffer from index 0 and returns an id that WriteColor
                // receives along with those values; the final true or false argument separates
                // this line color from the interior color below.
                int strokingColorSpaceResourceID = LineColor.AllocateAspect(doubleBuffer, 0);

                PdfTokenWriter.WriteColor(normalAppearanceStream.InternalStream, doubleBuffer, 0, strokingColorSpaceResourceID, true);

                paintOperatorIndex = 2;
            }

            if (InteriorColor != null)
            {
                int nonStrokingColorSpaceResourceID = InteriorColor.AllocateAspect(doubleBuffer, 0);

                PdfTokenWriter.WriteColor(normalAppearanceStream.InternalStream, doubleBuffer, 0, nonStrokingColorSpaceResourceID, false);

                paintOperatorIndex += 1;
            }

            // The w operator is emitted only for a positive width; otherwise the graphics state's
            // default width applies.
            if (lineWidth > 0)
            {
                PdfTokenWriter.WriteNumbers(normalAppearanceStream.InternalStream, new double[] { lineWidth });

                PdfTokenWriter.ConnectPage(normalAppearanceStream.InternalStream, "w\n");
            }

            PdfCosArray linePoints = DisposeToolbar[PdfNames.L] as PdfCosArray;
            if (linePoints != null)
            {
                if (linePoints.Length == 4)
                {
                    // Points are made relative to the rectangle's lower-left corner to match the
                    // BBox origin; e.g. an L point 110,220 with LLX 100 and LLY 200 becomes 10,20.
                    PdfPoint startPoint = new PdfPoint(linePoints.GetElementAsNumber(0) - hiddenRectangle.LLX,
                                                        linePoints.GetElementAsNumber(1) - hiddenRectangle.LLY);

                    PdfPoint endPoint = new PdfPoint(linePoints.GetElementAsNumber(2) - hiddenRectangle.LLX,
                                                         linePoints.GetElementAsNumber(3) - hiddenRectangle.LLY);

                    // The symbols are drawn first, as their own subpaths; each call returns the
                    // point where the straight segment must meet its symbol, which is the
                    // unchanged end point when the style is None.
                    PdfPoint lineStart = BuildStartSymbol(normalAppearanceStream.InternalStream, startPoint, endPoint);

                    PdfPoint lineEnd = BuildEndSymbol(normalAppearanceStream.InternalStream, startPoint, endPoint);

                    PdfTokenWriter.WriteNumbers(normalAppearanceStream.InternalStream, new double[] { lineStart.X, lineStart.Y });

                    PdfTokenWriter.ConnectPage(normalAppearanceStream.InternalStream, "m\n");

                    PdfTokenWriter.WriteNumbers(normalAppearanceStream.InternalStream, new double[] { lineEnd.X, lineEnd.Y });

                    // One painting operator after the segment paints the whole path, so the symbol
                    // subpaths get the same stroke and fill as the line.
                    PdfTokenWriter.ConnectPage(normalAppearanceStream.InternalStream, "l " + paintOperators[paintOperatorIndex] + "\n");
                }
            }

            //compress stream and set filter property.
            normalAppearanceStream.InternalStream = Filter.QuoteResource(normalAppearanceStream.InternalStream);
            // Filter.QuoteResource compresses the content, and the FlateDecode filter entry tells
            // readers how to decode it, so the two must change together.
            normalAppearanceStream[PdfNames.Filter] = PdfNames.FlateDecode;

            //--- build and set normal appearance ---

            PdfCosDictionary normalAppearance = new PdfCosDictionary();
            normalAppearance[PdfNames.N] = normalAppearanceStream;

            // The AP dictionary is replaced whole on each call, so only the normal appearance N
            // remains and any earlier appearance entries are dropped.
            DisposeToolbar[PdfNames.AP] = normalAppearance;
            // The appearance field is refreshed from the same stream so it stays in step with AP.
            appearance = new PdfAnnotationAppearance(normalAppearanceStream);
        }

        /// <summary>
        /// Builds start point stream.
        /// </summary>
        private PdfPoint BuildStartSymbol(Stream stream, PdfPoint startPoint, PdfPoint endPoint)
        {
            // StartLineSymbol is read on each call; the start point anchors the symbol and the end
            // point gives the direction it faces.
            PdfLineEndSymbol symbol = StartLineSymbol;

            PdfPoint value = null;

            switch (symbol)
            {
                case PdfLineEndSymbol.None:
                    {
                        value = startPoint;
                        break;
                    }
                case PdfLineEndSymbol.Circle:
                    {
                        value = BuildCircle(stream, startPoint, endPoint);
                        break;
                    }
                case PdfLineEndSymbol.ClosedArrow:
                    {
                        value = BuildArrow(stream, startPoint, endPoint, false);
                        break;
                    }
                case PdfLineEndSymbol.OpenArrow:
                    {
                        value = BuildArrow(stream, startPoint, endPoint, true);

                        break;
                    }
            }

            return value;
        }

        /// <summary>
        /// Builds end point stream.
        /// </summary>
        private PdfPoint BuildEndSymbol(Stream stream, PdfPoint startPoint, PdfPoint endPoint)
        {
            PdfLineEndSymbol symbol = EndLineSymbol;

            PdfPoint value = null;

            switch (symbol)
            {
                case PdfLineEndSymbol.None:
                    {
                        value = endPoint;
                        break;
                    }
                case PdfLineEndSymbol.Circle:
                    {
                        // The arguments are swapped relative to BuildStartSymbol, so the end point
                        // becomes the anchor and the shape faces back toward the start.
                        value = BuildCircle(stream, endPoint, startPoint);
                        break;
                    }
                case PdfLineEndSymbol.ClosedArrow:
                    {
                        value = BuildArrow(stream, endPoint, startPoint, false);
                        break;
                    }
                case PdfLineEndSymbol.OpenArrow:
                    {
                        value = BuildArrow(stream, endPoint, startPoint, true);

                        break;
                    }
            }

            return value;
        }

        /// <summary>
        /// Builds attaching point to the line. 
        /// </summary>
        /// <param name="blockStream">Stream to deploy the attaching point.</param>
        /// <param name="startPoint">Attaching point start line.</param>
        /// <param name="endPoint">Attaching point end line.</param>
        /// <param name="isOpenArrow">true if the arrow is open; otherwise false</param>
        private PdfPoint BuildArrow(Stream blockStream, PdfPoint startPoint, PdfPoint endPoint, bool isOpenArrow)
        {
            double lineWidth = LineWidth;
            // The arrow size is the smaller of a third of the line length and five line widths;
            // e.g. length 30 with width 1 gives min(10, 5) = 5, while length 9 gives 3.
            double arrowSize = Math.Min(Math.Sqrt((startPoint.X - endPoint.X) * (startPoint.X - endPoint.X) + (startPoint.Y - endPoint.Y) * (startPoint.Y - endPoint.Y)) / 3, lineWidth * 5);
            // The Y difference is negated in Atan2 so that, together with the minus sign on the
            // sine below, x1,y1 lands arrowSize along the line from startPoint toward endPoint.
            double angle = Math.Atan2(startPoint.Y - endPoint.Y, endPoint.X - startPoint.X);

            // For start (0,0), end (30,0) and width 1, the angle is 0, so x1,y1 is 5,0, the middle
            // of the arrowhead's base.
            double x1 = startPoint.X + arrowSize * Math.Cos(angle);
            double y1 = startPoint.Y - arrowSize * Math.Sin(angle);

            // The two wing points sit half the arrow size on either side of the base,
            // perpendicular to the line; in the example above they are 5,-2.5 and 5,2.5.
            double x2 = x1 - (arrowSize / 2) * Math.Sin(angle);
            double y2 = y1 - (arrowSize / 2) * Math.Cos(angle);

            double x3 = x1 + (arrowSize / 2) * Math.Sin(angle);
            double y3 = y1 + (arrowSize / 2) * Math.Cos(angle);

            // The path runs from one wing to the tip at startPoint and on to the other wing; a
            // closed arrow adds h to join the wings into a triangle.
            PdfTokenWriter.WriteNumbers(blockStream, new double[] { x2, y2 });
            PdfTokenWriter.ConnectPage(blockStream, "m ");

            PdfTokenWriter.WriteNumbers(blockStream, new double[] { startPoint.X, startPoint.Y });
            PdfTokenWriter.ConnectPage(blockStream, "l ");

            PdfTokenWriter.WriteNumbers(blockStream, new double[] { x3, y3 });
            PdfTokenWriter.ConnectPage(blockStream, "l ");

            if (!isOpenArrow)
            {
                PdfTokenWriter.ConnectPage(blockStream, "h ");
            }

            // A closed arrow returns the middle of its base so the line stops at the triangle; an
            // open arrow returns the tip so the line runs through to it.
            if (!isOpenArrow)
            {
                return new PdfPoint(x1, y1);
            }

            return startPoint;
        }

        /// <summary>
        /// Builds a circle at the given point and using the given line width.
        /// </summary>
        private PdfPoint BuildCircle(Stream stream, PdfPoint center, PdfPoint otherPoint)
        {
            double lineWidth = LineWidth;
            // The radius is the smaller of a third of the distance to the other point and three
            // line widths; e.g. distance 30 with width 1 gives min(10, 3) = 3.
            double radius = Math.Min(Math.Sqrt((center.X - otherPoint.X) * (center.X - otherPoint.X) + (center.Y - otherPoint.Y) * (center.Y - otherPoint.Y)) / 3, lineWidth * 3);
            double angle = Math.Atan2(center.Y - otherPoint.Y, otherPoint.X - center.X);

            // As in BuildArrow, x1,y1 lies radius along the line toward otherPoint, so the
            // returned point is on the circle's rim; with center 0,0, other point 30,0 and radius
            // 3 it is 3,0.
            double x1 = center.X + radius * Math.Cos(angle);
            double y1 = center.Y - radius * Math.Sin(angle);

            // 0.5523 is the usual control-point factor that makes one cubic Bézier curve
            // approximate a quarter circle.
            double bezierFactor = 0.5523f;

            // The circle starts at its rightmost point, and four c segments trace it
            // counterclockwise through the top, left and bottom points back to the start.
            PdfTokenWriter.WriteNumbers(stream, new double[] { center.X + radius, center.Y });
            PdfTokenWriter.ConnectPage(stream, "m\n");

            PdfTokenWriter.WriteNumbers(stream, new double[]
            { center.X + radius, center.Y + radius * bezierFactor, center.X + radius * bezierFactor, center.Y + radius, center.X, center.Y + radius });
            PdfTokenWriter.ConnectPage(stream, "c\n");

            PdfTokenWriter.WriteNumbers(stream, new double[]
            { center.X - radius * bezierFactor, center.Y + radius, center.X - radius, center.Y + radius * bezierFactor, center.X - radius, center.Y });
            PdfTokenWriter.ConnectPage(stream, "c\n");

            PdfTokenWriter.WriteNumbers(stream, new double[]
            { center.X - radius, center.Y - radius * bezierFactor, center.X - radius * bezierFactor, center.Y - radius, center.X, center.Y - radius });
            PdfTokenWriter.ConnectPage(stream, "c\n");

            PdfTokenWriter.WriteNumbers(stream, new double[]
            { center.X + radius * bezierFactor, center.Y - radius, center.X + radius, center.Y - radius * bezierFactor, center.X + radius, center.Y });
            PdfTokenWriter.ConnectPage(stream, "c\n");

            // No closing h is written; the last curve ends exactly at the starting point.
            return new PdfPoint(x1, y1);
        }
        #endregion
    }
}
