/*
 * Walks a page or form content stream operator by operator and turns it into a flat list of visual
 * objects: paths, images, shadings, text runs and form groups. Each object is stamped with the
 * current transformation, clip, alpha values and ExtGState name. HandleOperator is the single
 * entry point. State operators change the graphics state on top of the stack inherited from
 * PdfContentParser, path construction operators collect untransformed items in pathItems, and
 * painting, clipping, image, shading and text-showing operators turn that state into entries in
 * group. Font and text-showing operators go to a DatabaseType helper whose output is drained after
 * every show. Form XObjects are parsed by a child ViewToken that shares the activeForms list, and
 * the child's output is either wrapped in one form object or appended directly.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Functions;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Encryption;




namespace Mivoza.Pdf.NetStandard {
    #region[MARK: ViewToken]
    /// <summary>
    ///     Parses content stream and creates visual objects collection.
    /// </summary>
    internal class ViewToken : PdfContentParser {
        /// <summary>
        ///     Creates new instance of the PdfContentParser.
        /// </summary>
        internal ViewToken() : this (new PdfGraphicsState())
        {
            
        }

        /// <summary>
        ///     Creates new instance of the PdfContentParser.
        /// </summary>
        internal ViewToken(PdfGraphicsState graphicsState) : base (graphicsState)
        {
            // Every collection starts empty here. When this parser is created for a nested form,
            // its activeForms is replaced by the parent's list, so only a top-level parser keeps
            // the list made here.
            group = new List<PdfVisualObject>();
            // The text helper is given the same initial graphics state object that the base parser
            // receives.
            textParser = new DatabaseType(graphicsState);
            pathItems = new List<PdfPathItem>();
            activeForms = new List<PdfCosStream>();
        }

        /// <summary>
        /// Visual objects in the order their operators appear. Painting, clipping, image, shading
        /// and text operators append to it, and a nested form adds either one wrapper or its whole
        /// list.
        /// </summary>
        private List<PdfVisualObject> group;

        /// <summary>
        /// Stack of form XObject streams currently being parsed, compared by reference. A nested
        /// parser shares this list object, so a form that is already being parsed anywhere up the
        /// chain is skipped instead of being parsed again.
        /// </summary>
        private List<PdfCosStream> activeForms;

        /// <summary>
        /// Returns the live list, not a copy. The form handling reads a child parser's results
        /// through it after the child has finished.
        /// </summary>
        internal List<PdfVisualObject> ResolveGroup
        {
            get { return this.group; }
        }

        /// <summary>
        /// Handles font selection and text showing. The items it produces collect in its
        /// DeleteNetwork list until they are drained after each show operator.
        /// </summary>
        private DatabaseType textParser;

        /// <summary>
        /// Path segments built since the last painting or end-path operator, kept in the
        /// coordinates given by the operators and only transformed by the CTM when copied out.
        /// Painting and end-path replace this list with a new one, while clipping leaves it in
        /// place.
        /// </summary>
        private List<PdfPathItem> pathItems;





        /// <summary>
        /// Dispatches one operator. The top graphics state is read once up front, so every branch
        /// below works on the state as it was before this operator. The save and restore branches
        /// return at once because they only change the stack. Operators not matched by any branch
        /// are ignored here.
        /// </summary>
        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
          
            // The context is expected to be a BitmapStream. Its ListPackage holds the resources
            // dictionary used for ExtGState, XObject, shading and color space lookups, and its
            // flags choose image decoding and form wrapping.
            BitmapStream bitmapStreamy = this.context as BitmapStream;

            // Refreshed on every operator so the text helper always works with this parser's
            // current context.
            this.textParser.Context = bitmapStreamy;

            PdfGraphicsState graphicsState = this.graphicsState.Peek();

            if (op == PdfContentStreamOperatorType.SaveGraphicsState)
            {
                // q pushes a copy of the current state, so later changes apply to the copy. The
                // restore branch pops it, which makes the previous state current again.
                this.graphicsState.Push(new PdfGraphicsState(graphicsState));
                return;
            }

            if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
            {
                // Q discards the top state; the popped value is not used.
                PdfGraphicsState state = this.graphicsState.Pop();
                return;
            }

            if (op == PdfContentStreamOperatorType.SetGraphicsState)
            {
                PdfCosName extGStateName = objectOperands[0] as PdfCosName;
                // The ExtGState resource name is recorded even if the lookup below finds nothing.
                // It is later stamped onto each visual object as EditClient.
                graphicsState.AttachPciture = extGStateName.Value;

              
                // Looks the name up in the current resources dictionary. When the name is missing,
                // only the name is kept and alpha and blend mode stay unchanged.
                PdfCosDictionary extGState = FindExtGStateInResources(((BitmapStream)this.context).ListPackage, extGStateName);

                if (extGState != null)
                {
                    // The existing alpha values serve as defaults, so an ExtGState that omits ca
                    // or CA leaves that alpha as it was.
                    graphicsState.FillAlpha = extGState.GetKeyValueAsNumber(PdfNames.ca, graphicsState.FillAlpha);
                    graphicsState.StrokeAlpha = extGState.GetKeyValueAsNumber(PdfNames.CA, graphicsState.StrokeAlpha);

                    try
                    {
                        // With no BM entry the name /Normal is used. The leading slash is stripped
                        // and the rest is matched case-insensitively against PdfBlendMode, so
                        // /Multiply becomes Multiply. A value that fails to parse is swallowed by
                        // the empty catch and the previous blend mode stays.
                        string bm = extGState.GetKeyValueAsString(PdfNames.BM, "/Normal");
                        graphicsState.BlendMode = (PdfBlendMode)Enum.Parse(typeof(PdfBlendMode), bm.Substring(1), true);
                    }
                    catch
                    {
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
            {
                // Matrix and line settings are delegated to base parser handlers, which act on the
                // top state passed here.
                HandleConcatenateMatrix(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineWidth)
            {
                HandleSetLineWidth(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineCap)
            {
                HandleSetLineCap(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineJoin)
            {
                HandleSetLineJoin(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineDashPattern)
            {
                HandleSetLineDashPattern(graphicsState, doubleOperands, objectOperands);
            }


            #region [Graphics State (Path Operators)

            else if (op == PdfContentStreamOperatorType.MoveTo || op == PdfContentStreamOperatorType.LineTo)
            {
                // Move and line segments store a single end point taken from operands 1 and 2.
                // Every path operator here reads its numbers starting at index 1, never index 0.
                PdfPathItem pathItem = new PdfPathItem(op == PdfContentStreamOperatorType.MoveTo ? PdfPathItemType.MoveTo : PdfPathItemType.LineTo);
                pathItem.Points = new PdfPoint[] { new PdfPoint(doubleOperands[1], doubleOperands[2]) };
                this.pathItems.Add(pathItem);
            }
            else if (op == PdfContentStreamOperatorType.CCurveTo)
            {
                PdfPathItem pathItem = new PdfPathItem(PdfPathItemType.CCurveTo);
                // c keeps both control points and the end point: six numbers read in pairs from
                // index 1.
                pathItem.Points = new PdfPoint[] { new PdfPoint(doubleOperands[1], doubleOperands[2]), new PdfPoint(doubleOperands[3], doubleOperands[4]), new PdfPoint(doubleOperands[5], doubleOperands[6]) };
                this.pathItems.Add(pathItem);
            }
            else if (op == PdfContentStreamOperatorType.VCurveTo || op == PdfContentStreamOperatorType.YCurveTo)
            {
                // v and y carry only two points. The item type records which control point is
                // implied, so consumers must use the type to interpret the points.
                PdfPathItem pathItem = new PdfPathItem(op == PdfContentStreamOperatorType.VCurveTo ? PdfPathItemType.VCurveTo : PdfPathItemType.YCurveTo);
                pathItem.Points = new PdfPoint[] { new PdfPoint(doubleOperands[1], doubleOperands[2]), new PdfPoint(doubleOperands[3], doubleOperands[4]) };
                this.pathItems.Add(pathItem);
            }
            else if (op == PdfContentStreamOperatorType.Rectangle)
            {
                PdfPathItem pathItem = new PdfPathItem(PdfPathItemType.Rectangle);
                // The rectangle is stored as two opposite corners rather than as origin and size.
                // For example, x 10, y 20, width 30 and height 40 give (10,20) and (40,60). A
                // negative width or height puts the second corner left of or below the first.
                pathItem.Points = new PdfPoint[] { new PdfPoint(doubleOperands[1], doubleOperands[2]), new PdfPoint(doubleOperands[1] + doubleOperands[3], doubleOperands[2] + doubleOperands[4]) };
                this.pathItems.Add(pathItem);
            }
            else if (op == PdfContentStreamOperatorType.CloseSubpath)
            {
                PdfPathItem pathItem = new PdfPathItem(PdfPathItemType.CloseSubpath);
                // h adds an item with no points assigned.
                this.pathItems.Add(pathItem);
            }

            #endregion

            #region [Graphics State (Path-Painting Operators)]

            else if (op == PdfContentStreamOperatorType.Stroke)
            {
                // Each painting operator turns the collected path into one visual object and then
                // starts a new path list.
                HandleStrokeOperator(graphicsState);
            }
            else if (op == PdfContentStreamOperatorType.CloseStroke)
            {
                // s, b and b* first close the current subpath by appending the same item h would.
                // They then paint as S, B or B* do.
                PdfPathItem pathItem = new PdfPathItem(PdfPathItemType.CloseSubpath);
                this.pathItems.Add(pathItem);

                HandleStrokeOperator(graphicsState);
            }
            else if (op == PdfContentStreamOperatorType.FillNonZero || op == PdfContentStreamOperatorType.FillNonZero2 || op == PdfContentStreamOperatorType.FillOddEven)
            {
                // Both nonzero fill variants map to nonzero winding; in HandleFillOperator only f*
                // selects even-odd.
                HandleFillOperator(graphicsState, op);
            }
            else if (op == PdfContentStreamOperatorType.FillNonZeroStroke || op == PdfContentStreamOperatorType.FillEvenOddStroke)
            {
                HandleFillStrokeOperator(graphicsState, op);
            }
            else if (op == PdfContentStreamOperatorType.CloseFillNonZeroStroke || op == PdfContentStreamOperatorType.CloseFillEvenOddStroke)
            {
                PdfPathItem pathItem = new PdfPathItem(PdfPathItemType.CloseSubpath);
                this.pathItems.Add(pathItem);

                HandleFillStrokeOperator(graphicsState, op);
            }
            else if (op == PdfContentStreamOperatorType.EndPath)
            {
                // n either records an unpainted path or, right after a clip, just discards the
                // path already used for clipping.
                HandleEndPathOperator(graphicsState);
            }
            else if (op == PdfContentStreamOperatorType.SetClipNonZero || op == PdfContentStreamOperatorType.SetClipEvenOdd)
            {
                // W and W* record a clipping path object but leave pathItems in place, so the n or
                // painting operator that follows still sees the same path.
                HandleSetClipOperator(graphicsState, op);
            }

            #endregion

            #region [Graphics State (XObject Operator)]

            else if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                // The operand is taken as a name and the XObject is resolved from the current
                // resources. A name that does not resolve produces nothing.
                PdfCosName xObjectName = objectOperands[0] as PdfCosName;
                PdfCosStream xObject = FindXObjectInResources(bitmapStreamy.ListPackage, xObjectName);

                if (xObject != null)
                {
                    // Only the /Image and /Form subtypes are handled; any other subtype, including
                    // a missing one, is skipped.
                    string subtype = xObject.SelectSolution("/Subtype", "");

                    if (subtype == "/Image")
                    {
                        // With CleanPlugin set, the pixel data is decoded. Otherwise an empty
                        // image carries only the metadata filled in below.
                        PdfVisualImage image = bitmapStreamy.CleanPlugin ? PdfImageDecoder.Decode(xObject, false, true, null) : new PdfVisualImage();
                        image.ImageID = xObjectName.Value;

                        // An image occupies the unit square in its own space, and the current CTM
                        // maps it onto the page. A CTM of [200 0 0 100 50 50] gives corners
                        // (50,50), (250,50), (250,150) and (50,150).
                        PdfPoint[] imageCorners = { new PdfPoint(0, 0), new PdfPoint(1, 0), new PdfPoint(1, 1), new PdfPoint(0, 1) };
                        graphicsState.CTM.TransformPoints(imageCorners);
                        image.ImageCorners = imageCorners;

                        image.Width = xObject.InsertDrive(PdfNames.Width, 0);
                        image.Height = xObject.InsertDrive(PdfNames.Height, 0);

                        // Resolution is pixels per 72 units of display size: 600 pixels over a
                        // display width of 144 gives 300. A zero display size leaves the
                        // resolution untouched instead of dividing by zero.
                        if (image.DisplayWidth != 0)
                        {
                            image.DpiX = image.Width * 72 / image.DisplayWidth;
                        }

                        if (image.DisplayHeight != 0)
                        {
                            image.DpiY = image.Height * 72 / image.DisplayHeight;
                        }

                        // Missing Width, Height or BitsPerComponent entries read as 0.
                        image.BitsPerComponent = xObject.InsertDrive(PdfNames.BitsPerComponent, 0);

                        if (xObject[PdfNames.ColorSpace] != null)
                        {
                            image.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(xObject[PdfNames.ColorSpace]);
                        }

                        // The image object takes a snapshot of the CTM and of the clip, alpha
                        // values and ExtGState name current at the Do operator.
                        PdfVisualObject visualObject = new PdfImageVisualObject(image);
                        visualObject.CTM = new PdfMatrix(graphicsState.CTM);
                        visualObject.GraphicsState = new PdfVisualObjectGraphicsState();
                        visualObject.GraphicsState.ClippingPath = graphicsState.ToggleSelection;
                        visualObject.GraphicsState.FillAlpha = graphicsState.FillAlpha;
                        visualObject.GraphicsState.StrokeAlpha = graphicsState.StrokeAlpha;
                        visualObject.GraphicsState.EditClient = graphicsState.AttachPciture;
                        // Do only appends to group; pathItems is not affected.
                        group.Add(visualObject);
                    }
                    else if (subtype == "/Form" && !this.activeForms.Exists(f => ReferenceEquals(f, xObject)))
                    {
                        // Reaching this point means the form is not already on the active stack. A
                        // form that draws itself, directly or through other forms, is skipped at
                        // the guard instead of recursing.
                        PdfCosArray matrix = xObject[PdfNames.Matrix] as PdfCosArray;

                        if (matrix != null)
                        {
                            // An optional form Matrix is combined into a new graphics state built
                            // from the current one. That state seeds the child parser and is also
                            // used below for the BBox corners and the wrapper's CTM.
                            PdfMatrix m = new PdfMatrix(matrix.ReplaceContext());
                            graphicsState = new PdfGraphicsState(graphicsState);
                            graphicsState.CTM.Multiply(m);
                        }

                        // The child parser shares activeForms, so the recursion check covers the
                        // whole chain of nested forms.
                        ViewToken parser = new ViewToken(graphicsState);
                        parser.activeForms = this.activeForms;

                        // While the form is parsed, its own dictionary becomes the resources
                        // source and its Parent key points at the enclosing resources. Both
                        // changes are undone after the parse.
                        xObject[PdfNames.Parent] = bitmapStreamy.ListPackage;
                        PdfCosDictionary prevResources = bitmapStreamy.ListPackage;
                        bitmapStreamy.ListPackage = xObject;

                        parser.Context = bitmapStreamy;
                        // Pushed just before parsing and popped in the finally block, so the stack
                        // stays balanced even if parsing throws.
                        this.activeForms.Add(xObject);

                        try
                        {
                            parser.ParseContent(xObject.DecodedStream, true, true);
                        }
                        finally
                        {
                            this.activeForms.RemoveAt(this.activeForms.Count - 1);
                        }

                        // The Parent link is removed and the enclosing resources are restored, so
                        // this parser's later lookups use the same resources as before the form.
                        xObject[PdfNames.Parent] = null;

                        bitmapStreamy.ListPackage = prevResources;

                        // With CleanStub set, the form's output is kept together as one form
                        // object. Otherwise its objects are appended to this parser's list as if
                        // they had been drawn here.
                        if (bitmapStreamy.CleanStub)
                        {
                            PdfPoint[] corners = null;

                            double minX = 0;
                            double minY = 0;
                            double maxX = 0;
                            double maxY = 0;

                            // Without a BBox the corners stay null and the width and height come
                            // out as 0.
                            PdfCosArray bbox = xObject[PdfNames.BBox] as PdfCosArray;

                            if (bbox != null)
                            {
                                double[] bounds = bbox.ReplaceContext();
                                // Min and max normalise the box so the order of its numbers does
                                // not matter. For example, [100 50 0 0] gives (0,0) to (100,50),
                                // width 100 and height 50, measured before the CTM is applied.
                                minX = Math.Min(bounds[0], bounds[2]);
                                minY = Math.Min(bounds[1], bounds[3]);
                                maxX = Math.Max(bounds[0], bounds[2]);
                                maxY = Math.Max(bounds[1], bounds[3]);

                                corners = new PdfPoint[4];
                                corners[0] = new PdfPoint(minX, minY);
                                corners[1] = new PdfPoint(maxX, minY);
                                corners[2] = new PdfPoint(maxX, maxY);
                                corners[3] = new PdfPoint(minX, maxY);

                                // Corners are transformed to page space with the CTM, which
                                // already includes the form Matrix.
                                graphicsState.CTM.TransformPoints(corners);
                            }

                            List<PdfVisualObject> formXObjectVisualObjects = new List<PdfVisualObject>();

                            // The child's objects are copied into a new list, so the wrapper does
                            // not hold the child parser's own list.
                            for (int i = 0; i < parser.ResolveGroup.Count; i++)
                            {
                                formXObjectVisualObjects.Add(parser.ResolveGroup[i]);
                            }

                            PdfFormXObjectVisualObject formXObject = new PdfFormXObjectVisualObject();
                            formXObject.FormXObjectID = xObjectName.Value;
                            formXObject.VisualObjects = new PdfVisualObjectCollection(formXObjectVisualObjects);
                            formXObject.CTM = new PdfMatrix(graphicsState.CTM);
                            formXObject.GraphicsState = new PdfVisualObjectGraphicsState();
                            formXObject.GraphicsState.FillAlpha = graphicsState.FillAlpha;
                            formXObject.GraphicsState.StrokeAlpha = graphicsState.StrokeAlpha;
                            formXObject.GraphicsState.ClippingPath = graphicsState.ToggleSelection;
                            formXObject.GraphicsState.EditClient = graphicsState.AttachPciture;
                            formXObject.FormXObjectCorners = corners;
                            formXObject.Width = maxX - minX;
                            formXObject.Height = maxY - minY;

                            // A Group dictionary on the form is converted into the wrapper's
                            // TransparencyGroup; without one, that property keeps its default.
                            PdfCosDictionary transparencyGroup = xObject[PdfNames.Group] as PdfCosDictionary;

                            if (transparencyGroup != null)
                            {
                                formXObject.TransparencyGroup = PdfGroupXObject.Create(transparencyGroup);
                            }

                            this.group.Add(formXObject);
                        }
                        else
                        {
                            // Flattened case: the child's objects follow whatever this parser had
                            // already collected, which preserves paint order.
                            for (int i = 0; i < parser.ResolveGroup.Count; i++)
                            {
                                this.group.Add(parser.ResolveGroup[i]);
                            }
                        }
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                PdfCosDictionary inlineImageDictionary = timerMap.ProcessControl(this.workBuffer, 0, 0);

                PdfVisualImage image = new PdfVisualImage();
                // Inline images have no resource name, so ImageID is null, which tells them apart
                // from image XObjects.
                image.ImageID = null;

                PdfPoint[] imageCorners = { new PdfPoint(0, 0), new PdfPoint(1, 0), new PdfPoint(1, 1), new PdfPoint(0, 1) };
                graphicsState.CTM.TransformPoints(imageCorners);
                image.ImageCorners = imageCorners;

                // Inline image dictionaries may use the abbreviated keys /W and /H. The full key
                // is tried first and the short one only when the full key gives 0.
                image.Width = inlineImageDictionary.InsertDrive("/Width", 0);

                if (image.Width == 0)
                {
                    image.Width = inlineImageDictionary.InsertDrive("/W", 0);
                }

                image.Height = inlineImageDictionary.InsertDrive("/Height", 0);

                if (image.Height == 0)
                {
                    image.Height = inlineImageDictionary.InsertDrive("/H", 0);
                }

                // Same 72-based resolution rule as for image XObjects, skipped when the display
                // size is zero.
                if (image.DisplayWidth != 0)
                {
                    image.DpiX = image.Width * 72 / image.DisplayWidth;
                }

                if (image.DisplayHeight != 0)
                {
                    image.DpiY = image.Height * 72 / image.DisplayHeight;
                }

                // Stream data, color space and bit depth come from HandleInlineImage, given the
                // current resources and the CleanPlugin flag. When it returns null, the image
                // keeps only its size and corners.
                PdfVisualImage inlineImage = HandleInlineImage(new PdfContentStreamContainer(bitmapStreamy.ListPackage as PdfCosDictionaryContainer), inlineImageDictionary, bitmapStreamy.CleanPlugin);

                if (inlineImage != null)
                {
                    image.ImageStream = inlineImage.ImageStream;
                    image.ColorSpace = inlineImage.ColorSpace;
                    image.BitsPerComponent = inlineImage.BitsPerComponent;
                }

                PdfVisualObject visualObject = new PdfImageVisualObject(image);
                visualObject.CTM = new PdfMatrix(graphicsState.CTM);
                visualObject.GraphicsState = new PdfVisualObjectGraphicsState();
                visualObject.GraphicsState.ClippingPath = graphicsState.ToggleSelection;
                visualObject.GraphicsState.FillAlpha = graphicsState.FillAlpha;
                visualObject.GraphicsState.StrokeAlpha = graphicsState.StrokeAlpha;
                visualObject.GraphicsState.EditClient = graphicsState.AttachPciture;
                // Like image XObjects, inline images are added to group without touching
                // pathItems.
                group.Add(visualObject);
            }

            #endregion

            #region [Graphics State (Color Operators)]

            else if (op == PdfContentStreamOperatorType.SetStrokeColorSpace)
            {
                // Color space names are resolved against the current resources, which inside a
                // nested form are the form's own dictionary.
                HandleSetStrokeColorSpace(graphicsState, bitmapStreamy.ListPackage, objectOperands[0] as PdfCosName);
            }
            else if (op == PdfContentStreamOperatorType.SetFillColorSpace)
            {
                HandleSetFillColorSpace(graphicsState, bitmapStreamy.ListPackage, objectOperands[0] as PdfCosName);
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColor)
            {
                HandleSetStrokeColor(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColorN)
            {
                // scn sets any numeric components first. A trailing name operand then matters only
                // when the stroke space is already Pattern.
                HandleSetStrokeColor(graphicsState, doubleOperands);

                if (objectOperands.Count > 0)
                {
                    if (graphicsState.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)
                    {
                        PdfCosName patternColorName = objectOperands[0] as PdfCosName;
                        graphicsState.StrokePatternColorID = patternColorName.Value;
                        // In the pattern case the stroke space is replaced by a new pattern color
                        // space carrying the name in ToggleDatabase. The name is also kept in
                        // StrokePatternColorID.
                        graphicsState.StrokeColorSpace = new PdfPatternColorSpace(null);
                        graphicsState.StrokeColorSpace.ToggleDatabase = patternColorName.Value;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.SetFillColor)
            {
                HandleSetFillColor(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetFillColorN)
            {
                // Fill counterpart of the stroke scn handling above, using the fill color space
                // and FillPatternColorID.
                HandleSetFillColor(graphicsState, doubleOperands);

                if (objectOperands.Count > 0)
                {
                    if (graphicsState.FillColorSpace.Type == PdfColorSpaceType.Pattern)
                    {
                        PdfCosName patternColorName = objectOperands[0] as PdfCosName;
                        graphicsState.FillPatternColorID = patternColorName.Value;
                        graphicsState.FillColorSpace = new PdfPatternColorSpace(null);
                        graphicsState.FillColorSpace.ToggleDatabase = patternColorName.Value;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.SetRgbStroke)
            {
                HandleSetRgbStroke(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetRgbFill)
            {
                HandleSetRgbFill(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetCmykStroke)
            {
                HandleSetCmykStroke(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetCmykFill)
            {
                HandleSetCmykFill(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetGrayStroke)
            {
                HandleSetGrayStroke(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetGrayFill)
            {
                HandleSetGrayFill(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetShading)
            {
                // sh without a name operand, or with a name not found in the resources, adds
                // nothing.
                if (objectOperands.Count > 0)
                {
                    PdfCosName shadingName = objectOperands[0] as PdfCosName;
                    PdfCosDictionaryContainer shadingObject = FindShadingInResources(bitmapStreamy.ListPackage, shadingName) as PdfCosDictionaryContainer;

                    if (shadingObject != null)
                    {
                        // The shading is recorded as an object of its own with the current CTM and
                        // state; pathItems is left untouched.
                        PdfShading shading = PdfShading.CopyAction(shadingObject);

                        PdfShadingVisualObject shadingVisualObject = new PdfShadingVisualObject();
                        shadingVisualObject.Shading = shading;
                        shadingVisualObject.ShadingID = shadingName.Value;
                        shadingVisualObject.CTM = new PdfMatrix(graphicsState.CTM);
                        shadingVisualObject.GraphicsState = new PdfVisualObjectGraphicsState();
                        shadingVisualObject.GraphicsState.ClippingPath = graphicsState.ToggleSelection;
                        shadingVisualObject.GraphicsState.FillAlpha = graphicsState.FillAlpha;
                        shadingVisualObject.GraphicsState.StrokeAlpha = graphicsState.StrokeAlpha;
                        shadingVisualObject.GraphicsState.EditClient = graphicsState.AttachPciture;
                        group.Add(shadingVisualObject);
                    }
                }
            }

            #endregion

            #region [Graphics State (Text Operators)]

            else if (op == PdfContentStreamOperatorType.BeginText)
            {
                // Text positioning and text parameter operators update the top state through base
                // handlers. Those values are read back when text objects are created below.
                HandleBeginText(graphicsState);
            }
            else if (op == PdfContentStreamOperatorType.SetTextMatrix)
            {
                HandleSetTextMatrix(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveTextPosition)
            {
                HandleMoveTextPosition(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveTextPositionSetLeading)
            {
                HandleMoveTextPositionSetLeading(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveStartNextTextLine)
            {
                HandleMoveStartNextTextLine(graphicsState);
            }
            else if (op == PdfContentStreamOperatorType.SetCharacterSpacing)
            {
                HandleSetCharacterSpacing(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetWordSpacing)
            {
                HandleSetWordSpacing(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextHorizontalScaling)
            {
                HandleSetTextHorizontalScaling(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextLeading)
            {
                HandleSetTextLeading(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextRendering)
            {
                HandleSetTextRendering(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextRise)
            {
                HandleSetTextRise(graphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextFontAndSize)
            {
                // The current top state is passed to the helper through DisableOutline before each
                // delegated operator.
                this.textParser.DisableOutline(graphicsState);
                this.textParser.HandleOperator(op, doubleOperands, objectOperands);
            }
            else if (op == PdfContentStreamOperatorType.ShowText || op == PdfContentStreamOperatorType.ShowText2 || op == PdfContentStreamOperatorType.ShowText3 || op == PdfContentStreamOperatorType.ShowText4)
            {
                this.textParser.DisableOutline(graphicsState);
                this.textParser.HandleOperator(op, doubleOperands, objectOperands);

                // Every item the helper produced for this show operator becomes one text object.
                // Each carries the CTM, text matrix, text state values and font as they are at
                // this moment.
                for (int i = 0; i < this.textParser.DeleteNetwork.Count; i++)
                {
                    PdfTextVisualObject visualObject = new PdfTextVisualObject(this.textParser.DeleteNetwork[i]);
                    visualObject.RenderingMode = graphicsState.TextRenderingMode;
                    visualObject.CTM = new PdfMatrix(graphicsState.CTM);
                    visualObject.TextMatrix = new PdfMatrix(graphicsState.Tm);
                    visualObject.GraphicsState = new PdfVisualObjectGraphicsState();
                    visualObject.GraphicsState.ClippingPath = graphicsState.ToggleSelection;
                    visualObject.GraphicsState.FillAlpha = graphicsState.FillAlpha;
                    visualObject.GraphicsState.StrokeAlpha = graphicsState.StrokeAlpha;
                    visualObject.GraphicsState.EditClient = graphicsState.AttachPciture;
                    visualObject.CharacterSpacing = graphicsState.CharacterSpacing;
                    visualObject.WordSpacing = graphicsState.WordSpacing;
                    visualObject.HorizontalScaling = graphicsState.HorizontalScaling;
                    visualObject.TextLeading = graphicsState.TextLeading;
                    visualObject.TextRise = graphicsState.TextRise;
                    visualObject.PrintLine = graphicsState.FontDictionary;
                    visualObject.AddBookmark = graphicsState.FontDictionaryID;
                    group.Add(visualObject);
                }

                // Clearing the helper's list keeps the next show operator from emitting the same
                // items again.
                this.textParser.DeleteNetwork.Clear();
            }

            #endregion
        }

        /// <summary>
        /// Builds the stroke pen from the state. A pattern stroke space yields a PdfPatternPen with
        /// the color converted through DisconnectServer and cast to PdfPatternColor; any other
        /// space yields a plain PdfPen. Both take LineWidth, and cap, join, dash array and dash
        /// phase are copied onto the pen afterwards.
        /// </summary>
        private void InitializePen(PdfGraphicsState lastNames, PdfPathVisualObject childUrl)
        {
            if (lastNames.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)
            {
                childUrl.Pen = new PdfPatternPen(lastNames.StrokeColorSpace.DisconnectServer(lastNames.StrokeColor) as PdfPatternColor, lastNames.LineWidth);
            }
            else
            {
                childUrl.Pen = new PdfPen(lastNames.StrokeColorSpace.DisconnectServer(lastNames.StrokeColor), lastNames.LineWidth);
            }

            childUrl.Pen.LineCap = lastNames.LineCap;
            childUrl.Pen.LineJoin = lastNames.LineJoin;
            childUrl.Pen.DashPattern = lastNames.DashPattern;
            childUrl.Pen.DashOffset = lastNames.DashPhase;
        }

        /// <summary>
        /// Produces the page-space version of the current path. Each item is copied with the
        /// PdfPathItem copy constructor and each of its points is replaced by CTM.TransformPoint;
        /// items whose Points are null are added unchanged. With a CTM that scales by 2 and moves
        /// 10 in x, (5,5) becomes (20,10).
        /// </summary>
        private List<PdfPathItem> CreatePathItemsCollectionCopy(PdfGraphicsState lastNames)
        {
            List<PdfPathItem> pathItemsCopy = new List<PdfPathItem>();

            for (int i = 0; i < pathItems.Count; i++)
            {
                PdfPathItem pathItem = new PdfPathItem(pathItems[i]);

                if (pathItem.Points != null)
                {
                    for (int j = 0; j < pathItem.Points.Length; j++)
                    {
                        pathItem.Points[j] = lastNames.CTM.TransformPoint(pathItem.Points[j]);
                    }                
                }
                
                pathItemsCopy.Add(pathItem);
            }

            return pathItemsCopy;
        }

        /// <summary>
        /// S produces a path object with a pen and no brush. The path is emitted in page space
        /// while the CTM is also stored on the object. A new empty path list then starts, so later
        /// painting never repeats these items.
        /// </summary>
        private void HandleStrokeOperator(PdfGraphicsState childUrl)
        {
            List<PdfPathItem> pathItemsCopy = this.CreatePathItemsCollectionCopy(childUrl);

            PdfPathVisualObject visualObject = new PdfPathVisualObject();
            visualObject.PathItems = new PdfPathItemCollection(pathItemsCopy);
            InitializePen(childUrl, visualObject);
            visualObject.CTM = new PdfMatrix(childUrl.CTM);
            visualObject.GraphicsState = new PdfVisualObjectGraphicsState();
            visualObject.GraphicsState.ClippingPath = childUrl.ToggleSelection;
            visualObject.GraphicsState.FillAlpha = childUrl.FillAlpha;
            visualObject.GraphicsState.StrokeAlpha = childUrl.StrokeAlpha;
            visualObject.GraphicsState.EditClient = childUrl.AttachPciture;
            this.group.Add(visualObject);

            this.pathItems = new List<PdfPathItem>();
        }

        /// <summary>
        /// f, F and f* produce a path object with a brush and no pen. FillOddEven picks even-odd
        /// and everything else nonzero. A pattern fill space gives a PdfPatternBrush and any other
        /// space a PdfBrush.
        /// </summary>
        private void HandleFillOperator(PdfGraphicsState childUrl, PdfContentStreamOperatorType op)
        {
            List<PdfPathItem> pathItemsCopy = this.CreatePathItemsCollectionCopy(childUrl);

            PdfPathVisualObject visualObject = new PdfPathVisualObject();
            visualObject.PathItems = new PdfPathItemCollection(pathItemsCopy);
            visualObject.FillMode = op == PdfContentStreamOperatorType.FillOddEven ? PdfFillMode.EvenOdd : PdfFillMode.NonZero;

            if (childUrl.FillColorSpace.Type == PdfColorSpaceType.Pattern)
            {
                visualObject.Brush = new PdfPatternBrush(childUrl.FillColorSpace.DisconnectServer(childUrl.FillColor)  as PdfPatternColor);
            }
            else
            {
                visualObject.Brush = new PdfBrush(childUrl.FillColorSpace.DisconnectServer(childUrl.FillColor));
            }

            visualObject.CTM = new PdfMatrix(childUrl.CTM);
            visualObject.GraphicsState = new PdfVisualObjectGraphicsState();
            visualObject.GraphicsState.ClippingPath = childUrl.ToggleSelection;
            visualObject.GraphicsState.FillAlpha = childUrl.FillAlpha;
            visualObject.GraphicsState.StrokeAlpha = childUrl.StrokeAlpha;
            visualObject.GraphicsState.EditClient = childUrl.AttachPciture;
            this.group.Add(visualObject);

            this.pathItems = new List<PdfPathItem>();
        }

        /// <summary>
        /// B, B*, b and b* produce a single object carrying both pen and brush. Even-odd applies to
        /// both even-odd operators, plain and closing. The closing variants have already appended
        /// the close item in HandleOperator.
        /// </summary>
        private void HandleFillStrokeOperator(PdfGraphicsState childUrl, PdfContentStreamOperatorType op)
        {
            List<PdfPathItem> pathItemsCopy = this.CreatePathItemsCollectionCopy(childUrl);

            PdfPathVisualObject visualObject = new PdfPathVisualObject();
            visualObject.PathItems = new PdfPathItemCollection(pathItemsCopy);
            visualObject.FillMode = (op == PdfContentStreamOperatorType.FillEvenOddStroke || op == PdfContentStreamOperatorType.CloseFillEvenOddStroke) ? PdfFillMode.EvenOdd : PdfFillMode.NonZero;
            InitializePen(childUrl, visualObject);

            if (childUrl.FillColorSpace.Type == PdfColorSpaceType.Pattern)
            {
                visualObject.Brush = new PdfPatternBrush(childUrl.FillColorSpace.DisconnectServer(childUrl.FillColor)  as PdfPatternColor);
            }
            else
            {
                visualObject.Brush = new PdfBrush(childUrl.FillColorSpace.DisconnectServer(childUrl.FillColor));
            }

            visualObject.CTM = new PdfMatrix(childUrl.CTM);
            visualObject.GraphicsState = new PdfVisualObjectGraphicsState();
            visualObject.GraphicsState.ClippingPath = childUrl.ToggleSelection;
            visualObject.GraphicsState.FillAlpha = childUrl.FillAlpha;
            visualObject.GraphicsState.StrokeAlpha = childUrl.StrokeAlpha;
            visualObject.GraphicsState.EditClient = childUrl.AttachPciture;
            this.group.Add(visualObject);

            this.pathItems = new List<PdfPathItem>();
        }

        /// <summary>
        /// Records the current path as a clipping object in group and makes it the clip of the
        /// state passed in, so objects created later under that state carry it in ClippingPath.
        /// pathItems is not reset here.
        /// </summary>
        private void HandleSetClipOperator(PdfGraphicsState childUrl, PdfContentStreamOperatorType op)
        {
            List<PdfPathItem> pathItemsCopy = this.CreatePathItemsCollectionCopy(childUrl);

            PdfPathVisualObject visualObject = new PdfPathVisualObject();
            visualObject.PathItems = new PdfPathItemCollection(pathItemsCopy);
            visualObject.FillMode = op == PdfContentStreamOperatorType.SetClipEvenOdd ? PdfFillMode.EvenOdd : PdfFillMode.NonZero;
            visualObject.IsClippingPath = true;
            visualObject.CTM = new PdfMatrix(childUrl.CTM);
            visualObject.GraphicsState = new PdfVisualObjectGraphicsState();
            visualObject.GraphicsState.ClippingPath = childUrl.ToggleSelection;
            visualObject.GraphicsState.FillAlpha = childUrl.FillAlpha;
            visualObject.GraphicsState.StrokeAlpha = childUrl.StrokeAlpha;
            visualObject.GraphicsState.EditClient = childUrl.AttachPciture;
            group.Add(visualObject);

            // Assigned after the clip object has copied the previous clip, so the new clip object
            // records the clip that was active before it rather than itself.
            childUrl.ToggleSelection = visualObject;
        }

        /// <summary>
        /// End-path without painting. An empty path adds nothing. If the newest object in group is
        /// a clipping path, the current path is discarded, which covers the W n sequence where the
        /// path was already recorded as the clip. Otherwise the path is recorded with neither pen
        /// nor brush.
        /// </summary>
        private void HandleEndPathOperator(PdfGraphicsState lastNames)
        {
            if (this.pathItems.Count == 0)
            {
                return;
            }

            PdfPathVisualObject visualObject = null;

            if (group.Count > 0)
            {
                visualObject = group[group.Count - 1] as PdfPathVisualObject;

                if (visualObject != null)
                {
                    if (visualObject.IsClippingPath)
                    {
                        this.pathItems = new List<PdfPathItem>();
                        return;
                    }
                }
            }

            List<PdfPathItem> pathItemsCopy = this.CreatePathItemsCollectionCopy(lastNames);

            visualObject = new PdfPathVisualObject();
            visualObject.PathItems = new PdfPathItemCollection(pathItemsCopy);
            visualObject.CTM = new PdfMatrix(lastNames.CTM);
            visualObject.GraphicsState = new PdfVisualObjectGraphicsState();
            visualObject.GraphicsState.ClippingPath = lastNames.ToggleSelection;
            visualObject.GraphicsState.FillAlpha = lastNames.FillAlpha;
            visualObject.GraphicsState.StrokeAlpha = lastNames.StrokeAlpha;
            visualObject.GraphicsState.EditClient = lastNames.AttachPciture;
            group.Add(visualObject);

            this.pathItems = new List<PdfPathItem>();
        }
    }


    #endregion
}
