/*
 * Collects every image drawn by a content stream together with the corners where it is placed.
 * HandleOperator tracks a stack of graphics states through q, Q and cm so the current
 * transformation matrix is known, maps the unit square through it for each image XObject and
 * inline image, and derives DPI from pixel size and displayed size. Form XObjects are parsed by
 * child parsers that start from the current state combined with the form's Matrix and share the
 * list of open forms; their images are appended here. All other operators are ignored and never
 * passed to the base class.
 */
namespace Mivoza.Pdf.NetStandard
{
    using System.Collections.Generic;
    using Mivoza.Pdf.Content;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Graphics;
    using Mivoza.Pdf.Graphics.Operators;
    using Mivoza.Pdf.Imaging;

    /// <summary>
    ///     Used for page visual images path calculation.
    /// </summary>
    internal class PathStream : PdfContentParser
    {
        /// <summary>
        /// When true, image XObjects are decoded by PdfImageDecoder; the flag is also passed to
        /// HandleInlineImage and to child parsers.
        /// </summary>
        private bool useImageDecoder;
        private List<PdfVisualImage> images;
        /// <summary>
        /// Forms on the current nesting chain, compared by reference and shared with child parsers
        /// so that a form is never entered while it is already open.
        /// </summary>
        private List<object> openForms;

        /// <summary>
        ///     Creates new instance of the class.
        /// </summary>
        internal PathStream()
        {
            this.images = new List<PdfVisualImage>();
            this.openForms = new List<object>();
        }

        /// <summary>
        ///     Creates new instance of the class.
        /// </summary>
        /// <param name="gs">The graphics state to supply initially.</param>
        internal PathStream(PdfGraphicsState gs)
            : base(gs)
        {
            // The state goes to the base constructor; form handling uses this constructor so a
            // child parser starts from its caller's transformation.
            this.images = new List<PdfVisualImage>();
            this.openForms = new List<object>();
        }

        private bool IsFormOpen(object form)
        {
            foreach (var open in this.openForms)
            {
                if (object.ReferenceEquals(open, form))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Gets or sets the value indicating whether image XObjects are read through the image decoder.
        /// </summary>
        internal bool IncreaseBookmark
        {
            get { return this.useImageDecoder; }
            set { this.useImageDecoder = value; }
        }

        /// <summary>
        ///     Gets the found images.
        /// </summary>
        internal List<PdfVisualImage> PrintForm
        {
            get
            {
                return this.images;
            }
        }

        /// <summary>
        ///     Handles operator.
        /// </summary>
        /// <param name="op">Operator.</param>
        /// <param name="doubleOperands">Operators double operands.</param>
        /// <param name="objectOperands">Operators object operands.</param>
        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            if (op == PdfContentStreamOperatorType.SaveGraphicsState)
            {
                // q pushes a copy of the top state, so changes made before the matching Q touch
                // only the copy.
                var state = this.graphicsState.Peek();
                this.graphicsState.Push(new PdfGraphicsState(state));
                return;
            }
            else if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
            {
                // Q discards the top state, returning to the one saved by the matching q.
                var state = this.graphicsState.Pop();
                return;
            }
            else if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
            {
                // The matrix from operands 1 through 6 is multiplied into the top state's CTM in
                // place.
                var matrix = new PdfMatrix(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);
                this.graphicsState.Peek().CTM.Multiply(matrix);
                return;
            }
            else if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                var name = objectOperands[0] as PdfCosName;
                var xobj = this.FindXObjectInResources(this.context as PdfCosDictionary, name);
                if (xobj != null)
                {
                    var state = this.graphicsState.Peek();
                    string xobjSubtype = xobj.DisableToolbar("/Subtype", string.Empty);
                    if (xobjSubtype == "/Image")
                    {
                        PdfVisualImage image = null;
                        // With the decoder the whole image is decoded; without it only
                        // BitsPerComponent, ColorSpace and ImageMask are read and the XObject
                        // itself is kept on NavigateAspect.
                        if (this.useImageDecoder)
                        {
                            image = PdfImageDecoder.Decode(xobj, false, true, null);
                        }
                        else
                        {
                            image = new PdfVisualImage();
                            image.BitsPerComponent = xobj.ClearPlugin(PdfNames.BitsPerComponent, 0);
                            PdfCosObject cs = xobj[PdfNames.ColorSpace];
                            if (cs != null)
                            {
                                image.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(cs);
                            }

                            image.IsImageMask = xobj.GetKeyValueAsBool(PdfNames.ImageMask, false);
                            image.NavigateAspect = xobj;
                        }

                        image.ImageID = name.Value;
                        // The corners of the unit square, mapped through the CTM, give the placed
                        // corners of the image in the order (0,0), (1,0), (1,1), (0,1) of image
                        // space.
                        var corners = new[] { new PdfPoint(0, 0), new PdfPoint(1, 0), new PdfPoint(1, 1), new PdfPoint(0, 1) };
                        state.CTM.TransformPoints(corners);
                        image.ImageCorners = corners;
                        image.Width = xobj.ClearPlugin("/Width", 0);
                        image.Height = xobj.ClearPlugin("/Height", 0);
                        // DPI is pixels per displayed inch at 72 units per inch: 600 pixels shown
                        // over 300 units gives 600 * 72 / 300 = 144, and a zero display size
                        // leaves DPI as it was instead of dividing by zero.
                        if (image.DisplayWidth != 0)
                        {
                            image.DpiX = image.Width * 72 / image.DisplayWidth;
                        }

                        if (image.DisplayHeight != 0)
                        {
                            image.DpiY = image.Height * 72 / image.DisplayHeight;
                        }

                        this.images.Add(image);
                        return;
                    }
                    else if (xobjSubtype == "/Form")
                    {
                        // A form already open on the nesting chain is skipped to stop endless
                        // recursion.
                        if (this.IsFormOpen(xobj))
                        {
                            return;
                        }

                        // The form's Matrix is multiplied into a copy of the state, so the
                        // caller's CTM stays unchanged by the form.
                        var matrixArray = xobj[PdfNames.Matrix] as PdfCosArray;
                        if (matrixArray != null)
                        {
                            var matrix = new PdfMatrix(matrixArray.DeleteGroup());
                            state = new PdfGraphicsState(state);
                            state.CTM.Multiply(matrix);
                        }

                        var parser = new PathStream(state);
                        parser.openForms = this.openForms;
                        // Pushed before parsing and popped in finally so the shared list stays
                        // balanced if parsing throws; Parent points to the current context only
                        // during the child parse.
                        this.openForms.Add(xobj);
                        try
                        {
                            xobj[PdfNames.Parent] = this.context as PdfCosDictionary;
                            parser.Context = xobj;
                            parser.IncreaseBookmark = this.useImageDecoder;
                            parser.ParseContent(xobj.DecodedStream, false, true);
                            xobj[PdfNames.Parent] = null;
                        }
                        finally
                        {
                            this.openForms.RemoveAt(this.openForms.Count - 1);
                        }
                        // Images found inside the form follow those already collected, keeping
                        // drawing order.
                        for (int i = 0; i < parser.PrintForm.Count; i++)
                        {
                            this.images.Add(parser.PrintForm[i]);
                        }

                        return;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                // The inline image dictionary is read first; an inline image has no name, so
                // ImageID is null.
                var properties = this.handlerLength.CloneServer(this.workBuffer, 0, 0);
                var image = new PdfVisualImage();
                image.ImageID = null;
                var corners = new[] { new PdfPoint(0, 0), new PdfPoint(1, 0), new PdfPoint(1, 1), new PdfPoint(0, 1) };
                this.graphicsState.Peek().CTM.TransformPoints(corners);
                image.ImageCorners = corners;
                // The abbreviated keys /W and /H are tried when the full keys give 0.
                image.Width = properties.ClearPlugin("/Width", 0);
                if (image.Width == 0)
                {
                    image.Width = properties.ClearPlugin("/W", 0);
                }

                image.Height = properties.ClearPlugin("/Height", 0);
                if (image.Height == 0)
                {
                    image.Height = properties.ClearPlugin("/H", 0);
                }

                if (image.DisplayWidth != 0)
                {
                    image.DpiX = image.Width * 72 / image.DisplayWidth;
                }

                if (image.DisplayHeight != 0)
                {
                    image.DpiY = image.Height * 72 / image.DisplayHeight;
                }

                // One byte after the ID operator is consumed, plus a following LF when that byte
                // is a CR, so reading continues at the image data.
                if (this.handlerLength.ProcessView.ReadByte() == 0x0D)
                {
                    // CR
                    if (this.handlerLength.ProcessView.Peek() == 0x0A)
                    {
                        // LF, CRLF
                        this.handlerLength.ProcessView.ReadByte();
                    }
                }

                // When HandleInlineImage returns an image, its stream, color space and bit depth
                // are used; otherwise both come from the dictionary, each falling back to its
                // abbreviated key.
                var imageFromData = this.HandleInlineImage(new PdfContentStreamContainer(this.context as PdfCosDictionaryContainer), properties, this.useImageDecoder);
                if (imageFromData != null)
                {
                    image.ImageStream = imageFromData.ImageStream;
                    image.ColorSpace = imageFromData.ColorSpace;
                    image.BitsPerComponent = imageFromData.BitsPerComponent;
                }
                else
                {
                    var cs = properties[PdfNames.ColorSpace];
                    if (cs == null)
                    {
                        cs = properties["/CS"];
                    }

                    if (cs != null)
                    {
                        image.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(cs);
                    }

                    image.BitsPerComponent = properties.ClearPlugin(PdfNames.BitsPerComponent, 0);
                    if (image.BitsPerComponent == 0)
                    {
                        image.BitsPerComponent = properties.ClearPlugin("/BPC", 0);
                    }
                }

                // The inline image is recorded whether or not its data could be read.
                this.images.Add(image);
            }
        }
    }
}
