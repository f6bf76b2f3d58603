/*
 * Turns SVG element data into PDF drawing objects: colors, gradient shadings, pens, brushes,
 * transform matrices and elliptical-arc geometry. GetPenAndBrush is the main path. It reads
 * cascaded values through GetStyle, then turns each into a color through ProcessColor, or into a
 * shading pattern through ParseGradient, FindGradient, ParseLinearGradient or ParseRadialGradient,
 * and ParseStops. References of the form url(#id) are resolved by climbing the element's ancestors
 * and scanning their children and any defs children. Every member is static and keeps no state
 * between calls; each call builds its own dictionaries, lists and matrices. Length and color
 * parsing fall back to caller-supplied defaults when an attribute is absent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mivoza.Pdf.Core.Xml;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.PdfFunctions;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Static helper collection with no instance state. Its methods are grouped by the regions
    /// below, and callers within the reader use them directly.
    /// </summary>
    internal class PdfSVGReader2
    {
        #region References

        /// <summary>
        /// Resolves an attribute such as clip-path or fill that holds "url(#id)" or "#id" to the
        /// element inside a defs block whose id matches. Unlike FindClipPath and FindGradient, any
        /// element type inside defs can match. Returns null when the attribute is missing or no
        /// match is found. The search starts at the node's parent, so the node's own children are
        /// never scanned.
        /// </summary>
        internal static XmlNode FindDefinition(XmlNode node, XmlName attribute)
        {
            XmlNode result = null;
            XmlName idName = new XmlName("id");
            string reference = null;

            // TryGetValue leaves reference null on failure, so everything below runs only when the
            // attribute exists.
            if (node.Attributes.TryGetValue(attribute, out reference))
            {
                // Strips "url(" and the final character. For example, "url(#grad1)" has length 11,
                // so Substring(4, 6) gives "#grad1", and the next step gives "grad1".
                if (reference.StartsWith("url("))
                    reference = reference.Substring(4, reference.Length - 5);

                if (reference.StartsWith("#"))
                    reference = reference.Substring(1);

                // Climbs toward the root one ancestor at a time. At each level all of that
                // ancestor's children are scanned, so the closest enclosing scope that holds a
                // matching id wins.
                for (XmlNode parent = node.ParentNode; parent != null; parent = parent.ParentNode)
                {
                    for (int i = 0; i < parent.ChildNodes.Count; i++)
                    {
                        // Only direct children named "defs" are searched. Elements with the id
                        // that sit outside a defs block are not found by this method.
                        if (parent.ChildNodes[i].Name.Value == "defs")
                        {
                            XmlNode defs = parent.ChildNodes[i];

                            // The break below leaves only this inner loop. The outer loop over the
                            // ancestor's children keeps going, so a later defs sibling holding the
                            // same id replaces an earlier match at the same level.
                            for (int j = 0; j < defs.ChildNodes.Count; j++)
                            {
                                string id = null;
                                defs.ChildNodes[j].Attributes.TryGetValue(idName, out id);

                                // An element without an id leaves id null, which never equals the
                                // non-null reference.
                                if (id == reference)
                                {
                                    result = defs.ChildNodes[j];
                                    break;
                                }
                            }
                        }
                    }

                    // Once any level has produced a match, the climb stops, so farther ancestors
                    // are never consulted.
                    if (result != null)
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Same reference resolution as FindDefinition, but it accepts only elements named
        /// "clipPath". These may sit directly under an ancestor or inside one of its defs children.
        /// Returns null when the attribute is absent or nothing matches.
        /// </summary>
        internal static XmlNode FindClipPath(XmlNode node, XmlName attribute)
        {
            XmlNode result = null;
            XmlName idName = new XmlName("id");
            string reference = null;

            if (node.Attributes.TryGetValue(attribute, out reference))
            {
                if (reference.StartsWith("url("))
                    reference = reference.Substring(4, reference.Length - 5);

                if (reference.StartsWith("#"))
                    reference = reference.Substring(1);

                for (XmlNode parent = node.ParentNode; parent != null; parent = parent.ParentNode)
                {
                    for (int i = 0; i < parent.ChildNodes.Count; i++)
                    {
                        // A clipPath placed directly under the ancestor is accepted without a defs
                        // wrapper. A match here breaks out of the child loop at once.
                        if (parent.ChildNodes[i].Name.Value == "clipPath")
                        {
                            string id = null;
                            parent.ChildNodes[i].Attributes.TryGetValue(idName, out id);

                            if (id == reference)
                            {
                                result = parent.ChildNodes[i];
                                break;
                            }
                        }

                        if (parent.ChildNodes[i].Name.Value == "defs")
                        {
                            XmlNode defs = parent.ChildNodes[i];

                            for (int j = 0; j < defs.ChildNodes.Count; j++)
                            {
                                string id = null;
                                defs.ChildNodes[j].Attributes.TryGetValue(idName, out id);

                                // Inside defs, the element name is checked as well as the id. A
                                // non-clipPath element that shares the id is skipped.
                                if (defs.ChildNodes[j].Name.Value == "clipPath")
                                {
                                    if (id == reference)
                                    {
                                        result = defs.ChildNodes[j];
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (result != null)
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Public entry point. It starts a fresh visited set so that each top-level lookup tracks
        /// its own chain of xlink:href links.
        /// </summary>
        internal static XmlNode FindGradient(XmlNode node, XmlName attribute)
        {
            return FindGradient(node, attribute, new HashSet<XmlNode>());
        }

        /// <summary>
        /// Finds the linearGradient or radialGradient named by the attribute. It then follows the
        /// gradient's xlink:href chain, so the node returned is a merged copy of the last gradient
        /// in the chain, or null. In recursive calls, node is the gradient just found, so each link
        /// is resolved relative to that gradient's own ancestors.
        /// </summary>
        private static XmlNode FindGradient(XmlNode node, XmlName attribute, HashSet<XmlNode> visited)
        {
            XmlNode result = null;
            XmlName idName = new XmlName("id");
            string reference = null;

            if (node.Attributes.TryGetValue(attribute, out reference))
            {
                if (reference.StartsWith("url("))
                    reference = reference.Substring(4, reference.Length - 5);

                if (reference.StartsWith("#"))
                    reference = reference.Substring(1);

                for (XmlNode parent = node.ParentNode; parent != null; parent = parent.ParentNode)
                {
                    for (int i = 0; i < parent.ChildNodes.Count; i++)
                    {
                        // Gradients are accepted both as direct children of an ancestor and inside
                        // defs. Both element kinds share one id space here.
                        if (parent.ChildNodes[i].Name.Value == "linearGradient" || parent.ChildNodes[i].Name.Value == "radialGradient")
                        {
                            string id = null;
                            parent.ChildNodes[i].Attributes.TryGetValue(idName, out id);

                            if (id == reference)
                            {
                                result = parent.ChildNodes[i];
                                break;
                            }
                        }

                        if (parent.ChildNodes[i].Name.Value == "defs")
                        {
                            XmlNode defs = parent.ChildNodes[i];

                            for (int j = 0; j < defs.ChildNodes.Count; j++)
                            {
                                string id = null;
                                defs.ChildNodes[j].Attributes.TryGetValue(idName, out id);

                                if (defs.ChildNodes[j].Name.Value == "linearGradient" || defs.ChildNodes[j].Name.Value == "radialGradient")
                                {
                                    if (id == reference)
                                    {
                                        result = defs.ChildNodes[j];
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (result != null)
                        break;
                }
            }

            if (result != null)
            {
                // The visited set guards against reference cycles. For example, if A links to B
                // and B links back to A, the third lookup finds A again, Add returns false, and
                // null travels back up. The whole call then yields null, and the caller falls back
                // to its default color.
                if (!visited.Add(result))
                    return null;

                XmlName hrefName = new XmlName("xlink:href");

                // Without xlink:href, the gradient found is returned as is, with its own
                // attributes and stops.
                if (result.Attributes.ContainsKey(hrefName))
                {
                    // Recursion copies the deepest link first, and each caller then copies its own
                    // attributes afterwards. For A -> B -> C, a copy of C gets B's geometry and
                    // then A's, so the nearest gradient's values win.
                    XmlNode referenced = FindGradient(result, hrefName, visited);

                    // When the linked gradient can't be found, or closes a cycle, referenced stays
                    // null. The assignment below then makes this call return null as well.
                    if (referenced != null)
                    {
                        // Only geometry and units are inherited here, onto a copy of the target so
                        // that other gradients linking to it keep its own. The stops always come
                        // from the end of the chain.
                        XmlNode copy = new XmlNode(referenced.Name);
                        // A new dictionary is built from the target's attributes, so
                        // CopyAttributes writes into the copy's dictionary and not into the
                        // target's.
                        copy.Attributes = new Dictionary<XmlName, string>(referenced.Attributes);
                        copy.ChildNodes.AddRange(referenced.ChildNodes);
                        referenced = copy;
                        CopyAttributes(result, referenced, new string[] { "gradientUnits", "x1", "y1", "x2", "y2", "cx", "cy", "r", "fx", "fy" });
                    }

                    // The node returned keeps the element name of the gradient at the end of the
                    // chain. A linearGradient that links to a radialGradient is therefore parsed
                    // as radial.
                    result = referenced;
                }
            }

            return result;
        }

        /// <summary>
        /// Overwrites each listed attribute on the target only when the source has it. Attributes
        /// the source lacks keep the target's value. Names are matched through XmlName built from
        /// the plain string.
        /// </summary>
        private static void CopyAttributes(XmlNode source, XmlNode target, string[] attributes)
        {
            for (int i = 0; i < attributes.Length; i++)
            {
                XmlName name = new XmlName(attributes[i]);

                if (source.Attributes.ContainsKey(name))
                {
                    target.Attributes[name] = source.Attributes[name];
                }
            }
        }

        #endregion

        #region Gradients

        /// <summary>
        /// Returns a pattern color for a gradient reference, or defaultColor when the reference
        /// doesn't resolve or the gradient has no child nodes. The child-count check also
        /// guarantees ParseStops at least one entry, because ParseStops indexes offsets[0]
        /// directly.
        /// </summary>
        internal static PdfColor ParseGradient(XmlNode node, XmlName attribute, PdfVisualRectangle bounds, PdfColor defaultColor)
        {
            PdfColor color = defaultColor;

            XmlNode gradientNode = FindGradient(node, attribute);

            // If the resolved element is neither linearGradient nor radialGradient, neither branch
            // runs and defaultColor is kept.
            if (gradientNode != null && gradientNode.ChildNodes.Count > 0)
            {
                if (gradientNode.Name.Value == "linearGradient")
                    color = ParseLinearGradient(gradientNode, bounds);

                if (gradientNode.Name.Value == "radialGradient")
                    color = ParseRadialGradient(gradientNode, bounds);
            }

            return color;
        }

        /// <summary>
        /// Builds an axial PDF shading from x1, y1, x2 and y2. With no attributes, the defaults 0,
        /// 0, 1 and 0 give a horizontal ramp across the full width of the bounds.
        /// </summary>
        private static PdfColor ParseLinearGradient(XmlNode node, PdfVisualRectangle bounds)
        {
            // ProcessFraction turns percentages into fractions, so "25%" becomes 0.25, while plain
            // numbers and unit values pass through unchanged.
            double sx = ProcessFraction(node, new XmlName("x1"), 0);
            double sy = ProcessFraction(node, new XmlName("y1"), 0);
            double ex = ProcessFraction(node, new XmlName("x2"), 1);
            double ey = ProcessFraction(node, new XmlName("y2"), 0);

            string units = "objectBoundingBox";

            // A failed TryGetValue sets units to null, so the default has to be restored here
            // after the initializer above.
            if (!node.Attributes.TryGetValue(new XmlName("gradientUnits"), out units))
                units = "objectBoundingBox";

            // Maps fractions of the bounding box onto page coordinates. For example, with Left 10,
            // Top 20, Width 100 and Height 50, the default x2 of 1 gives ex = 10 + 100 × 1 = 110,
            // and y1 = 0 gives sy = 20. Any other units value, such as userSpaceOnUse, leaves the
            // numbers untouched.
            if (units == "objectBoundingBox")
            {
                sx = bounds.Left + bounds.Width * sx;
                sy = bounds.Top + bounds.Height * sy;
                ex = bounds.Left + bounds.Width * ex;
                ey = bounds.Top + bounds.Height * ey;
            }

            PdfFunction function = ParseStops(node);

            // ExtendStart and ExtendEnd make the area before the start point and past the end
            // point take the first and last stop colors, instead of being left unpainted.
            var axialShading = new PdfAxialShading() { ExtendStart = true, ExtendEnd = true, ColorSpace = new PdfRgbColorSpace(), Function = function, StartPoint = new PdfPoint(sx, sy), EndPoint = new PdfPoint(ex, ey) };

            return new PdfPatternColor(new PdfPatternColorSpace(new PdfShadingPattern(axialShading)));
        }

        /// <summary>
        /// Builds a radial PDF shading. Center and radius default to 0.5, which is the middle of
        /// the box with half its width as radius.
        /// </summary>
        private static PdfColor ParseRadialGradient(XmlNode node, PdfVisualRectangle bounds)
        {
            double cx = ProcessFraction(node, new XmlName("cx"), 1.0 / 2);
            double cy = ProcessFraction(node, new XmlName("cy"), 1.0 / 2);
            double r = ProcessFraction(node, new XmlName("r"), 1.0 / 2);
            // The focus defaults to the center value already parsed. If cx is "30%", cx is 0.3 by
            // now, so an absent fx also becomes 0.3, and both are mapped to the box in the same
            // way below.
            double fx = ProcessFraction(node, new XmlName("fx"), cx);
            double fy = ProcessFraction(node, new XmlName("fy"), cy);

            string units = "objectBoundingBox";

            if (!node.Attributes.TryGetValue(new XmlName("gradientUnits"), out units))
                units = "objectBoundingBox";

            if (units == "objectBoundingBox")
            {
                cx = bounds.Left + bounds.Width * cx;
                cy = bounds.Top + bounds.Height * cy;
                // Only the width scales the radius. With bounds Width 200 and Height 100 and the
                // default r of 0.5, the end circle has radius 100.
                r = bounds.Width * r;
                fx = bounds.Left + bounds.Width * fx;
                fy = bounds.Top + bounds.Height * fy;
            }

            PdfFunction function = ParseStops(node);

            // The shading runs from a zero-radius circle at the focus to a circle of radius r at
            // the center. Stop offset 0 therefore sits at the focal point and offset 1 at the
            // outer edge.
            var radialShading = new PdfRadialShading() { ExtendStart = true, ExtendEnd = true, ColorSpace = new PdfRgbColorSpace(), Function = function, StartCircleCenter = new PdfPoint(fx, fy), StartCircleRadius = 0, EndCircleCenter = new PdfPoint(cx, cy), EndCircleRadius = r };

            return new PdfPatternColor(new PdfPatternColorSpace(new PdfShadingPattern(radialShading)));
        }

        /// <summary>
        /// Wraps ProcessLength and divides percentages by 100. A default value is returned as
        /// given, because the percentage flag is false whenever the attribute is absent.
        /// </summary>
        private static double ProcessFraction(XmlNode node, XmlName attribute, double defaultValue)
        {
            bool isPercentage;
            double value = ProcessLength(node, attribute, defaultValue, out isPercentage);
            return isPercentage ? value / 100 : value;
        }

        /// <summary>
        /// Turns a gradient's child elements into a PDF function over the domain 0 to 1. It pads
        /// the offsets out to 0 and 1, then emits either one linear segment or a stitching function
        /// of linear segments. The caller must make sure there is at least one child.
        /// </summary>
        private static PdfFunction ParseStops(XmlNode node)
        {
            PdfFunction function;

            List<double> offsets = new List<double>();
            List<PdfColor> colors = new List<PdfColor>();

            bool hasPercentage = false;

            // Every child node is read as a stop, whatever its element name. A child without an
            // offset gets 0, and a child without stop-color gets black.
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode child = node.ChildNodes[i];

                // ProcessLength resets hasPercentage on every call, so each stop's offset is
                // judged on its own text: "50%" gives 0.5, while "0.5" stays 0.5.
                double stop = ProcessLength(child, new XmlName("offset"), 0, out hasPercentage);

                if (hasPercentage)
                {
                    stop /= 100;
                }

                offsets.Add(stop);
                PdfColor color = ProcessColor(child, new XmlName("stop-color"), PdfRgbColor.Black);
                colors.Add(color);
            }

            // If the first stop starts after 0, a copy of its color is placed at 0, so the range
            // before it is flat.
            if (offsets[0] > 0)
            {
                offsets.Insert(0, 0);
                colors.Insert(0, colors[0]);
            }

            // Likewise, a copy of the last color is placed at 1 when the last stop ends early. A
            // single stop at 0.5 becomes offsets 0, 0.5 and 1 with the same color three times.
            if (offsets[offsets.Count - 1] < 1)
            {
                offsets.Add(1);
                colors.Add(colors[colors.Count - 1]);
            }

            // Exactly two offsets, such as one stop at 0 or 1 after padding, or stops at 0 and 1,
            // need no stitching. A single segment then interpolates from the first color to the
            // second.
            if (offsets.Count == 2)
            {
                // An exponent of 1 makes the exponential function a straight linear blend between
                // C0 and C1. The colors' ShowServer values are used as the end values.
                PdfExponentialFunction exponential = new PdfExponentialFunction();
                exponential.Exponent = 1;
                exponential.Domain = new double[2] { 0, 1 };
                exponential.C0 = colors[0].ShowServer;
                exponential.C1 = colors[1].ShowServer;

                function = exponential;
            }
            else
            {
                // For example, stops at 0.2 (red) and 0.7 (blue) pad to offsets 0, 0.2, 0.7 and 1
                // with colors red, red, blue and blue. That gives three segments, a flat red one,
                // a red-to-blue one and a flat blue one, split at bounds 0.2 and 0.7.
                PdfStitchingFunction stitch = new PdfStitchingFunction();
                stitch.Domain = new double[2] { 0, 1 };

                List<double> encode = new List<double>();

                for (int i = 0; i < (colors.Count - 1); i++)
                {
                    PdfExponentialFunction exponential = new PdfExponentialFunction();
                    exponential.Exponent = 1;
                    exponential.Domain = new double[2] { 0, 1 };
                    exponential.C0 = colors[i].ShowServer;
                    exponential.C1 = colors[i + 1].ShowServer;
                    stitch.Functions.Add(exponential);

                    // Each segment maps its own sub-range onto its full domain of 0 to 1, so every
                    // segment runs from its C0 to its C1.
                    encode.Add(0);
                    encode.Add(1);
                }

                stitch.Encode = encode.ToArray();

                // A stitching function's bounds are only the interior break points. The padded 0
                // and 1 are removed, leaving one fewer bound than there are segments.
                offsets.RemoveAt(offsets.Count - 1);
                offsets.RemoveAt(0);

                stitch.Bounds = offsets.ToArray();

                function = stitch;
            }

            return function;
        }

        #endregion

        #region Pen and brush

        /// <summary>
        /// Derives the stroke pen and fill brush for a node from cascaded style values. Missing or
        /// "none" stroke gives a null pen, and missing fill gives a black brush. A fill of "none",
        /// or a fill-opacity of 0, gives a null brush. Gradient references become pattern pens or
        /// pattern brushes, and bounds is used only to place those gradients.
        /// </summary>
        internal static void GetPenAndBrush(XmlNode node, XmlName strokeAttribute, XmlName fillAttribute, PdfVisualRectangle bounds, out PdfPen pen, out PdfBrush brush)
        {
            PdfColor strokeColor = null;

            // GetStyle returns "" when no value is found anywhere up the tree. The empty string
            // fails the "url" test and goes to ProcessColor, which keeps the null default.
            string strokeValue = GetStyle(node, strokeAttribute);

            // A gradient that can't be resolved yields the null default passed here, which later
            // suppresses the pen.
            if (strokeValue.StartsWith("url"))
            {
                strokeColor = ParseGradient(node, strokeAttribute, bounds, null);
            }
            else
            {
                strokeColor = ProcessColor(strokeValue, null);
            }

            // Stroke width defaults to 1 when no stroke-width is found. Units such as "2mm" are
            // converted to points by ProcessLength.
            string lineWidthText = GetStyle(node, new XmlName("stroke-width"));
            double lineWidth = 1.0;
            if (lineWidthText.Length > 0)
            {
                lineWidth = ProcessLength(lineWidthText, lineWidth);
            }

            // Line cap and join start from Flat and Miter. Only a recognized SVG keyword replaces
            // them.
            string lineCapText = GetStyle(node, new XmlName("stroke-linecap"));
            PdfLineCap lineCap = PdfLineCap.Flat;
            if (lineCapText.Length > 0)
            {
                lineCap = ProcessLineCap(lineCapText, lineCap);
            }

            string lineJoinText = GetStyle(node, new XmlName("stroke-linejoin"));
            PdfLineJoin lineJoin = PdfLineJoin.Miter;
            if (lineJoinText.Length > 0)
            {
                lineJoin = ProcessLineJoin(lineJoinText, lineJoin);
            }

            string dashOffsetText = GetStyle(node, new XmlName("stroke-dashoffset"));
            double dashOffset = 0;
            if (dashOffsetText.Length > 0)
            {
                // TryParse leaves dashOffset at 0 on failure, so bad text means no offset.
                double.TryParse(dashOffsetText, NumberStyles.Float, CultureInfo.InvariantCulture, out dashOffset);
            }
            string dashArrayText = GetStyle(node, new XmlName("stroke-dasharray"));
            double[] dashPattern = null;
            if (dashArrayText.Length > 0)
            {
                List<double> dashes = new List<double>(8);
                // The dash list is split on commas only, and each entry that fails to parse is
                // dropped. "5,3" gives {5, 3}.
                string[] parts = dashArrayText.Split(',');

                double result;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                        dashes.Add(result);
                }

                dashPattern = dashes.ToArray();
            }

            double opacity;

            PdfColor fillColor = PdfRgbColor.Black;

            // Fill resolves the same way as stroke, except the fallback is black, so an element
            // with no fill at all still gets a black brush.
            string fillValue = GetStyle(node, fillAttribute);

            if (fillValue.StartsWith("url"))
            {
                fillColor = ParseGradient(node, fillAttribute, bounds, null);
            }
            else
            {
                fillColor = ProcessColor(fillValue, PdfRgbColor.Black);
            }

            string opacityText = GetStyle(node, new XmlName("fill-opacity"));

            // Opacity starts at 1, and unparsable text resets it to 1.
            opacity = 1;
            if (opacityText.Length > 0)
            {
                if (!double.TryParse(opacityText, NumberStyles.Float, CultureInfo.InvariantCulture, out opacity))
                    opacity = 1;
            }

            // Only an opacity of exactly 0 changes the output: it removes the brush. Other opacity
            // values do not affect the fill color here.
            if (opacity == 0)
                fillColor = null;

            // Colors whose color space is of type Pattern are wrapped in a PdfPatternBrush, and
            // all others in a plain PdfBrush. The `as` cast relies on pattern-space colors being
            // PdfPatternColor, which is what ParseGradient produces.
            brush = fillColor != null ? (fillColor.ColorSpace.Type != PdfColorSpaceType.Pattern ? new PdfBrush(fillColor) : new PdfPatternBrush(fillColor as PdfPatternColor)) : null;
            // A zero line width also suppresses the pen, along with a null stroke color.
            pen = (strokeColor != null && lineWidth != 0) ? (strokeColor.ColorSpace.Type != PdfColorSpaceType.Pattern ? new PdfPen(strokeColor, lineWidth) : new PdfPatternPen(strokeColor as PdfPatternColor, lineWidth)) : null;

            // Cap, join and dash settings are applied only when a pen exists.
            if (pen != null)
            {
                pen.LineCap = lineCap;
                pen.LineJoin = lineJoin;
                pen.DashOffset = dashOffset;
                pen.DashPattern = dashPattern;
            }
        }

        /// <summary>
        /// Maps an SVG stroke-linecap keyword onto the PDF cap. Matching is exact and
        /// case-sensitive. "butt" and any unknown text return the value passed in, which
        /// GetPenAndBrush sets to Flat.
        /// </summary>
        internal static PdfLineCap ProcessLineCap(string value, PdfLineCap lineCap)
        {
            // convert linecaps correctly
            switch (value)
            {
                // cap line ends at point given
                case "butt":
                    break;

                // rounded line ends
                case "round":
                    lineCap = PdfLineCap.Round;

                    break;

                // square line end - extra at ends as distance of linewidth/2 beyond the start/end of the line
                case "square":
                    lineCap = PdfLineCap.Square;

                    break;
            }

            return lineCap;
        }

        /// <summary>
        /// Maps an SVG stroke-linejoin keyword onto the PDF join in the same way. "miter" and
        /// unknown text keep the caller's value, which GetPenAndBrush sets to Miter.
        /// </summary>
        internal static PdfLineJoin ProcessLineJoin(string value, PdfLineJoin lineJoin)
        {
            // convert line joins correctly
            switch (value)
            {
                // mitred join
                case "miter":
                    break;

                // rounded edges
                case "round":
                    lineJoin = PdfLineJoin.Round;

                    break;

                // bevel edges
                case "bevel":
                    lineJoin = PdfLineJoin.Bevel;

                    break;
            }

            return lineJoin;
        }

        #endregion

        #region Lengths

        /// <summary>
        /// This overload drops the percentage flag, so "50%" comes back as 50 and not as a
        /// fraction.
        /// </summary>
        internal static double ProcessLength(string value, double defaultValue)
        {
            bool isPercentage;

            return ProcessLength(value, 0, out isPercentage);
        }

        /// <summary>
        /// Parses a number with an optional "%" and an optional unit suffix, and converts absolute
        /// units to points at 72 per inch. isPercentage reports whether "%" was present so callers
        /// can scale the result. Parsing uses the invariant culture, so "." is always the decimal
        /// separator.
        /// </summary>
        internal static double ProcessLength(string value, double defaultValue, out bool isPercentage)
        {
            isPercentage = false;

            double length = defaultValue;

            double factor = 1;

            // Trimming first lets suffix checks see the real last characters of values such as "
            // 12mm ".
            value = value.Trim();

            // percentage or not percentage
            if (value.EndsWith("%"))
            {
                isPercentage = true;
                value = value.Substring(0, value.Length - 1);
            }

            // absolute unit length
            if (value.EndsWith("cm"))
            {
                // For example, "2.54cm" has the suffix removed, parses to 2.54 and is multiplied
                // by 72 / 2.54, giving 72 points. "1in" gives 72 and "25.4mm" gives 72.
                factor = 72.0 / 2.54;
                value = value.Substring(0, value.Length - 2);
            }
            else if (value.EndsWith("mm"))
            {
                factor = 72.0 / 25.4;
                value = value.Substring(0, value.Length - 2);
            }
            else if (value.EndsWith("in"))
            {
                factor = 72;
                value = value.Substring(0, value.Length - 2);
            }
            else if (value.EndsWith("pt"))
            {
                // Points, pixels and em values keep a factor of 1, so "12px", "12pt" and "12em"
                // all give 12.
                value = value.Substring(0, value.Length - 2);
            }
            else if (value.EndsWith("px"))
            {
                value = value.Substring(0, value.Length - 2);
            }
            else if (value.EndsWith("em"))
            {
                value = value.Substring(0, value.Length - 2);
            }

            bool result = double.TryParse(value, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out length);

            return length * factor;
        }

        /// <summary>
        /// Returns defaultValue when the attribute is absent. Otherwise the attribute text is
        /// parsed as in the string overload.
        /// </summary>
        internal static double ProcessLength(XmlNode node, XmlName attribute, double defaultValue)
        {
            bool isPercentage;

            return ProcessLength(node, attribute, defaultValue, out isPercentage);
        }

        /// <summary>
        /// isPercentage stays false when the attribute is missing, so a default is never divided as
        /// a percentage by ProcessFraction.
        /// </summary>
        internal static double ProcessLength(XmlNode node, XmlName attribute, double defaultValue, out bool isPercentage)
        {
            isPercentage = false;

            double length = defaultValue;

            string value = null;

            if (node.Attributes.TryGetValue(attribute, out value))
            {
                length = ProcessLength(value, defaultValue, out isPercentage);
            }

            return length;
        }

        #endregion

        #region Colors

        /// <summary>
        /// Returns defaultColor when the attribute is absent. Otherwise the attribute text is
        /// parsed, where "none" gives null.
        /// </summary>
        internal static PdfColor ProcessColor(XmlNode node, XmlName attribute, PdfColor defaultColor)
        {
            PdfColor color = defaultColor;

            string value = null;

            if (node.Attributes.TryGetValue(attribute, out value))
            {
                color = ProcessColor(value, color);
            }

            return color;
        }

        /// <summary>
        /// Parses "none", "#rrggbb", "#rgb", "rgb(r, g, b)" or an SVG color keyword into an RGB
        /// color. Empty text and unrecognized keywords return defaultColor. Keywords are matched
        /// exactly, so letter case matters.
        /// </summary>
        internal static PdfColor ProcessColor(string value, PdfColor defaultColor)
        {
            PdfColor color = defaultColor;

            value = value.Trim();

            // "none" yields null even when a non-null default is given. GetPenAndBrush relies on
            // this to suppress a pen or brush.
            if (value == "none")
            {
                color = null;
            }
            else
            {
                // Empty input, such as a property found nowhere in GetStyle, keeps the caller's
                // default.
                if (value == "")
                {
                    return color;
                }

                if (value.StartsWith("#"))
                {
                    int red;
                    int green;
                    int blue;

                    // Seven characters, "#" plus six digits, means two hex digits per channel.
                    // Every other length is read one digit per channel.
                    int step = value.Length == 7 ? 2 : 1;

                    bool result = int.TryParse(value.Substring(1, step), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out red);
                    result = int.TryParse(value.Substring(1 + step, step), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out green);
                    result = int.TryParse(value.Substring(1 + step + step, step), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out blue);

                    // A single digit d expands to d × 16 + d. For example, "#f80" gives red 15 ×
                    // 16 + 15 = 255, green 8 × 16 + 8 = 136 and blue 0.
                    if (step == 1)
                    {
                        red = red * 16 + red;
                        green = green * 16 + green;
                        blue = blue * 16 + blue;
                    }

                    color = new PdfRgbColor((byte)red, (byte)green, (byte)blue);
                }
                else if (value.StartsWith("rgb"))
                {
                    // For example, "rgb(255, 0, 0)" becomes "(255, 0, 0)" and then "255, 0, 0".
                    // Splitting on commas gives "255", " 0" and " 0". NumberStyles.Integer accepts
                    // the surrounding spaces.
                    value = value.Substring(3);
                    value = value.Replace("(", "").Replace(")", "");

                    string[] components = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    // Anything other than exactly three parts, such as an rgba value with four,
                    // leaves the default in place.
                    if (components.Length == 3)
                    {
                        int red = 0;
                        int green = 0;
                        int blue = 0;

                        bool result = int.TryParse(components[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out red);
                        result = int.TryParse(components[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out green);
                        result = int.TryParse(components[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out blue);

                        color = new PdfRgbColor((byte)red, (byte)green, (byte)blue);
                    }
                }
                else if (value == "aliceblue")
                {
                    color = new PdfRgbColor(240, 248, 255);
                }
                else if (value == "antiquewhite")
                {
                    color = new PdfRgbColor(250, 235, 215);
                }
                else if (value == "aqua")
                {
                    color = new PdfRgbColor(0, 255, 255);
                }
                else if (value == "aquamarine")
                {
                    color = new PdfRgbColor(127, 255, 212);
                }
                else if (value == "azure")
                {
                    color = new PdfRgbColor(240, 255, 255);
                }
                else if (value == "beige")
                {
                    color = new PdfRgbColor(245, 245, 220);
                }
                else if (value == "bisque")
                {
                    color = new PdfRgbColor(255, 228, 196);
                }
                else if (value == "black")
                {
                    color = new PdfRgbColor(0, 0, 0);

                }
                else if (value == "blanchedalmond")
                {
                    color = new PdfRgbColor(255, 235, 205);
                }
                else if (value == "blue")
                {
                    color = new PdfRgbColor(0, 0, 255);
                }
                else if (value == "blueviolet")
                {
                    color = new PdfRgbColor(138, 43, 226);
                }
                else if (value == "brown")
                {
                    color = new PdfRgbColor(165, 42, 42);
                }
                else if (value == "burlywood")
                {
                    color = new PdfRgbColor(222, 184, 135);
                }
                else if (value == "cadetblue")
                {
                    color = new PdfRgbColor(95, 158, 160);
                }
                else if (value == "chartreuse")
                {
                    color = new PdfRgbColor(127, 255, 0);
                }
                else if (value == "chocolate")
                {
                    color = new PdfRgbColor(210, 105, 30);
                }
                else if (value == "coral")
                {
                    color = new PdfRgbColor(255, 127, 80);
                }
                else if (value == "cornflowerblue")
                {
                    color = new PdfRgbColor(100, 149, 237);
                }
                else if (value == "cornsilk")
                {
                    color = new PdfRgbColor(255, 248, 220);
                }
                else if (value == "crimson")
                {
                    color = new PdfRgbColor(220, 20, 60);
                }
                else if (value == "cyan")
                {
                    color = new PdfRgbColor(0, 255, 255);
                }
                else if (value == "darkblue")
                {
                    color = new PdfRgbColor(0, 0, 139);
                }
                else if (value == "darkcyan")
                {
                    color = new PdfRgbColor(0, 139, 139);
                }
                else if (value == "darkgoldenrod")
                {
                    color = new PdfRgbColor(184, 134, 11);
                }
                else if (value == "darkgray")
                {
                    color = new PdfRgbColor(169, 169, 169);
                }
                else if (value == "darkgreen")
                {
                    color = new PdfRgbColor(0, 100, 0);
                }
                else if (value == "darkgrey")
                {
                    color = new PdfRgbColor(169, 169, 169);
                }
                else if (value == "darkkhaki")
                {
                    color = new PdfRgbColor(189, 183, 107);
                }
                else if (value == "darkmagenta")
                {
                    color = new PdfRgbColor(139, 0, 139);
                }
                else if (value == "darkolivegreen")
                {
                    color = new PdfRgbColor(85, 107, 47);
                }
                else if (value == "darkorange")
                {
                    color = new PdfRgbColor(255, 140, 0);
                }
                else if (value == "darkorchid")
                {
                    color = new PdfRgbColor(153, 50, 204);
                }
                else if (value == "darkred")
                {
                    color = new PdfRgbColor(139, 0, 0);
                }
                else if (value == "darksalmon")
                {
                    color = new PdfRgbColor(233, 150, 122);
                }
                else if (value == "darkseagreen")
                {
                    color = new PdfRgbColor(143, 188, 143);
                }
                else if (value == "darkslateblue")
                {
                    color = new PdfRgbColor(72, 61, 139);
                }
                else if (value == "darkslategray")
                {
                    color = new PdfRgbColor(47, 79, 79);
                }
                else if (value == "darkslategrey")
                {
                    color = new PdfRgbColor(47, 79, 79);
                }
                else if (value == "darkturquoise")
                {
                    color = new PdfRgbColor(0, 206, 209);
                }
                else if (value == "darkviolet")
                {
                    color = new PdfRgbColor(148, 0, 211);
                }
                else if (value == "deeppink")
                {
                    color = new PdfRgbColor(255, 20, 147);
                }
                else if (value == "deepskyblue")
                {
                    color = new PdfRgbColor(0, 191, 255);
                }
                else if (value == "dimgray")
                {
                    color = new PdfRgbColor(105, 105, 105);
                }
                else if (value == "dimgrey")
                {
                    color = new PdfRgbColor(105, 105, 105);
                }
                else if (value == "dodgerblue")
                {
                    color = new PdfRgbColor(30, 144, 255);
                }
                else if (value == "firebrick")
                {
                    color = new PdfRgbColor(178, 34, 34);
                }
                else if (value == "floralwhite")
                {
                    color = new PdfRgbColor(255, 250, 240);
                }
                else if (value == "forestgreen")
                {
                    color = new PdfRgbColor(34, 139, 34);
                }
                else if (value == "fuchsia")
                {
                    color = new PdfRgbColor(255, 0, 255);
                }
                else if (value == "gainsboro")
                {
                    color = new PdfRgbColor(220, 220, 220);
                }
                else if (value == "ghostwhite")
                {
                    color = new PdfRgbColor(248, 248, 255);
                }
                else if (value == "gold")
                {
                    color = new PdfRgbColor(255, 215, 0);
                }
                else if (value == "goldenrod")
                {
                    color = new PdfRgbColor(218, 165, 32);
                }
                else if (value == "gray")
                {
                    color = new PdfRgbColor(128, 128, 128);
                }
                else if (value == "green")
                {
                    color = new PdfRgbColor(0, 128, 0);
                }
                else if (value == "greenyellow")
                {
                    color = new PdfRgbColor(173, 255, 47);
                }
                else if (value == "grey")
                {
                    color = new PdfRgbColor(128, 128, 128);
                }
                else if (value == "honeydew")
                {
                    color = new PdfRgbColor(240, 255, 240);
                }
                else if (value == "hotpink")
                {
                    color = new PdfRgbColor(255, 105, 180);
                }
                else if (value == "indianred")
                {
                    color = new PdfRgbColor(205, 92, 92);
                }
                else if (value == "indigo")
                {
                    color = new PdfRgbColor(75, 0, 130);
                }
                else if (value == "ivory")
                {
                    color = new PdfRgbColor(255, 255, 240);
                }
                else if (value == "khaki")
                {
                    color = new PdfRgbColor(240, 230, 140);
                }
                else if (value == "lavender")
                {
                    color = new PdfRgbColor(230, 230, 250);
                }
                else if (value == "lavenderblush")
                {
                    color = new PdfRgbColor(255, 240, 245);
                }
                else if (value == "lawngreen")
                {
                    color = new PdfRgbColor(124, 252, 0);
                }
                else if (value == "lemonchiffon")
                {
                    color = new PdfRgbColor(255, 250, 205);
                }
                else if (value == "lightblue")
                {
                    color = new PdfRgbColor(173, 216, 230);
                }
                else if (value == "lightcoral")
                {
                    color = new PdfRgbColor(240, 128, 128);
                }
                else if (value == "lightcyan")
                {
                    color = new PdfRgbColor(224, 255, 255);
                }
                else if (value == "lightgoldenrodyellow")
                {
                    color = new PdfRgbColor(250, 250, 210);
                }
                else if (value == "lightgray")
                {
                    color = new PdfRgbColor(211, 211, 211);
                }
                else if (value == "lightgreen")
                {
                    color = new PdfRgbColor(144, 238, 144);
                }
                else if (value == "lightgrey")
                {
                    color = new PdfRgbColor(211, 211, 211);
                }
                else if (value == "lightpink")
                {
                    color = new PdfRgbColor(255, 182, 193);
                }
                else if (value == "lightsalmon")
                {
                    color = new PdfRgbColor(255, 160, 122);
                }
                else if (value == "lightseagreen")
                {
                    color = new PdfRgbColor(32, 178, 170);
                }
                else if (value == "lightskyblue")
                {
                    color = new PdfRgbColor(135, 206, 250);
                }
                else if (value == "lightslategray")
                {
                    color = new PdfRgbColor(119, 136, 153);
                }
                else if (value == "lightslategrey")
                {
                    color = new PdfRgbColor(119, 136, 153);
                }
                else if (value == "lightsteelblue")
                {
                    color = new PdfRgbColor(176, 196, 222);
                }
                else if (value == "lightyellow")
                {
                    color = new PdfRgbColor(255, 255, 224);
                }
                else if (value == "lime")
                {
                    color = new PdfRgbColor(0, 255, 0);
                }
                else if (value == "limegreen")
                {
                    color = new PdfRgbColor(50, 205, 50);
                }
                else if (value == "linen")
                {
                    color = new PdfRgbColor(250, 240, 230);
                }
                else if (value == "magenta")
                {
                    color = new PdfRgbColor(255, 0, 255);
                }
                else if (value == "maroon")
                {
                    color = new PdfRgbColor(128, 0, 0);
                }
                else if (value == "mediumaquamarine")
                {
                    color = new PdfRgbColor(102, 205, 170);
                }
                else if (value == "mediumblue")
                {
                    color = new PdfRgbColor(0, 0, 205);
                }
                else if (value == "mediumorchid")
                {
                    color = new PdfRgbColor(186, 85, 211);
                }
                else if (value == "mediumpurple")
                {
                    color = new PdfRgbColor(147, 112, 219);
                }
                else if (value == "mediumseagreen")
                {
                    color = new PdfRgbColor(60, 179, 113);
                }
                else if (value == "mediumslateblue")
                {
                    color = new PdfRgbColor(123, 104, 238);
                }
                else if (value == "mediumspringgreen")
                {
                    color = new PdfRgbColor(0, 250, 154);
                }
                else if (value == "mediumturquoise")
                {
                    color = new PdfRgbColor(72, 209, 204);
                }
                else if (value == "mediumvioletred")
                {
                    color = new PdfRgbColor(199, 21, 133);
                }
                else if (value == "midnightblue")
                {
                    color = new PdfRgbColor(25, 25, 112);
                }
                else if (value == "mintcream")
                {
                    color = new PdfRgbColor(245, 255, 250);
                }
                else if (value == "mistyrose")
                {
                    color = new PdfRgbColor(255, 228, 225);
                }
                else if (value == "moccasin")
                {
                    color = new PdfRgbColor(255, 228, 181);
                }
                else if (value == "navajowhite")
                {
                    color = new PdfRgbColor(255, 222, 173);
                }
                else if (value == "navy")
                {
                    color = new PdfRgbColor(0, 0, 128);
                }
                else if (value == "oldlace")
                {
                    color = new PdfRgbColor(253, 245, 230);
                }
                else if (value == "olive")
                {
                    color = new PdfRgbColor(128, 128, 0);
                }
                else if (value == "olivedrab")
                {
                    color = new PdfRgbColor(107, 142, 35);
                }
                else if (value == "orange")
                {
                    color = new PdfRgbColor(255, 165, 0);
                }
                else if (value == "orangered")
                {
                    color = new PdfRgbColor(255, 69, 0);
                }
                else if (value == "orchid")
                {
                    color = new PdfRgbColor(218, 112, 214);
                }
                else if (value == "palegoldenrod")
                {
                    color = new PdfRgbColor(238, 232, 170);
                }
                else if (value == "palegreen")
                {
                    color = new PdfRgbColor(152, 251, 152);
                }
                else if (value == "paleturquoise")
                {
                    color = new PdfRgbColor(175, 238, 238);
                }
                else if (value == "palevioletred")
                {
                    color = new PdfRgbColor(219, 112, 147);
                }
                else if (value == "papayawhip")
                {
                    color = new PdfRgbColor(255, 239, 213);
                }
                else if (value == "peachpuff")
                {
                    color = new PdfRgbColor(255, 218, 185);
                }
                else if (value == "peru")
                {
                    color = new PdfRgbColor(205, 133, 63);
                }
                else if (value == "pink")
                {
                    color = new PdfRgbColor(255, 192, 203);
                }
                else if (value == "plum")
                {
                    color = new PdfRgbColor(221, 160, 221);
                }
                else if (value == "powderblue")
                {
                    color = new PdfRgbColor(176, 224, 230);
                }
                else if (value == "purple")
                {
                    color = new PdfRgbColor(128, 0, 128);
                }
                else if (value == "red")
                {
                    color = new PdfRgbColor(255, 0, 0);
                }
                else if (value == "rosybrown")
                {
                    color = new PdfRgbColor(188, 143, 143);
                }
                else if (value == "royalblue")
                {
                    color = new PdfRgbColor(65, 105, 225);
                }
                else if (value == "saddlebrown")
                {
                    color = new PdfRgbColor(139, 69, 19);
                }
                else if (value == "salmon")
                {
                    color = new PdfRgbColor(250, 128, 114);
                }
                else if (value == "sandybrown")
                {
                    color = new PdfRgbColor(244, 164, 96);
                }
                else if (value == "seagreen")
                {
                    color = new PdfRgbColor(46, 139, 87);
                }
                else if (value == "seashell")
                {
                    color = new PdfRgbColor(255, 245, 238);
                }
                else if (value == "sienna")
                {
                    color = new PdfRgbColor(160, 82, 45);
                }
                else if (value == "silver")
                {
                    color = new PdfRgbColor(192, 192, 192);
                }
                else if (value == "skyblue")
                {
                    color = new PdfRgbColor(135, 206, 235);
                }
                else if (value == "slateblue")
                {
                    color = new PdfRgbColor(106, 90, 205);
                }
                else if (value == "slategray")
                {
                    color = new PdfRgbColor(112, 128, 144);
                }
                else if (value == "slategrey")
                {
                    color = new PdfRgbColor(112, 128, 144);
                }
                else if (value == "snow")
                {
                    color = new PdfRgbColor(255, 250, 250);
                }
                else if (value == "springgreen")
                {
                    color = new PdfRgbColor(0, 255, 127);
                }
                else if (value == "steelblue")
                {
                    color = new PdfRgbColor(70, 130, 180);
                }
                else if (value == "tan")
                {
                    color = new PdfRgbColor(210, 180, 140);
                }
                else if (value == "teal")
                {
                    color = new PdfRgbColor(0, 128, 128);
                }
                else if (value == "thistle")
                {
                    color = new PdfRgbColor(216, 191, 216);
                }
                else if (value == "tomato")
                {
                    color = new PdfRgbColor(255, 99, 71);
                }
                else if (value == "turquoise")
                {
                    color = new PdfRgbColor(64, 224, 208);
                }
                else if (value == "violet")
                {
                    color = new PdfRgbColor(238, 130, 238);
                }
                else if (value == "wheat")
                {
                    color = new PdfRgbColor(245, 222, 179);
                }
                else if (value == "white")
                {
                    color = new PdfRgbColor(255, 255, 255);
                }
                else if (value == "whitesmoke")
                {
                    color = new PdfRgbColor(245, 245, 245);
                }
                else if (value == "yellow")
                {
                    color = new PdfRgbColor(255, 255, 0);
                }
                else if (value == "yellowgreen")
                {
                    color = new PdfRgbColor(154, 205, 50);
                }
            }

            return color;
        }

        #endregion

        #region Styles and transforms

        /// <summary>
        /// Splits a CSS declaration list such as "fill:red; stroke:blue;" into name–value pairs
        /// with both sides trimmed. The example yields fill → red and stroke → blue. A later
        /// duplicate name overwrites an earlier one.
        /// </summary>
        internal static Dictionary<string, string> ParseInlineStyle(string inlineStyle)
        {
            Dictionary<string, string> styles = new Dictionary<string, string>();

            string[] declarations = inlineStyle.Split(';');

            string key = "";
            for (int i = 0; i < declarations.Length; i++)
            {
                string[] parts = declarations[i].Split(':');

                key = parts[0].Trim();

                // The empty piece after a trailing ";" has an empty key and is skipped.
                if (key != "")
                    styles[key] = (parts[1]).Trim();
            }

            return styles;
        }

        /// <summary>
        /// Builds a matrix from an SVG transform list and applies each translate, rotate, scale or
        /// matrix command through PdfMatrix, in the order the commands appear. Returns null when
        /// the attribute is absent, so callers can tell "no transform" apart from an empty list.
        /// Unrecognized commands are skipped.
        /// </summary>
        internal static PdfMatrix ProcessTransform(XmlNode node, XmlName attribute)
        {
            PdfMatrix matrix = null;

            string value = null;

            if (node.Attributes.TryGetValue(attribute, out value))
            {
                matrix = new PdfMatrix();

                // Splitting on both parentheses alternates command names and argument lists. For
                // example, "translate(10,20) rotate(45)" gives "translate", "10,20", " rotate" and
                // "45".
                string[] parameters = value.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

                // Items are taken two at a time as a command and its arguments. The Length - 1
                // bound ensures parameters[i + 1] exists, even when trailing whitespace leaves an
                // odd piece at the end.
                for (int i = 0; i < (parameters.Length - 1); i += 2)
                {
                    string command = parameters[i].Trim();

                    if (command == "translate")
                    {
                        // Arguments may be separated by spaces, commas or both. A missing y stays
                        // 0, so "translate(5)" moves only along x.
                        string[] data = parameters[i + 1].Trim().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

                        double x = 0;
                        double.TryParse(data[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);

                        double y = 0;

                        if (data.Length > 1)
                            double.TryParse(data[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);

                        matrix.Translate(x, y);

                    }
                    else if (command == "rotate")
                    {
                        string[] data = parameters[i + 1].Trim().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

                        double angle = 0;
                        if (data.Length > 0)
                            double.TryParse(data[0], NumberStyles.Float, CultureInfo.InvariantCulture, out angle);

                        // rotate(angle, cx, cy) rotates about a point by moving that point to the
                        // origin, rotating and moving back. The three matrix steps stay in this
                        // order so the rotation pivots on (cx, cy).
                        if (data.Length >= 3)
                        {
                            double rcx = 0;
                            double rcy = 0;
                            double.TryParse(data[1], NumberStyles.Float, CultureInfo.InvariantCulture, out rcx);
                            double.TryParse(data[2], NumberStyles.Float, CultureInfo.InvariantCulture, out rcy);

                            matrix.Translate(rcx, rcy);
                            matrix.Rotate(angle);
                            matrix.Translate(-rcx, -rcy);
                        }
                        else
                        {
                            matrix.Rotate(angle);
                        }
                    }
                    else if (command == "scale")
                    {
                        string[] data = parameters[i + 1].Trim().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

                        double sx = 0;
                        bool result = double.TryParse(data[0], NumberStyles.Float, CultureInfo.InvariantCulture, out sx);

                        // A single scale argument scales uniformly: "scale(2)" gives sx = sy = 2.
                        double sy = sx;

                        if (data.Length > 1)
                            double.TryParse(data[1], NumberStyles.Float, CultureInfo.InvariantCulture, out sy);

                        matrix.Scale(sx, sy);
                    }
                    else if (command == "matrix")
                    {
                        // matrix(a b c d e f) supplies six values in SVG order. These are passed
                        // straight to the PdfMatrix constructor and combined with the matrix built
                        // so far.
                        string[] data = parameters[i + 1].Trim().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

                        double a = 0;
                        bool result = double.TryParse(data[0], NumberStyles.Float, CultureInfo.InvariantCulture, out a);
                        double b = 0;
                        result = double.TryParse(data[1], NumberStyles.Float, CultureInfo.InvariantCulture, out b);

                        double c = 0;
                        result = double.TryParse(data[2], NumberStyles.Float, CultureInfo.InvariantCulture, out c);
                        double d = 0;
                        result = double.TryParse(data[3], NumberStyles.Float, CultureInfo.InvariantCulture, out d);

                        double e = 0;
                        result = double.TryParse(data[4], NumberStyles.Float, CultureInfo.InvariantCulture, out e);
                        double f = 0;
                        result = double.TryParse(data[5], NumberStyles.Float, CultureInfo.InvariantCulture, out f);

                        matrix.Multiply(new PdfMatrix(a, b, c, d, e, f));
                    }
                }
            }

            return matrix;
        }

        /// <summary>
        /// Finds a style property by checking the node and then each ancestor in turn, so inherited
        /// values come from the nearest element that sets them. Returns "" when no level defines
        /// the property.
        /// </summary>
        internal static string GetStyle(XmlNode node, XmlName attribute)
        {
            string value = "";

            Dictionary<string, string> styles = new Dictionary<string, string>();

            XmlName className = new XmlName("class");

            // Within one element, precedence runs from the presentation attribute, to the inline
            // style, to the CSS rule for the class attribute, to the CSS rule for the element
            // name. Each later source only fills in keys not already present.
            for (XmlNode current = node; current != null; current = current.ParentNode)
            {
                // An attribute on the element itself, such as fill="red", is recorded first, so it
                // outranks a style="fill:blue" on the same element.
                if (current.Attributes.TryGetValue(attribute, out value))
                    styles[attribute.Value] = value;

                Dictionary<string, string> inlineStyle = current.Style;

                if (inlineStyle != null)
                {
                    foreach (KeyValuePair<string, string> kvp in inlineStyle)
                    {
                        if (!styles.ContainsKey(kvp.Key))
                            styles[kvp.Key] = kvp.Value;
                    }
                }

                if (current.Document.Css != null)
                {
                    string classValue = null;
                    if (current.Attributes.TryGetValue(className, out classValue))
                    {
                        // The whole class attribute string, prefixed with ".", is used as one
                        // lookup key in the document's CSS table. The rule's declarations are
                        // added only for keys not already present.
                        if (current.Document.Css.ContainsKey("." + classValue))
                        {
                            foreach (KeyValuePair<string, string> kvp in current.Document.Css["." + classValue])
                            {
                                if (!styles.ContainsKey(kvp.Key))
                                    styles[kvp.Key] = kvp.Value;
                            }
                        }
                    }

                    // A rule keyed by the bare element name, such as "rect", has the lowest
                    // precedence at each level.
                    if (current.Document.Css.ContainsKey(current.Name.Value))
                    {
                        foreach (KeyValuePair<string, string> kvp in current.Document.Css[current.Name.Value])
                        {
                            if (!styles.ContainsKey(kvp.Key))
                                styles[kvp.Key] = kvp.Value;
                        }
                    }
                }

                // The climb stops at the first level where the wanted key exists. Values collected
                // for other keys are discarded with the local dictionary.
                if (styles.TryGetValue(attribute.Value, out value))
                    break;
            }

            // A failed TryGetValue on the last level leaves value null, so the empty-string
            // contract is restored here.
            if (value == null)
                value = "";

            return value;
        }

        #endregion

        #region Arcs

        /// <summary>
        /// Converts an SVG arc given by its endpoints into center form. It returns {rx, ry, cx, cy,
        /// start angle, sweep angle}, with angles in degrees and the radii possibly enlarged to
        /// fit. rotation is the ellipse's x-axis rotation in degrees. largeArc and sweep choose
        /// which of the four candidate arcs through the two points is meant.
        /// </summary>
        internal static double[] ComputeArc(PdfPoint startPoint, PdfPoint endPoint, double rx, double ry, double rotation, bool largeArc, bool sweep)
        {
            //https://www.w3.org/TR/SVG/implnote.html#ArcCorrectionOutOfRangeRadii

            double[] arc = new double[6];

            double startPointX = startPoint.X;
            double startPointY = startPoint.Y;

            double endPointX = endPoint.X;
            double endPointY = endPoint.Y;

            // The work is done relative to the chord's midpoint, using half the vector from end to
            // start.
            double dx = (startPointX - endPointX) / 2d;
            double dy = (startPointY - endPointY) / 2d;

            double rotationRadians = rotation * Math.PI / 180;
            double cosRotation = Math.Cos(rotationRadians);
            double sinRotation = Math.Sin(rotationRadians);

            // This rotates the half-chord by minus the ellipse rotation, giving (x1, y1) in a
            // frame where the ellipse's axes lie along x and y.
            double x1 = cosRotation * dx + sinRotation * dy;
            double y1 = -sinRotation * dx + cosRotation * dy;

            // Negative radii are treated as their magnitudes.
            rx = Math.Abs(rx);
            ry = Math.Abs(ry);

            double rxPow2 = rx * rx;
            double ryPow2 = ry * ry;

            double x1Pow2 = x1 * x1;
            double y1Pow2 = y1 * y1;

            // lambda above 1 means the ellipse is too small to reach both endpoints.
            double lambda = x1Pow2 / rxPow2 + y1Pow2 / ryPow2;

            if (lambda > 1)
            {
                // Both radii are scaled by the square root of lambda, keeping their ratio, until
                // the ellipse just spans the points. For example, endpoints 4 apart with rx = ry =
                // 1 give lambda = 4, and both radii become 2.
                rx = Math.Sqrt(lambda) * rx;
                ry = Math.Sqrt(lambda) * ry;

                rxPow2 = rx * rx;
                ryPow2 = ry * ry;
            }

            // Of the two possible centers, the sign picks the one that gives the requested arc
            // size and direction. Equal flags select the negative root.
            double d = largeArc == sweep ? -1 : 1;

            double m = (rxPow2 * ryPow2 - rxPow2 * y1Pow2 - ryPow2 * x1Pow2) / (rxPow2 * y1Pow2 + ryPow2 * x1Pow2);
            // After radii are enlarged, rounding can push the numerator slightly below zero.
            // Clamping keeps Math.Sqrt from returning NaN.
            m = m < 0 ? 0 : m;

            double M = d * Math.Sqrt(m);

            // The center is computed in the rotated frame. It lies along the perpendicular of the
            // half-chord, scaled by the radius ratio.
            double cx1 = M * ((rx * y1) / ry);
            double cy1 = M * -(ry * x1 / rx);

            double tcx = (startPointX + endPointX) / 2d;
            double tcy = (startPointY + endPointY) / 2d;

            // The center is rotated back by the ellipse rotation and shifted to the chord midpoint
            // to get page coordinates.
            double cx = tcx + (cosRotation * cx1 - sinRotation * cy1);
            double cy = tcy + (sinRotation * cx1 + cosRotation * cy1);

            double angle1;
            double angle2;

            double length = Math.Sqrt(Math.Pow(x1 - cx1, 2) + Math.Pow(y1 - cy1, 2));
            double product = x1 - cx1;

            // The start angle is the direction from the center to the start point in the rotated
            // frame. The sign of the y difference separates the upper half from the lower, because
            // Acos alone only covers 0 to 180 degrees.
            angle1 = ((y1 - cy1 < 0) ? -1 : 1) * Math.Acos(product / length);
            angle1 = angle1 * 180 / Math.PI;

            // The product of the two vector lengths normalizes the dot product below, so Acos
            // receives the cosine of the angle between them.
            length = Math.Sqrt((Math.Pow(x1 - cx1, 2) + Math.Pow(y1 - cy1, 2)) *
                    (Math.Pow(-x1 - cx1, 2) + Math.Pow(-y1 - cy1, 2)));

            product = (x1 - cx1) * (-x1 - cx1) + (y1 - cy1) * (-y1 - cy1);
            // The angle between the start vector and the end vector is signed by their cross
            // product, which makes it positive for one turning direction and negative for the
            // other.
            angle2 = ((x1 - cx1) * (-y1 - cy1) - (y1 - cy1) * (-x1 - cx1) < 0 ? -1 : 1) * Math.Acos(product / length);
            angle2 = angle2 * 180 / Math.PI;

            // The sweep flag forces the direction. Without sweep the angle must be negative, and
            // with sweep it must be positive, so 360 degrees is added or taken away to switch to
            // the other way around.
            if (!sweep && angle2 > 0)
            {
                angle2 -= 360;
            }
            else if (sweep && angle2 < 0)
            {
                angle2 += 360;
            }

            // The % operator keeps each angle's sign while limiting its size to under 360 degrees.
            angle2 %= 360;
            angle1 %= 360;

            // For example, start (0, 0), end (2, 0), rx = ry = 1, rotation 0, largeArc false and
            // sweep true give half-chord (-1, 0) and lambda 1. Then m = 0, so the center is (1,
            // 0), the start angle is 180 and the sweep is 180. The result is {1, 1, 1, 0, 180,
            // 180}.
            arc[0] = rx;
            arc[1] = ry;
            arc[2] = cx;
            arc[3] = cy;
            arc[4] = angle1;
            arc[5] = angle2;

            return arc;
        }

        #endregion
    }
}
