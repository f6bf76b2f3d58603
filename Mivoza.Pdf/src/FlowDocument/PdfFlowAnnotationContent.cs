/*
 * Places a PDF annotation in a flow document as one block that is never split. Its size comes from
 * one of three sources: the annotation's own rectangle, fixed values, or percentages of the
 * available space. When only one side is given, the other is derived from the rectangle's aspect
 * ratio. HideActivator computes three nested areas and reports whether the block fits;
 * GetContentHeight and ListResource use it at origin 0,0 to measure and to split pages, and
 * SaveOptions then registers the annotation on the page at the computed area. layoutPassCount,
 * reset by AttachPath, lets a first pass refuse an oversized block while a later pass places it
 * anyway.
 */
using System;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Represent PDF flow annotation content.
    /// </summary>
    public class PdfFlowAnnotationContent : PdfFlowContent
    {
        #region fields
        /// <summary>
        /// The annotation that is measured and then added to the page; its VisualRectangle supplies
        /// the natural size and the aspect ratio.
        /// </summary>
        private PdfAnnotation annotation;
        /// <summary>
        /// Result of the latest HideActivator call: 1 when the block was placed, -1 when the first
        /// pass found it too large.
        /// </summary>
        private int drawResult = 0;
        /// <summary>
        /// Counts HideActivator calls since the last reset by AttachPath, GetContentHeight or
        /// ListResource; the size checks can refuse the block only while this is 1.
        /// </summary>
        private int layoutPassCount = 0;
        /// <summary>
        /// When true, annotationWidth and annotationHeight are read as percentages of the available
        /// width and height instead of absolute sizes.
        /// </summary>
        private bool sizeIsRelative = false;
        /// <summary>
        /// Requested width; 0 means derive it from the height and aspect ratio, or use the natural
        /// size when the height is 0 too.
        /// </summary>
        private double annotationWidth = 0;
        private double annotationHeight = 0;
        private PdfGraphicAlign horizontalAlign = PdfGraphicAlign.Near;
        private PdfGraphicAlign verticalAlign = PdfGraphicAlign.Near;
        #endregion

        #region constructs

        /// <summary>
        /// Represent PDF flow annotation content.
        /// </summary>
        /// <param name="annotation">Content annotation.</param> 
        public PdfFlowAnnotationContent(PdfAnnotation annotation)
            : this(annotation, 0, 0)
        {

        }

        /// <summary>
        /// Represent PDF flow annotation content.
        /// </summary>
        /// <param name="annotation">Content annotation.</param> 
        /// <param name="width">Content width.</param> 
        /// <param name="height">Content height.</param> 
        public PdfFlowAnnotationContent(PdfAnnotation annotation, double width, double height)
        {
            // The annotation is read on every layout pass, so a null one is refused here instead
            // of failing later.
            if (annotation == null)
            {
                throw new ArgumentNullException("annotation");
            }
            this.annotation = annotation;
            annotationWidth = width;
            annotationHeight = height;
            layoutPassCount = 0;
            sizeIsRelative = false;
            horizontalAlign = PdfGraphicAlign.Near;
            verticalAlign = PdfGraphicAlign.Near;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Indicates that annotation width and height is relative to content width and height.
        /// </summary>
        /// <value>TRUE if width and height is relative to content width and height, FALSE otherwise.</value>
        public bool SizeIsRelativeToAvailableSpace
        {
            get { return sizeIsRelative; }
            set { sizeIsRelative = value; }
        }

        /// <summary>
        /// Gets or sets annotation width.
        /// </summary>
        /// <value>Width of the annotation.</value>
        public double AnnotationWidth
        { 
            get
            {
                return annotationWidth;
            }

            set
            {
                // Zero remains allowed because it selects the derived or natural size; with
                // SizeIsRelativeToAvailableSpace set, 50 means half of the available width.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("AnnotationWidth");
                }
                annotationWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets annotation height.
        /// </summary>
        /// <value>Height of the annotation.</value>
        public double AnnotationHeight
        {
            get
            {
                return annotationHeight;
            }

            set
            {
                // Zero makes HideActivator derive the height from the width and the annotation's
                // aspect ratio.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("AnnotationHeight");
                }
                annotationHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets the horizontal align of the annotation.
        /// </summary>
        /// <value>Horizontal align of the annotation.</value>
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
        /// Gets or sets the vertical align of the annotation.
        /// </summary>
        /// <value>Vertical align of the annotation.</value>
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
            // Heights are cached per width, so a repeated call with the same width returns the
            // stored value. GetContentHeight(width, true) forces a new layout by zeroing
            // widthForContentHeight.
            if (widthForContentHeight != width)
            {
                //we didn't calculate height for the width
                widthForContentHeight = width;
                double height = 0;
                PdfVisualRectangle[] contentArea = new PdfVisualRectangle[3] { new PdfVisualRectangle(), new PdfVisualRectangle(), new PdfVisualRectangle() };
                AttachPath();
                // The very large available height keeps the height check from refusing the block,
                // so only the width can make this pass fail.
                HideActivator(0, 0, width, 999999999, contentArea, ref height);
                // Resets the pass counter so the next real layout again starts at its first pass.
                layoutPassCount = 0;
                // The measured height is the outer area, including inner and outer vertical
                // margins. It is not drawnHeight, which for Center and Far alignment would equal
                // the huge available height.
                contentHeight = contentArea[2].Height;
            }
            return contentHeight;
        }
        #endregion

        #region internal methods
        internal override PdfFlowContent[] ListResource(double width, double height)
        {
            // Slot 0 holds what fits in the given space and slot 1 what must move on; the
            // annotation is never split, so the whole object goes into one slot.
            PdfFlowContent[] content = new PdfFlowContent[2] { null, null };
            double drawnHeight = 0;
            PdfVisualRectangle[] contentArea = new PdfVisualRectangle[3] { new PdfVisualRectangle(), new PdfVisualRectangle(), new PdfVisualRectangle() };
            AttachPath();
            // A single pass at origin 0,0; -1 means the block is too wide or too tall for this
            // space.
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
            // Each call counts as one pass; the checks below refuse only on pass 1, which is what
            // lets a retry place an oversized block.
            layoutPassCount++;
            double sourceWidth = annotation.VisualRectangle.Width;
            double sourceHeight = annotation.VisualRectangle.Height;
            // Width over height of the annotation's rectangle, used when only one side is given; a
            // 100 x 50 rectangle gives 2.
            double aspectRatio = sourceWidth * 1.0 / sourceHeight;
            //get empty space
            if ((annotationWidth == 0) && (annotationHeight == 0))
            {
                // No size was given, so the block takes the annotation's own rectangle size.
                availableSize.Width = sourceWidth;
                availableSize.Height = sourceHeight;
            }
            else
            {
                //calculate size
                if (sizeIsRelative)
                {
                    // Example: an available width of 400 with annotationWidth 50 gives 200 points.
                    availableSize.Width = availableWidth * annotationWidth / 100;
                    availableSize.Height = availableHeight * annotationHeight / 100;
                }
                else
                {
                    availableSize.Width = annotationWidth;
                    availableSize.Height = annotationHeight;
                }

                //adjust content dimension
                if (annotationHeight == 0)
                {
                    // Only the width was given. With aspect ratio 2 and width 200, the height
                    // becomes 100; in relative mode this replaces the 0 percent height computed
                    // above.
                    availableSize.Height = availableSize.Width / aspectRatio;
                }
                else if (annotationWidth == 0)
                {
                    availableSize.Width = availableSize.Height * aspectRatio;
                }
            }
            //set draw offset
            drawResult = 1;
            //first check width
            if ((availableSize.Width + InnerMargins.Left + InnerMargins.Right + OuterMargins.Left + OuterMargins.Right) > availableWidth)
            {
                // The block plus its horizontal inner and outer margins is wider than the space.
                // Only the first pass rejects it; a later pass keeps drawResult at 1 and lays it
                // out anyway.
                if (layoutPassCount == 1)
                {
                    drawResult = -1;
                }
            }
            else if ((availableSize.Height + InnerMargins.Top + OuterMargins.Top) > availableHeight && layoutPassCount == 1)
            {
                // The height check adds only the top inner and outer margins to the block height,
                // and runs only when the width fitted.
                drawResult = -1;
            }
            // On rejection, the position and margin-box values keep their freshly constructed
            // state, so the areas written below do not describe a real placement.
            if (drawResult == 1)
            {
                // Size of the block plus its inner margins, which is the box the background fills.
                relativeValue.Width = availableSize.Width + InnerMargins.Left + InnerMargins.Right;
                relativeValue.Height = availableSize.Height + InnerMargins.Top + InnerMargins.Bottom;
                switch (horizontalAlign)
                {
                    case PdfGraphicAlign.Near:
                        // Near: the block starts right after the left outer and inner margins.
                        controlPosition.X = OuterMargins.Left + InnerMargins.Left;
                        break;
                    case PdfGraphicAlign.Center:
                        // Center: centers the bare block in the whole width, ignoring margins,
                        // then clamps it so it never starts inside the left margins; width 400 and
                        // block 200 give X = 100.
                        controlPosition.X = (availableWidth - availableSize.Width) / 2;
                        if (controlPosition.X < (InnerMargins.Left + OuterMargins.Left))
                        {
                            controlPosition.X = InnerMargins.Left + OuterMargins.Left;
                        }
                        break;
                    case PdfGraphicAlign.Far:
                        // Far: the block's right edge sits just inside the right inner and outer
                        // margins.
                        controlPosition.X = availableWidth - availableSize.Width - InnerMargins.Right - OuterMargins.Right;
                        break;
                }
                switch (verticalAlign)
                {
                    case PdfGraphicAlign.Near:
                        controlPosition.Y = OuterMargins.Top + InnerMargins.Top;
                        // Near: the flow advances only by the block and its four vertical margins,
                        // for example 100 + 5 + 5 + 10 + 10 = 130.
                        drawnHeight = availableSize.Height + InnerMargins.Top + InnerMargins.Bottom + OuterMargins.Top + OuterMargins.Bottom;
                        break;
                    case PdfGraphicAlign.Center:
                        controlPosition.Y = (availableHeight - availableSize.Height) / 2;
                        if (controlPosition.Y < (InnerMargins.Top + OuterMargins.Top))
                        {
                            controlPosition.Y = InnerMargins.Top + OuterMargins.Top;
                        }
                        // Center and Far use up the whole available height, so nothing else
                        // follows in this space.
                        drawnHeight = availableHeight;
                        break;
                    case PdfGraphicAlign.Far:
                        controlPosition.Y = availableHeight - availableSize.Height - InnerMargins.Bottom - OuterMargins.Bottom;
                        drawnHeight = availableHeight;
                        break;
                }
                // Top-left corner of the inner-margin box, one inner margin above and to the left
                // of the block.
                percentageMargins.X = controlPosition.X - InnerMargins.Left;
                percentageMargins.Y = controlPosition.Y - InnerMargins.Top;
            }


            //				contentArea[0] format top, left, width, height
            //				contentArea[1] including margins format top, left, width, height
            //              contentArea[2] whole content top, left, width, height

            contentArea[0].Left = left + controlPosition.X;
            // contentArea[0] is the bare block. Example with left = top = 0, inner margins 5,
            // outer margins 10, Near alignment and a 200 x 100 block: (15, 15), 200 x 100.
            contentArea[0].Top = top + controlPosition.Y;
            contentArea[0].Width = availableSize.Width;
            contentArea[0].Height = availableSize.Height;

            // contentArea[1] adds the inner margins; in the same example it is (10, 10), 210 x
            // 110.
            contentArea[1].Left = left + percentageMargins.X;
            contentArea[1].Top = top + percentageMargins.Y;
            contentArea[1].Width = relativeValue.Width;
            contentArea[1].Height = relativeValue.Height;

            // contentArea[2] adds the outer margins too; in the same example it is (0, 0), 230 x
            // 130.
            contentArea[2].Left = left + percentageMargins.X - OuterMargins.Left;
            contentArea[2].Top = top + percentageMargins.Y - OuterMargins.Top;
            contentArea[2].Width = relativeValue.Width + OuterMargins.Left + OuterMargins.Right;
            contentArea[2].Height = relativeValue.Height + OuterMargins.Top + OuterMargins.Bottom;
            // Only 1 or -1 is returned here.
            return drawResult;
        }

        internal override void SaveOptions(PdfGraphics graphics, double left, double top, double width, double height, PdfVisualRectangle[] contentArea)
        {

            // Handlers see the computed areas before anything is drawn; the page is taken from the
            // graphics' BuildBuilder.
            OnBeforeContentDraw((graphics as PdfPageGraphics).BuildBuilder as PdfPage, contentArea);
            if (Background != null)
            {
                // The background is marked as an artifact so it stays out of the tagged content.
                graphics.BeginArtifactMarkedContent();
                graphics.DrawRectangle(Background, contentArea[1].Left, contentArea[1].Top, contentArea[1].Width, contentArea[1].Height);
                graphics.EndMarkedContent();
            }

            //save as annotation
            PdfPage page = graphics.BuildBuilder as PdfPage;
            // The annotation is registered only when the graphics target a page.
            if (page != null)
            {
                page.Annotations.Add(annotation);
                // Text and file-attachment annotations receive only a position, the top-left
                // corner of the bare block; any other annotation takes contentArea[0] as its
                // rectangle.
                if (annotation is PdfTextAnnotation)
                {
                    (annotation as PdfTextAnnotation).Location = new PdfPoint(contentArea[0].Left, contentArea[0].Top);
                }
                else if (annotation is PdfFileAttachmentAnnotation)
                {
                    (annotation as PdfFileAttachmentAnnotation).Location = new PdfPoint(contentArea[0].Left, contentArea[0].Top);
                }
                else
                {
                    annotation.VisualRectangle = contentArea[0];
                }

                if (structureElement != null)
                {
                    // Links the structure element to the annotation's dictionary on this page, so
                    // the tagged structure refers to the annotation.
                    PdfObjectReference objectReference = new PdfObjectReference();
                    objectReference.Page = page;
                    objectReference.Stream = annotation.CosDictionary as PdfCosDictionaryContainer;
                    structureElement.AppendChild(objectReference);
                }

            }
            OnAfterContentDraw((graphics as PdfPageGraphics).BuildBuilder as PdfPage, contentArea);
        }
        #endregion

        #region overrided methods

        internal override void SortPath(PdfStructureElement parent)
        {
            // Creates an "Annot" element only when none was set, so an element supplied by the
            // caller is kept; the element is then attached under the parent.
            if (structureElement == null)
            {
                structureElement = new PdfStructureElement("Annot");
            }
            parent.AppendChild(structureElement);
        }

        #endregion
    }
}
