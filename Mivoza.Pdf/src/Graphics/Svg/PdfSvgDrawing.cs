/*
 * Converts an SVG document into the drawing of a PDF form XObject. A constructor loads the XML and
 * checks for an svg root, and a render call, which runs once, walks the element tree and issues
 * PDF graphics operations. RenderChildNodes sizes the form from width, height and viewBox, and may
 * redirect drawing into a nested template scaled to fit. RenderNode then recurses, calling a
 * Begin, Draw and End step for each element, so state saved in Begin is restored in End after the
 * children are drawn. Path data, polygon points and clip paths are parsed here into PdfPath
 * objects; lengths, styles, pen and brush, and transforms come from SvgParsingHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Xml;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Svg
{
    /// <summary>
    /// A form XObject whose content is produced from SVG markup. It is created with a 1 by 1 size,
    /// and rendering later writes a BBox derived from the SVG dimensions.
    /// </summary>
    public class PdfSvgDrawing : PdfFormXObject
    {
        /// <summary>
        /// Parsed SVG document; its Root is the svg element whose children are rendered.
        /// </summary>
        private XmlDocument m_xDoc;
        /// <summary>
        /// Every attribute and style lookup resolves its name through GetName on this one cache,
        /// for the whole render.
        /// </summary>
        private XmlNameCache m_names;
        /// <summary>
        /// Set at the start of the first render so later calls to RenderSvgDrawing return without
        /// drawing again; FreeResource also reads it.
        /// </summary>
        private bool m_isRendered;
        /// <summary>
        /// Records the elements for which PushWrapper saved the graphics state, so PopWrapper
        /// restores exactly those and leaves the stack balanced for elements that needed no state
        /// change. An entry is removed when it is restored.
        /// </summary>
        private Dictionary<XmlNode, bool> m_saveNodes;
        /// <summary>
        /// Directory prefix passed to image loading. For a file it is the file's directory followed
        /// by a backslash, so drawings\logo.svg gives drawings\. For a stream it is null.
        /// </summary>
        private string m_baseURL;

        //default fonts
        private PdfFont m_fontRegular;
        /// <summary>
        /// RenderTextSpan chooses among these default fonts and m_fontRegular from font-weight and
        /// font-style. While a span is drawn it changes the chosen font's Size, Underline and
        /// Strikethrough, and resets them afterwards.
        /// </summary>
        private PdfFont m_fontBold;
        private PdfFont m_fontItalic;
        private PdfFont m_fontBoldItalic;

        /// <summary>
        /// Loads the SVG from a file path. The file is opened read-only with read sharing and
        /// closed once Init has parsed it, so nothing keeps it open afterwards.
        /// </summary>
        public PdfSvgDrawing(string fileName)
            : base(1, 1)
        {
            //read svg xml
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Set before Init so that image references can be given the SVG's own folder as
                // their base.
                m_baseURL = Path.GetDirectoryName(fileName) + "\\";
                Init(fs);
            }
        }

        /// <summary>
        /// Loads from a stream supplied by the caller. The stream is read by Init but not disposed
        /// here, so the caller keeps ownership of it.
        /// </summary>
        public PdfSvgDrawing(Stream stream)
            : base(1, 1)
        {
            Init(stream);
            // No directory is known for a stream, so image lookups receive a null base.
            m_baseURL = null;
        }

        /// <summary>
        /// Reports whether rendering has started; it reads the same flag that limits
        /// RenderSvgDrawing to one run.
        /// </summary>
        internal bool FreeResource
        {
            get { return m_isRendered; }
        }

        /// <summary>
        /// Set-up shared by both constructors. It creates the four Helvetica defaults at size 10,
        /// clears the render flag, parses the stream, and throws ArgumentException when the root
        /// element is missing or its local name is not svg.
        /// </summary>
        private void Init(Stream svgStream)
        {
            //create default fonts
            m_fontRegular = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            m_fontBold = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 10);
            m_fontItalic = new PdfStandardFont(PdfStandardFontFace.HelveticaItalic, 10);
            m_fontBoldItalic = new PdfStandardFont(PdfStandardFontFace.HelveticaBoldItalic, 10);

            m_isRendered = false;

            //load xml doc
            m_xDoc = new XmlDocument();
            m_xDoc.Load(svgStream);
            m_names = new XmlNameCache();
            m_saveNodes = new Dictionary<XmlNode, bool>();

            //check svg doc
            if ((m_xDoc.Root == null) || (m_xDoc.Root.Name.LocalName != "svg"))
            {
                throw new ArgumentException("<svg> root node is missing.");
            }
        }

        /// <summary>
        /// The font assigned here is used by reference in RenderTextSpan. That method alters its
        /// Size during a span and sets its Underline and Strikethrough to false when the span
        /// finishes.
        /// </summary>
        public PdfFont DefaultRegularFont
        {
            get { return m_fontRegular; }
            set { m_fontRegular = value; }
        }

        /// <summary>
        /// Used for spans whose font-weight is bold, bolder, or one of 600, 700, 800 and 900, and
        /// whose font-style is neither italic nor oblique.
        /// </summary>
        public PdfFont DefaultBoldFont
        {
            get { return m_fontBold; }
            set { m_fontBold = value; }
        }

        /// <summary>
        /// Used for spans whose style is italic or oblique and whose weight is not bold.
        /// </summary>
        public PdfFont DefaultItalicFont
        {
            get { return m_fontItalic; }
            set { m_fontItalic = value; }
        }

        /// <summary>
        /// Used when a span has both a bold weight and an italic or oblique style.
        /// </summary>
        public PdfFont DefaultBoldItalicFont
        {
            get { return m_fontBoldItalic; }
            set { m_fontBoldItalic = value; }
        }

        /// <summary>
        /// Public entry point that renders the whole SVG into this form. Passing -1 means
        /// RenderChildNodes does not take its fallback of drawing without a positive size.
        /// </summary>
        public void RenderSvgDrawing()
        {
            RenderSvgDrawing(-1);
        }

        /// <summary>
        /// Renders at most once per instance. The flag is set before drawing, so a second call does
        /// nothing, even after a first call that failed. A positive xFreeLayout lets
        /// RenderChildNodes draw the children when no positive width and height can be derived.
        /// </summary>
        internal void RenderSvgDrawing(int xFreeLayout)
        {
            if (!m_isRendered)
            {
                m_isRendered = true;
                RenderChildNodes(m_xDoc.Root, xFreeLayout);
            }
        }

        /// <summary>
        /// Sizes the form from the root's width, height and viewBox, then draws every child of the
        /// root. Worked example: width 400, height 100 and viewBox "0 0 200 100" give a BBox of 400
        /// by 100. The uniform scale is min(400/200, 100/100) = 1, and a 200 by 100 template
        /// receives the children.
        /// </summary>
        private void RenderChildNodes(XmlNode xParent, int valuesPosition)
        {
            double minX, minY, maxX, maxY;
            double width, height;
            minX = minY = maxX = maxY = 0;

            bool isWidthPercentage = false;
            bool isHeightPercentage = false;
            // Width and height default to 0 when absent. The out flags show whether each value was
            // written as a percentage; percentages are resolved against the viewBox extent below.
            width = SvgParsingHelper.ReadLength(xParent, m_names.GetName("width"), 0, out isWidthPercentage);
            height = SvgParsingHelper.ReadLength(xParent, m_names.GetName("height"), 0, out isHeightPercentage);

            string wStrVal = "";
            // TryGetValue leaves wStrVal null when viewBox is absent. That skips viewBox parsing
            // and keeps all four bounds at 0.
            bool bret = xParent.Attributes.TryGetValue(m_names.GetName("viewBox"), out wStrVal);
            if (wStrVal != null)
            {
                // Values may be separated by spaces, commas or both, because empty entries are
                // dropped. Fewer than four values leave the bounds at 0.
                string[] vals = wStrVal.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (vals.Length >= 4)
                {
                    bool xMinparsed, xMaxParsed, yMinParsed, yMaxParsed;
                    // The third and fourth values are stored as maxX and maxY, and the extent is
                    // taken as their difference from the first two, so "0 0 200 100" yields 200 by
                    // 100. A value that fails to parse becomes 0, because TryParse sets its out
                    // value to 0 on failure.
                    xMinparsed = double.TryParse(vals[0], NumberStyles.Float, CultureInfo.InvariantCulture, out minX);
                    yMinParsed = double.TryParse(vals[1], NumberStyles.Float, CultureInfo.InvariantCulture, out minY);
                    xMaxParsed = double.TryParse(vals[2], NumberStyles.Float, CultureInfo.InvariantCulture, out maxX);
                    yMaxParsed = double.TryParse(vals[3], NumberStyles.Float, CultureInfo.InvariantCulture, out maxY);
                }
            }

            // A missing or non-positive width falls back to the viewBox extent. A percentage width
            // is that share of the extent, so 50% with an extent of 200 gives 100.
            if (width <= 0)
            {
                width = (maxX - minX);
            }
            else if (isWidthPercentage)
            {
                width = (width * (maxX - minX) / 100);
            }

            // Height follows the same rules as width, using the vertical extent.
            if (height <= 0)
            {
                height = (maxY - minY);
            }
            else if (isHeightPercentage)
            {
                height = (height * (maxY - minY) / 100);
            }


            //content stream
            if (((width > 0) && (height > 0)) || (valuesPosition > 0))
            {
                if ((width > 0) && (height > 0))
                {
                    //set form size
                    PdfCosArray bbox = new PdfCosArray(new double[] { 0, 0, width, height });
                    // The BBox is built from the derived size, starting at the origin. It replaces
                    // the 1 by 1 size given to the base constructor.
                    this.contentStreamContainer[PdfNames.BBox] = bbox;

                    //create render stream
                    this.Graphics.SearchPlugin.InternalStream = new PdfBlockStream();

                    //fixed size for page
                    PdfOperatorWriter.WritePageRotationTransform(this.Graphics.SearchPlugin.InternalStream, 0, 0, width, height, 0);
                }

                // By default the children are drawn straight into this form's graphics at the
                // derived size. The scaling block below may swap both for a template.
                PdfGraphics graphic = this.Graphics;
                PdfSize initSize = new PdfSize(width, height);

                //scale
                if (((maxX - minX) > 0) && ((maxY - minY) > 0))
                {
                    // The smaller of the two ratios is used so the whole viewBox fits inside the
                    // form without distortion. With width 300, height 300 and a 100 by 50 viewBox,
                    // the scale is min(3, 6) = 3.
                    double pageScratch = Math.Min(width / (maxX - minX), height / (maxY - minY));
                    this.Graphics.ScaleTransform(pageScratch, pageScratch);


                    //draw to template
                    PdfFormXObject fTemp = new PdfFormXObject((maxX - minX), (maxY - minY));
                    // The template is placed at the origin at its own size, under the scale just
                    // applied. Later drawing goes into the template, so the children work in
                    // viewBox units.
                    this.Graphics.DrawFormXObject(fTemp, 0, 0, fTemp.Width, fTemp.Height);
                    graphic = fTemp.Graphics;
                    initSize = new PdfSize(fTemp.Width, fTemp.Height);
                }

                // Each direct child goes through RenderNode, including text and defs nodes;
                // RenderNode skips the ones that produce no output.
                for (int i = 0; i < xParent.ChildNodes.Count; i++)
                {
                    RenderNode(graphic, xParent.ChildNodes[i], initSize);
                }
            }
        }

        /// <summary>
        /// Recursive walker for one element. DrawStart opens any state the element needs, DrawNode
        /// draws it and may return a new size for percentages, the children are rendered with that
        /// size, and DrawEnd closes the state. The order matters because End restores what Start
        /// saved, so children inherit the element's transform, clip and opacity.
        /// </summary>
        private void RenderNode(PdfGraphics cGfx, XmlNode currentRecord, PdfSize currentSize)
        {
            // Character content is read by RenderText through the parent element, so a text node
            // produces nothing here.
            if (currentRecord.Type == XmlNodeType.Text)
            {
                return;
            }

            // Definitions and clip paths are drawn only through references. A use element resolves
            // into them here, and SetClipPath reads clip path children directly.
            if ((currentRecord.Name.Value == "defs") || (currentRecord.Name.Value == "clipPath"))
            {
                return;
            }

            //process link
            if (currentRecord.Name.Value == "use")
            {
                // The use element is replaced by the node its xlink:href names, so the use
                // element's own attributes are not consulted. When the lookup yields null, nothing
                // is drawn for this element.
                currentRecord = SvgParsingHelper.FindReferencedNode(currentRecord, m_names.GetName("xlink:href"));
            }

            if (currentRecord != null)
            {
                DrawStart(cGfx, currentRecord);
                // Only an svg element changes the size; other elements pass the incoming size
                // through to their children.
                currentSize = DrawNode(cGfx, currentRecord, currentSize);

                //draw child nodes
                for (int i = 0; i < currentRecord.ChildNodes.Count; i++)
                {
                    RenderNode(cGfx, currentRecord.ChildNodes[i], currentSize);
                }

                DrawEnd(cGfx, currentRecord);
            }
        }

        /// <summary>
        /// Dispatches the opening step by element name. Both g and svg save the graphics state
        /// unconditionally, while shapes, images and text use PushWrapper, which saves only when
        /// needed. Names with no case here, such as tspan, do nothing.
        /// </summary>
        private void DrawStart(PdfGraphics cGfx, XmlNode currentRecord)
        {
            switch (currentRecord.Name.LocalName)
            {
                case "svg":
                    BeginSvg(cGfx, currentRecord);
                    break;
                case "g":
                    BeginGroup(cGfx, currentRecord);
                    break;
                case "rect":
                    BeginRect(cGfx, currentRecord);
                    break;
                case "circle":
                    BeginCircle(cGfx, currentRecord);
                    break;
                case "ellipse":
                    BeginEllipse(cGfx, currentRecord);
                    break;
                case "line":
                    BeginLine(cGfx, currentRecord);
                    break;
                case "polygon":
                    BeginPolygon(cGfx, currentRecord);
                    break;
                case "polyline":
                    BeginPolygon(cGfx, currentRecord);
                    break;
                case "path":
                    BeginPath(cGfx, currentRecord);
                    break;
                case "image":
                    BeginImage(cGfx, currentRecord);
                    break;
                case "text":
                    BeginText(cGfx, currentRecord);
                    break;
            }
        }

        /// <summary>
        /// Draws the element itself. There is no case for g, because a group draws only through its
        /// children. Returns the size the children use to resolve percentages; only a nested svg
        /// replaces it.
        /// </summary>
        private PdfSize DrawNode(PdfGraphics cGfx, XmlNode currentRecord, PdfSize currentSize)
        {
            switch (currentRecord.Name.LocalName)
            {
                case "svg":
                    currentSize = RenderSvg(cGfx, currentRecord);
                    break;
                case "image":
                    RenderImage(cGfx, currentRecord);
                    break;
                case "rect":
                    RenderRect(cGfx, currentRecord, currentSize);
                    break;
                case "circle":
                    RenderCircle(cGfx, currentRecord);
                    break;
                case "ellipse":
                    RenderEllipse(cGfx, currentRecord);
                    break;
                case "line":
                    RenderLine(cGfx, currentRecord);
                    break;
                case "polygon":
                    RenderPolygon(cGfx, currentRecord, true);
                    break;
                case "polyline":
                    RenderPolygon(cGfx, currentRecord, false);
                    break;
                case "path":
                    RenderPath(cGfx, currentRecord);
                    break;
                case "text":
                    RenderText(cGfx, currentRecord, currentSize);
                    break;
            }

            return currentSize;
        }

        /// <summary>
        /// Closing step that matches DrawStart case for case, so every state opened there is
        /// closed. Polyline shares the polygon pair.
        /// </summary>
        private void DrawEnd(PdfGraphics cGfx, XmlNode currentRecord)
        {
            switch (currentRecord.Name.LocalName)
            {
                case "svg":
                    EndSvg(cGfx, currentRecord);
                    break;
                case "g":
                    EndGroup(cGfx, currentRecord);
                    break;
                case "rect":
                    EndRect(cGfx, currentRecord);
                    break;
                case "circle":
                    EndCircle(cGfx, currentRecord);
                    break;
                case "ellipse":
                    EndEllipse(cGfx, currentRecord);
                    break;
                case "line":
                    EndLine(cGfx, currentRecord);
                    break;
                case "polygon":
                    EndPolygon(cGfx, currentRecord);
                    break;
                case "polyline":
                    EndPolygon(cGfx, currentRecord);
                    break;
                case "path":
                    EndPath(cGfx, currentRecord);
                    break;
                case "image":
                    EndImage(cGfx, currentRecord);
                    break;
                case "text":
                    EndText(cGfx, currentRecord);
                    break;
            }
        }

        /// <summary>
        /// Opens a group: saves the state unconditionally, appends the group's transform to the
        /// current matrix, and clips if a clip-path is referenced. The clip is set after the
        /// transform, so its coordinates are in the group's space. EndGroup's restore undoes all
        /// three.
        /// </summary>
        private void BeginGroup(PdfGraphics cGfx, XmlNode markItem)
        {
            cGfx.SaveGraphicsState();

            PdfMatrix rTransform = SvgParsingHelper.ReadTransform(markItem, m_names.GetName("transform"));
            if (rTransform != null)
            {
                cGfx.MultiplyTransform(rTransform.M11, rTransform.M12, rTransform.M21, rTransform.M22, rTransform.TX, rTransform.TY);
            }

            XmlNode clipPath = SvgParsingHelper.FindClipPath(markItem, m_names.GetName("clip-path"));
            if (clipPath != null)
            {
                SetClipPath(cGfx, markItem, clipPath);
            }
        }

        /// <summary>
        /// Restores unconditionally, pairing with the unconditional save in BeginGroup.
        /// </summary>
        private void EndGroup(PdfGraphics cGfx, XmlNode markItem)
        {
            cGfx.RestoreGraphicsState();
        }

        /// <summary>
        /// Saves the state for a nested svg before RenderSvg adds its clip and viewBox transform,
        /// so EndSvg removes them all.
        /// </summary>
        private void BeginSvg(PdfGraphics cGfx, XmlNode markItem)
        {
            cGfx.SaveGraphicsState();

            XmlNode clipPath = SvgParsingHelper.FindClipPath(markItem, m_names.GetName("clip-path"));
            if (clipPath != null)
            {
                SetClipPath(cGfx, markItem, clipPath);
            }
        }

        /// <summary>
        /// Clips to the nested svg's width and height, maps its viewBox into that box, and returns
        /// width and height as the size for percentages in its children. The x and y attributes are
        /// not read. Without preserveAspectRatio, or with none, the viewBox is stretched separately
        /// on each axis. Otherwise a uniform meet or slice scale is applied, with an alignment
        /// offset.
        /// </summary>
        private PdfSize RenderSvg(PdfGraphics cGfx, XmlNode markItem)
        {
            double width, height;
            width = SvgParsingHelper.ReadLength(markItem, m_names.GetName("width"), 0);
            height = SvgParsingHelper.ReadLength(markItem, m_names.GetName("height"), 0);

            PdfPath sPath = new PdfPath();
            sPath.AddRectangle(0, 0, width, height);
            // The clip is set before any scaling, so it stays in the parent's units. A missing
            // width or height gives a zero-size clip.
            cGfx.SetClip(sPath);

            string wStrVal = "";
            markItem.Attributes.TryGetValue(m_names.GetName("viewBox"), out wStrVal);
            if (wStrVal != null)
            {
                string[] vals = wStrVal.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                // A viewBox with fewer than four values returns without any viewBox transform; the
                // null check does the same for an absent viewBox.
                if (vals.Length < 4)
                {
                    return new PdfSize(width, height);
                }

                double vMinX, vMaxX, vMinY, vMaxY;
                vMinX = vMinY = vMaxX = vMaxY = 0;
                double.TryParse(vals[0], NumberStyles.Float, CultureInfo.InvariantCulture, out vMinX);
                double.TryParse(vals[1], NumberStyles.Float, CultureInfo.InvariantCulture, out vMinY);
                double.TryParse(vals[2], NumberStyles.Float, CultureInfo.InvariantCulture, out vMaxX);
                double.TryParse(vals[3], NumberStyles.Float, CultureInfo.InvariantCulture, out vMaxY);

                // As in RenderChildNodes, the third and fourth values are used as maxima. A
                // non-positive extent skips all scaling.
                if (((vMaxX - vMinX) > 0) && ((vMaxY - vMinY) > 0))
                {
                    double vWidth = (vMaxX - vMinX);
                    double vHeight = (vMaxY - vMinY);

                    //default values
                    bool slice = true;
                    //parse preserveAspectRatio
                    string alignMent = "";
                    // Without this attribute, slice stays true, and the non-uniform stretch below
                    // is applied.
                    markItem.Attributes.TryGetValue(m_names.GetName("preserveAspectRatio"), out alignMent);
                    if (alignMent != null)
                    {
                        // The value is split on single spaces, so the token count decides the
                        // layout. Three tokens are read as defer, align and meetOrSlice. Two are
                        // either defer plus align, or align plus meetOrSlice. One is align alone.
                        string[] PreserveAspectRatio = alignMent.Split(new char[] { ' ' });
                        string align = "none";
                        string meetOrSlice = "meet"; //default values
                        if (PreserveAspectRatio.Length >= 3)
                        {
                            align = PreserveAspectRatio[1].Trim();
                            meetOrSlice = PreserveAspectRatio[2].Trim();
                        }
                        else if (PreserveAspectRatio.Length == 2)
                        {
                            if (PreserveAspectRatio[0].Trim() == "defer")
                            {
                                align = PreserveAspectRatio[1].Trim();
                            }
                            else
                            {
                                align = PreserveAspectRatio[0].Trim();
                                meetOrSlice = PreserveAspectRatio[1].Trim();
                            }
                        }
                        else if (PreserveAspectRatio.Length == 1)
                        {
                            align = PreserveAspectRatio[0].Trim();
                        }

                        // Any align other than none or empty switches to uniform scaling, and
                        // clearing slice skips the stretch below. An unrecognised align still
                        // scales uniformly but adds no offset.
                        if ((align != "none") && (align != ""))
                        {
                            slice = false;

                            // Comparing the viewBox aspect ratio x1 with the box ratio chooses the
                            // axis that gets the leftover space. With width 100, height 200 and a
                            // 100 by 100 viewBox, x1 = 1 exceeds 0.5, so under meet the scale is
                            // min(1, 2) = 1 and the spare 100 units are vertical.
                            double DraftOrientation = width / height;
                            double x1 = vWidth / vHeight;

                            double xScale = width / vWidth;
                            double yScale = height / vHeight;

                            if (x1 > DraftOrientation)
                            {

                                if (meetOrSlice == "meet")
                                {
                                    // Meet uses the smaller scale so the viewBox fits. In this
                                    // branch the spare space is vertical, so the offsets move the
                                    // content down only. In the example above, xMidYMid translates
                                    // by (200 - 100) / 2 = 50.
                                    double Scale = Math.Min(xScale, yScale);

                                    switch (align)
                                    {
                                        case "xMinYMin":
                                            break;
                                        case "xMinYMid":
                                            cGfx.TranslateTransform(0, (height - (Scale * vHeight)) / 2);
                                            break;
                                        case "xMinYMax":
                                            cGfx.TranslateTransform(0, height - (Scale * vHeight));
                                            break;
                                        case "xMidYMin":
                                            break;
                                        case "xMidYMid":
                                            cGfx.TranslateTransform(0, (height - (Scale * vHeight)) / 2);
                                            break;
                                        case "xMidYMax":
                                            cGfx.TranslateTransform(0, height - (Scale * vHeight));
                                            break;
                                        case "xMaxYMin":
                                            break;
                                        case "xMaxYMid":
                                            cGfx.TranslateTransform(0, (height - (Scale * vHeight)) / 2);
                                            break;
                                        case "xMaxYMax":
                                            cGfx.TranslateTransform(0, height - (Scale * vHeight));
                                            break;
                                    }

                                    // The translation is applied before the scale, so the offset
                                    // is in the parent's units; the scale then maps viewBox units.
                                    cGfx.ScaleTransform(Scale, Scale);
                                }
                                else // meet = 'slice'
                                {
                                    // Slice uses the larger scale so the viewBox covers the box.
                                    // Here the overflow is horizontal, so only x offsets are
                                    // applied, and they are zero or negative because Scale times
                                    // vWidth is at least width.
                                    double Scale = Math.Max(xScale, yScale);

                                    switch (align)
                                    {
                                        case "xMinYMin":
                                            break;
                                        case "xMinYMid":
                                            break;
                                        case "xMinYMax":
                                            break;
                                        case "xMidYMin":
                                            cGfx.TranslateTransform((width - (Scale * vWidth)) / 2, 0);
                                            break;
                                        case "xMidYMid":
                                            cGfx.TranslateTransform((width - (Scale * vWidth)) / 2, 0);
                                            break;
                                        case "xMidYMax":
                                            cGfx.TranslateTransform((width - (Scale * vWidth)) / 2, 0);
                                            break;
                                        case "xMaxYMin":
                                            cGfx.TranslateTransform((width - (Scale * vWidth)), 0);
                                            break;
                                        case "xMaxYMid":
                                            cGfx.TranslateTransform((width - (Scale * vWidth)), 0);
                                            break;
                                        case "xMaxYMax":
                                            cGfx.TranslateTransform((width - (Scale * vWidth)), 0);
                                            break;
                                    }

                                    cGfx.ScaleTransform(Scale, Scale);
                                }
                            }
                            else
                            {
                                // Here the viewBox is no wider in proportion than the box.
                                // Example: width 200, height 100 and a 100 by 100 viewBox give a
                                // meet scale of min(2, 1) = 1, which leaves 100 spare units
                                // across; xMidYMid shifts right by (200 - 100) / 2 = 50.
                                if (meetOrSlice == "meet")
                                {
                                    double Scale = Math.Min(xScale, yScale);

                                    switch (align)
                                    {
                                        case "xMinYMin":
                                            break;
                                        case "xMinYMid":
                                            break;
                                        case "xMinYMax":
                                            break;
                                        case "xMidYMin":
                                            cGfx.TranslateTransform((width - (Scale * vWidth)) / 2, 0);
                                            break;
                                        case "xMidYMid":
                                            cGfx.TranslateTransform((width - (Scale * vWidth)) / 2, 0);
                                            break;
                                        case "xMidYMax":
                                            cGfx.TranslateTransform((width - (Scale * vWidth)) / 2, 0);
                                            break;
                                        case "xMaxYMin":
                                            cGfx.TranslateTransform((width - (Scale * vWidth)), 0);
                                            break;
                                        case "xMaxYMid":
                                            cGfx.TranslateTransform((width - (Scale * vWidth)), 0);
                                            break;
                                        case "xMaxYMax":
                                            cGfx.TranslateTransform((width - (Scale * vWidth)), 0);
                                            break;
                                    }

                                    cGfx.ScaleTransform(Scale, Scale);
                                }
                                else // meet = 'slice'
                                {
                                    // Slice in this branch takes max(xScale, yScale), so the
                                    // content overflows vertically. Offsets are therefore applied
                                    // on y only, and they are zero or negative.
                                    double Scale = Math.Max(xScale, yScale);

                                    switch (align)
                                    {
                                        case "xMinYMin":
                                            break;
                                        case "xMidYMin":
                                            break;
                                        case "xMaxYMin":
                                            break;
                                        case "xMinYMid":
                                            cGfx.TranslateTransform(0, (height - (Scale * vHeight)) / 2);
                                            break;
                                        case "xMidYMid":
                                            cGfx.TranslateTransform(0, (height - (Scale * vHeight)) / 2);
                                            break;
                                        case "xMaxYMid":
                                            cGfx.TranslateTransform(0, (height - (Scale * vHeight)) / 2);
                                            break;
                                        case "xMinYMax":
                                            cGfx.TranslateTransform(0, height - (Scale * vHeight));
                                            break;
                                        case "xMidYMax":
                                            cGfx.TranslateTransform(0, height - (Scale * vHeight));
                                            break;
                                        case "xMaxYMax":
                                            cGfx.TranslateTransform(0, height - (Scale * vHeight));
                                            break;
                                    }

                                    cGfx.ScaleTransform(Scale, Scale);
                                }
                            }
                        }
                    }

                    // Stretch case: each axis is scaled on its own. For example, a 200 by 100 box
                    // with a 100 by 100 viewBox scales x by 2 and y by 1.
                    if (slice)
                    {
                        cGfx.ScaleTransform(width / (vMaxX - vMinX), height / (vMaxY - vMinY));
                    }
                }
            }

            // The nested svg's width and height are returned, not the viewBox size, so children
            // resolve percentage lengths against them.
            return new PdfSize(width, height);
        }

        /// <summary>
        /// Pairs with the save in BeginSvg, removing the clip and the viewBox transform.
        /// </summary>
        private void EndSvg(PdfGraphics cGfx, XmlNode markItem)
        {
            cGfx.RestoreGraphicsState();
        }

        /// <summary>
        /// Opens the per-element state for a rect. Every shape, image and text element uses this
        /// same PushWrapper and PopWrapper pair.
        /// </summary>
        private void BeginRect(PdfGraphics cGfx, XmlNode markItem)
        {
            PushWrapper(cGfx, markItem);
        }

        /// <summary>
        /// Draws a rect. Percentages in x, y, width and height are resolved against the size passed
        /// down from the nearest svg; corner radii are read without a percentage flag. A
        /// non-positive width or height draws nothing, although pen and brush are still read.
        /// </summary>
        private void RenderRect(PdfGraphics cGfx, XmlNode markItem, PdfSize currentSize)
        {
            bool isXpercentage = false;
            double x = SvgParsingHelper.ReadLength(markItem, m_names.GetName("x"), 0, out isXpercentage);
            if (isXpercentage)
            {
                x = x * currentSize.Width / 100;
            }

            bool isYpercentage = false;
            double y = SvgParsingHelper.ReadLength(markItem, m_names.GetName("y"), 0, out isYpercentage);
            if (isYpercentage)
            {
                y = y * currentSize.Height / 100;
            }

            bool isWidthpercentage = false;
            double width = SvgParsingHelper.ReadLength(markItem, m_names.GetName("width"), 0, out isWidthpercentage);
            if (isWidthpercentage)
            {
                width = width * currentSize.Width / 100;
            }

            bool isHeightpercentage = false;
            double height = SvgParsingHelper.ReadLength(markItem, m_names.GetName("height"), 0, out isHeightpercentage);
            if (isHeightpercentage)
            {
                height = height * currentSize.Height / 100;
            }

            double rx = SvgParsingHelper.ReadLength(markItem, m_names.GetName("rx"), 0);
            double ry = SvgParsingHelper.ReadLength(markItem, m_names.GetName("ry"), 0);

            PdfPen pen = null;
            PdfBrush brush = null;
            // The rectangle is passed to ReadPenAndBrush together with the stroke and fill
            // attribute names, before the size check.
            SvgParsingHelper.ReadPenAndBrush(markItem, m_names.GetName("stroke"), m_names.GetName("fill"), new PdfVisualRectangle(x, y, width, height), out pen, out brush);

            if ((width > 0) && (height > 0))
            {
                // If only one radius is given, it is copied to the other; each radius is then
                // clamped to half its side and passed doubled. Example: width 40, height 100, rx
                // 30 and no ry give ry = 30 and rx clamped to 20, so 40 and 60 are passed.
                if ((rx > 0) || (ry > 0))
                {
                    if (rx <= 0)
                    {
                        rx = ry;
                    }

                    if (ry <= 0)
                    {
                        ry = rx;
                    }

                    if (rx > width / 2)
                    {
                        rx = width / 2;
                    }

                    if (ry > height / 2)
                    {
                        ry = height / 2;
                    }

                    cGfx.DrawRoundRectangle(pen, brush, x, y, width, height, rx * 2, ry * 2);
                }
                else
                {
                    cGfx.DrawRectangle(pen, brush, x, y, width, height);
                }
            }
        }

        /// <summary>
        /// Restores the state only if BeginRect saved it.
        /// </summary>
        private void EndRect(PdfGraphics cGfx, XmlNode markItem)
        {
            PopWrapper(cGfx, markItem);
        }

        private void BeginCircle(PdfGraphics cGfx, XmlNode markItem)
        {
            PushWrapper(cGfx, markItem);
        }

        /// <summary>
        /// Draws a circle as an ellipse in its bounding square; an r of 0 or less draws nothing.
        /// Example: cx 50, cy 40 and r 10 give a 20 by 20 box at (40, 30).
        /// </summary>
        private void RenderCircle(PdfGraphics cGfx, XmlNode markItem)
        {
            double cx = SvgParsingHelper.ReadLength(markItem, m_names.GetName("cx"), 0);
            double cy = SvgParsingHelper.ReadLength(markItem, m_names.GetName("cy"), 0);
            double r = SvgParsingHelper.ReadLength(markItem, m_names.GetName("r"), 0);

            PdfPen pen = null;
            PdfBrush brush = null;
            SvgParsingHelper.ReadPenAndBrush(markItem, m_names.GetName("stroke"), m_names.GetName("fill"), new PdfVisualRectangle(cx - r, cy - r, 2 * r, 2 * r), out pen, out brush);

            if (r > 0)
            {
                cGfx.DrawEllipse(pen, brush, cx - r, cy - r, 2 * r, 2 * r);
            }
        }

        private void EndCircle(PdfGraphics cGfx, XmlNode markItem)
        {
            PopWrapper(cGfx, markItem);
        }

        private void BeginEllipse(PdfGraphics cGfx, XmlNode markItem)
        {
            PushWrapper(cGfx, markItem);
        }

        /// <summary>
        /// Draws an ellipse in the box from (cx - rx, cy - ry) with size 2rx by 2ry. Only rx is
        /// tested for a positive value, so a zero ry still reaches DrawEllipse.
        /// </summary>
        private void RenderEllipse(PdfGraphics cGfx, XmlNode markItem)
        {
            double cx = SvgParsingHelper.ReadLength(markItem, m_names.GetName("cx"), 0);
            double cy = SvgParsingHelper.ReadLength(markItem, m_names.GetName("cy"), 0);
            double rx = SvgParsingHelper.ReadLength(markItem, m_names.GetName("rx"), 0);
            double ry = SvgParsingHelper.ReadLength(markItem, m_names.GetName("ry"), 0);

            PdfPen pen = null;
            PdfBrush brush = null;
            SvgParsingHelper.ReadPenAndBrush(markItem, m_names.GetName("stroke"), m_names.GetName("fill"), new PdfVisualRectangle(cx - rx, cy - ry, 2 * rx, 2 * ry), out pen, out brush);

            if (rx > 0)
            {
                cGfx.DrawEllipse(pen, brush, cx - rx, cy - ry, 2 * rx, 2 * ry);
            }
        }

        private void EndEllipse(PdfGraphics cGfx, XmlNode markItem)
        {
            PopWrapper(cGfx, markItem);
        }

        private void BeginLine(PdfGraphics cGfx, XmlNode markItem)
        {
            PushWrapper(cGfx, markItem);
        }

        /// <summary>
        /// Draws a line with the pen only. Min and Max normalise the bounding box so its size is
        /// non-negative whatever the point order: (10, 50) to (30, 20) gives a box at (10, 20) of
        /// 20 by 30.
        /// </summary>
        private void RenderLine(PdfGraphics cGfx, XmlNode markItem)
        {
            double x1 = SvgParsingHelper.ReadLength(markItem, m_names.GetName("x1"), 0);
            double y1 = SvgParsingHelper.ReadLength(markItem, m_names.GetName("y1"), 0);
            double x2 = SvgParsingHelper.ReadLength(markItem, m_names.GetName("x2"), 0);
            double y2 = SvgParsingHelper.ReadLength(markItem, m_names.GetName("y2"), 0);

            double minx = Math.Min(x1, x2);
            double maxx = Math.Max(x1, x2);
            double miny = Math.Min(y1, y2);
            double maxy = Math.Max(y1, y2);

            PdfPen pen = null;
            PdfBrush brush = null;
            SvgParsingHelper.ReadPenAndBrush(markItem, m_names.GetName("stroke"), m_names.GetName("fill"), new PdfVisualRectangle(minx, miny, maxx - minx, maxy - miny), out pen, out brush);
            // DrawLine receives whatever pen was read; the brush read above is not used.
            cGfx.DrawLine(pen, x1, y1, x2, y2);
        }

        private void EndLine(PdfGraphics cGfx, XmlNode markItem)
        {
            PopWrapper(cGfx, markItem);
        }

        private void BeginPolygon(PdfGraphics cGfx, XmlNode markItem)
        {
            PushWrapper(cGfx, markItem);
        }

        /// <summary>
        /// Builds one subpath from the points attribute and draws it. A polygon closes the subpath
        /// and a polyline leaves it open. A missing attribute gives an empty path, which is still
        /// passed to DrawPath.
        /// </summary>
        private void RenderPolygon(PdfGraphics cGfx, XmlNode markItem, bool closePath)
        {
            PdfPath sPath = new PdfPath();
            string points = "";
            if (markItem.Attributes.ContainsKey(m_names.GetName("points")))
            {
                points = markItem.Attributes[m_names.GetName("points")];
            }

            // Tokens are separated by whitespace, and each token is then split on a comma, so
            // "10,20 30,40" gives two points. A token without a comma, as in "10 20", supplies x
            // only with y = 0, and an unparsable number becomes 0.
            string[] pointsValue = points.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            bool isFirst = true;
            for (int i = 0; i < pointsValue.Length; i++)
            {
                string[] xy = pointsValue[i].Split(new char[] { ',' });

                double x = 0;
                bool bret = double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
                double y = 0;
                if (xy.Length > 1)
                {
                    bret = double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
                }

                // The first point starts the subpath, and each later point adds a line to it.
                if (isFirst)
                {
                    sPath.StartSubpath(x, y);
                    isFirst = false;
                }
                else
                {
                    sPath.AddLineTo(x, y);
                }
            }

            if (closePath)
            {
                sPath.CloseSubpath();
            }

            PdfPen pen = null;
            PdfBrush brush = null;
            // The path's SplitQueue value is passed to ReadPenAndBrush where the other shapes pass
            // their bounding rectangle.
            SvgParsingHelper.ReadPenAndBrush(markItem, m_names.GetName("stroke"), m_names.GetName("fill"), sPath.SplitQueue, out pen, out brush);
            cGfx.DrawPath(pen, brush, sPath);
        }

        private void EndPolygon(PdfGraphics cGfx, XmlNode markItem)
        {
            PopWrapper(cGfx, markItem);
        }

        private void BeginPath(PdfGraphics cGfx, XmlNode markItem)
        {
            PushWrapper(cGfx, markItem);
        }

        /// <summary>
        /// Draws a path element. The stroke-opacity and fill-opacity style values are applied in an
        /// extra saved state around this one draw, on top of any state PushWrapper set. A missing
        /// or empty d returns before pen and brush are read.
        /// </summary>
        private void RenderPath(PdfGraphics cGfx, XmlNode markItem)
        {
            //default opacity
            string fillO = SvgParsingHelper.GetStyleValue(markItem, m_names.GetName("stroke-opacity"));
            double strokeopacity = 1;
            if (fillO.Length > 0)
            {
                bool percentage = false;
                // A percentage value is divided by 100, so 50% gives 0.5; a plain number is used
                // as it is.
                strokeopacity = SvgParsingHelper.ParseLength(fillO, strokeopacity, out percentage);
                if (percentage)
                {
                    strokeopacity /= 100;
                }
            }

            string fillO2 = SvgParsingHelper.GetStyleValue(markItem, m_names.GetName("fill-opacity"));
            double fillopacity = 1;
            if (fillO2.Length > 0)
            {
                bool percentage = false;
                fillopacity = SvgParsingHelper.ParseLength(fillO2, fillopacity, out percentage);
                if (percentage)
                {
                    fillopacity /= 100;
                }
            }

            PdfExtendedGraphicState opacity = null;
            // The extended state is created only when an opacity is below 1. Both alphas are then
            // set, and the unchanged one stays at 1.
            if ((strokeopacity < 1) || (fillopacity < 1))
            {
                opacity = new PdfExtendedGraphicState();
                opacity.StrokeAlpha = strokeopacity;
                opacity.FillAlpha = fillopacity;
            }

            string d = "";
            if (markItem.Attributes.ContainsKey(m_names.GetName("d")))
            {
                d = markItem.Attributes[m_names.GetName("d")];
            }

            if (d.Length == 0)
            {
                return;
            }

            PdfPath cPath = new PdfPath();
            // ParsePath appends the commands of d to the empty path.
            ParsePath(cPath, d);

            PdfPen pen = null;
            PdfBrush brush = null;
            SvgParsingHelper.ReadPenAndBrush(markItem, m_names.GetName("stroke"), m_names.GetName("fill"), cPath.SplitQueue, out pen, out brush);

            //push
            if (opacity != null)
            {
                // The save and restore bracket only DrawPath, so the alpha does not reach sibling
                // or child elements.
                cGfx.SaveGraphicsState();
                cGfx.SetExtendedGraphicState(opacity);
            }

            cGfx.DrawPath(pen, brush, cPath);

            if (opacity != null)
            {
                cGfx.RestoreGraphicsState();
            }
        }

        /// <summary>
        /// Tokenises SVG path data character by character and passes each command, with its
        /// numbers, to SetPath. A number is built as an integer in val, and preVal counts its
        /// decimal places as a power of ten, so 12.5 becomes 125 / 10. Command letters, Z,
        /// whitespace, commas, a minus after digits and a second decimal point end the current
        /// number. Characters matched by no branch are skipped.
        /// </summary>
        private void ParsePath(PdfPath cPath, string d)
        {
            char cmd = '\0';
            // Holds the numeric arguments of the current command; PushPathValue grows the array
            // when a command carries more values.
            double[] pStack = new double[65536];
            int sIndex = 0;

            // dotPresent is set by each digit and marks a number in progress. Separators push a
            // value only when it is set, so separators in a row push nothing.
            bool dotPresent = false;
            bool expPresent = false;
            // Once an e is seen, exp holds the mantissa and val collects the exponent; the result
            // is exp times 10 to the power val. Example: for 1.5e-3, the e sets exp = 1.5, the
            // minus and 3 give val = -3, and 1.5 × 10^-3 = 0.0015.
            double exp = 0;
            double val = 0;
            int numberSign = 1;
            // preVal starts at 1 and is multiplied by 10 for each digit after the decimal point;
            // preValPresent records that a point has been seen.
            double preVal = 1;
            bool preValPresent = false;

            for (int i = 0; i < d.Length; i++)
            {
                // A command letter first flushes any pending number, then runs the previous
                // command with the values collected so far, and finally makes this letter current.
                // For the first letter, the previous command is the null character, which SetPath
                // ignores.
                if ((d[i] == 'M') || (d[i] == 'm') || (d[i] == 'L') || (d[i] == 'l') || (d[i] == 'H') || (d[i] == 'h') || (d[i] == 'V') || (d[i] == 'v') ||
                    (d[i] == 'C') || (d[i] == 'c') || (d[i] == 'S') || (d[i] == 's') || (d[i] == 'Q') || (d[i] == 'q') || (d[i] == 'T') || (d[i] == 't') ||
                    (d[i] == 'A') || (d[i] == 'a'))
                {
                    if (dotPresent)
                    {
                        val = numberSign * val / preVal;
                        if (expPresent)
                        {
                            val = exp * Math.Pow(10, val);
                        }
                        pStack = PushPathValue(pStack, sIndex, val);
                        sIndex++;
                        val = 0;
                        numberSign = 1;
                        preVal = 1;
                        preValPresent = false;
                    }

                    //disable params parsing for each command
                    dotPresent = false;
                    expPresent = false;

                    //drawing command
                    SetPath(cPath, cmd, pStack, sIndex);
                    cmd = d[i];
                    sIndex = 0;
                }

                // Z or z flushes the pending number, runs the current command and then closes the
                // subpath. cmd returns to the null character, so numbers after Z without a new
                // letter are collected but then ignored by SetPath.
                if ((d[i] == 'Z') || (d[i] == 'z'))
                {
                    if (dotPresent)
                    {
                        val = numberSign * val / preVal;
                        if (expPresent)
                        {
                            val = exp * Math.Pow(10, val);
                        }
                        pStack = PushPathValue(pStack, sIndex, val);
                        sIndex++;
                        val = 0;
                        numberSign = 1;
                        preVal = 1;
                        preValPresent = false;
                    }

                    //disable params parsing for each command
                    dotPresent = false;
                    expPresent = false;

                    //draw last command
                    SetPath(cPath, cmd, pStack, sIndex);

                    sIndex = 0;
                    cmd = '\0';

                    //close the subpath
                    cPath.CloseSubpath();
                }

                // A separator ends a number only when digits were read, and it also ends exponent
                // mode.
                if ((d[i] == ' ') || (d[i] == ',') || (d[i] == '\t') || (d[i] == '\n') || (d[i] == '\r'))
                {
                    if (dotPresent)
                    {
                        val = numberSign * val / preVal;
                        if (expPresent)
                        {
                            val = exp * Math.Pow(10, val);
                        }
                        pStack = PushPathValue(pStack, sIndex, val);
                        sIndex++;
                        val = 0;
                        numberSign = 1;
                        preVal = 1;
                        preValPresent = false;
                    }

                    dotPresent = false;
                    expPresent = false;
                }

                // Digits always extend val and skip the remaining checks; after a decimal point,
                // each digit also multiplies preVal by 10.
                if (('0' <= d[i]) && (d[i] <= '9'))
                {
                    dotPresent = true;
                    val = (val * 10) + (d[i] - '0');

                    if (preValPresent)
                    {
                        preVal *= 10;
                    }

                    continue;
                }

                // A minus after the digits of a mantissa ends that number and starts a negative
                // one, so 10-5 gives 10 and -5. After an e the sign belongs to the exponent
                // instead, because expPresent blocks the push.
                if (d[i] == '-')
                {
                    if (dotPresent && !expPresent)
                    {
                        // This push divides by preVal but applies no exponent, which is correct
                        // here because the guard above requires expPresent to be false.
                        pStack = PushPathValue(pStack, sIndex, numberSign * val / preVal);
                        sIndex++;
                        val = 0;
                        numberSign = 1;
                        preVal = 1;
                        preValPresent = false;
                    }

                    dotPresent = false;
                    numberSign = -1;

                    continue;
                }

                // The mantissa read so far moves into exp, and val restarts for the exponent
                // digits.
                if (d[i] == 'e')
                {
                    if (dotPresent)
                    {
                        exp = numberSign * val / preVal;
                        val = 0;
                        numberSign = 1;
                        preVal = 1;
                        preValPresent = false;
                    }

                    dotPresent = false;
                    expPresent = true;
                }

                // A point after a number that already has one starts a new number, so 0.5.5 gives
                // 0.5 and 0.5. Otherwise the point only marks that decimal places follow.
                if (d[i] == '.')
                {
                    if (dotPresent && !expPresent && preValPresent)
                    {
                        pStack = PushPathValue(pStack, sIndex, numberSign * val / preVal);
                        sIndex++;
                        val = 0;
                        numberSign = 1;
                        preVal = 1;
                    }

                    preValPresent = true;
                    dotPresent = false;
                }
            }

            // The last number in d has no trailing separator, so it is flushed here with the same
            // scaling and exponent rules.
            if (dotPresent)
            {
                val = numberSign * val / preVal;
                if (expPresent)
                {
                    val = exp * Math.Pow(10, val);
                }
                pStack = PushPathValue(pStack, sIndex, val);
                sIndex++;
                val = 0;
                numberSign = 1;
                preVal = 1;
                preValPresent = false;
            }

            //draw last command
            if (sIndex > 0)
            {
                // The final command runs only when it collected values; a trailing Z has already
                // reset sIndex to 0.
                SetPath(cPath, cmd, pStack, sIndex);
            }
        }

        /// <summary>
        /// Stores value at index, doubling the array when index reaches its length; Math.Max covers
        /// an index beyond the doubled size. Example: at index 65536, the 65536-element stack grows
        /// to 131072. Callers must keep the returned array, because Array.Resize replaces it.
        /// </summary>
        private static double[] PushPathValue(double[] stack, int index, double value)
        {
            if (index >= stack.Length)
            {
                Array.Resize(ref stack, Math.Max(stack.Length * 2, index + 1));
            }

            stack[index] = value;
            return stack;
        }

        /// <summary>
        /// Turns one command letter and its collected values into PdfPath calls. Values are
        /// consumed in groups whose size depends on the letter: 2 for M, L and T, 1 for H and V, 6
        /// for C, 4 for S and Q, and 7 for A, with the same sizes for the lowercase forms. Values
        /// left after the last full group are ignored, and a letter with no case adds nothing.
        /// Lowercase letters call different PdfPath methods from their uppercase forms.
        /// </summary>
        private void SetPath(PdfPath cPath, char cm, double[] pStack, int stackDepth)
        {
            switch (cm)
            {
                case 'M':
                    {
                        // The loop step equals the count, so this loop runs once when there are at
                        // least two values. The first pair starts a new subpath and later pairs
                        // are drawn as lines: M 0 0 10 0 10 10 starts at (0, 0) and adds lines to
                        // (10, 0) and (10, 10).
                        for (int i = 0; i < stackDepth - 1; i += stackDepth)
                        {
                            cPath.StartSubpath(pStack[i], pStack[i + 1]);
                        }

                        for (int i = 2; i < stackDepth - 1; i += 2)
                        {
                            cPath.AddLineTo(pStack[i], pStack[i + 1]);
                        }
                        break;
                    }
                case 'm':
                    {
                        // Same pairing as M: the first pair is passed to ChangePlugin and later
                        // pairs to JoinSymbol.
                        for (int i = 0; i < stackDepth - 1; i += stackDepth)
                        {
                            cPath.ChangePlugin(pStack[i], pStack[i + 1]);
                        }

                        for (int i = 2; i < stackDepth - 1; i += 2)
                        {
                            cPath.JoinSymbol(pStack[i], pStack[i + 1]);
                        }
                        break;
                    }
                case 'L':
                    {
                        // Pairs of values become lines; the stackDepth - 1 bound drops an odd
                        // value at the end.
                        for (int i = 0; i < stackDepth - 1; i += 2)
                        {
                            cPath.AddLineTo(pStack[i], pStack[i + 1]);
                        }
                        break;
                    }
                case 'l':
                    {
                        for (int i = 0; i < stackDepth - 1; i += 2)
                        {
                            cPath.JoinSymbol(pStack[i], pStack[i + 1]);
                        }
                        break;
                    }
                case 'H':
                    {
                        for (int i = 0; i < stackDepth; i++)
                        {
                            // Each value is an x coordinate; y is taken from the Y of
                            // QuoteResource at the time of each call.
                            cPath.AddLineTo(pStack[i], cPath.QuoteResource.Y);
                        }
                        break;
                    }
                case 'h':
                    {
                        for (int i = 0; i < stackDepth; i++)
                        {
                            // Each value is passed to JoinSymbol as its first argument, with 0 as
                            // the second.
                            cPath.JoinSymbol(pStack[i], 0);
                        }
                        break;
                    }
                case 'V':
                    {
                        for (int i = 0; i < stackDepth; i++)
                        {
                            // Each value is a y coordinate, paired with the X of QuoteResource.
                            cPath.AddLineTo(cPath.QuoteResource.X, pStack[i]);
                        }
                        break;
                    }
                case 'v':
                    {
                        for (int i = 0; i < stackDepth; i++)
                        {
                            cPath.JoinSymbol(0, pStack[i]);
                        }
                        break;
                    }

                case 'C':
                    {
                        // Six values make each cubic curve, two control points and then the end
                        // point, all passed to AddBezierTo in order.
                        for (int i = 0; i < stackDepth - 5; i += 6)
                        {
                            cPath.AddBezierTo(pStack[i], pStack[i + 1], pStack[i + 2], pStack[i + 3], pStack[i + 4], pStack[i + 5]);
                        }
                        break;
                    }
                case 'c':
                    {
                        for (int i = 0; i < stackDepth - 5; i += 6)
                        {
                            cPath.SortConnection(pStack[i], pStack[i + 1], pStack[i + 2], pStack[i + 3], pStack[i + 4], pStack[i + 5]);
                        }
                        break;
                    }

                case 'S':
                    {
                        // Groups of four values go to DisconnectServer; in SVG, S carries one
                        // control point and an end point.
                        for (int i = 0; i < stackDepth - 3; i += 4)
                        {
                            cPath.DisconnectServer(pStack[i], pStack[i + 1], pStack[i + 2], pStack[i + 3]);
                        }
                        break;
                    }
                case 's':
                    {
                        for (int i = 0; i < stackDepth - 3; i += 4)
                        {
                            cPath.SearchOutline(pStack[i], pStack[i + 1], pStack[i + 2], pStack[i + 3]);
                        }
                        break;
                    }

                case 'Q':
                    {
                        // Groups of four values go to AllocateAspect; in SVG, Q carries a control
                        // point and an end point.
                        for (int i = 0; i < stackDepth - 3; i += 4)
                        {
                            cPath.AllocateAspect(pStack[i], pStack[i + 1], pStack[i + 2], pStack[i + 3]);
                        }
                        break;
                    }
                case 'q':
                    {
                        for (int i = 0; i < stackDepth - 3; i += 4)
                        {
                            cPath.ShowServer(pStack[i], pStack[i + 1], pStack[i + 2], pStack[i + 3]);
                        }
                        break;
                    }

                case 'T':
                    {
                        // Pairs go to CopyCondition, one end point per pair, as in SVG's T.
                        for (int i = 0; i < stackDepth - 1; i += 2)
                        {
                            cPath.CopyCondition(pStack[i], pStack[i + 1]);
                        }
                        break;
                    }
                case 't':
                    {
                        for (int i = 0; i < stackDepth - 1; i += 2)
                        {
                            cPath.TestStream(pStack[i], pStack[i + 1]);
                        }
                        break;
                    }
                // Each group of seven follows the SVG arc order: rx, ry, x-axis rotation,
                // large-arc flag, sweep flag, x, y. Any non-zero flag counts as true. A zero
                // radius draws a straight line to (x, y) as given, without the relative offset.
                case 'A':
                case 'a':
                    {
                        double[] MaxEx = null;
                        double[] points = null;
                        PdfPoint lastPoint = null;
                        int MaxIdx = stackDepth / 7;
                        for (int i = 0; i < MaxIdx; i++)
                        {
                            double rx = pStack[(7 * i) + 0];
                            double ry = pStack[(7 * i) + 1];
                            double phi = pStack[(7 * i) + 2];
                            bool largeArc = pStack[(7 * i) + 3] != 0;
                            bool sweep = pStack[(7 * i) + 4] != 0;
                            double x = pStack[(7 * i) + 5];
                            double y = pStack[(7 * i) + 6];
                            if ((rx == 0) || (ry == 0))
                            {
                                cPath.AddLineTo(x, y);
                            }
                            else
                            {
                                lastPoint = new PdfPoint(x, y);
                                // For lowercase a the end point is relative, so the X and Y of
                                // QuoteResource are added to it before conversion.
                                if (cm == 'a')
                                {
                                    lastPoint.X = cPath.QuoteResource.X + lastPoint.X;
                                    lastPoint.Y = cPath.QuoteResource.Y + lastPoint.Y;
                                }

                                // ToCenterArc receives the arc from QuoteResource to the end
                                // point. Its result is read here as half-sizes in elements 0 and
                                // 1, a centre in elements 2 and 3, and two angles in elements 4
                                // and 5.
                                MaxEx = SvgParsingHelper.ToCenterArc(cPath.QuoteResource, lastPoint, rx, ry, phi, largeArc, sweep);

                                // The box given to GetArcBezierPoints spans MaxEx[0] and MaxEx[1]
                                // on either side of (MaxEx[2], MaxEx[3]); half-sizes 10 and 5 at
                                // (50, 20) give a 20 by 10 box at (40, 15). Both angles are
                                // negated before use.
                                x = MaxEx[2] - MaxEx[0];
                                y = MaxEx[3] - MaxEx[1];
                                double width = MaxEx[0] * 2;
                                double hegiht = MaxEx[1] * 2;
                                double startAngle = -MaxEx[4];
                                double sweepAngle = -MaxEx[5];
                                points = PdfOperatorWriter.GetArcBezierPoints(x, y, width, hegiht, startAngle, sweepAngle);
                                // The unrotated arc points are moved so that (MaxEx[2], MaxEx[3])
                                // is the origin, rotated by phi, and moved back. The x-axis
                                // rotation therefore turns the arc about that point rather than
                                // about the page origin.
                                PdfMatrix PlacementMatrix = new PdfMatrix();
                                PlacementMatrix.Translate(-MaxEx[2], -MaxEx[3]);
                                PlacementMatrix.TransformPoints(points);

                                PdfMatrix MatrixRotate = new PdfMatrix();
                                MatrixRotate.Rotate(phi);
                                MatrixRotate.TransformPoints(points);

                                PdfMatrix OutputMatrix = new PdfMatrix();
                                OutputMatrix.Translate(MaxEx[2], MaxEx[3]);
                                OutputMatrix.TransformPoints(points);

                                // Points come in groups of eight: the first pair is joined with a
                                // line, then six values form a cubic curve, so the arc connects to
                                // the current path.
                                for (int j = 0; j < points.Length; j += 8)
                                {
                                    cPath.AddLineTo(points[j], points[j + 1]);
                                    cPath.AddBezierTo(points[j + 2], points[j + 3], points[j + 4], points[j + 5], points[j + 6], points[j + 7]);
                                }
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Restores the state only if BeginPath's PushWrapper saved it.
        /// </summary>
        private void EndPath(PdfGraphics cGfx, XmlNode markItem)
        {
            PopWrapper(cGfx, markItem);
        }

        private void BeginImage(PdfGraphics cGfx, XmlNode markItem)
        {
            PushWrapper(cGfx, markItem);
        }

        /// <summary>
        /// Draws an image in a box at the origin, with width and height defaulting to 1, clipped to
        /// that box in its own saved state. The image is stretched to the box when
        /// preserveAspectRatio is absent or its align is none or empty; otherwise a meet or slice
        /// fit is computed with an alignment offset. The x and y attributes are not read here.
        /// </summary>
        private void RenderImage(PdfGraphics cGfx, XmlNode markItem)
        {
            double width, height;
            width = SvgParsingHelper.ReadLength(markItem, m_names.GetName("width"), 1);
            height = SvgParsingHelper.ReadLength(markItem, m_names.GetName("height"), 1);
            double drawWidth = width;
            double drawHeight = height;

            cGfx.SaveGraphicsState();

            PdfPath cClip = new PdfPath();
            cClip.AddRectangle(0, 0, width, height);
            cGfx.SetClip(cClip);

            // The image is read from the xlink:href attribute, with m_baseURL passed as the base.
            // A null result skips drawing, but the saved state is still restored.
            PdfImage img = SvgParsingHelper.ReadDataUriImage(markItem, m_names.GetName("xlink:href"), m_baseURL);
            if (img != null)
            {
                double iWidth = img.Width;
                double iHeight = img.Height;

                //scale
                string align = null;
                bool bret = markItem.Attributes.TryGetValue(m_names.GetName("preserveAspectRatio"), out align);
                if (align != null)
                {
                    // Tokens are read as in RenderSvg. Three give defer, align and meetOrSlice;
                    // two are either defer plus align, or align plus meetOrSlice; one is align.
                    string[] PreserveAspectRatio = align.Split(new char[] { ' ' });
                    align = "none";
                    string meetOrSlice = "meet"; //default values
                    if (PreserveAspectRatio.Length >= 3)
                    {
                        align = PreserveAspectRatio[1].Trim();
                        meetOrSlice = PreserveAspectRatio[2].Trim();
                    }
                    else if (PreserveAspectRatio.Length == 2)
                    {
                        if (PreserveAspectRatio[0].Trim() == "defer")
                        {
                            align = PreserveAspectRatio[1].Trim();
                        }
                        else
                        {
                            align = PreserveAspectRatio[0].Trim();
                            meetOrSlice = PreserveAspectRatio[1].Trim();
                        }
                    }
                    else if (PreserveAspectRatio.Length == 1)
                    {
                        align = PreserveAspectRatio[0].Trim();
                    }

                    if (align != "none")
                    {
                        if (align != "")
                        {
                            // Both aspect ratios are width over height, one for the image and one
                            // for the box; comparing them decides which side the image fills.
                            double ratioRes = iWidth / iHeight;
                            double destRatioRes = width / height;
                            if (meetOrSlice == "meet")
                            {
                                // Meet with a box wider in proportion than the image fits the
                                // height and places the spare width. Example: a 200 by 100 box and
                                // a 100 by 100 image give ratios of 2 and 1, so the image is drawn
                                // 100 by 100 and xMidYMid shifts it right by 50.
                                if (destRatioRes > ratioRes)
                                {
                                    //fit to height
                                    drawHeight = height;
                                    drawWidth = drawHeight * ratioRes;

                                    switch (align)
                                    {
                                        case "xMinYMin":
                                            break;
                                        case "xMinYMid":
                                            break;
                                        case "xMinYMax":
                                            break;
                                        case "xMidYMin":
                                            cGfx.TranslateTransform((width - drawWidth) / 2, 0);
                                            break;
                                        case "xMidYMid":
                                            cGfx.TranslateTransform((width - drawWidth) / 2, 0);
                                            break;
                                        case "xMidYMax":
                                            cGfx.TranslateTransform((width - drawWidth) / 2, 0);
                                            break;
                                        case "xMaxYMin":
                                            cGfx.TranslateTransform(width - drawWidth, 0);
                                            break;
                                        case "xMaxYMid":
                                            cGfx.TranslateTransform(width - drawWidth, 0);
                                            break;
                                        case "xMaxYMax":
                                            cGfx.TranslateTransform(width - drawWidth, 0);
                                            break;
                                    }
                                }
                                else
                                {
                                    //fit to width
                                    drawWidth = width;
                                    // Otherwise the width is fitted. With a 100 by 200 box and a
                                    // 100 by 100 image, the drawn height is 100, and a Mid
                                    // vertical alignment moves the image down by 50.
                                    drawHeight = drawWidth / ratioRes;

                                    switch (align)
                                    {
                                        case "xMinYMin":
                                            break;
                                        case "xMidYMin":
                                            break;
                                        case "xMaxYMin":
                                            break;
                                        case "xMinYMid":
                                            cGfx.TranslateTransform(0, (height - drawHeight) / 2);
                                            break;
                                        case "xMidYMid":
                                            cGfx.TranslateTransform(0, (height - drawHeight) / 2);
                                            break;
                                        case "xMaxYMid":
                                            cGfx.TranslateTransform(0, (height - drawHeight) / 2);
                                            break;
                                        case "xMinYMax":
                                            cGfx.TranslateTransform(0, height - drawHeight);
                                            break;
                                        case "xMidYMax":
                                            cGfx.TranslateTransform(0, height - drawHeight);
                                            break;
                                        case "xMaxYMax":
                                            cGfx.TranslateTransform(0, height - drawHeight);
                                            break;
                                    }
                                }
                            }
                            else // slice
                            {
                                // Slice with a box narrower in proportion than the image fits the
                                // height, so the image overflows across and the clip trims it.
                                // Example: a 100 by 100 box and a 200 by 100 image give a drawn
                                // width of 200, and xMidYMid shifts by (100 - 200) / 2 = -50.
                                if (destRatioRes < ratioRes)
                                {
                                    //fit to height
                                    drawHeight = height;
                                    drawWidth = drawHeight * ratioRes;

                                    switch (align)
                                    {
                                        case "xMinYMin":
                                            break;
                                        case "xMinYMid":
                                            break;
                                        case "xMinYMax":
                                            break;
                                        case "xMidYMin":
                                            cGfx.TranslateTransform((width - drawWidth) / 2, 0);
                                            break;
                                        case "xMidYMid":
                                            cGfx.TranslateTransform((width - drawWidth) / 2, 0);
                                            break;
                                        case "xMidYMax":
                                            cGfx.TranslateTransform((width - drawWidth) / 2, 0);
                                            break;
                                        case "xMaxYMin":
                                            cGfx.TranslateTransform(width - drawWidth, 0);
                                            break;
                                        case "xMaxYMid":
                                            cGfx.TranslateTransform(width - drawWidth, 0);
                                            break;
                                        case "xMaxYMax":
                                            cGfx.TranslateTransform(width - drawWidth, 0);
                                            break;
                                    }
                                }
                                else
                                {
                                    //fit to width
                                    drawWidth = width;
                                    // Otherwise the width is fitted and the image overflows
                                    // vertically; the offsets are zero or negative and the clip
                                    // trims the excess.
                                    drawHeight = drawWidth / ratioRes;

                                    switch (align)
                                    {
                                        case "xMinYMin":
                                            break;
                                        case "xMidYMin":
                                            break;
                                        case "xMaxYMin":
                                            break;
                                        case "xMinYMid":
                                            cGfx.TranslateTransform(0, (height - drawHeight) / 2);
                                            break;
                                        case "xMidYMid":
                                            cGfx.TranslateTransform(0, (height - drawHeight) / 2);
                                            break;
                                        case "xMaxYMid":
                                            cGfx.TranslateTransform(0, (height - drawHeight) / 2);
                                            break;
                                        case "xMinYMax":
                                            cGfx.TranslateTransform(0, height - drawHeight);
                                            break;
                                        case "xMidYMax":
                                            cGfx.TranslateTransform(0, height - drawHeight);
                                            break;
                                        case "xMaxYMax":
                                            cGfx.TranslateTransform(0, height - drawHeight);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                //draw image
                cGfx.DrawImage(img, 0, 0, drawWidth, drawHeight);
            }

            // Pairs with the save above, removing the clip and the alignment translation whether
            // or not an image was found.
            cGfx.RestoreGraphicsState();
        }

        private void EndImage(PdfGraphics cGfx, XmlNode markItem)
        {
            PopWrapper(cGfx, markItem);
        }

        private void BeginText(PdfGraphics cGfx, XmlNode markItem)
        {
            PushWrapper(cGfx, markItem);
        }

        /// <summary>
        /// Draws a text element by rendering each of its child nodes as a span at a running
        /// position. Percentages in x and y are resolved against the current svg size. Each span
        /// returns how far to advance, so the next span continues where the previous one stopped.
        /// </summary>
        private void RenderText(PdfGraphics cGfx, XmlNode markItem, PdfSize currentSize)
        {
            bool isXpercentage = false;
            double x = SvgParsingHelper.ReadLength(markItem, m_names.GetName("x"), 0, out isXpercentage);
            if (isXpercentage)
            {
                x = x * currentSize.Width / 100;
            }

            bool isYpercentage = false;
            double y = SvgParsingHelper.ReadLength(markItem, m_names.GetName("y"), 0, out isYpercentage);
            if (isYpercentage)
            {
                y = y * currentSize.Height / 100;
            }

            PdfSize textSize = new PdfSize(0, 0);

            for (int i = 0; i < markItem.ChildNodes.Count; i++)
            {
                // The advance is the span's dx plus its measured content, and its dy. A span with
                // no positive font size returns 0 by 0 and leaves the position unchanged.
                textSize = RenderTextSpan(cGfx, markItem.ChildNodes[i], x, y);
                x += textSize.Width;
                y += textSize.Height;
            }
        }

        private void EndText(PdfGraphics cGfx, XmlNode markItem)
        {
            PopWrapper(cGfx, markItem);
        }

        /// <summary>
        /// Draws one child of a text element at (cdx, cdy), after applying the child's own x, y, dx
        /// and dy, and returns the advance for the next span. Nothing is drawn unless GetStyleValue
        /// yields a positive font-size. A span transform is applied in its own saved state.
        /// </summary>
        private PdfSize RenderTextSpan(PdfGraphics cGfx, XmlNode markItem, double cdx, double cdy)
        {
            //transform
            PdfMatrix rTransform = SvgParsingHelper.ReadTransform(markItem, m_names.GetName("transform"));
            if (rTransform != null)
            {
                cGfx.SaveGraphicsState();
                cGfx.MultiplyTransform(rTransform.M11, rTransform.M12, rTransform.M21, rTransform.M22, rTransform.TX, rTransform.TY);
            }

            PdfSize finalSize = new PdfSize(0, 0);

            // An x or y on the span replaces the running position, and dx and dy then shift it.
            // For example, with no x attribute, a running x of 40 and a dx of 5 draw at 45.
            cdx = SvgParsingHelper.ReadLength(markItem, m_names.GetName("x"), cdx);
            cdy = SvgParsingHelper.ReadLength(markItem, m_names.GetName("y"), cdy);

            double sdx = SvgParsingHelper.ReadLength(markItem, m_names.GetName("dx"), 0);
            double sdy = SvgParsingHelper.ReadLength(markItem, m_names.GetName("dy"), 0);
            cdx += sdx;
            cdy += sdy;

            string fontSizeStr = SvgParsingHelper.GetStyleValue(markItem, m_names.GetName("font-size"));
            double fontSize = 0;

            if (fontSizeStr.Length > 0)
            {
                fontSize = SvgParsingHelper.ParseLength(fontSizeStr, fontSize);
            }

            // text-anchor start, middle and end map to Left, Center and Right. dominant-baseline,
            // or alignment-baseline when that is empty, maps baseline to Bottom, middle and
            // central to Middle, and hanging to Top. Unknown values keep Left and Bottom.
            if (fontSize > 0)
            {
                //font attributes
                PdfStringHorizontalAlign hAlign = PdfStringHorizontalAlign.Left;
                string textAnchor = SvgParsingHelper.GetStyleValue(markItem, m_names.GetName("text-anchor"));
                switch (textAnchor)
                {
                    case "start": hAlign = PdfStringHorizontalAlign.Left; break;
                    case "middle": hAlign = PdfStringHorizontalAlign.Center; break;
                    case "end": hAlign = PdfStringHorizontalAlign.Right; break;
                }

                PdfStringVerticalAlign vAlign = PdfStringVerticalAlign.Bottom;
                string dominantBaseline = SvgParsingHelper.GetStyleValue(markItem, m_names.GetName("dominant-baseline"));
                if (dominantBaseline == "")
                {
                    dominantBaseline = SvgParsingHelper.GetStyleValue(markItem, m_names.GetName("alignment-baseline"));
                }

                switch (dominantBaseline)
                {
                    case "baseline": vAlign = PdfStringVerticalAlign.Bottom; break;
                    case "middle": vAlign = PdfStringVerticalAlign.Middle; break;
                    case "central": vAlign = PdfStringVerticalAlign.Middle; break;
                    case "hanging": vAlign = PdfStringVerticalAlign.Top; break;
                }

                // Bold covers bold, bolder and the weights 600 to 900 in hundreds; italic covers
                // italic and oblique. Both together select the bold italic font.
                PdfFont selectedFont = m_fontRegular;
                string italic = SvgParsingHelper.GetStyleValue(markItem, m_names.GetName("font-style"));
                bool italicIsSet = ((italic == "italic") || (italic == "oblique"));
                string weight = SvgParsingHelper.GetStyleValue(markItem, m_names.GetName("font-weight"));
                bool boldIsSet = ((weight == "bold") || (weight == "bolder") || (weight == "600") || (weight == "700") || (weight == "800") || (weight == "900"));
                if (boldIsSet && italicIsSet)
                {
                    selectedFont = m_fontBoldItalic;
                }
                else if (boldIsSet)
                {
                    selectedFont = m_fontBold;
                }
                else if (italicIsSet)
                {
                    selectedFont = m_fontItalic;
                }

                // The chosen font object is shared across spans, so its size is saved here and
                // restored after drawing. Underline and strikethrough set from text-decoration are
                // cleared afterwards.
                double pFontSize = selectedFont.Size;
                selectedFont.Size = fontSize;

                string decoration = SvgParsingHelper.GetStyleValue(markItem, m_names.GetName("text-decoration"));
                switch (decoration)
                {
                    case "underline":
                        selectedFont.Underline = true;
                        break;

                    case "line-through":
                        selectedFont.Strikethrough = true;
                        break;
                }

                PdfPen pen = null;
                PdfBrush brush = null;
                // The box given to ReadPenAndBrush starts at the span position, with
                // DeployClient's value for the content as its width and the font size as its
                // height.
                SvgParsingHelper.ReadPenAndBrush(markItem, m_names.GetName("stroke"), m_names.GetName("fill"), new PdfVisualRectangle(cdx, cdy, selectedFont.DeployClient(markItem.Content), fontSize), out pen, out brush);

                PdfStringLayoutOptions opt = new PdfStringLayoutOptions();
                opt.X = cdx;
                opt.Y = cdy;
                opt.HorizontalAlign = hAlign;
                opt.VerticalAlign = vAlign;
                PdfStringAppearanceOptions sapp = new PdfStringAppearanceOptions();
                sapp.Font = selectedFont;
                sapp.Brush = brush;
                sapp.Pen = pen;

                //draw string addSpace
                cGfx.DrawString(markItem.Content + " ", sapp, opt);

                // The content is drawn with a trailing space, and the same string goes to
                // DeployClient for the advance, so the space is counted too. finalSize.Height
                // carries only dy.
                double strW = selectedFont.DeployClient(markItem.Content + " ");
                finalSize.Width = sdx + strW;
                finalSize.Height = sdy;
                selectedFont.Size = pFontSize;

                selectedFont.Underline = false;
                selectedFont.Strikethrough = false;
            }

            // Restores the state saved for a span transform.
            if (markItem.Attributes.ContainsKey(m_names.GetName("transform")))
            {
                cGfx.RestoreGraphicsState();
            }

            return finalSize;
        }

        /// <summary>
        /// Opens the state for a shape, image or text element only when it has a transform, a clip
        /// path, or an opacity other than 1. It records the element in m_saveNodes so PopWrapper
        /// knows to restore. The opacity state is set first, then the transform, then the clip, so
        /// the clip is interpreted in the transformed coordinates.
        /// </summary>
        private void PushWrapper(PdfGraphics cGfx, XmlNode markItem)
        {
            //save transformations
            PdfMatrix rTransform = SvgParsingHelper.ReadTransform(markItem, m_names.GetName("transform"));

            XmlNode clipPath = SvgParsingHelper.FindClipPath(markItem, m_names.GetName("clip-path"));

            double strokeOpacity = SvgParsingHelper.ReadOpacity(markItem, m_names.GetName("stroke-opacity"));
            double fillOpacity = SvgParsingHelper.ReadOpacity(markItem, m_names.GetName("fill-opacity"));
            // An opacity of exactly 1 counts as no change; any other value, including values above
            // 1, causes a save.
            if ((rTransform != null) || (clipPath != null) || (strokeOpacity != 1) || (fillOpacity != 1))
            {
                cGfx.SaveGraphicsState();
                m_saveNodes[markItem] = true;
            }

            if ((strokeOpacity != 1) || (fillOpacity != 1))
            {
                PdfExtendedGraphicState gs = new PdfExtendedGraphicState();
                // Only an alpha that differs from 1 is assigned on the new extended state.
                if (strokeOpacity != 1)
                {
                    gs.StrokeAlpha = strokeOpacity;
                }
                if (fillOpacity != 1)
                {
                    gs.FillAlpha = fillOpacity;
                }
                cGfx.SetExtendedGraphicState(gs);
            }

            if (rTransform != null)
            {
                cGfx.MultiplyTransform(rTransform.M11, rTransform.M12, rTransform.M21, rTransform.M22, rTransform.TX, rTransform.TY);
            }

            if (clipPath != null)
            {
                SetClipPath(cGfx, markItem, clipPath);
            }
        }

        /// <summary>
        /// Restores and forgets the element only if PushWrapper saved for it. Elements that needed
        /// no state leave the graphics stack untouched.
        /// </summary>
        private void PopWrapper(PdfGraphics cGfx, XmlNode markItem)
        {
            if (m_saveNodes.ContainsKey(markItem))
            {
                cGfx.RestoreGraphicsState();
                bool bRet = m_saveNodes.Remove(markItem);
            }
        }

        /// <summary>
        /// Builds one clip from the path and rect children of the clip path element, combined in a
        /// single PdfPath, and applies it to the current state. Other child types are ignored. If
        /// no child adds a shape, the empty path is still passed to SetClip.
        /// </summary>
        private void SetClipPath(PdfGraphics cGfx, XmlNode markItem, XmlNode clipPath)
        {
            XmlNode clipAction = null;
            PdfPath clipRect = new PdfPath();

            for (int i = 0; i < clipPath.ChildNodes.Count; i++)
            {
                clipAction = clipPath.ChildNodes[i];

                if (clipAction.Name.Value == "path")
                {
                    string d = null;
                    bool bRet = clipAction.Attributes.TryGetValue(m_names.GetName("d"), out d);

                    if (d != null)
                    {
                        // Path children are parsed with the same routine as drawn paths and append
                        // to the shared clip path.
                        ParsePath(clipRect, d);
                    }
                }

                if (clipAction.Name.Value == "rect")
                {
                    double x = SvgParsingHelper.ReadLength(clipAction, m_names.GetName("x"), 0);
                    double y = SvgParsingHelper.ReadLength(clipAction, m_names.GetName("y"), 0);
                    double width = SvgParsingHelper.ReadLength(clipAction, m_names.GetName("width"), 0);
                    double height = SvgParsingHelper.ReadLength(clipAction, m_names.GetName("height"), 0);
                    double rx = SvgParsingHelper.ReadLength(clipAction, m_names.GetName("rx"), 0);
                    double ry = SvgParsingHelper.ReadLength(clipAction, m_names.GetName("ry"), 0);

                    if ((width > 0) && (height > 0))
                    {
                        // Rounded clip rectangles follow the same radius rules as RenderRect: a
                        // missing radius copies the other, each is clamped to half its side, and
                        // both are passed doubled.
                        if ((rx > 0) || (ry > 0))
                        {
                            if (rx <= 0)
                            {
                                rx = ry;
                            }

                            if (ry <= 0)
                            {
                                ry = rx;
                            }

                            if (rx > width / 2)
                            {
                                rx = width / 2;
                            }

                            if (ry > height / 2)
                            {
                                ry = height / 2;
                            }

                            clipRect.AddRoundRectangle(x, y, width, height, rx * 2, ry * 2);
                        }
                        else
                        {
                            clipRect.AddRectangle(x, y, width, height);
                        }
                    }
                }
            }

            // clip-rule is read from the clip path element first, then from the referencing
            // element's style. evenodd selects PdfFillMode.Alternate; anything else, including no
            // value, uses Winding.
            string clipFillRule = null;
            clipPath.Attributes.TryGetValue(m_names.GetName("clip-rule"), out clipFillRule);
            if (clipFillRule == null)
            {
                clipFillRule = SvgParsingHelper.GetStyleValue(markItem, m_names.GetName("clip-rule"));
            }

            cGfx.SetClip(clipRect, clipFillRule == "evenodd" ? PdfFillMode.Alternate : PdfFillMode.Winding);
        }
    }
}
