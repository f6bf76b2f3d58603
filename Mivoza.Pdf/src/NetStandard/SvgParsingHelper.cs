/*
 * Converts parts of an SVG element tree into PDF drawing objects: it resolves url(#id) references
 * to masks, clip paths and gradients, reads cascaded style values, and parses colors, lengths,
 * opacities, transforms, images and stroke settings. Each reference lookup climbs from the
 * element's parent toward the root. At each ancestor it scans the defs children and, in most
 * lookups, the direct children too, for a matching id. GetStyleValue is the common entry for
 * styled properties, and ReadPenAndBrush chains it with ParseColor, ParseLength and the gradient
 * readers, which build PDF shading patterns whose color functions come from the stop elements. All
 * members are static and keep no state, but FindReferencedNode writes attributes into the node it
 * returns.
 */
using Mivoza.Pdf.Core.Xml;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.PdfFunctions;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Every member is static; callers pass an element node plus an attribute name and get back a
    /// parsed value, a resolved node, or null when nothing resolves.
    /// </summary>
    class SvgParsingHelper
    {
        /// <summary>
        /// Resolves the reference held in attribute valuesPosition of lastVariable, looking only
        /// inside defs elements that are children of its ancestors, nearest ancestor first. Returns
        /// null when the attribute is absent or no defs child carries the id. The found node is the
        /// shared definition, so the mask and transform copying at the end changes it for every
        /// other element that refers to it.
        /// </summary>
        internal static XmlNode FindReferencedNode(XmlNode lastVariable, XmlName valuesPosition)
        {
            XmlNode forward = null;
            XmlName template = new XmlName("id");
            string mask = null;
            if (lastVariable.Attributes.TryGetValue(valuesPosition, out mask))
            {
                // Substring(4, Length - 5) drops the four characters of 'url(' and the final
                // character, so 'url(#m1)' becomes '#m1'; the value is expected to end with ')',
                // since nothing checks it.
                if (mask.StartsWith("url("))
                {
                    mask = mask.Substring(4, mask.Length - 5);
                }
                // Removing a leading '#' lets the rest be compared with id values directly:
                // 'url(#m1)' ends up as 'm1', and a bare 'm1' passes through unchanged.
                if (mask.StartsWith("#"))
                {
                    mask = mask.Substring(1);
                }
                // The climb starts at the parent, not at lastVariable itself, and the break after
                // the inner loops stops it at the first level with a match, so a nearer definition
                // wins over one higher up.
                for (XmlNode parentNode = lastVariable.ParentNode; parentNode != null; parentNode = parentNode.ParentNode)
                {
                    for (int i = 0; i < parentNode.ChildNodes.Count; i++)
                    {
                        // Only defs children are searched here; an element with the id sitting
                        // directly among the ancestor's children is not found by this method,
                        // unlike the other three lookups.
                        if (parentNode.ChildNodes[i].Name.Value == "defs")
                        {
                            XmlNode node = parentNode.ChildNodes[i];
                            for (int j = 0; j < node.ChildNodes.Count; j++)
                            {
                                string inputValue = null;
                                node.ChildNodes[j].Attributes.TryGetValue(template, out inputValue);
                                if (inputValue == mask)
                                {
                                    forward = node.ChildNodes[j];
                                    // This break ends only the scan of the current defs; the loop
                                    // over the ancestor's other children goes on, so a match
                                    // inside a later defs child of the same ancestor replaces this
                                    // one.
                                    break;
                                }
                            }
                        }
                    }
                    if (forward != null)
                    {
                        break;
                    }
                }
            }
            // The referring element's mask and transform attributes are written onto the found
            // definition, overwriting any it had; an attribute the referrer lacks leaves the
            // definition's value as it was.
            XmlName velocityMaxX = new XmlName("mask");
            if (forward != null && lastVariable.Attributes.ContainsKey(velocityMaxX))
            {
                forward.Attributes[velocityMaxX] = lastVariable.Attributes[velocityMaxX];
            }
            XmlName boundto = new XmlName("transform");
            if (forward != null && lastVariable.Attributes.ContainsKey(boundto))
            {
                forward.Attributes[boundto] = lastVariable.Attributes[boundto];
            }
            return forward;
        }
        /// <summary>
        /// Works like FindReferencedNode, but the reference is read through GetStyleValue, so it
        /// may come from an inline style, a CSS rule or an ancestor's attribute, and a candidate
        /// must also be named variableCache. Candidates are accepted both as direct children of an
        /// ancestor and as children of its defs elements. Nothing is written to the found node, and
        /// an empty or missing reference returns null.
        /// </summary>
        internal static XmlNode FindReferencedElement(XmlNode lastVariable, XmlName valuesPosition, string variableCache)
        {
            XmlNode forward = null;
            XmlName template = new XmlName("id");
            string mask = GetStyleValue(lastVariable, valuesPosition);
            if (!string.IsNullOrEmpty(mask))
            {
                if (mask.StartsWith("url("))
                {
                    mask = mask.Substring(4, mask.Length - 5);
                }
                if (mask.StartsWith("#"))
                {
                    mask = mask.Substring(1);
                }
                for (XmlNode parentNode = lastVariable.ParentNode; parentNode != null; parentNode = parentNode.ParentNode)
                {
                    for (int i = 0; i < parentNode.ChildNodes.Count; i++)
                    {
                        // A direct child with the wanted element name and id matches, and the
                        // break leaves the loop over this ancestor's children at once, so a direct
                        // match ends the search at this level.
                        if (parentNode.ChildNodes[i].Name.Value == variableCache)
                        {
                            string inputValue = null;
                            parentNode.ChildNodes[i].Attributes.TryGetValue(template, out inputValue);
                            if (inputValue == mask)
                            {
                                forward = parentNode.ChildNodes[i];
                                break;
                            }
                        }
                        if (parentNode.ChildNodes[i].Name.Value == "defs")
                        {
                            XmlNode node = parentNode.ChildNodes[i];
                            for (int j = 0; j < node.ChildNodes.Count; j++)
                            {
                                string inputValue = null;
                                node.ChildNodes[j].Attributes.TryGetValue(template, out inputValue);
                                // Inside defs both the element name and the id must match; a node
                                // with the right id but a different name is passed over.
                                if (node.ChildNodes[j].Name.Value == variableCache && inputValue == mask)
                                {
                                    forward = node.ChildNodes[j];
                                    // Only the defs scan ends here; later children of the same
                                    // ancestor are still examined and may replace this match.
                                    break;
                                }
                            }
                        }
                    }
                    if (forward != null)
                    {
                        break;
                    }
                }
            }
            return forward;
        }
        /// <summary>
        /// Resolves a clip-path reference read straight from attribute valuesPosition, with no
        /// style cascade, to a clipPath element with that id, found either as a child of an
        /// ancestor or inside one of its defs. Returns null when the attribute is absent or no
        /// clipPath matches; the found node is returned without changes.
        /// </summary>
        internal static XmlNode FindClipPath(XmlNode lastVariable, XmlName valuesPosition)
        {
            XmlNode forward = null;
            XmlName template = new XmlName("id");
            string clipPath = null;
            if (lastVariable.Attributes.TryGetValue(valuesPosition, out clipPath))
            {
                // Same unwrapping as the other lookups: after this step and the '#' step,
                // 'url(#clip1)' becomes 'clip1'.
                if (clipPath.StartsWith("url("))
                {
                    clipPath = clipPath.Substring(4, clipPath.Length - 5);
                }
                if (clipPath.StartsWith("#"))
                {
                    clipPath = clipPath.Substring(1);
                }
                for (XmlNode parentNode = lastVariable.ParentNode; parentNode != null; parentNode = parentNode.ParentNode)
                {
                    for (int i = 0; i < parentNode.ChildNodes.Count; i++)
                    {
                        if (parentNode.ChildNodes[i].Name.Value == "clipPath")
                        {
                            string inputValue = null;
                            parentNode.ChildNodes[i].Attributes.TryGetValue(template, out inputValue);
                            if (inputValue == clipPath)
                            {
                                forward = parentNode.ChildNodes[i];
                                break;
                            }
                        }
                        if (parentNode.ChildNodes[i].Name.Value == "defs")
                        {
                            XmlNode node = parentNode.ChildNodes[i];
                            for (int j = 0; j < node.ChildNodes.Count; j++)
                            {
                                string inputValue = null;
                                node.ChildNodes[j].Attributes.TryGetValue(template, out inputValue);
                                // Inside defs an element of another kind with the same id is
                                // ignored; only clipPath elements count.
                                if (node.ChildNodes[j].Name.Value == "clipPath")
                                {
                                    if (inputValue == clipPath)
                                    {
                                        forward = node.ChildNodes[j];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (forward != null)
                    {
                        break;
                    }
                }
            }
            return forward;
        }
        /// <summary>
        /// Reads an opacity through the style cascade and returns 1 when it is missing, empty or
        /// unparseable. A trailing percent sign divides by 100, so '40%' and '0.4' both give 0.4.
        /// The result is not clamped, so '150%' yields 1.5 and a negative value stays negative.
        /// </summary>
        internal static double ReadOpacity(XmlNode lastVariable, XmlName valuesPosition)
        {
            double forward = 1;
            string mask = GetStyleValue(lastVariable, valuesPosition);
            if (!string.IsNullOrEmpty(mask))
            {
                double minX = 1;
                if (mask.EndsWith("%"))
                {
                    minX = 100;
                    mask = mask.Substring(0, mask.Length - 1);
                }
                // TryParse writes 0 into forward on failure, so the fallback of 1 has to be set
                // again here.
                if (!double.TryParse(mask, NumberStyles.Float, CultureInfo.InvariantCulture, out forward))
                {
                    forward = 1;
                }
                else
                {
                    forward /= minX;
                }
            }
            return forward;
        }
        /// <summary>
        /// Builds a PNG or JPEG image from attribute valuesPosition, which holds either a base64
        /// data URI or a file path; variableCache, when not null, is prefixed to the path as plain
        /// text. Values starting with 'http' are not loaded, and anything not recognized returns
        /// null. Once an image exists, a mask reference on the element may add a soft mask made
        /// from another image.
        /// </summary>
        internal static PdfImage ReadDataUriImage(XmlNode lastVariable, XmlName valuesPosition, string variableCache)
        {
            PdfImage forward = null;
            string timeout = null;
            if (lastVariable.Attributes.TryGetValue(valuesPosition, out timeout))
            {
                // Text starting with 'data' is taken as a data URI: the header before the first
                // comma names the media type and encoding, and the text after it is the payload;
                // 'data:image/png;base64,...' gives the header 'data:image/png;base64'.
                if (timeout.StartsWith("data"))
                {
                    int commaIndex = timeout.IndexOf(',');
                    if (commaIndex != -1)
                    {
                        string description = timeout.Substring(0, commaIndex);
                        string input = timeout.Substring(commaIndex + 1);
                        // Only base64 payloads are decoded; a data URI without 'base64' in its
                        // header gives no image, and Convert.FromBase64String throws a
                        // FormatException on malformed payload text.
                        if (description.IndexOf("base64") != -1)
                        {
                            MemoryStream stream = new MemoryStream(Convert.FromBase64String(input));
                            // The media type is matched by substring and both checks run; a header
                            // naming neither png nor jpg/jpeg decodes the bytes but leaves forward
                            // null.
                            if (description.IndexOf("image/png") != -1)
                            {
                                forward = new PdfPngImage(stream);
                            }
                            if (description.IndexOf("image/jpg") != -1 || description.IndexOf("image/jpeg") != -1)
                            {
                                forward = new PdfJpegImage(stream);
                            }
                        }
                    }
                }
                else if (!timeout.StartsWith("http"))
                {
                    // The base path is joined by concatenation with no separator inserted, so it
                    // must already end with a directory separator for 'img.png' to land inside it.
                    if (variableCache != null)
                    {
                        timeout = variableCache + timeout;
                    }
                    if (File.Exists(timeout))
                    {
                        MemoryStream stream = new MemoryStream(File.ReadAllBytes(timeout));
                        // The format comes from the path's ending, compared case-sensitively; a
                        // file ending in '.PNG' or '.gif' is read into memory but produces no
                        // image.
                        if (timeout.EndsWith(".png"))
                        {
                            forward = new PdfPngImage(stream);
                        }
                        if (timeout.EndsWith(".jpg") || timeout.EndsWith(".jpeg"))
                        {
                            forward = new PdfJpegImage(stream);
                        }
                    }
                }
            }
            // Mask handling runs only once an image exists. The mask element is looked up through
            // the element's 'mask' property using the style cascade and must be named 'mask'. Only
            // its first child is examined, and only when that child is an image element.
            if (forward != null)
            {
                XmlNode xmlNode = FindReferencedElement(lastVariable, new XmlName("mask"), "mask");
                if (xmlNode != null)
                {
                    if (xmlNode.ChildNodes.Count > 0)
                    {
                        if (xmlNode.ChildNodes[0].Name.Value == "image")
                        {
                            // The mask image is read from that child with the same attribute name
                            // and base path through this same method, so the child's own mask
                            // reference would be followed in turn.
                            PdfImage pdfImage = ReadDataUriImage(xmlNode.ChildNodes[0], valuesPosition, variableCache);
                            // A soft mask is attached only for an 8-bit image with a single color
                            // component; any other mask image is dropped and the main image is
                            // returned unmasked.
                            if (pdfImage != null && pdfImage.BitsPerComponent == 8)
                            {
                                if (pdfImage.ColorSpace.ColorComponentCount == 1)
                                {
                                    forward.Mask = new PdfSoftMask(pdfImage);
                                }
                            }
                        }
                    }
                }
            }
            return forward;
        }
        /// <summary>
        /// Resolves the reference in attribute valuesPosition to a linearGradient or radialGradient
        /// element, searched as a direct child of each ancestor or inside its defs, nearest
        /// ancestor first. If the found gradient carries xlink:href, the target gradient is
        /// resolved recursively, and the result is a copy of that target overlaid with the
        /// referring gradient's geometry attributes.
        /// </summary>
        internal static XmlNode FindGradient(XmlNode lastVariable, XmlName valuesPosition)
        {
            XmlNode forward = null;
            XmlName template = new XmlName("id");
            string mask = null;
            if (lastVariable.Attributes.TryGetValue(valuesPosition, out mask))
            {
                if (mask.StartsWith("url("))
                {
                    mask = mask.Substring(4, mask.Length - 5);
                }
                if (mask.StartsWith("#"))
                {
                    mask = mask.Substring(1);
                }
                for (XmlNode parentNode = lastVariable.ParentNode; parentNode != null; parentNode = parentNode.ParentNode)
                {
                    for (int i = 0; i < parentNode.ChildNodes.Count; i++)
                    {
                        if (parentNode.ChildNodes[i].Name.Value == "linearGradient" || parentNode.ChildNodes[i].Name.Value == "radialGradient")
                        {
                            string inputValue = null;
                            parentNode.ChildNodes[i].Attributes.TryGetValue(template, out inputValue);
                            if (inputValue == mask)
                            {
                                forward = parentNode.ChildNodes[i];
                                break;
                            }
                        }
                        if (parentNode.ChildNodes[i].Name.Value == "defs")
                        {
                            XmlNode node = parentNode.ChildNodes[i];
                            for (int j = 0; j < node.ChildNodes.Count; j++)
                            {
                                string inputValue = null;
                                node.ChildNodes[j].Attributes.TryGetValue(template, out inputValue);
                                if (node.ChildNodes[j].Name.Value == "linearGradient" || node.ChildNodes[j].Name.Value == "radialGradient")
                                {
                                    if (inputValue == mask)
                                    {
                                        forward = node.ChildNodes[j];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (forward != null)
                    {
                        break;
                    }
                }
            }
            // With xlink:href the target supplies the stops and every attribute not overridden,
            // while gradientUnits and the coordinate attributes of the referring gradient take
            // precedence. Because FindGradient is called again on the target, a chain of hrefs is
            // followed to its end.
            if (forward != null)
            {
                XmlName velocityMaxX = new XmlName("xlink:href");
                if (forward.Attributes.ContainsKey(velocityMaxX))
                {
                    // The search for the href target starts from the referring gradient's own
                    // parent, not from the original element.
                    XmlNode xmlNode = FindGradient(forward, velocityMaxX);
                    if (xmlNode != null)
                    {
                        // A new node with a copied attribute dictionary keeps the overlay from
                        // altering the shared target. The child list is copied by reference, so
                        // the stop nodes are shared, and the copy holds the target's stops rather
                        // than the referrer's.
                        XmlNode copy = new XmlNode(xmlNode.Name);
                        copy.Attributes = new Dictionary<XmlName, string>(xmlNode.Attributes);
                        copy.ChildNodes.AddRange(xmlNode.ChildNodes);
                        xmlNode = copy;
                        CopyAttributes(forward, xmlNode, new string[] { "gradientUnits", "x1", "y1", "x2", "y2", "cx", "cy", "r", "fx", "fy" });
                    }
                    // forward is replaced even when the target was not found, in which case the
                    // method returns null.
                    forward = xmlNode;
                }
            }
            return forward;
        }
        /// <summary>
        /// Copies each listed attribute that lastVariable has onto valuesPosition, overwriting any
        /// existing value; names lastVariable lacks are left as they are on the target.
        /// </summary>
        static void CopyAttributes(XmlNode lastVariable, XmlNode valuesPosition, string[] variableCache)
        {
            for (int i = 0; i < variableCache.Length; i++)
            {
                XmlName stream = new XmlName(variableCache[i]);
                if (lastVariable.Attributes.ContainsKey(stream))
                {
                    valuesPosition.Attributes[stream] = lastVariable.Attributes[stream];
                }
            }
        }
        /// <summary>
        /// Returns a pattern color for the gradient referenced by attribute valuesPosition, laid
        /// out over the rectangle variableCache, or variableLength when no gradient is found. A
        /// gradient that exists but has no children returns null rather than the fallback, because
        /// both gradient readers return null in that case.
        /// </summary>
        internal static PdfColor ReadGradientColor(XmlNode lastVariable, XmlName valuesPosition, PdfVisualRectangle variableCache, PdfColor variableLength)
        {
            PdfColor forward = variableLength;
            XmlNode forward2 = FindGradient(lastVariable, valuesPosition);
            if (forward2 != null)
            {
                if (forward2.Name.Value == "linearGradient")
                {
                    forward = ReadLinearGradient(forward2, variableCache);
                }
                if (forward2.Name.Value == "radialGradient")
                {
                    forward = ReadRadialGradient(forward2, variableCache);
                }
            }
            return forward;
        }
        /// <summary>
        /// Maps x1, y1, x2, y2 to an axial shading. Missing coordinates default to 0, 0, 1, 0, a
        /// horizontal run across the box, and percentages have already been divided by 100 in
        /// ReadFraction. Both ends are extended, so areas before the start and past the end take
        /// the first and last colors.
        /// </summary>
        static PdfColor ReadLinearGradient(XmlNode lastVariable, PdfVisualRectangle valuesPosition)
        {
            double x1 = ReadFraction(lastVariable, new XmlName("x1"), 0.0);
            double y1 = ReadFraction(lastVariable, new XmlName("y1"), 0.0);
            double x2 = ReadFraction(lastVariable, new XmlName("x2"), 1.0);
            double y2 = ReadFraction(lastVariable, new XmlName("y2"), 0.0);
            string units = "objectBoundingBox";
            // TryGetValue leaves units null when the attribute is missing, so the default is
            // assigned again; any value other than objectBoundingBox, such as userSpaceOnUse,
            // leaves the coordinates as written.
            if (!lastVariable.Attributes.TryGetValue(new XmlName("gradientUnits"), out units))
            {
                units = "objectBoundingBox";
            }
            // Fractions become positions in the rectangle: with Left 10, Top 20, Width 200, Height
            // 100 and the defaults, the start is (10, 20) and the end (210, 20).
            if (units == "objectBoundingBox")
            {
                x1 = valuesPosition.Left + valuesPosition.Width * x1;
                y1 = valuesPosition.Top + valuesPosition.Height * y1;
                x2 = valuesPosition.Left + valuesPosition.Width * x2;
                y2 = valuesPosition.Top + valuesPosition.Height * y2;
            }
            // Without stops there is no color function, and null goes back to the caller.
            PdfFunction function = ReadGradientStops(lastVariable);
            if (function == null)
            {
                return null;
            }
            // The shading is wrapped as a pattern inside a pattern color space inside a pattern
            // color; ReadPenAndBrush detects the Pattern color-space type to build pattern pens
            // and brushes.
            return new PdfPatternColor(new PdfPatternColorSpace(new PdfShadingPattern(new PdfAxialShading
            {
                ExtendStart = true,
                ExtendEnd = true,
                ColorSpace = new PdfRgbColorSpace(),
                Function = function,
                StartPoint = new PdfPoint(x1, y1),
                EndPoint = new PdfPoint(x2, y2)
            })));
        }
        /// <summary>
        /// Maps cx, cy, r and the focal point fx, fy to a radial shading whose start circle is a
        /// point of radius 0 at the focus and whose end circle is the gradient circle. Missing cx,
        /// cy and r default to 0.5.
        /// </summary>
        static PdfColor ReadRadialGradient(XmlNode lastVariable, PdfVisualRectangle valuesPosition)
        {
            double cx = ReadFraction(lastVariable, new XmlName("cx"), 0.5);
            double cy = ReadFraction(lastVariable, new XmlName("cy"), 0.5);
            double r = ReadFraction(lastVariable, new XmlName("r"), 0.5);
            // The focus defaults to the cx and cy fractions read just above, before the box
            // mapping, so both go through the same mapping and an absent focus coincides with the
            // center.
            double fx = ReadFraction(lastVariable, new XmlName("fx"), cx);
            double fy = ReadFraction(lastVariable, new XmlName("fy"), cy);
            string units = "objectBoundingBox";
            if (!lastVariable.Attributes.TryGetValue(new XmlName("gradientUnits"), out units))
            {
                units = "objectBoundingBox";
            }
            if (units == "objectBoundingBox")
            {
                cx = valuesPosition.Left + valuesPosition.Width * cx;
                cy = valuesPosition.Top + valuesPosition.Height * cy;
                // The radius scales by the width only, so on a non-square box the circle does not
                // follow the height; Width 200 and r = 0.5 give 100.
                r = valuesPosition.Width * r;
                fx = valuesPosition.Left + valuesPosition.Width * fx;
                fy = valuesPosition.Top + valuesPosition.Height * fy;
            }
            PdfFunction function = ReadGradientStops(lastVariable);
            if (function == null)
            {
                return null;
            }
            return new PdfPatternColor(new PdfPatternColorSpace(new PdfShadingPattern(new PdfRadialShading
            {
                ExtendStart = true,
                ExtendEnd = true,
                ColorSpace = new PdfRgbColorSpace(),
                Function = function,
                StartCircleCenter = new PdfPoint(fx, fy),
                StartCircleRadius = 0,
                EndCircleCenter = new PdfPoint(cx, cy),
                EndCircleRadius = r
            })));
        }
        /// <summary>
        /// Reads a length attribute and turns a percentage into a fraction: '25%' gives 0.25, while
        /// '0.25' stays 0.25. Unit suffixes are converted by ParseLength first, so '1in' becomes
        /// 72, and the default comes back unchanged when the attribute is missing.
        /// </summary>
        private static double ReadFraction(XmlNode lastVariable, XmlName valuesPosition, double variableCache)
        {
            bool isPercent;
            double value = ReadLength(lastVariable, valuesPosition, variableCache, out isPercent);
            return isPercent ? value / 100.0 : value;
        }
        /// <summary>
        /// Builds the PDF function that maps the shading parameter 0..1 to colors from the
        /// gradient's child elements in document order. Each child counts as a stop, whatever its
        /// name, with offset defaulting to 0 and stop-color to black; stop-color is read from the
        /// attribute only, not from style. Returns null when there are no children.
        /// </summary>
        private static PdfFunction ReadGradientStops(XmlNode lastVariable)
        {
            PdfFunction pdfFunction = null;
            List<double> offsets = new List<double>();
            List<PdfColor> colors = new List<PdfColor>();
            bool isPercent = false;
            for (int i = 0; i < lastVariable.ChildNodes.Count; i++)
            {
                XmlNode xmlNode = lastVariable.ChildNodes[i];
                double offset = ReadLength(xmlNode, new XmlName("offset"), 0.0, out isPercent);
                if (isPercent)
                {
                    offset /= 100.0;
                }
                offsets.Add(offset);
                PdfColor stopColor = ReadColor(xmlNode, new XmlName("stop-color"), PdfRgbColor.Black);
                colors.Add(stopColor);
            }
            if (offsets.Count == 0)
            {
                return null;
            }
            // The list is padded to cover 0 to 1: a first offset above 0 gets a copy of the first
            // color at 0, and a last offset below 1 gets a copy of the last color at 1. Offsets
            // 0.2 and 0.8 with colors A and B become 0, 0.2, 0.8, 1 with A, A, B, B.
            if (offsets[0] > 0.0)
            {
                offsets.Insert(0, 0.0);
                colors.Insert(0, colors[0]);
            }
            if (offsets[offsets.Count - 1] < 1.0)
            {
                offsets.Add(1.0);
                colors.Add(colors[colors.Count - 1]);
            }
            // Two entries need a single linear interpolation (exponent 1) from the first color to
            // the second. A single stop at offset 0 or 1 also lands here after padding, as the
            // same color at 0 and 1, which gives a flat fill.
            if (offsets.Count == 2)
            {
                PdfExponentialFunction function = new PdfExponentialFunction
                {
                    Exponent = 1.0,
                    Domain = new double[] { 0.0, 1.0 },
                    C0 = colors[0].ShowServer,
                    C1 = colors[1].ShowServer
                };
                pdfFunction = function;
            }
            else
            {
                // More entries become a stitching function with one linear segment per pair of
                // neighbouring stops, each encoded over its own 0..1 range. For offsets 0, 0.2,
                // 0.8, 1 there are three segments, and Encode is 0, 1, 0, 1, 0, 1.
                PdfStitchingFunction pdfStitchingFunction = new PdfStitchingFunction();
                pdfStitchingFunction.Domain = new double[] { 0.0, 1.0 };
                List<double> encode = new List<double>();
                for (int j = 0; j < colors.Count - 1; j++)
                {
                    PdfExponentialFunction segment = new PdfExponentialFunction
                    {
                        Exponent = 1.0,
                        Domain = new double[] { 0.0, 1.0 },
                        C0 = colors[j].ShowServer,
                        C1 = colors[j + 1].ShowServer
                    };
                    pdfStitchingFunction.Functions.Add(segment);
                    encode.Add(0.0);
                    encode.Add(1.0);
                }
                pdfStitchingFunction.Encode = encode.ToArray();
                // Dropping the first and last offsets leaves the interior values that separate the
                // segments, here Bounds 0.2, 0.8; the outer 0 and 1 are already given by Domain.
                offsets.RemoveAt(offsets.Count - 1);
                offsets.RemoveAt(0);
                pdfStitchingFunction.Bounds = offsets.ToArray();
                pdfFunction = pdfStitchingFunction;
            }
            return pdfFunction;
        }
        /// <summary>
        /// Derives an element's stroke pen and fill brush from cascaded style values:
        /// valuesPosition names the stroke property, variableCache the fill property, and
        /// variableLength is the box for bounding-box gradients. userDataID is null when there is
        /// no stroke color or the width is 0. categoryDisposed is null when the fill is 'none',
        /// fill-opacity is 0, or a url fill does not resolve.
        /// </summary>
        internal static void ReadPenAndBrush(XmlNode lastVariable, XmlName valuesPosition, XmlName variableCache, PdfVisualRectangle variableLength, out PdfPen userDataID, out PdfBrush categoryDisposed)
        {
            PdfColor strokeColor = null;
            string strokeText = GetStyleValue(lastVariable, valuesPosition);
            // GetStyleValue returns '' rather than null, so StartsWith and Length need no null
            // check. A url(...) value becomes a gradient pattern color, null if unresolved.
            // Anything else is parsed with a null fallback, so an absent or unknown stroke gives
            // no pen.
            if (strokeText.StartsWith("url"))
            {
                strokeColor = ReadGradientColor(lastVariable, valuesPosition, variableLength, null);
            }
            else
            {
                strokeColor = ParseColor(strokeText, null);
            }
            string strokeWidthText = GetStyleValue(lastVariable, new XmlName("stroke-width"));
            double strokeWidth = 1.0;
            // ParseLength converts unit suffixes to points, so '2mm' becomes about 5.67; text that
            // does not parse yields 0, which later suppresses the pen.
            if (strokeWidthText.Length > 0)
            {
                strokeWidth = ParseLength(strokeWidthText, strokeWidth);
            }
            string lineCapText = GetStyleValue(lastVariable, new XmlName("stroke-linecap"));
            // Flat here and Miter below apply when the property is absent or names an unknown
            // value, because the parse helpers hand back the default passed in.
            PdfLineCap lineCap = PdfLineCap.Flat;
            if (lineCapText.Length > 0)
            {
                lineCap = ParseLineCap(lineCapText, lineCap);
            }
            string lineJoinText = GetStyleValue(lastVariable, new XmlName("stroke-linejoin"));
            PdfLineJoin lineJoin = PdfLineJoin.Miter;
            if (lineJoinText.Length > 0)
            {
                lineJoin = ParseLineJoin(lineJoinText, lineJoin);
            }
            string dashOffsetText = GetStyleValue(lastVariable, new XmlName("stroke-dashoffset"));
            double dashOffset = 0.0;
            if (dashOffsetText.Length > 0)
            {
                // The parse result is not checked; on failure TryParse leaves dashOffset at 0.
                double.TryParse(dashOffsetText, NumberStyles.Float, CultureInfo.InvariantCulture, out dashOffset);
            }
            string dashArrayText = GetStyleValue(lastVariable, new XmlName("stroke-dasharray"));
            double[] dashPattern = null;
            if (dashArrayText.Length > 0)
            {
                List<double> list = new List<double>(8);
                // Splitting on both comma and space turns '5, 3' into '5', '' and '3'; the empty
                // token fails TryParse and is skipped, giving [5, 3]. A value such as 'none' gives
                // an empty array, not null.
                string[] parts = dashArrayText.Split(new char[] { ',', ' ' });
                double dashValue = 0.0;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out dashValue))
                    {
                        list.Add(dashValue);
                    }
                }
                dashPattern = list.ToArray();
            }
            // The fill falls back to black: an absent fill arrives as '' and ParseColor returns
            // the default, while 'none' gives null and therefore no brush.
            PdfColor fillColor = PdfRgbColor.Black;
            string fillText = GetStyleValue(lastVariable, variableCache);
            if (fillText.StartsWith("url"))
            {
                fillColor = ReadGradientColor(lastVariable, variableCache, variableLength, null);
            }
            else
            {
                fillColor = ParseColor(fillText, PdfRgbColor.Black);
            }
            string fillOpacityText = GetStyleValue(lastVariable, new XmlName("fill-opacity"));
            double fillOpacity = 1.0;
            if (fillOpacityText.Length > 0)
            {
                if (!double.TryParse(fillOpacityText, NumberStyles.Float, CultureInfo.InvariantCulture, out fillOpacity))
                {
                    fillOpacity = 1.0;
                }
            }
            // Only an exact zero removes the brush; any other fill-opacity value is parsed but
            // does not change the brush built here.
            if (fillOpacity == 0.0)
            {
                fillColor = null;
            }
            // Pattern colors from gradients need the pattern brush type; every other color space
            // gets a plain brush.
            categoryDisposed = ((fillColor != null) ? ((fillColor.ColorSpace.Type == PdfColorSpaceType.Pattern) ? new PdfPatternBrush(fillColor as PdfPatternColor) : new PdfBrush(fillColor)) : null);
            PdfPen pen = null;
            // A stroke color with width 0 produces no pen, and the cap, join and dash settings
            // below are applied only to a pen that exists.
            if (strokeColor != null && strokeWidth != 0.0)
            {
                pen = ((strokeColor.ColorSpace.Type == PdfColorSpaceType.Pattern) ? new PdfPatternPen(strokeColor as PdfPatternColor, strokeWidth) : new PdfPen(strokeColor, strokeWidth));
            }
            userDataID = pen;
            if (userDataID != null)
            {
                userDataID.LineCap = lineCap;
                userDataID.LineJoin = lineJoin;
                userDataID.DashOffset = dashOffset;
                userDataID.DashPattern = dashPattern;
            }
        }
        /// <summary>
        /// Maps an SVG linecap keyword to PdfLineCap. 'butt' and any unknown or empty text return
        /// the passed default unchanged, so a caller passing Flat gets Flat for 'butt'. Matching is
        /// case-sensitive.
        /// </summary>
        internal static PdfLineCap ParseLineCap(string lastVariable, PdfLineCap valuesPosition)
        {
            switch (lastVariable)
            {
                case "butt":
                    break;
                case "round":
                    valuesPosition = PdfLineCap.Round;
                    break;
                case "square":
                    valuesPosition = PdfLineCap.Square;
                    break;
            }
            return valuesPosition;
        }
        /// <summary>
        /// Maps an SVG linejoin keyword to PdfLineJoin; 'miter' and any unknown or empty text
        /// return the passed default, and matching is case-sensitive.
        /// </summary>
        internal static PdfLineJoin ParseLineJoin(string lastVariable, PdfLineJoin valuesPosition)
        {
            switch (lastVariable)
            {
                case "miter":
                    break;
                case "round":
                    valuesPosition = PdfLineJoin.Round;
                    break;
                case "bevel":
                    valuesPosition = PdfLineJoin.Bevel;
                    break;
            }
            return valuesPosition;
        }
        /// <summary>
        /// Overload that discards the percent flag. It passes 0 instead of valuesPosition, which
        /// does not change the result, because the three-argument overload ends with TryParse
        /// overwriting its seed value.
        /// </summary>
        internal static double ParseLength(string lastVariable, double valuesPosition)
        {
            bool variableCache;
            return ParseLength(lastVariable, 0, out variableCache);
        }
        /// <summary>
        /// Parses an SVG length and converts it to points: cm by 72/2.54 (about 28.35), mm by a
        /// tenth of that, in by 72, while pt, px and em are stripped with a factor of 1. A trailing
        /// '%' is removed first and reported through variableCache, but the number is not divided.
        /// ' 2.54cm ' is trimmed, loses 'cm', parses as 2.54 and returns 72.
        /// </summary>
        internal static double ParseLength(string lastVariable, double valuesPosition, out bool variableCache)
        {
            variableCache = false;
            double result = valuesPosition;
            double factor = 1;
            lastVariable = lastVariable.Trim();
            if (lastVariable.EndsWith("%"))
            {
                variableCache = true;
                lastVariable = lastVariable.Substring(0, lastVariable.Length - 1);
            }
            // Only one unit suffix is removed; a value without a known suffix is parsed as it is,
            // and one with an unknown suffix such as 'ex' fails to parse.
            if (lastVariable.EndsWith("cm"))
            {
                factor = 28.346456692913385;
                lastVariable = lastVariable.Substring(0, lastVariable.Length - 2);
            }
            else if (lastVariable.EndsWith("mm"))
            {
                factor = 2.834645669291339;
                lastVariable = lastVariable.Substring(0, lastVariable.Length - 2);
            }
            else if (lastVariable.EndsWith("in"))
            {
                factor = 72.0;
                lastVariable = lastVariable.Substring(0, lastVariable.Length - 2);
            }
            else if (lastVariable.EndsWith("pt") || lastVariable.EndsWith("px") || lastVariable.EndsWith("em"))
            {
                lastVariable = lastVariable.Substring(0, lastVariable.Length - 2);
            }
            // TryParse sets result to 0 on failure, so unparseable text gives 0 whatever default
            // valuesPosition held.
            double.TryParse(lastVariable, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return result * factor;
        }
        /// <summary>
        /// Overload for callers that do not need to know whether the value was a percentage.
        /// </summary>
        internal static double ReadLength(XmlNode lastVariable, XmlName valuesPosition, double variableCache)
        {
            bool variableLength = false;
            return ReadLength(lastVariable, valuesPosition, variableCache, out variableLength);
        }
        /// <summary>
        /// Returns the default variableCache untouched, with the flag false, when the attribute is
        /// absent; otherwise the text goes through ParseLength, where a parse failure gives 0
        /// rather than the default.
        /// </summary>
        internal static double ReadLength(XmlNode lastVariable, XmlName valuesPosition, double variableCache, out bool variableLength)
        {
            variableLength = false;
            double result = variableCache;
            string value = null;
            if (lastVariable.Attributes.TryGetValue(valuesPosition, out value))
            {
                result = ParseLength(value, variableCache, out variableLength);
            }
            return result;
        }
        /// <summary>
        /// Reads a color from the attribute only, not from style or CSS; a missing attribute yields
        /// the default, and 'none' yields null.
        /// </summary>
        internal static PdfColor ReadColor(XmlNode lastVariable, XmlName valuesPosition, PdfColor variableCache)
        {
            PdfColor result = variableCache;
            string value = null;
            if (lastVariable.Attributes.TryGetValue(valuesPosition, out value))
            {
                result = ParseColor(value, result);
            }
            return result;
        }
        /// <summary>
        /// Parses '#rgb', '#rrggbb', 'rgb(r, g, b)' and lowercase SVG color keywords into an RGB
        /// color after trimming spaces. 'none' gives null; empty text and anything unrecognized
        /// give the default valuesPosition.
        /// </summary>
        internal static PdfColor ParseColor(string lastVariable, PdfColor valuesPosition)
        {
            PdfColor color = valuesPosition;
            lastVariable = lastVariable.Trim();
            if (lastVariable == "none")
            {
                color = null;
            }
            else if (lastVariable != "")
            {
                if (lastVariable.StartsWith("#"))
                {
                    int red = 0;
                    int green = 0;
                    int blue = 0;
                    // A seven-character value uses two hex digits per channel; any other length is
                    // read one digit per channel from the first three digits, so '#f0a' reads f, 0
                    // and a.
                    int digits = (lastVariable.Length == 7) ? 2 : 1;
                    // A channel whose digits are not valid hex stays 0 after TryParse, so
                    // '#zz0000' gives 0 for red.
                    int.TryParse(lastVariable.Substring(1, digits), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out red);
                    int.TryParse(lastVariable.Substring(1 + digits, digits), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out green);
                    int.TryParse(lastVariable.Substring(1 + 2 * digits, digits), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out blue);
                    // Multiplying a single digit by 16 and adding it repeats the digit: 8 becomes
                    // 0x88 = 136, and '#f0a' becomes 255, 0, 170.
                    if (digits == 1)
                    {
                        red = red * 16 + red;
                        green = green * 16 + green;
                        blue = blue * 16 + blue;
                    }
                    color = new PdfRgbColor((byte)red, (byte)green, (byte)blue);
                }
                else if (lastVariable.StartsWith("rgb"))
                {
                    // After cutting 'rgb' and both parentheses, 'rgb(10, 20, 30)' becomes '10, 20,
                    // 30'; NumberStyles.Integer accepts the spaces around each part.
                    lastVariable = lastVariable.Substring(3);
                    lastVariable = lastVariable.Replace("(", "");
                    lastVariable = lastVariable.Replace(")", "");
                    string[] parts = lastVariable.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Anything but exactly three parts keeps the default. Percentages such as
                    // '50%' fail to parse and give 0, and integers outside 0..255 are cast to byte
                    // unchecked, so 300 wraps to 44.
                    if (parts.Length == 3)
                    {
                        int red = 0;
                        int green = 0;
                        int blue = 0;
                        int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out red);
                        int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out green);
                        int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out blue);
                        color = new PdfRgbColor((byte)red, (byte)green, (byte)blue);
                    }
                }
                else if (lastVariable == "aliceblue")
                {
                    color = new PdfRgbColor(240, 248, 255);
                }
                else if (lastVariable == "antiquewhite")
                {
                    color = new PdfRgbColor(250, 235, 215);
                }
                else if (lastVariable == "aqua")
                {
                    color = new PdfRgbColor(0, 255, 255);
                }
                else if (lastVariable == "aquamarine")
                {
                    color = new PdfRgbColor(127, 255, 212);
                }
                else if (lastVariable == "azure")
                {
                    color = new PdfRgbColor(240, 255, 255);
                }
                else if (lastVariable == "beige")
                {
                    color = new PdfRgbColor(245, 245, 220);
                }
                else if (lastVariable == "bisque")
                {
                    color = new PdfRgbColor(255, 228, 196);
                }
                else if (lastVariable == "black")
                {
                    color = new PdfRgbColor(0, 0, 0);
                }
                else if (lastVariable == "blanchedalmond")
                {
                    color = new PdfRgbColor(255, 235, 205);
                }
                else if (lastVariable == "blue")
                {
                    color = new PdfRgbColor(0, 0, 255);
                }
                else if (lastVariable == "blueviolet")
                {
                    color = new PdfRgbColor(138, 43, 226);
                }
                else if (lastVariable == "brown")
                {
                    color = new PdfRgbColor(165, 42, 42);
                }
                else if (lastVariable == "burlywood")
                {
                    color = new PdfRgbColor(222, 184, 135);
                }
                else if (lastVariable == "cadetblue")
                {
                    color = new PdfRgbColor(95, 158, 160);
                }
                else if (lastVariable == "chartreuse")
                {
                    color = new PdfRgbColor(127, 255, 0);
                }
                else if (lastVariable == "chocolate")
                {
                    color = new PdfRgbColor(210, 105, 30);
                }
                else if (lastVariable == "coral")
                {
                    color = new PdfRgbColor(255, 127, 80);
                }
                else if (lastVariable == "cornflowerblue")
                {
                    color = new PdfRgbColor(100, 149, 237);
                }
                else if (lastVariable == "cornsilk")
                {
                    color = new PdfRgbColor(255, 248, 220);
                }
                else if (lastVariable == "crimson")
                {
                    color = new PdfRgbColor(220, 20, 60);
                }
                else if (lastVariable == "cyan")
                {
                    color = new PdfRgbColor(0, 255, 255);
                }
                else if (lastVariable == "darkblue")
                {
                    color = new PdfRgbColor(0, 0, 139);
                }
                else if (lastVariable == "darkcyan")
                {
                    color = new PdfRgbColor(0, 139, 139);
                }
                else if (lastVariable == "darkgoldenrod")
                {
                    color = new PdfRgbColor(184, 134, 11);
                }
                else if (lastVariable == "darkgray")
                {
                    color = new PdfRgbColor(169, 169, 169);
                }
                else if (lastVariable == "darkgreen")
                {
                    color = new PdfRgbColor(0, 100, 0);
                }
                else if (lastVariable == "darkgrey")
                {
                    color = new PdfRgbColor(169, 169, 169);
                }
                else if (lastVariable == "darkkhaki")
                {
                    color = new PdfRgbColor(189, 183, 107);
                }
                else if (lastVariable == "darkmagenta")
                {
                    color = new PdfRgbColor(139, 0, 139);
                }
                else if (lastVariable == "darkolivegreen")
                {
                    color = new PdfRgbColor(85, 107, 47);
                }
                else if (lastVariable == "darkorange")
                {
                    color = new PdfRgbColor(255, 140, 0);
                }
                else if (lastVariable == "darkorchid")
                {
                    color = new PdfRgbColor(153, 50, 204);
                }
                else if (lastVariable == "darkred")
                {
                    color = new PdfRgbColor(139, 0, 0);
                }
                else if (lastVariable == "darksalmon")
                {
                    color = new PdfRgbColor(233, 150, 122);
                }
                else if (lastVariable == "darkseagreen")
                {
                    color = new PdfRgbColor(143, 188, 143);
                }
                else if (lastVariable == "darkslateblue")
                {
                    color = new PdfRgbColor(72, 61, 139);
                }
                else if (lastVariable == "darkslategray")
                {
                    color = new PdfRgbColor(47, 79, 79);
                }
                else if (lastVariable == "darkslategrey")
                {
                    color = new PdfRgbColor(47, 79, 79);
                }
                else if (lastVariable == "darkturquoise")
                {
                    color = new PdfRgbColor(0, 206, 209);
                }
                else if (lastVariable == "darkviolet")
                {
                    color = new PdfRgbColor(148, 0, 211);
                }
                else if (lastVariable == "deeppink")
                {
                    color = new PdfRgbColor(255, 20, 147);
                }
                else if (lastVariable == "deepskyblue")
                {
                    color = new PdfRgbColor(0, 191, 255);
                }
                else if (lastVariable == "dimgray")
                {
                    color = new PdfRgbColor(105, 105, 105);
                }
                else if (lastVariable == "dimgrey")
                {
                    color = new PdfRgbColor(105, 105, 105);
                }
                else if (lastVariable == "dodgerblue")
                {
                    color = new PdfRgbColor(30, 144, 255);
                }
                else if (lastVariable == "firebrick")
                {
                    color = new PdfRgbColor(178, 34, 34);
                }
                else if (lastVariable == "floralwhite")
                {
                    color = new PdfRgbColor(255, 250, 240);
                }
                else if (lastVariable == "forestgreen")
                {
                    color = new PdfRgbColor(34, 139, 34);
                }
                else if (lastVariable == "fuchsia")
                {
                    color = new PdfRgbColor(255, 0, 255);
                }
                else if (lastVariable == "gainsboro")
                {
                    color = new PdfRgbColor(220, 220, 220);
                }
                else if (lastVariable == "ghostwhite")
                {
                    color = new PdfRgbColor(248, 248, 255);
                }
                else if (lastVariable == "gold")
                {
                    color = new PdfRgbColor(255, 215, 0);
                }
                else if (lastVariable == "goldenrod")
                {
                    color = new PdfRgbColor(218, 165, 32);
                }
                else if (lastVariable == "gray")
                {
                    color = new PdfRgbColor(128, 128, 128);
                }
                else if (lastVariable == "green")
                {
                    color = new PdfRgbColor(0, 128, 0);
                }
                else if (lastVariable == "greenyellow")
                {
                    color = new PdfRgbColor(173, 255, 47);
                }
                else if (lastVariable == "grey")
                {
                    color = new PdfRgbColor(128, 128, 128);
                }
                else if (lastVariable == "honeydew")
                {
                    color = new PdfRgbColor(240, 255, 240);
                }
                else if (lastVariable == "hotpink")
                {
                    color = new PdfRgbColor(255, 105, 180);
                }
                else if (lastVariable == "indianred")
                {
                    color = new PdfRgbColor(205, 92, 92);
                }
                else if (lastVariable == "indigo")
                {
                    color = new PdfRgbColor(75, 0, 130);
                }
                else if (lastVariable == "ivory")
                {
                    color = new PdfRgbColor(255, 255, 240);
                }
                else if (lastVariable == "khaki")
                {
                    color = new PdfRgbColor(240, 230, 140);
                }
                else if (lastVariable == "lavender")
                {
                    color = new PdfRgbColor(230, 230, 250);
                }
                else if (lastVariable == "lavenderblush")
                {
                    color = new PdfRgbColor(255, 240, 245);
                }
                else if (lastVariable == "lawngreen")
                {
                    color = new PdfRgbColor(124, 252, 0);
                }
                else if (lastVariable == "lemonchiffon")
                {
                    color = new PdfRgbColor(255, 250, 205);
                }
                else if (lastVariable == "lightblue")
                {
                    color = new PdfRgbColor(173, 216, 230);
                }
                else if (lastVariable == "lightcoral")
                {
                    color = new PdfRgbColor(240, 128, 128);
                }
                else if (lastVariable == "lightcyan")
                {
                    color = new PdfRgbColor(224, 255, 255);
                }
                else if (lastVariable == "lightgoldenrodyellow")
                {
                    color = new PdfRgbColor(250, 250, 210);
                }
                else if (lastVariable == "lightgray")
                {
                    color = new PdfRgbColor(211, 211, 211);
                }
                else if (lastVariable == "lightgreen")
                {
                    color = new PdfRgbColor(144, 238, 144);
                }
                else if (lastVariable == "lightgrey")
                {
                    color = new PdfRgbColor(211, 211, 211);
                }
                else if (lastVariable == "lightpink")
                {
                    color = new PdfRgbColor(255, 182, 193);
                }
                else if (lastVariable == "lightsalmon")
                {
                    color = new PdfRgbColor(255, 160, 122);
                }
                else if (lastVariable == "lightseagreen")
                {
                    color = new PdfRgbColor(32, 178, 170);
                }
                else if (lastVariable == "lightskyblue")
                {
                    color = new PdfRgbColor(135, 206, 250);
                }
                else if (lastVariable == "lightslategray")
                {
                    color = new PdfRgbColor(119, 136, 153);
                }
                else if (lastVariable == "lightslategrey")
                {
                    color = new PdfRgbColor(119, 136, 153);
                }
                else if (lastVariable == "lightsteelblue")
                {
                    color = new PdfRgbColor(176, 196, 222);
                }
                else if (lastVariable == "lightyellow")
                {
                    color = new PdfRgbColor(255, 255, 224);
                }
                else if (lastVariable == "lime")
                {
                    color = new PdfRgbColor(0, 255, 0);
                }
                else if (lastVariable == "limegreen")
                {
                    color = new PdfRgbColor(50, 205, 50);
                }
                else if (lastVariable == "linen")
                {
                    color = new PdfRgbColor(250, 240, 230);
                }
                else if (lastVariable == "magenta")
                {
                    color = new PdfRgbColor(255, 0, 255);
                }
                else if (lastVariable == "maroon")
                {
                    color = new PdfRgbColor(128, 0, 0);
                }
                else if (lastVariable == "mediumaquamarine")
                {
                    color = new PdfRgbColor(102, 205, 170);
                }
                else if (lastVariable == "mediumblue")
                {
                    color = new PdfRgbColor(0, 0, 205);
                }
                else if (lastVariable == "mediumorchid")
                {
                    color = new PdfRgbColor(186, 85, 211);
                }
                else if (lastVariable == "mediumpurple")
                {
                    color = new PdfRgbColor(147, 112, 219);
                }
                else if (lastVariable == "mediumseagreen")
                {
                    color = new PdfRgbColor(60, 179, 113);
                }
                else if (lastVariable == "mediumslateblue")
                {
                    color = new PdfRgbColor(123, 104, 238);
                }
                else if (lastVariable == "mediumspringgreen")
                {
                    color = new PdfRgbColor(0, 250, 154);
                }
                else if (lastVariable == "mediumturquoise")
                {
                    color = new PdfRgbColor(72, 209, 204);
                }
                else if (lastVariable == "mediumvioletred")
                {
                    color = new PdfRgbColor(199, 21, 133);
                }
                else if (lastVariable == "midnightblue")
                {
                    color = new PdfRgbColor(25, 25, 112);
                }
                else if (lastVariable == "mintcream")
                {
                    color = new PdfRgbColor(245, 255, 250);
                }
                else if (lastVariable == "mistyrose")
                {
                    color = new PdfRgbColor(255, 228, 225);
                }
                else if (lastVariable == "moccasin")
                {
                    color = new PdfRgbColor(255, 228, 181);
                }
                else if (lastVariable == "navajowhite")
                {
                    color = new PdfRgbColor(255, 222, 173);
                }
                else if (lastVariable == "navy")
                {
                    color = new PdfRgbColor(0, 0, 128);
                }
                else if (lastVariable == "oldlace")
                {
                    color = new PdfRgbColor(253, 245, 230);
                }
                else if (lastVariable == "olive")
                {
                    color = new PdfRgbColor(128, 128, 0);
                }
                else if (lastVariable == "olivedrab")
                {
                    color = new PdfRgbColor(107, 142, 35);
                }
                else if (lastVariable == "orange")
                {
                    color = new PdfRgbColor(255, 165, 0);
                }
                else if (lastVariable == "orangered")
                {
                    color = new PdfRgbColor(255, 69, 0);
                }
                else if (lastVariable == "orchid")
                {
                    color = new PdfRgbColor(218, 112, 214);
                }
                else if (lastVariable == "palegoldenrod")
                {
                    color = new PdfRgbColor(238, 232, 170);
                }
                else if (lastVariable == "palegreen")
                {
                    color = new PdfRgbColor(152, 251, 152);
                }
                else if (lastVariable == "paleturquoise")
                {
                    color = new PdfRgbColor(175, 238, 238);
                }
                else if (lastVariable == "palevioletred")
                {
                    color = new PdfRgbColor(219, 112, 147);
                }
                else if (lastVariable == "papayawhip")
                {
                    color = new PdfRgbColor(255, 239, 213);
                }
                else if (lastVariable == "peachpuff")
                {
                    color = new PdfRgbColor(255, 218, 185);
                }
                else if (lastVariable == "peru")
                {
                    color = new PdfRgbColor(205, 133, 63);
                }
                else if (lastVariable == "pink")
                {
                    color = new PdfRgbColor(255, 192, 203);
                }
                else if (lastVariable == "plum")
                {
                    color = new PdfRgbColor(221, 160, 221);
                }
                else if (lastVariable == "powderblue")
                {
                    color = new PdfRgbColor(176, 224, 230);
                }
                else if (lastVariable == "purple")
                {
                    color = new PdfRgbColor(128, 0, 128);
                }
                else if (lastVariable == "red")
                {
                    color = new PdfRgbColor(255, 0, 0);
                }
                else if (lastVariable == "rosybrown")
                {
                    color = new PdfRgbColor(188, 143, 143);
                }
                else if (lastVariable == "royalblue")
                {
                    color = new PdfRgbColor(65, 105, 225);
                }
                else if (lastVariable == "saddlebrown")
                {
                    color = new PdfRgbColor(139, 69, 19);
                }
                else if (lastVariable == "salmon")
                {
                    color = new PdfRgbColor(250, 128, 114);
                }
                else if (lastVariable == "sandybrown")
                {
                    color = new PdfRgbColor(244, 164, 96);
                }
                else if (lastVariable == "seagreen")
                {
                    color = new PdfRgbColor(46, 139, 87);
                }
                else if (lastVariable == "seashell")
                {
                    color = new PdfRgbColor(255, 245, 238);
                }
                else if (lastVariable == "sienna")
                {
                    color = new PdfRgbColor(160, 82, 45);
                }
                else if (lastVariable == "silver")
                {
                    color = new PdfRgbColor(192, 192, 192);
                }
                else if (lastVariable == "skyblue")
                {
                    color = new PdfRgbColor(135, 206, 235);
                }
                else if (lastVariable == "slateblue")
                {
                    color = new PdfRgbColor(106, 90, 205);
                }
                else if (lastVariable == "slategray")
                {
                    color = new PdfRgbColor(112, 128, 144);
                }
                else if (lastVariable == "slategrey")
                {
                    color = new PdfRgbColor(112, 128, 144);
                }
                else if (lastVariable == "snow")
                {
                    color = new PdfRgbColor(255, 250, 250);
                }
                else if (lastVariable == "springgreen")
                {
                    color = new PdfRgbColor(0, 255, 127);
                }
                else if (lastVariable == "steelblue")
                {
                    color = new PdfRgbColor(70, 130, 180);
                }
                else if (lastVariable == "tan")
                {
                    color = new PdfRgbColor(210, 180, 140);
                }
                else if (lastVariable == "teal")
                {
                    color = new PdfRgbColor(0, 128, 128);
                }
                else if (lastVariable == "thistle")
                {
                    color = new PdfRgbColor(216, 191, 216);
                }
                else if (lastVariable == "tomato")
                {
                    color = new PdfRgbColor(255, 99, 71);
                }
                else if (lastVariable == "turquoise")
                {
                    color = new PdfRgbColor(64, 224, 208);
                }
                else if (lastVariable == "violet")
                {
                    color = new PdfRgbColor(238, 130, 238);
                }
                else if (lastVariable == "wheat")
                {
                    color = new PdfRgbColor(245, 222, 179);
                }
                else if (lastVariable == "white")
                {
                    color = new PdfRgbColor(255, 255, 255);
                }
                else if (lastVariable == "whitesmoke")
                {
                    color = new PdfRgbColor(245, 245, 245);
                }
                else if (lastVariable == "yellow")
                {
                    color = new PdfRgbColor(255, 255, 0);
                }
                else if (lastVariable == "yellowgreen")
                {
                    // yellowgreen ends the list; a name not listed, such as 'transparent' or
                    // 'currentColor', returns the default unchanged.
                    color = new PdfRgbColor(154, 205, 50);
                }
            }
            return color;
        }
        /// <summary>
        /// Splits inline style text into property/value pairs, first on ';' and then on ':',
        /// trimming both sides: 'fill: red; stroke:blue;' gives fill = red and stroke = blue. Blank
        /// declarations, such as the one after a trailing ';', are skipped, and a repeated property
        /// keeps its last value. Each non-blank declaration is expected to contain a colon, since
        /// pair[1] is read unconditionally. Only the text up to a second colon becomes the value.
        /// </summary>
        internal static Dictionary<string, string> ParseStyle(string lastVariable)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string[] declarations = lastVariable.Split(new char[] { ';' });
            string key = "";
            for (int i = 0; i < declarations.Length; i++)
            {
                string[] pair = declarations[i].Split(new char[] { ':' });
                key = pair[0].Trim();
                if (key != "")
                {
                    dictionary[key] = pair[1].Trim();
                }
            }
            return dictionary;
        }
        /// <summary>
        /// Turns an SVG transform attribute into a PdfMatrix, applying translate, rotate, scale and
        /// matrix operations in the order written; other operation names are skipped. Returns null
        /// when the attribute is absent, and a new matrix with no operations applied when none is
        /// recognized.
        /// </summary>
        internal static PdfMatrix ReadTransform(XmlNode lastVariable, XmlName valuesPosition)
        {
            PdfMatrix pdfMatrix = null;
            string value = null;
            if (lastVariable.Attributes.TryGetValue(valuesPosition, out value))
            {
                pdfMatrix = new PdfMatrix();
                // Splitting on both parentheses alternates names and argument lists:
                // 'translate(10,20) scale(2)' gives 'translate', '10,20', ' scale', '2'. The loop
                // steps by two, and the bound parts.Length - 1 keeps a trailing name without
                // arguments from reading past the end.
                string[] parts = value.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length - 1; i += 2)
                {
                    string operation = parts[i].Trim();
                    if (operation == "translate")
                    {
                        // Arguments may be separated by spaces, commas or both, and a missing ty
                        // defaults to 0, so 'translate(5)' moves along x only.
                        string[] args = parts[i + 1].Trim().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        double tx = 0.0;
                        double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out tx);
                        double ty = 0.0;
                        if (args.Length > 1)
                        {
                            double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out ty);
                        }
                        pdfMatrix.Translate(tx, ty);
                    }
                    else if (operation == "rotate")
                    {
                        string[] args = parts[i + 1].Trim().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        double angle = 0.0;
                        double.TryParse(args[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out angle);
                        // With a center point the rotation is wrapped in a translate to the center
                        // and back, so the shape turns about (rcx, rcy) rather than the origin;
                        // with exactly two arguments the second is ignored and the rotation is
                        // about the origin.
                        if (args.Length >= 3)
                        {
                            double rcx = 0.0;
                            double rcy = 0.0;
                            double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out rcx);
                            double.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out rcy);
                            pdfMatrix.Translate(rcx, rcy);
                            pdfMatrix.Rotate(angle);
                            pdfMatrix.Translate(-rcx, -rcy);
                        }
                        else
                        {
                            pdfMatrix.Rotate(angle);
                        }
                    }
                    else if (operation == "scale")
                    {
                        string[] args = parts[i + 1].Trim().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        double scaleX = 0.0;
                        double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out scaleX);
                        // A single scale argument applies to both axes, so 'scale(2)' doubles x
                        // and y.
                        double scaleY = scaleX;
                        if (args.Length > 1)
                        {
                            double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out scaleY);
                        }
                        pdfMatrix.Scale(scaleX, scaleY);
                    }
                    else if (operation == "matrix")
                    {
                        // The six numbers a, b, c, d, e, f are read unconditionally and multiplied
                        // into the matrix built so far.
                        string[] args = parts[i + 1].Trim().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        double ma = 0.0;
                        double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out ma);
                        double mb = 0.0;
                        double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out mb);
                        double mc = 0.0;
                        double.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out mc);
                        double md = 0.0;
                        double.TryParse(args[3], NumberStyles.Float, CultureInfo.InvariantCulture, out md);
                        double me = 0.0;
                        double.TryParse(args[4], NumberStyles.Float, CultureInfo.InvariantCulture, out me);
                        double mf = 0.0;
                        double.TryParse(args[5], NumberStyles.Float, CultureInfo.InvariantCulture, out mf);
                        pdfMatrix.Multiply(new PdfMatrix(ma, mb, mc, md, me, mf));
                    }
                }
            }
            return pdfMatrix;
        }

        /// <summary>
        /// Finds a property's value by climbing from lastVariable to the root and stopping at the
        /// first node where it is defined, so every property is treated as inherited. At each node
        /// the candidates rank as inline style, then the CSS rule for the node's class, then the
        /// rule for its element name, then the plain attribute. Returns '' when no level defines
        /// it. Each node's Document must be non-null.
        /// </summary>
        static internal string GetStyleValue(XmlNode lastVariable, XmlName valuesPosition)
        {
            string result = "";
            // The dictionary grows across levels, but the search stops as soon as the wanted key
            // is present, so only the nearest defining level matters for it.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            XmlName classAttribute = new XmlName("class");
            for (XmlNode xmlNode = lastVariable; xmlNode != null; xmlNode = xmlNode.ParentNode)
            {
                Dictionary<string, string> style = xmlNode.Style;
                if (style != null)
                {
                    foreach (KeyValuePair<string, string> entry in style)
                    {
                        if (!dictionary.ContainsKey(entry.Key))
                        {
                            dictionary[entry.Key] = entry.Value;
                        }
                    }
                }
                if (xmlNode.Document.Css != null)
                {
                    string className = null;
                    // The whole class attribute forms one selector key: class='a b' looks up '.a
                    // b', not '.a' and '.b'.
                    if (xmlNode.Attributes.TryGetValue(classAttribute, out className) && xmlNode.Document.Css.ContainsKey("." + className))
                    {
                        foreach (KeyValuePair<string, string> entry in xmlNode.Document.Css["." + className])
                        {
                            if (!dictionary.ContainsKey(entry.Key))
                            {
                                dictionary[entry.Key] = entry.Value;
                            }
                        }
                    }
                    if (xmlNode.Document.Css.ContainsKey(xmlNode.Name.Value))
                    {
                        foreach (KeyValuePair<string, string> entry in xmlNode.Document.Css[xmlNode.Name.Value])
                        {
                            if (!dictionary.ContainsKey(entry.Key))
                            {
                                dictionary[entry.Key] = entry.Value;
                            }
                        }
                    }
                }
                string value = null;
                // The attribute counts only when no style or CSS entry at this level or below has
                // set the property; it is then stored so the lookup below finds it.
                if (!dictionary.ContainsKey(valuesPosition.Value) && xmlNode.Attributes.TryGetValue(valuesPosition, out value))
                {
                    dictionary[valuesPosition.Value] = value;
                }
                if (dictionary.TryGetValue(valuesPosition.Value, out result))
                {
                    break;
                }
            }
            // TryGetValue sets result to null on a miss, so the empty-string result is restored
            // here.
            if (result == null)
            {
                result = "";
            }
            return result;
        }
        /// <summary>
        /// Converts an elliptical arc given by endpoints lastVariable and valuesPosition, radii
        /// variableCache and variableLength, and an x-axis rotation userDataID in degrees into
        /// center form. parentColor sets the sweep direction; categoryDisposed, compared with it,
        /// chooses which of the two centers is used. Returns radii, center x and y, then start and
        /// sweep angles in degrees.
        /// </summary>
        internal static double[] ToCenterArc(PdfPoint lastVariable, PdfPoint valuesPosition, double variableCache, double variableLength, double userDataID, bool categoryDisposed, bool parentColor)
        {
            double[] arc = new double[6];
            double startX = lastVariable.X;
            double startY = lastVariable.Y;
            double endX = valuesPosition.X;
            double endY = valuesPosition.Y;
            // Half the chord, rotated by minus the x-axis angle just below, gives (x1p, y1p): the
            // start point in a frame centered on the chord midpoint and aligned with the ellipse
            // axes.
            double halfDx = (startX - endX) / 2.0;
            double halfDy = (startY - endY) / 2.0;
            double angleRad = userDataID * 3.1415926535897931 / 180.0;
            double cos = Math.Cos(angleRad);
            double sin = Math.Sin(angleRad);
            double x1p = cos * halfDx + sin * halfDy;
            double y1p = -sin * halfDx + cos * halfDy;
            // Only the sizes of the radii matter, so their signs are dropped.
            variableCache = Math.Abs(variableCache);
            variableLength = Math.Abs(variableLength);
            double rxSq = variableCache * variableCache;
            double rySq = variableLength * variableLength;
            double x1pSq = x1p * x1p;
            double y1pSq = y1p * y1p;
            // lambda above 1 means the ellipse cannot reach both endpoints, and scaling both radii
            // by sqrt(lambda) makes it just fit. Start (0,0), end (10,0), rx = ry = 2 and angle 0
            // give x1p = -5, y1p = 0, lambda = 6.25, and both radii grow to 5.
            double lambda = x1pSq / rxSq + y1pSq / rySq;
            if (lambda > 1.0)
            {
                variableCache = Math.Sqrt(lambda) * variableCache;
                variableLength = Math.Sqrt(lambda) * variableLength;
                rxSq = variableCache * variableCache;
                rySq = variableLength * variableLength;
            }
            // The sign of the square root picks between the two possible centers; equal flags take
            // the negative root.
            double sign = (categoryDisposed == parentColor) ? (-1.0) : 1.0;
            double radicand = (rxSq * rySq - rxSq * y1pSq - rySq * x1pSq) / (rxSq * y1pSq + rySq * x1pSq);
            // With radii scaled to fit exactly, the radicand is zero in theory but can come out
            // slightly negative through rounding; clamping keeps Math.Sqrt from returning NaN. In
            // the example it is (625 - 0 - 625) / 625 = 0, so the center sits on the chord
            // midpoint.
            if (radicand < 0.0)
            {
                radicand = 0.0;
            }
            double coef = sign * Math.Sqrt(radicand);
            double cxp = coef * (variableCache * y1p / variableLength);
            double cyp = coef * (0.0 - (variableLength * x1p / variableCache));
            double midX = (startX + endX) / 2.0;
            double midY = (startY + endY) / 2.0;
            // The center is rotated back by the x-axis angle and moved from the midpoint frame to
            // page coordinates; the example gives (5, 0).
            double centerX = midX + (cos * cxp - sin * cyp);
            double centerY = midY + (sin * cxp + cos * cyp);
            // u runs from the center to the start point and v from the center to the end point,
            // both in the axis-aligned frame.
            double ux = x1p - cxp;
            double uy = y1p - cyp;
            double vx = 0.0 - x1p - cxp;
            double vy = 0.0 - y1p - cyp;
            double length = Math.Sqrt(ux * ux + uy * uy);
            double dot = ux;
            // The start angle is the angle of u from the positive x axis, signed by uy; in the
            // example u = (-5, 0), so acos(-1) gives 180 degrees.
            double startAngle = ((uy < 0.0) ? (-1.0) : 1.0) * Math.Acos(dot / length);
            startAngle = startAngle * 180.0 / Math.PI;
            length = Math.Sqrt((ux * ux + uy * uy) * (vx * vx + vy * vy));
            dot = ux * vx + uy * vy;
            // The sweep is the angle between u and v, signed by their cross product, and acos
            // limits it to at most 180 degrees before the direction step. In the example v = (5,
            // 0), and the dot product -25 over a length of 25 gives 180.
            double sweepAngle = ((ux * vy - uy * vx < 0.0) ? (-1.0) : 1.0) * Math.Acos(dot / length);
            sweepAngle = sweepAngle * 180.0 / Math.PI;
            // The flag sets the direction: false turns a positive sweep negative by subtracting
            // 360, and true turns a negative sweep positive by adding 360. In the example a false
            // flag turns 180 into -180, while a true flag keeps 180.
            if (!parentColor && sweepAngle > 0.0)
            {
                sweepAngle -= 360.0;
            }
            else if (parentColor && sweepAngle < 0.0)
            {
                sweepAngle += 360.0;
            }
            sweepAngle %= 360.0;
            startAngle %= 360.0;
            // The radii stored are the possibly enlarged ones, so callers should draw with these
            // rather than the radii they passed in.
            arc[0] = variableCache;
            arc[1] = variableLength;
            arc[2] = centerX;
            arc[3] = centerY;
            arc[4] = startAngle;
            arc[5] = sweepAngle;
            return arc;
        }
    }
}
