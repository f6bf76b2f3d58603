/*
 * Walks a page or form content stream and collects the images it paints as PdfVisualImage entries
 * in the list exposed by ChangeFile. HandleOperator keeps a stack of graphics states for q, Q and
 * cm. When Do names an image XObject, or an inline BI image is met, the unit square of image space
 * is mapped through the current CTM to page corners. A Do naming a form XObject runs a child
 * AspectScope on the form's content, seeded with the current state, and appends the child's images
 * afterwards. The shared formStack lists the forms being parsed, so a form that draws itself,
 * directly or through other forms, is skipped rather than parsed again. ResolveToolbar must be set
 * before parsing to choose full decoding or metadata only.
 */
using System.Collections.Generic;

using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Imaging;

namespace Mivoza.Pdf.NetStandard
{
    // Custom content parser for extracting visual image. Supports extraction of embedded form images.
    internal class AspectScope : PdfContentParser
    {
        /// <summary>
        /// When true, image XObjects go through PdfImageDecoder; when false, only metadata and the
        /// raw stream are kept. The value is passed on to each nested form parser.
        /// </summary>
        private bool decodeImages;

        // Visual image collection.
        private List<PdfVisualImage> images;

        // Form XObjects whose content is currently being parsed (shared with nested form parsers).
        private List<PdfCosStream> formStack;

        /// <summary>
        /// Starts with an empty image list and form stack and leaves the initial graphics state to
        /// the base parser.
        /// </summary>
        internal AspectScope() : base()
        {
            this.images = new List<PdfVisualImage>();
            this.formStack = new List<PdfCosStream>();
        }

        /// <summary>
        /// Seeds the parser with a given graphics state, as done for form content; the form stack
        /// created here is replaced by the caller's shared list.
        /// </summary>
        internal AspectScope(PdfGraphicsState state) : base(state)
        {
            this.images = new List<PdfVisualImage>();
            this.formStack = new List<PdfCosStream>();
        }

        /// <summary>
        /// Compares by reference, so only the very same stream object counts as in progress; two
        /// separate streams with equal content are both parsed.
        /// </summary>
        private bool IsFormInProgress(PdfCosStream form)
        {
            for (int i = 0; i < this.formStack.Count; i++)
            {
                if (object.ReferenceEquals(this.formStack[i], form))
                {
                    return true;
                }
            }

            return false;
        }

        // Gets or sets value indicating if image should be decoded.
        internal bool ResolveToolbar
        {
            get
            {
                return this.decodeImages;
            }
            set
            {
                this.decodeImages = value;
            }
        }

        // Gets extracted visual images.
        internal List<PdfVisualImage> ChangeFile
        {
            get
            {
                return this.images;
            }
        }

        /// <summary>
        /// Acts only on q, Q, cm, Do and BI; every other operator is ignored, so colors, text and
        /// paths have no effect on the result.
        /// </summary>
        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // Save graphics state operation.
            if (op == PdfContentStreamOperatorType.SaveGraphicsState)
            {
                PdfGraphicsState currentState = graphicsState.Peek();
                // Pushes a copy rather than the same object, so a later cm changes only the new
                // top and Q brings back the old CTM unchanged.
                this.graphicsState.Push(new PdfGraphicsState(currentState));
            }
            // Restore graphics state operation.
            else if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
            {
                // The popped state is discarded; a Q with nothing pushed leaves the base state
                // in place so later operators can still Peek.
                if (graphicsState.Count > 1)
                {
                    PdfGraphicsState restoredState = graphicsState.Pop();
                }
            }
            // Concatenate matrix to current transformation matrix.
            else if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
            {
                // The six matrix values are read from operand indexes 1 through 6.
                PdfMatrix matrix = new PdfMatrix(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);
                // Multiplies into the top state's CTM in place, so the change lasts until the
                // matching Q pops that state.
                this.graphicsState.Peek().CTM.Multiply(matrix);
            }
            // Paint XObject.
            else if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                PdfCosName xObjectName = objectOperands[0] as PdfCosName;

                // Search in current dictionary for stream with current identifier.
                PdfCosStream xObject = this.FindXObjectInResources(this.context as PdfCosDictionary, xObjectName);

                if (xObject != null)
                {
                    // Captured before the subtype test; the form branch may replace it with a copy
                    // that carries the form matrix.
                    PdfGraphicsState state = this.graphicsState.Peek();

                    string subtype = xObject.AttachPciture("/Subtype");

                    // Image XObject.
                    if (subtype == "/Image")
                    {
                        // Decpde image.
                        PdfVisualImage image = null;

                        if (this.decodeImages)
                        {
                            image = PdfImageDecoder.Decode(xObject);
                        }
                        // Don't decode image.
                        else
                        {
                            // Without decoding, only bits per component, color space, mask flag
                            // and the stream itself are filled in; keeping CosStream lets a caller
                            // decode later.
                            image = new PdfVisualImage();
                            image.BitsPerComponent = xObject.Allocate(PdfNames.BitsPerComponent);

                            PdfCosObject colorSpace = xObject[PdfNames.ColorSpace];
                            if (colorSpace != null)
                            {
                                image.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpace);
                            }

                            image.IsImageMask = xObject.GetKeyValueAsBool(PdfNames.ImageMask);
                            image.CosStream = xObject;
                        }

                        // The resource name becomes the ID, so an XObject painted twice yields two
                        // entries with the same ID.
                        image.ImageID = xObjectName.Value;

                        // Store image corners with application of current CTM.
                        PdfPoint[] imageCorners = new PdfPoint[] { new PdfPoint(0.0, 0.0), new PdfPoint(1.0, 0.0), new PdfPoint(1.0, 1.0), new PdfPoint(0.0, 1.0) };
                        // Image space is the unit square, so mapping its four corners through the
                        // CTM gives where the image lands; for CTM [200 0 0 100 50 50], corner
                        // (1,1) becomes (250,150).
                        state.CTM.TransformPoints(imageCorners);
                        image.ImageCorners = imageCorners;

                        // Store image dimension.
                        image.Width = xObject.Allocate("/Width");
                        image.Height = xObject.Allocate("/Height");
                        // The formula treats display size as points, 72 to the inch: 300 pixels
                        // shown 150 points wide gives 300*72/150 = 144. A zero display size leaves
                        // DPI unset instead of dividing by zero.
                        if (image.DisplayWidth != 0)
                        {
                            image.DpiX = (image.Width * 72) / image.DisplayWidth;
                        }
                        if (image.DisplayHeight != 0)
                        {
                            image.DpiY = (image.Height * 72) / image.DisplayHeight;
                        }

                        images.Add(image);
                    }
                    // Form XObject.
                    else if (subtype == "/Form" && !this.IsFormInProgress(xObject))
                    {
                        // The optional /Matrix maps form space into user space; without it the
                        // form is parsed with the caller's state as is.
                        PdfCosArray matrixArray = xObject[PdfNames.Matrix] as PdfCosArray;
                        if (matrixArray != null)
                        {
                            PdfMatrix formMatrix = new PdfMatrix(matrixArray.EditNode());
                            // Start new graphics state with transform.
                            state = new PdfGraphicsState(state);
                            state.CTM.Multiply(formMatrix);
                        }

                        // Handle content of the form.
                        AspectScope formParser = new AspectScope(state);
                        // Sharing one list lets every nested level see the whole chain of forms
                        // being parsed, which is what lets IsFormInProgress stop self-referencing
                        // forms.
                        formParser.formStack = this.formStack;

                        // The /Parent entry exists only for the duration of the parse and is
                        // cleared again after it.
                        xObject[PdfNames.Parent] = (this.context as PdfCosDictionary); // Set parent resources.
                        formParser.Context = xObject; // Set current resources.
                        formParser.ResolveToolbar = this.decodeImages;
                        // Pushed just before parsing and popped in finally, so an exception inside
                        // the form still leaves the stack matching the nesting.
                        this.formStack.Add(xObject);
                        try
                        {
                            formParser.ParseContent(xObject.DecodedStream);
                        }
                        finally
                        {
                            this.formStack.RemoveAt(this.formStack.Count - 1);
                        }
                        xObject[PdfNames.Parent] = null; // Remove parent resources.

                        // Store images from embedded form.
                        for (int i = 0; i < formParser.ChangeFile.Count; i++)
                        {
                            // Form images are appended only after the form is fully parsed, in the
                            // order the child found them.
                            images.Add(formParser.ChangeFile[i]);
                        }
                    }
                }
            }
            // Extract inline images.
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                // Image dictionary.
                PdfCosDictionary imageDictionary = this.propStoreEnabled.QuoteActivity(this.workBuffer, 0, 0);

                // Visual image.
                PdfVisualImage visualImage = new PdfVisualImage();
                // Inline images have no resource name, so ImageID is null and cannot tell two
                // inline images apart.
                visualImage.ImageID = null;

                // Store image corners with application of current CTM.
                PdfPoint[] imageCorners = new PdfPoint[] { new PdfPoint(0.0, 0.0), new PdfPoint(1.0, 0.0), new PdfPoint(1.0, 1.0), new PdfPoint(0.0, 1.0) };
                this.graphicsState.Peek().CTM.TransformPoints(imageCorners);
                visualImage.ImageCorners = imageCorners;

                // Store image dimension.
                visualImage.Width = imageDictionary.Allocate("/Width");
                if (visualImage.Width == 0) // Check shortened key W
                {
                    visualImage.Width = imageDictionary.Allocate("/W");
                }
                visualImage.Height = imageDictionary.Allocate("/Height");
                if (visualImage.Height == 0) // Check shortened key H
                {
                    visualImage.Height = imageDictionary.Allocate("/H");
                }
                // Same DPI rule as for image XObjects; a zero display size skips the division.
                if (visualImage.DisplayWidth != 0)
                {
                    visualImage.DpiX = (visualImage.Width * 72) / visualImage.DisplayWidth;
                }
                if (visualImage.DisplayHeight != 0)
                {
                    visualImage.DpiY = (visualImage.Height * 72) / visualImage.DisplayHeight;
                }

                // Skip and stop at 'ID' token.              
                if (propStoreEnabled.UnregisterStream.ReadByte() == 13 && propStoreEnabled.UnregisterStream.Peek() == 10)
                {
                    // When the byte after ID is CR and the next is LF, the LF is consumed too, so
                    // CRLF counts as one separator; any other single byte is taken as the
                    // separator alone.
                    int br = propStoreEnabled.UnregisterStream.ReadByte();
                }

                // Handle inline image.
                PdfVisualImage inlineImage = this.HandleInlineImage(new PdfContentStreamContainer(this.context as PdfCosDictionaryContainer), imageDictionary, this.decodeImages);
                if (inlineImage != null)
                {
                    visualImage.ImageStream = inlineImage.ImageStream;
                    visualImage.ColorSpace = inlineImage.ColorSpace;
                    visualImage.BitsPerComponent = inlineImage.BitsPerComponent;
                }
                else
                {
                    // Store color space.
                    PdfCosObject colorSpace = imageDictionary[PdfNames.ColorSpace];
                    // Inline images may use abbreviated keys, so /CS is tried when /ColorSpace is
                    // absent.
                    if (colorSpace == null)
                    {
                        colorSpace = imageDictionary["/CS"];
                    }

                    if (colorSpace != null)
                    {
                        visualImage.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpace);
                    }
                    
                    // Store bits per component.
                    visualImage.BitsPerComponent = imageDictionary.Allocate(PdfNames.BitsPerComponent);
                    // A zero from /BitsPerComponent is treated as missing, and /BPC is read
                    // instead.
                    if (visualImage.BitsPerComponent == 0)
                    {
                        visualImage.BitsPerComponent = imageDictionary.Allocate("/BPC");
                    }
                }

                // Add image.
                images.Add(visualImage);
            }
        }
    }
}
