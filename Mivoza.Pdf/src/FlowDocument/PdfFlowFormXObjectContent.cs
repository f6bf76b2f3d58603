/*
 * Places a form XObject in a flow document as one figure that is never split. Its size comes from
 * one of three sources: the form's own width and height, fixed values, or percentages of the
 * available space. When only one side is given, the other is taken from the form's aspect ratio.
 * HideActivator lays out three nested areas and reports whether the figure fits; GetContentHeight
 * and ListResource measure with it at origin 0,0, and SaveOptions draws the form into the
 * innermost area. SortPath decides which structure element tags the figure, and SaveOptions wraps
 * the drawing in that element's marked content when the element asks for it.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Represent PDF flow form XObject content.
    /// </summary>
    public class PdfFlowFormXObjectContent : PdfFlowContent
    {
        #region fields
        /// <summary>
        /// The form that is measured and drawn; its Width and Height give the natural size and the
        /// aspect ratio.
        /// </summary>
        private PdfFormXObject formXObject;
        /// <summary>
        /// Result of the latest HideActivator call: 1 for placed, -1 when the first pass refused
        /// the figure.
        /// </summary>
        private int drawResult = 0;
        /// <summary>
        /// Number of HideActivator calls since the last reset; the size checks may refuse the
        /// figure only on the first of them.
        /// </summary>
        private int layoutPassCount = 0;
        /// <summary>
        /// When true, formXObjectWidth and formXObjectHeight are percentages of the available space
        /// rather than point sizes.
        /// </summary>
        private bool sizeIsRelative = false;
        /// <summary>
        /// Requested width; 0 means take it from the height through the aspect ratio, or use the
        /// form's own size when the height is 0 as well.
        /// </summary>
        private double formXObjectWidth = 0;
        private double formXObjectHeight = 0;
        private PdfGraphicAlign horizontalAlign = PdfGraphicAlign.Near;
        private PdfGraphicAlign verticalAlign = PdfGraphicAlign.Near;
        #endregion

        #region constructs

        /// <summary>
        /// Represent PDF flow form XObject content.
        /// </summary>
        /// <param name="formXObject">Content PDF form XObject.</param>
        public PdfFlowFormXObjectContent(PdfFormXObject formXObject)
            : this(formXObject, 0, 0)
        {

        }

        /// <summary>
        /// Represent PDF flow form XObject content.
        /// </summary>
        /// <param name="formXObject">Content PDF form XObject.</param> 
        /// <param name="width">Content width.</param> 
        /// <param name="height">Content height.</param> 
        public PdfFlowFormXObjectContent(PdfFormXObject formXObject, double width, double height)
        {
            // The form is read on every layout pass and when drawing, so a null form is refused
            // immediately.
            if (formXObject == null)
            {
                throw new ArgumentNullException("formXObject");
            }
            this.formXObject = formXObject;
            formXObjectWidth = width;
            formXObjectHeight = height;
            layoutPassCount = 0;
            sizeIsRelative = false;
            horizontalAlign = PdfGraphicAlign.Near;
            verticalAlign = PdfGraphicAlign.Near;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Indicates that form XObject width and height is relative to content width and height.
        /// </summary>
        /// <value>TRUE if width and height is relative to content width and height, FALSE otherwise.</value>
        public bool SizeIsRelativeToAvailableSpace
        {
            get { return sizeIsRelative; }
            set { sizeIsRelative = value; }
        }

        /// <summary>
        /// Gets or sets form XObject width.
        /// </summary>
        /// <value>Width of the form XObject.</value>
        public double FormXObjectWidth
        {
            get
            {
                return formXObjectWidth;
            }

            set
            {
                // Zero is still accepted, since it asks HideActivator to derive the width or use
                // the natural size.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("FormXObjectWidth");
                }
                formXObjectWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets form XObject height.
        /// </summary>
        /// <value>Height of the form XObject.</value>
        public double FormXObjectHeight
        {
            get
            {
                return formXObjectHeight;
            }

            set
            {
                // Zero is still accepted; it makes the height follow from the width and the form's
                // aspect ratio.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("FormXObjectHeight");
                }
                formXObjectHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets the horizontal align of the form XObject.
        /// </summary>
        /// <value>Horizontal align of the form XObject.</value>
        public PdfGraphicAlign HorizontalAlign
        {
            get
            {
                return horizontalAlign;
            }

            set
            {
                horizontalAlign = value;
            }
        }

        /// <summary>
        /// Gets or sets the vertical align of the form XObject.
        /// </summary>
        /// <value>Vertical align of the form XObject.</value>
        public PdfGraphicAlign VerticalAlign
        {
            get
            {
                return verticalAlign;
            }

            set
            {
                verticalAlign = value;
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Gets the content height for given content width.
        /// </summary>
        /// <param name="width">Width of draw area.</param> 
        /// <returns>The content height for given content width.</returns>
        public override double GetContentHeight(double width)
        {
            // A call with the width measured last time returns the cached height; passing
            // recalculate = true to the two-argument overload zeroes the cached width and forces a
            // new layout.
            if (widthForContentHeight != width)
            {
                //we didn't calculate height for the width
                widthForContentHeight = width;
                double height = 0;
                PdfVisualRectangle[] contentArea = new PdfVisualRectangle[3] { new PdfVisualRectangle(), new PdfVisualRectangle(), new PdfVisualRectangle() };
                AttachPath();
                // With a practically unlimited height, only an oversized width can make this
                // measuring pass fail.
                HideActivator(0, 0, width, 999999999, contentArea, ref height);
                // Clears the counter so a later Draw starts from its first pass again.
                layoutPassCount = 0;
                // The height reported is the whole outer area with all vertical margins,
                // independent of the alignment.
                contentHeight = contentArea[2].Height;
            }
            return contentHeight;
        }
        #endregion

        #region internal methods
        internal override PdfFlowContent[] ListResource(double width, double height)
        {
            // The figure is never split: it goes whole into slot 0 when it fits the space,
            // otherwise whole into slot 1 to move on.
            PdfFlowContent[] content = new PdfFlowContent[2] { null, null };
            double drawnHeight = 0;
            PdfVisualRectangle[] contentArea = new PdfVisualRectangle[3] { new PdfVisualRectangle(), new PdfVisualRectangle(), new PdfVisualRectangle() };
            AttachPath();
            // Lays out once at origin 0,0; anything but 1 sends the figure on.
            int offset = HideActivator(0, 0, width, height, contentArea, ref drawnHeight);
            layoutPassCount = 0;
            if (offset == 1)
            {
                content[0] = this;
                content[1] = null;
            }
            else
            {
                content[0] = null;
                content[1] = this;
            }
            return content;
        }

        internal override void AttachPath()
        {
            layoutPassCount = 0;
        }

        /// <summary>
        /// Called before draw content on page.
        /// </summary>
        /// <param name="left">The left of the content.</param>
        /// <param name="top">The top of the content.</param>
        /// <param name="availableWidth">The available width.</param>
        /// <param name="availableHeight">The available height.</param>
        /// <param name="contentArea">Content area on page.</param>
        /// <param name="drawnHeight">The height of the content.</param>
        /// <returns>1 if the content can be draw on the current page, 0 if the content must move to next page, otherwise -1.</returns>
        internal override int HideActivator(double left, double top, double availableWidth, double availableHeight, PdfVisualRectangle[] contentArea, ref double drawnHeight)
        {
            PdfPoint controlPosition = new PdfPoint();
            PdfSize availableSize = new PdfSize();
            PdfPoint percentageMargins = new PdfPoint();
            PdfSize relativeValue = new PdfSize();
            drawnHeight = 0;
            // Counted before the checks, so the first call sees 1 and may refuse, while Draw's
            // retry sees 2 and always places the figure.
            layoutPassCount++;
            // Example: a 300 x 150 form gives an aspect ratio of 2.
            double aspectRatio = formXObject.Width * 1.0 / formXObject.Height;
            //get empty space
            if ((formXObjectWidth == 0) && (formXObjectHeight == 0))
            {
                // No size was requested, so the figure uses the form's own size.
                availableSize.Width = formXObject.Width;
                availableSize.Height = formXObject.Height;
            }
            else
            {
                //calculate size
                if (sizeIsRelative)
                {
                    // Example: 25 percent of an available width of 480 gives 120 points.
                    availableSize.Width = availableWidth * formXObjectWidth / 100;
                    availableSize.Height = availableHeight * formXObjectHeight / 100;
                }
                else
                {
                    availableSize.Width = formXObjectWidth;
                    availableSize.Height = formXObjectHeight;
                }

                //adjust content dimension
                if (formXObjectHeight == 0)
                {
                    // Only the width was requested; 120 points at ratio 2 give a height of 60, and
                    // in relative mode this overrides the 0 percent result.
                    availableSize.Height = availableSize.Width / aspectRatio;
                }
                else if (formXObjectWidth == 0)
                {
                    // Only the height was requested; the width follows, so a height of 60 at ratio
                    // 2 gives 120.
                    availableSize.Width = availableSize.Height * aspectRatio;
                }
            }
            //set draw offset
            drawResult = 1;
            //first check width
            if ((availableSize.Width + InnerMargins.Left + InnerMargins.Right + OuterMargins.Left + OuterMargins.Right) > availableWidth)
            {
                // Too wide once both horizontal margin pairs are added; refused on the first pass
                // only, placed regardless on any later pass.
                if (layoutPassCount == 1)
                {
                    drawResult = -1;
                }
            }
            else if ((availableSize.Height + InnerMargins.Top + OuterMargins.Top) > availableHeight && layoutPassCount == 1)
            {
                // Compares the figure plus only the top inner and outer margins with the available
                // height; reached only when the width fitted.
                drawResult = -1;
            }
            // When refused, the positions and margin-box size below are never set, so the areas
            // written afterwards are not a real placement.
            if (drawResult == 1)
            {
                // The figure plus its inner margins, which is the box the background fills.
                relativeValue.Width = availableSize.Width + InnerMargins.Left + InnerMargins.Right;
                relativeValue.Height = availableSize.Height + InnerMargins.Top + InnerMargins.Bottom;
                switch (horizontalAlign)
                {
                    case PdfGraphicAlign.Near:
                        // Near: X sits right after the left outer and inner margins.
                        controlPosition.X = OuterMargins.Left + InnerMargins.Left;
                        break;
                    case PdfGraphicAlign.Center:
                        // Center: centers the bare figure across the whole width, then clamps it
                        // so it stays clear of the left margins; 480 wide with a 120-point figure
                        // gives X = 180.
                        controlPosition.X = (availableWidth - availableSize.Width) / 2;
                        if (controlPosition.X < (InnerMargins.Left + OuterMargins.Left))
                        {
                            controlPosition.X = InnerMargins.Left + OuterMargins.Left;
                        }
                        break;
                    case PdfGraphicAlign.Far:
                        // Far: 480 - 120 - inner right 4 - outer right 6 gives X = 350.
                        controlPosition.X = availableWidth - availableSize.Width - InnerMargins.Right - OuterMargins.Right;
                        break;
                }
                switch (verticalAlign)
                {
                    case PdfGraphicAlign.Near:
                        controlPosition.Y = OuterMargins.Top + InnerMargins.Top;
                        // Near: the flow advances by the figure and all four vertical margins.
                        drawnHeight = availableSize.Height + InnerMargins.Top + InnerMargins.Bottom + OuterMargins.Top + OuterMargins.Bottom;
                        break;
                    case PdfGraphicAlign.Center:
                        // Center: an available height of 200 with a 60-point figure gives Y = 70,
                        // clamped so it stays below the top margins.
                        controlPosition.Y = (availableHeight - availableSize.Height) / 2;
                        if (controlPosition.Y < (InnerMargins.Top + OuterMargins.Top))
                        {
                            controlPosition.Y = InnerMargins.Top + OuterMargins.Top;
                        }
                        // Center and Far take the full available height as the drawn height.
                        drawnHeight = availableHeight;
                        break;
                    case PdfGraphicAlign.Far:
                        controlPosition.Y = availableHeight - availableSize.Height - InnerMargins.Bottom - OuterMargins.Bottom;
                        drawnHeight = availableHeight;
                        break;
                }
                // Moves back by the inner margins to the top-left of the inner-margin box.
                percentageMargins.X = controlPosition.X - InnerMargins.Left;
                percentageMargins.Y = controlPosition.Y - InnerMargins.Top;
            }


            //				contentArea[0] format top, left, width, height
            //				contentArea[1] including margins format top, left, width, height
            //              contentArea[2] whole content top, left, width, height

            contentArea[0].Left = left + controlPosition.X;
            // contentArea[0] is the bare figure. Example with left 50, top 20, inner margins 2,
            // outer margins 3, Near alignment and a 120 x 60 figure: (55, 25), 120 x 60.
            contentArea[0].Top = top + controlPosition.Y;
            contentArea[0].Width = availableSize.Width;
            contentArea[0].Height = availableSize.Height;

            // contentArea[1] adds the inner margins; in the same example it is (53, 23), 124 x 64.
            contentArea[1].Left = left + percentageMargins.X;
            contentArea[1].Top = top + percentageMargins.Y;
            contentArea[1].Width = relativeValue.Width;
            contentArea[1].Height = relativeValue.Height;

            // contentArea[2] adds the outer margins; in the same example it is (50, 20), 130 x 70,
            // matching a drawn height of 70.
            contentArea[2].Left = left + percentageMargins.X - OuterMargins.Left;
            contentArea[2].Top = top + percentageMargins.Y - OuterMargins.Top;
            contentArea[2].Width = relativeValue.Width + OuterMargins.Left + OuterMargins.Right;
            contentArea[2].Height = relativeValue.Height + OuterMargins.Top + OuterMargins.Bottom;
            // Either 1 or -1; no other value is produced here.
            return drawResult;
        }

        internal override void SaveOptions(PdfGraphics graphics, double left, double top, double width, double height, PdfVisualRectangle[] contentArea)
        {

            // Handlers see the computed areas first; the page is taken from the graphics'
            // BuildBuilder.
            OnBeforeContentDraw((graphics as PdfPageGraphics).BuildBuilder as PdfPage, contentArea);
            if (Background != null)
            {
                // The background is an artifact, so it stays out of the tagged content.
                graphics.BeginArtifactMarkedContent();
                graphics.DrawRectangle(Background, contentArea[1].Left, contentArea[1].Top, contentArea[1].Width, contentArea[1].Height);
                graphics.EndMarkedContent();
            }



            if (structureElement != null)
            {
                // The drawing is wrapped in the element's marked-content sequence only when the
                // element requests one.
                if (structureElement.GenerateMarkedContentSequence)
                {
                    graphics.BeginStructureElement(structureElement);
                }
                // When the element's Children is an object reference, the form is mapped to the
                // element in the document's structure tree and the reference is tied to this page.
                PdfObjectReference reference = structureElement.Children as PdfObjectReference;
                if (reference != null)
                {
                    (graphics.BuildBuilder as PdfPage).Document.StructureTree.MapObjectReference(formXObject, structureElement);
                    reference.Page = graphics.BuildBuilder as PdfPage;
                }
            }

            // The form is drawn into the bare figure area, contentArea[0].
            graphics.DrawFormXObject(formXObject, contentArea[0].Left, contentArea[0].Top, contentArea[0].Width, contentArea[0].Height);

            if (structureElement != null)
            {
                if (structureElement.GenerateMarkedContentSequence)
                {
                    // Closes the sequence opened above; the same condition guards both calls, so
                    // begin and end stay paired.
                    graphics.EndStructureElement();
                }
            }

            OnAfterContentDraw((graphics as PdfPageGraphics).BuildBuilder as PdfPage, contentArea);
        }
        #endregion

        #region overrided methods

        internal override void SortPath(PdfStructureElement parent)
        {
            // Prefers an element set on this content, then the form's own element, and creates a
            // "Figure" element only when neither exists.
            if (structureElement == null)
            {
                structureElement = formXObject.StructureElement;
            }

            if (structureElement == null)
            {
                structureElement = new PdfStructureElement("Figure");
            }

            // When this content has its own element, distinct from the form's, the form's element
            // is nested under it rather than replacing it.
            if (structureElement != formXObject.StructureElement)
            {
                if (formXObject.StructureElement != null)
                {
                    structureElement.AppendChild(formXObject.StructureElement);
                }
            }

            // The chosen element is attached under the parent.
            parent.AppendChild(structureElement);
        }

        #endregion
    }
}
