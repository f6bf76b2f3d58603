/*
 * Places an image inside a flow layout: it sizes the image, tests whether it fits a given width
 * and height, positions it by alignment and margins, then draws it and tags it for the structure
 * tree. HideActivator does the measuring and fills three rectangles: the image, the image with
 * inner margins, and that box with outer margins added. GetContentHeight and ListResource call it
 * after AttachPath resets a call counter, and SaveOptions draws from the rectangles it produced.
 * The counter makes a failed fit count only on the first call after a reset.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;

namespace Mivoza.Pdf.FlowDocument
{
    public class PdfFlowImageContent : PdfFlowContent
    {
        private PdfImage _image;
        /// <summary>
        /// Result of the latest HideActivator call: -1 when the fit test fails on the first call
        /// after a reset, otherwise 1.
        /// </summary>
        private int _kids;
        /// <summary>
        /// Counts HideActivator calls since the last reset, and decides whether an overflow is
        /// reported.
        /// </summary>
        private int _staticTimes;
        private bool _relFlag;
        private double _imageWidth;
        private double _imageHeight;
        private PdfGraphicAlign _hAlign;
        private PdfGraphicAlign _vAlign;

        public PdfFlowImageContent(PdfImage image)
            : this(image, 0.0, 0.0)
        {
        }

        public PdfFlowImageContent(PdfImage image, double imageWidth, double imageHeight)
        {
            // Only the image is checked here; the sizes passed in skip the non-negative checks
            // that the property setters apply.
            if (image == null)
            {
                throw new System.ArgumentNullException("image");
            }

            _image = image;
            _imageWidth = imageWidth;
            _imageHeight = imageHeight;
            _staticTimes = 0;
            _relFlag = false;
            _hAlign = PdfGraphicAlign.Near;
            _vAlign = PdfGraphicAlign.Near;
        }

        /// <summary>
        /// When set, ImageWidth and ImageHeight are percentages of the available width and height,
        /// e.g. 50 on a width of 400 gives 200.
        /// </summary>
        public bool SizeIsRelativeToAvailableSpace
        {
            get
            {
                return _relFlag;
            }
            set
            {
                _relFlag = value;
            }
        }

        public double ImageWidth
        {
            get
            {
                return _imageWidth;
            }
            set
            {
                if (value < 0.0)
                {
                    throw new System.ArgumentOutOfRangeException("Width");
                }

                _imageWidth = value;
            }
        }

        public double ImageHeight
        {
            get
            {
                return _imageHeight;
            }
            set
            {
                if (value < 0.0)
                {
                    throw new System.ArgumentOutOfRangeException("Height");
                }

                _imageHeight = value;
            }
        }

        public PdfGraphicAlign HorizontalAlign
        {
            get
            {
                return _hAlign;
            }
            set
            {
                _hAlign = value;
            }
        }

        public PdfGraphicAlign VerticalAlign
        {
            get
            {
                return _vAlign;
            }
            set
            {
                _vAlign = value;
            }
        }

        public override double GetContentHeight(double width)
        {
            // The height is cached per width and is recomputed only when the width differs from
            // the last one asked for.
            if (widthForContentHeight != width)
            {
                widthForContentHeight = width;
                double b = 0.0;
                var rectangles = new PdfVisualRectangle[3];

                for (int i = 0; i < 3; ++i)
                {
                    rectangles[i] = new PdfVisualRectangle();
                }

                AttachPath();
                // Measuring against a very large height leaves the width as the only limit, e.g.
                // width 200, no margins and a 400 by 200 image give a height of 100.
                HideActivator(0.0, 0.0, width, 999999999.0, rectangles, ref b);
                _staticTimes = 0;
                contentHeight = rectangles[2].Height;
            }

            return contentHeight;
        }

        internal override PdfGraphicAlign SortActivator()
        {
            return _hAlign;
        }

        /// <summary>
        /// Returns a pair: the first slot holds this image when HideActivator reports 1 for width f
        /// and height t, and the second slot holds it otherwise, with the other slot null.
        /// </summary>
        internal override PdfFlowContent[] ListResource(double f, double t)
        {
            PdfFlowContent[] content = new PdfFlowContent[2];
            double k = 0.0;
            var rectangles = new PdfVisualRectangle[3];

            for (int i = 0; i < 3; ++i)
            {
                rectangles[i] = new PdfVisualRectangle();
            }

            AttachPath();
            int s = HideActivator(0, 0, f, t, rectangles, ref k);
            _staticTimes = 0;

            if (s == 1)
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
            _staticTimes = 0;
        }

        internal override int HideActivator(double x, double y, double f, double t, PdfVisualRectangle[] rectangles, ref double q)
        {
            var p1 = new PdfPoint();
            var s1 = new PdfSize();
            var p2 = new PdfPoint();
            var s2 = new PdfSize();
            q = 0;
            _staticTimes = _staticTimes + 1;

            double a = _image.Width * 1.0 / _image.Height;

            if (_imageWidth == 0.0 && _imageHeight == 0.0)
            {
                // With no size given, the image fills the space left after all margins and is then
                // shrunk on one side to keep its ratio. E.g. a space of 300 by 100 with ratio 2
                // gives a height of 150, which exceeds 100, so the width becomes 200 instead.
                double tw = f - InnerMargins.Left - InnerMargins.Right - OuterMargins.Left - OuterMargins.Right;
                double th = t - InnerMargins.Top - InnerMargins.Bottom - OuterMargins.Top - OuterMargins.Bottom;

                s1.Width = tw;
                s1.Height = th;

                double h = tw / a;

                if (h > th)
                {
                    s1.Width = th * a;
                }
                else
                {
                    s1.Height = h;
                }
            }
            else
            {
                if (_relFlag)
                {
                    s1.Width = f * _imageWidth / 100.0;
                    s1.Height = t * _imageHeight / 100.0;
                }
                else
                {
                    s1.Width = _imageWidth;
                    s1.Height = _imageHeight;
                }

                // When only one dimension is given, the other is derived from the ratio, e.g.
                // width 120 and ratio 2 give height 60.
                if (_imageHeight == 0.0)
                {
                    s1.Height = s1.Width / a;
                }
                else if (_imageWidth == 0.0)
                {
                    s1.Width = s1.Height * a;
                }
            }

            _kids = 1;

            // Width is tested against all four horizontal margins, height only against the top
            // margins. A failed test yields -1 only on the first call after a reset, so a repeated
            // call places the image even when it overflows.
            if (s1.Width + InnerMargins.Left + InnerMargins.Right + OuterMargins.Left + OuterMargins.Right > f)
            {
                if (_staticTimes == 1)
                {
                    _kids = -1;
                }
            }
            else if (s1.Height + InnerMargins.Top + OuterMargins.Top > t)
            {
                if (_staticTimes == 1)
                {
                    _kids = -1;
                }
            }

            s2.Width = s1.Width + InnerMargins.Left + InnerMargins.Right;
            s2.Height = s1.Height + InnerMargins.Top + InnerMargins.Bottom;

            switch (_hAlign)
            {
                case PdfGraphicAlign.Near:
                    p1.X = OuterMargins.Left + InnerMargins.Left;
                    break;
                case PdfGraphicAlign.Center:
                    // Centring uses the full width f, e.g. f of 300 and an image width of 100 give
                    // X of 100. The result is then clamped to the left margins, so the image never
                    // starts inside them.
                    p1.X = (f - s1.Width) / 2;
                    if (p1.X < InnerMargins.Left + OuterMargins.Left)
                    {
                        p1.X = InnerMargins.Left + OuterMargins.Left;
                    }
                    break;
                case PdfGraphicAlign.Far:
                    p1.X = f - s1.Width - InnerMargins.Right - OuterMargins.Right;
                    break;
            }

            switch (_vAlign)
            {
                case PdfGraphicAlign.Near:
                    p1.Y = OuterMargins.Top + InnerMargins.Top;
                    // For top alignment the consumed height is the image plus all margins; centred
                    // and bottom alignment consume the whole available height t.
                    q = s1.Height + InnerMargins.Top + InnerMargins.Bottom + OuterMargins.Top + OuterMargins.Bottom;
                    break;
                case PdfGraphicAlign.Center:
                    p1.Y = (t - s1.Height) / 2;
                    if (p1.Y < InnerMargins.Top + OuterMargins.Top)
                    {
                        p1.Y = InnerMargins.Top + OuterMargins.Top;
                    }
                    q = t;
                    break;
                case PdfGraphicAlign.Far:
                    p1.Y = t - s1.Height - InnerMargins.Bottom - OuterMargins.Bottom;
                    q = t;
                    break;
            }

            // The inner box starts one inner margin before the image, and the outer box another
            // outer margin before that; x and y then shift all three rectangles into place.
            p2.X = p1.X - InnerMargins.Left;
            p2.Y = p1.Y - InnerMargins.Top;

            rectangles[0].Left = x + p1.X;
            rectangles[0].Top = y + p1.Y;
            rectangles[0].Width = s1.Width;
            rectangles[0].Height = s1.Height;

            rectangles[1].Left = x + p2.X;
            rectangles[1].Top = y + p2.Y;
            rectangles[1].Width = s2.Width;
            rectangles[1].Height = s2.Height;

            rectangles[2].Left = x + p2.X - OuterMargins.Left;
            rectangles[2].Top = y + p2.Y - OuterMargins.Top;
            rectangles[2].Width = s2.Width + OuterMargins.Left + OuterMargins.Right;
            rectangles[2].Height = s2.Height + OuterMargins.Top + OuterMargins.Bottom;

            return _kids;
        }

        internal override void SaveOptions(PdfGraphics graphics, double x, double y, double f, double t, PdfVisualRectangle[] rectangles)
        {
            // Expects page graphics whose BuildBuilder is a PdfPage, since the casts here and the
            // structure mapping below depend on it.
            OnBeforeContentDraw((graphics as PdfPageGraphics).BuildBuilder as PdfPage, rectangles);

            if (Background != null)
            {
                // The background fills the inner-margin rectangle and is marked as an artifact, so
                // it stays outside the structure element opened below.
                graphics.BeginArtifactMarkedContent();
                graphics.DrawRectangle(Background, rectangles[1].Left, rectangles[1].Top, rectangles[1].Width, rectangles[1].Height);
                graphics.EndMarkedContent();
            }

            if (structureElement != null)
            {
                if (structureElement.GenerateMarkedContentSequence)
                {
                    graphics.BeginStructureElement(structureElement);
                }

                // When the element's children are an object reference, the image is mapped to that
                // element and the reference is tied to the current page before drawing.
                PdfObjectReference objRef = structureElement.Children as PdfObjectReference;

                if (objRef != null)
                {
                    (graphics.BuildBuilder as PdfPage).Document.StructureTree.MapObjectReference(_image, structureElement);
                    objRef.Page = (graphics.BuildBuilder as PdfPage);
                }
            }

            graphics.DrawImage(_image, rectangles[0].Left, rectangles[0].Top, rectangles[0].Width, rectangles[0].Height);

            if (structureElement != null && structureElement.GenerateMarkedContentSequence)
            {
                graphics.EndStructureElement();
            }

            OnAfterContentDraw((graphics as PdfPageGraphics).BuildBuilder as PdfPage, rectangles);
        }

        internal override void SortPath(PdfStructureElement parent)
        {
            // Uses an existing element first, then the image's own, then a new Figure element. If
            // the image carries a different element, that element is nested under the chosen one
            // before the chosen one is attached to the parent.
            if (structureElement == null)
            {
                structureElement = _image.StructureElement;
            }

            if (structureElement == null)
            {
                structureElement = new PdfStructureElement("Figure");
            }

            if (structureElement != _image.StructureElement && _image.StructureElement != null)
            {
                structureElement.AppendChild(_image.StructureElement);
            }

            parent.AppendChild(structureElement);
        }
    }
}
