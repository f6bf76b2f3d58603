using System;
using System.Collections.Generic;
using Mivoza.Pdf;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.PdfFunctions;
using System.Globalization;

namespace Mivoza.Pdf.NetStandard
{
	internal class SvgAttributeHelper
	{
		/// <summary>
		/// Finds the element whose id matches the reference in the given attribute. Only direct
		/// children of a "defs" element in each ancestor are searched, nearest ancestor first.
		/// Returns null when the attribute is absent or nothing matches.
		/// </summary>
		internal static Mivoza.Pdf.Core.Xml.XmlNode FindReferencedNode(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlName childUrl)
		{
			Mivoza.Pdf.Core.Xml.XmlNode xmlNode = null;
			Mivoza.Pdf.Core.Xml.XmlName xmlName = new Mivoza.Pdf.Core.Xml.XmlName("id");
			string text = null;
			if (lastNames.Attributes.TryGetValue(childUrl, out text))
			{
				// "url(#x)" is cut to "#x" by dropping the first 4 characters and the last 1. This
				// assumes the value ends with ")".
				if (text.StartsWith("url("))
				{
					text = text.Substring(4, text.Length - 5);
				}
				if (text.StartsWith("#"))
				{
					text = text.Substring(1);
				}
				for (Mivoza.Pdf.Core.Xml.XmlNode parentNode = lastNames.ParentNode; parentNode != null; parentNode = parentNode.ParentNode)
				{
					int num = 0;
					while (num < parentNode.ChildNodes.Count)
					{
						if (parentNode.ChildNodes[num].Name.Value == "defs")
						{
							Mivoza.Pdf.Core.Xml.XmlNode childNode = parentNode.ChildNodes[num];
							int num2 = 0;
							while (num2 < childNode.ChildNodes.Count)
							{
								string value = null;
								childNode.ChildNodes[num2].Attributes.TryGetValue(xmlName, out value);
								if (value == text)
								{
									xmlNode = childNode.ChildNodes[num2];
									break;
								}
								num2++;
							}
						}
						num++;
					}
					if (xmlNode != null)
					{
						break;
					}
				}
			}
			return xmlNode;
		}

		/// <summary>
		/// Like FindReferencedNode, but only "clipPath" elements match. They may be found either as a
		/// sibling of an ancestor or inside a "defs" element.
		/// </summary>
		internal static Mivoza.Pdf.Core.Xml.XmlNode FindClipPath(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlName childUrl)
		{
			Mivoza.Pdf.Core.Xml.XmlNode xmlNode = null;
			Mivoza.Pdf.Core.Xml.XmlName xmlName = new Mivoza.Pdf.Core.Xml.XmlName("id");
			string text = null;
			if (lastNames.Attributes.TryGetValue(childUrl, out text))
			{
				if (text.StartsWith("url("))
				{
					text = text.Substring(4, text.Length - 5);
				}
				if (text.StartsWith("#"))
				{
					text = text.Substring(1);
				}
				for (Mivoza.Pdf.Core.Xml.XmlNode parentNode = lastNames.ParentNode; parentNode != null; parentNode = parentNode.ParentNode)
				{
					int num = 0;
					while (num < parentNode.ChildNodes.Count)
					{
						if (parentNode.ChildNodes[num].Name.Value == "clipPath")
						{
							string value = null;
							parentNode.ChildNodes[num].Attributes.TryGetValue(xmlName, out value);
							if (value == text)
							{
								xmlNode = parentNode.ChildNodes[num];
								// This break leaves only the inner while loop. The ancestor loop
								// then stops through the null check below.
								break;
							}
						}
						if (parentNode.ChildNodes[num].Name.Value == "defs")
						{
							Mivoza.Pdf.Core.Xml.XmlNode childNode = parentNode.ChildNodes[num];
							int num2 = 0;
							while (num2 < childNode.ChildNodes.Count)
							{
								string value = null;
								childNode.ChildNodes[num2].Attributes.TryGetValue(xmlName, out value);
								if (childNode.ChildNodes[num2].Name.Value == "clipPath")
								{
									if (value == text)
									{
										xmlNode = childNode.ChildNodes[num2];
										break;
									}
								}
								num2++;
							}
						}
						num++;
					}
					if (xmlNode != null)
					{
						break;
					}
				}
			}
			return xmlNode;
		}

		/// <summary>
		/// Resolves a gradient reference. The visited set lets an xlink:href chain that loops back
		/// on itself stop instead of recursing forever.
		/// </summary>
		internal static Mivoza.Pdf.Core.Xml.XmlNode FindGradient(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlName childUrl)
		{
			return SvgAttributeHelper.FindGradient(lastNames, childUrl, new HashSet<Mivoza.Pdf.Core.Xml.XmlNode>());
		}

		private static Mivoza.Pdf.Core.Xml.XmlNode FindGradient(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlName childUrl, HashSet<Mivoza.Pdf.Core.Xml.XmlNode> visitedNodes)
		{
			Mivoza.Pdf.Core.Xml.XmlNode xmlNode = null;
			Mivoza.Pdf.Core.Xml.XmlName xmlName = new Mivoza.Pdf.Core.Xml.XmlName("id");
			string text = null;
			if (lastNames.Attributes.TryGetValue(childUrl, out text))
			{
				if (text.StartsWith("url("))
				{
					text = text.Substring(4, text.Length - 5);
				}
				if (text.StartsWith("#"))
				{
					text = text.Substring(1);
				}
				for (Mivoza.Pdf.Core.Xml.XmlNode parentNode = lastNames.ParentNode; parentNode != null; parentNode = parentNode.ParentNode)
				{
					int num = 0;
					while (num < parentNode.ChildNodes.Count)
					{
						if (parentNode.ChildNodes[num].Name.Value == "linearGradient" || parentNode.ChildNodes[num].Name.Value == "radialGradient")
						{
							string value = null;
							parentNode.ChildNodes[num].Attributes.TryGetValue(xmlName, out value);
							if (value == text)
							{
								xmlNode = parentNode.ChildNodes[num];
								break;
							}
						}
						if (parentNode.ChildNodes[num].Name.Value == "defs")
						{
							Mivoza.Pdf.Core.Xml.XmlNode childNode = parentNode.ChildNodes[num];
							int num2 = 0;
							while (num2 < childNode.ChildNodes.Count)
							{
								string value = null;
								childNode.ChildNodes[num2].Attributes.TryGetValue(xmlName, out value);
								if (childNode.ChildNodes[num2].Name.Value == "linearGradient" || childNode.ChildNodes[num2].Name.Value == "radialGradient")
								{
									if (value == text)
									{
										xmlNode = childNode.ChildNodes[num2];
										break;
									}
								}
								num2++;
							}
						}
						num++;
					}
					if (xmlNode != null)
					{
						break;
					}
				}
			}
			if (xmlNode != null)
			{
				Mivoza.Pdf.Core.Xml.XmlName xmlName2 = new Mivoza.Pdf.Core.Xml.XmlName("xlink:href");
				// When the gradient inherits through xlink:href, its own geometry attributes are
				// written onto a copy of the referenced gradient. That copy is then returned, so
				// the stops come from the target. If the target cannot be found, null is returned
				// even though a gradient was found.
				if (visitedNodes.Add(xmlNode) && xmlNode.Attributes.ContainsKey(xmlName2))
				{
					Mivoza.Pdf.Core.Xml.XmlNode xmlNode2 = SvgAttributeHelper.FindGradient(xmlNode, xmlName2, visitedNodes);
					if (xmlNode2 != null)
					{
						Mivoza.Pdf.Core.Xml.XmlNode copy = new Mivoza.Pdf.Core.Xml.XmlNode(xmlNode2.Name);
						copy.Attributes = new Dictionary<Mivoza.Pdf.Core.Xml.XmlName, string>(xmlNode2.Attributes);
						copy.ChildNodes.AddRange(xmlNode2.ChildNodes);
						xmlNode2 = copy;
						SvgAttributeHelper.CopyAttributes(xmlNode, xmlNode2, new string[]
						{
							"gradientUnits",
							"x1",
							"y1",
							"x2",
							"y2",
							"cx",
							"cy",
							"r",
							"fx",
							"fy"
						});
					}
					xmlNode = xmlNode2;
				}
			}
			return xmlNode;
		}

		/// <summary>
		/// Copies the listed attributes that are present on the first node onto the second,
		/// overwriting any existing values. Attributes missing from the source are left alone.
		/// </summary>
		private static void CopyAttributes(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlNode childUrl, string[] queryToken)
		{
			for (int i = 0; i < queryToken.Length; i++)
			{
				Mivoza.Pdf.Core.Xml.XmlName xmlName = new Mivoza.Pdf.Core.Xml.XmlName(queryToken[i]);
				if (lastNames.Attributes.ContainsKey(xmlName))
				{
					childUrl.Attributes[xmlName] = lastNames.Attributes[xmlName];
				}
			}
		}

		/// <summary>
		/// Returns the given fallback colour unless the attribute resolves to a linear or radial
		/// gradient. In that case a pattern colour is built over the given rectangle.
		/// </summary>
		internal static Mivoza.Pdf.Graphics.PdfColor ReadGradientColor(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlName childUrl, Mivoza.Pdf.Graphics.PdfVisualRectangle queryToken, Mivoza.Pdf.Graphics.PdfColor lineSet)
		{
			Mivoza.Pdf.Graphics.PdfColor pdfColor = lineSet;
			Mivoza.Pdf.Core.Xml.XmlNode xmlNode = SvgAttributeHelper.FindGradient(lastNames, childUrl);
			if (xmlNode != null)
			{
				if (xmlNode.Name.Value == "linearGradient")
				{
					pdfColor = SvgAttributeHelper.ReadLinearGradient(xmlNode, queryToken);
				}
				if (xmlNode.Name.Value == "radialGradient")
				{
					pdfColor = SvgAttributeHelper.ReadRadialGradient(xmlNode, queryToken);
				}
			}
			return pdfColor;
		}

		/// <summary>
		/// Builds an axial shading for a linearGradient. With the default objectBoundingBox units,
		/// coordinates are fractions of the rectangle. For example, x2 = 1 on a box with Left 10
		/// and Width 50 gives 60.
		/// </summary>
		private static Mivoza.Pdf.Graphics.PdfColor ReadLinearGradient(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Graphics.PdfVisualRectangle childUrl)
		{
			double num = SvgAttributeHelper.ReadFraction(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("x1"), 0.0);
			double num2 = SvgAttributeHelper.ReadFraction(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("y1"), 0.0);
			double num3 = SvgAttributeHelper.ReadFraction(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("x2"), 1.0);
			double num4 = SvgAttributeHelper.ReadFraction(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("y2"), 0.0);
			string text = "objectBoundingBox";
			if (!lastNames.Attributes.TryGetValue(new Mivoza.Pdf.Core.Xml.XmlName("gradientUnits"), out text))
			{
				text = "objectBoundingBox";
			}
			if (text == "objectBoundingBox")
			{
				num = childUrl.Left + childUrl.Width * num;
				num2 = childUrl.Top + childUrl.Height * num2;
				num3 = childUrl.Left + childUrl.Width * num3;
				num4 = childUrl.Top + childUrl.Height * num4;
			}
			PdfFunction function = SvgAttributeHelper.ReadGradientStops(lastNames);
			PdfAxialShading pdfAxialShading = new PdfAxialShading();
			// Extending both ends paints the end colours beyond the gradient line instead of
			// leaving the area outside it empty.
			pdfAxialShading.ExtendStart = true;
			pdfAxialShading.ExtendEnd = true;
			pdfAxialShading.ColorSpace = new PdfRgbColorSpace();
			pdfAxialShading.Function = function;
			pdfAxialShading.StartPoint = new PdfPoint(num, num2);
			pdfAxialShading.EndPoint = new PdfPoint(num3, num4);
			PdfShadingPattern shading = new PdfShadingPattern(pdfAxialShading);
			return new PdfPatternColor(new PdfPatternColorSpace(shading));
		}

		private static double ReadFraction(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlName childUrl, double queryToken)
		{
			bool flag;
			double result = SvgAttributeHelper.ReadLength(lastNames, childUrl, queryToken, out flag);
			if (flag)
			{
				result /= 100.0;
			}
			return result;
		}

		/// <summary>
		/// Builds a radial shading. The end circle is centred on cx,cy with radius r, and the focus
		/// is a zero-radius start circle.
		/// </summary>
		private static Mivoza.Pdf.Graphics.PdfColor ReadRadialGradient(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Graphics.PdfVisualRectangle childUrl)
		{
			double num = SvgAttributeHelper.ReadLength(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("cx"), 0.5);
			double num2 = SvgAttributeHelper.ReadLength(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("cy"), 0.5);
			double num3 = SvgAttributeHelper.ReadLength(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("r"), 0.5);
			double num4 = SvgAttributeHelper.ReadLength(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("fx"), num);
			double num5 = SvgAttributeHelper.ReadLength(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("fy"), num2);
			string text = "objectBoundingBox";
			if (!lastNames.Attributes.TryGetValue(new Mivoza.Pdf.Core.Xml.XmlName("gradientUnits"), out text))
			{
				text = "objectBoundingBox";
			}
			if (text == "objectBoundingBox")
			{
				num = childUrl.Left + childUrl.Width * num;
				num2 = childUrl.Top + childUrl.Height * num2;
				// In bounding-box units the radius is scaled by the width, and the focus is
				// mapped like the centre.
				num3 = childUrl.Width * num3;
				num4 = childUrl.Left + childUrl.Width * num4;
				num5 = childUrl.Top + childUrl.Height * num5;
			}
			PdfFunction function = SvgAttributeHelper.ReadGradientStops(lastNames);
			PdfRadialShading pdfRadialShading = new PdfRadialShading();
			pdfRadialShading.ExtendStart = true;
			pdfRadialShading.ExtendEnd = true;
			pdfRadialShading.ColorSpace = new PdfRgbColorSpace();
			pdfRadialShading.Function = function;
			pdfRadialShading.StartCircleCenter = new PdfPoint(num4, num5);
			pdfRadialShading.StartCircleRadius = 0.0;
			pdfRadialShading.EndCircleCenter = new PdfPoint(num, num2);
			pdfRadialShading.EndCircleRadius = num3;
			PdfShadingPattern shading = new PdfShadingPattern(pdfRadialShading);
			return new PdfPatternColor(new PdfPatternColorSpace(shading));
		}

		/// <summary>
		/// Turns the gradient's child stops into a PDF function over [0,1]. Two stops give one
		/// linear exponential function. More stops give a stitching function with one linear piece
		/// per pair.
		/// </summary>
		private static PdfFunction ReadGradientStops(Mivoza.Pdf.Core.Xml.XmlNode lastNames)
		{
			PdfFunction result = null;
			List<double> list = new List<double>();
			List<PdfColor> list2 = new List<PdfColor>();
			bool flag = false;
			for (int i = 0; i < lastNames.ChildNodes.Count; i++)
			{
				Mivoza.Pdf.Core.Xml.XmlNode childNode = lastNames.ChildNodes[i];
				double num = SvgAttributeHelper.ReadLength(childNode, new Mivoza.Pdf.Core.Xml.XmlName("offset"), 0.0, out flag);
				if (flag)
				{
					// Percentage offsets are scaled to fractions, so "50%" becomes 0.5.
					num /= 100.0;
				}
				list.Add(num);
				PdfColor item = SvgAttributeHelper.ReadColor(childNode, new Mivoza.Pdf.Core.Xml.XmlName("stop-color"), PdfRgbColor.Black);
				list2.Add(item);
			}
			// Padding with a copy of the first or last colour makes the stops cover 0 to 1
			// exactly, which the function domain requires. For example, stops at 0.2 and 0.8
			// become 0, 0.2, 0.8, 1. With no child stops, list[0] throws.
			if (list[0] > 0.0)
			{
				list.Insert(0, 0.0);
				list2.Insert(0, list2[0]);
			}
			if (list[list.Count - 1] < 1.0)
			{
				list.Add(1.0);
				list2.Add(list2[list2.Count - 1]);
			}
			if (list.Count == 2)
			{
				PdfExponentialFunction cloudFunction = new PdfExponentialFunction();
				cloudFunction.Exponent = 1.0;
				cloudFunction.Domain = new double[] {0.0, 1.0};
				cloudFunction.C0 = list2[0].ShowServer;
				cloudFunction.C1 = list2[1].ShowServer;
				result = cloudFunction;
				return result;
			}
			else
			{
				PdfStitchingFunction pdfStitchingFunction = new PdfStitchingFunction();
				pdfStitchingFunction.Domain = new double[]{0.0, 1.0};
				List<double> list3 = new List<double>();
				for (int i = 0; i < list2.Count - 1; i++)
				{
					PdfExponentialFunction item = new PdfExponentialFunction();
					item.Exponent = 1.0;
					item.Domain = new double[] {0.0, 1.0};
					item.C0 = list2[i].ShowServer;
					item.C1 = list2[i + 1].ShowServer;
					pdfStitchingFunction.Functions.Add(item);
					// Each piece is encoded over its own [0,1] domain.
					list3.Add(0.0);
					list3.Add(1.0);
				}
				pdfStitchingFunction.Encode = list3.ToArray();
				// Stitching bounds are the inner breakpoints only. For example, offsets 0, 0.5, 1
				// give bounds [0.5] for two functions.
				list.RemoveAt(list.Count - 1);
				list.RemoveAt(0);
				pdfStitchingFunction.Bounds = list.ToArray();
				result = pdfStitchingFunction;
			}
			return result;
		}

		/// <summary>
		/// Builds the pen and brush for an element from its stroke attribute (childUrl) and fill
		/// attribute (queryToken). Inherited values and stylesheet values both count. Either output
		/// is null when it must not be painted.
		/// </summary>
		internal static void ReadPenAndBrush(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlName childUrl, Mivoza.Pdf.Core.Xml.XmlName queryToken, Mivoza.Pdf.Graphics.PdfVisualRectangle lineSet, out Mivoza.Pdf.Graphics.PdfPen reasonDisposed, out Mivoza.Pdf.Graphics.PdfBrush variableInitialized)
		{
			PdfColor pdfColor = null;
			string text = SvgAttributeHelper.GetStyleValue(lastNames, childUrl);
			if (text.StartsWith("url"))
			{
				// A stroke gradient has no fallback colour, so an unresolved url() yields no pen.
				pdfColor = SvgAttributeHelper.ReadGradientColor(lastNames, childUrl, lineSet, null);
			}
			else
			{
				// An empty or unknown stroke value keeps the null fallback, so strokes are off
				// unless they are set.
				pdfColor = SvgAttributeHelper.ParseColor(text, null);
			}
			string text2 = SvgAttributeHelper.GetStyleValue(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("stroke-width"));
			double num = 1.0;
			if (text2.Length > 0)
			{
				// The default passed to ParseLength is ignored by that overload. An unparsable
				// width therefore gives 0, which suppresses the pen.
				num = SvgAttributeHelper.ParseLength(text2, num);
			}
			string text3 = SvgAttributeHelper.GetStyleValue(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("stroke-linecap"));
			PdfLineCap pdfLineCap = PdfLineCap.Flat;
			if (text3.Length > 0)
			{
				pdfLineCap = SvgAttributeHelper.ParseLineCap(text3, pdfLineCap);
			}
			string text4 = SvgAttributeHelper.GetStyleValue(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("stroke-linejoin"));
			PdfLineJoin pdfLineJoin = PdfLineJoin.Miter;
			if (text4.Length > 0)
			{
				pdfLineJoin = SvgAttributeHelper.ParseLineJoin(text4, pdfLineJoin);
			}
			string text5 = SvgAttributeHelper.GetStyleValue(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("stroke-dashoffset"));
			double num2 = 0.0;
			if (text5.Length > 0)
			{
				double.TryParse(text5, NumberStyles.Float, CultureInfo.InvariantCulture, out num2);
			}
			string text6 = SvgAttributeHelper.GetStyleValue(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("stroke-dasharray"));
			double[] array = null;
			if (text6.Length > 0)
			{
				List<double> list = new List<double>(8);
				// Only commas separate dash entries. A space-separated list usually fails to parse
				// as one entry and is dropped.
				string[] array2 = text6.Split(new char[]
				{
					','
				});
				double num3 = 0.0;
				for (int i = 0; i < array2.Length; i++)
				{
					if (double.TryParse(array2[i], NumberStyles.Float, CultureInfo.InvariantCulture, out num3))
					{
						list.Add(num3);
					}
				}
				array = list.ToArray();
			}
			// Fill defaults to black, as in SVG, while stroke defaults to none.
			PdfColor pdfColor2 = PdfRgbColor.Black;
			string text7 = SvgAttributeHelper.GetStyleValue(lastNames, queryToken);
			if (text7.StartsWith("url"))
			{
				pdfColor2 = SvgAttributeHelper.ReadGradientColor(lastNames, queryToken, lineSet, null);
			}
			else
			{
				pdfColor2 = SvgAttributeHelper.ParseColor(text7, PdfRgbColor.Black);
			}
			string text8 = SvgAttributeHelper.GetStyleValue(lastNames, new Mivoza.Pdf.Core.Xml.XmlName("fill-opacity"));
			double num4 = 1.0;
			if (text8.Length > 0 && !double.TryParse(text8, NumberStyles.Float, CultureInfo.InvariantCulture, out num4))
			{
				num4 = 1.0;
			}
			// Only an opacity of exactly 0 removes the fill. Other values are read but not applied
			// to the brush.
			if (num4 == 0.0)
			{
				pdfColor2 = null;
			}
			PdfBrush brush;
			if (pdfColor2 != null)
			{
				if (pdfColor2.ColorSpace.Type == PdfColorSpaceType.Pattern)
				{
					brush = new PdfPatternBrush(pdfColor2 as PdfPatternColor);
				}
				else
				{
					brush = new PdfBrush(pdfColor2);
				}
			}
			else
			{
				brush = null;
			}
			variableInitialized = brush;
			PdfPen pen;
			// A zero stroke width means no pen, not a hairline.
			if (pdfColor != null && num != 0.0)
			{
				if (pdfColor.ColorSpace.Type == PdfColorSpaceType.Pattern)
				{
					pen = new PdfPatternPen(pdfColor as PdfPatternColor, num);
				}
				else
				{
					pen = new PdfPen(pdfColor, num);
				}
			}
			else
			{
				pen = null;
			}
			if (pen != null)
			{
				pen.LineCap = pdfLineCap;
				pen.LineJoin = pdfLineJoin;
				pen.DashOffset = num2;
				pen.DashPattern = array;
			}
			reasonDisposed = pen;
		}

		/// <summary>
		/// Maps an SVG linecap keyword. "butt" and unknown words keep the given default.
		/// </summary>
		internal static PdfLineCap ParseLineCap(string lastNames, PdfLineCap childUrl)
		{
			if (lastNames != null)
			{
				if (!(lastNames == "butt"))
				{
					if (!(lastNames == "round"))
					{
						if (lastNames == "square")
						{
							childUrl = PdfLineCap.Square;
						}
					}
					else
					{
						childUrl = PdfLineCap.Round;
					}
				}
			}
			return childUrl;
		}

		/// <summary>
		/// Maps an SVG linejoin keyword. "miter" and unknown words keep the given default.
		/// </summary>
		internal static PdfLineJoin ParseLineJoin(string lastNames, PdfLineJoin childUrl)
		{
			if (lastNames != null)
			{
				if (!(lastNames == "miter"))
				{
					if (!(lastNames == "round"))
					{
						if (lastNames == "bevel")
						{
							childUrl = PdfLineJoin.Bevel;
						}
					}
					else
					{
						childUrl = PdfLineJoin.Round;
					}
				}
			}
			return childUrl;
		}

		/// <summary>
		/// The fallback argument is not used, so an unparsable value returns 0.
		/// </summary>
		internal static double ParseLength(string lastNames, double childUrl)
		{
			bool flag;
			return SvgAttributeHelper.ParseLength(lastNames, 0.0, out flag);
		}

		/// <summary>
		/// Parses a length into points. cm, mm and in are converted (1 in = 72, 1 cm = 72/2.54),
		/// and pt, px and em are taken as is. The out flag reports a trailing "%". The number
		/// itself is returned unscaled, so "50%" gives 50.
		/// </summary>
		internal static double ParseLength(string lastNames, double childUrl, out bool queryToken)
		{
			queryToken = false;
			double result = childUrl;
			double num = 1.0;
			lastNames = lastNames.Trim();
			if (lastNames.EndsWith("%"))
			{
				queryToken = true;
				lastNames = lastNames.Substring(0, lastNames.Length - 1);
			}
			if (lastNames.EndsWith("cm"))
			{
				num = 28.346456692913385;
				lastNames = lastNames.Substring(0, lastNames.Length - 2);
			}
			else if (lastNames.EndsWith("mm"))
			{
				num = 2.834645669291339;
				lastNames = lastNames.Substring(0, lastNames.Length - 2);
			}
			else if (lastNames.EndsWith("in"))
			{
				num = 72.0;
				lastNames = lastNames.Substring(0, lastNames.Length - 2);
			}
			else if (lastNames.EndsWith("pt") || lastNames.EndsWith("px") || lastNames.EndsWith("em"))
			{
				lastNames = lastNames.Substring(0, lastNames.Length - 2);
			}
			// TryParse sets the result to 0 on failure, so the fallback is overwritten even when
			// parsing fails.
			double.TryParse(lastNames, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
			return result * num;
		}

		internal static double ReadLength(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlName childUrl, double queryToken)
		{
			bool flag;
			return SvgAttributeHelper.ReadLength(lastNames, childUrl, queryToken, out flag);
		}

		internal static double ReadLength(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlName childUrl, double queryToken, out bool lineSet)
		{
			lineSet = false;
			double result = queryToken;
			string text = null;
			if (lastNames.Attributes.TryGetValue(childUrl, out text))
			{
				result = SvgAttributeHelper.ParseLength(text, queryToken, out lineSet);
			}
			return result;
		}

		internal static PdfColor ReadColor(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlName childUrl, PdfColor queryToken)
		{
			PdfColor result = queryToken;
			string text = null;
			if (lastNames.Attributes.TryGetValue(childUrl, out text))
			{
				result = SvgAttributeHelper.ParseColor(text, result);
			}
			return result;
		}

		/// <summary>
		/// Parses a colour. "none" gives null, an empty string or an unknown name gives the
		/// fallback. Hex is handled as #rgb or #rrggbb, with each short digit doubled, so "#f80"
		/// becomes 255,136,0. rgb() takes three integers.
		/// </summary>
		internal static PdfColor ParseColor(string lastNames, PdfColor childUrl)
		{
			PdfColor result = childUrl;
			lastNames = lastNames.Trim();
			if (lastNames == "none")
			{
				result = null;
			}
			else if (lastNames != "")
			{
				if (lastNames.StartsWith("#"))
				{
					int red = 0;
					int green = 0;
					int blue = 0;
					// Only a length of exactly 7 selects two-digit components. Any other length is
					// read as the short form.
					int num2 = (lastNames.Length == 7) ? 2 : 1;
					int.TryParse(lastNames.Substring(1, num2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out red);
					int.TryParse(lastNames.Substring(1 + num2, num2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out green);
					int.TryParse(lastNames.Substring(1 + 2 * num2, num2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out blue);
					if (num2 == 1)
					{
						red = red * 16 + red;
						green = green * 16 + green;
						blue = blue * 16 + blue;
					}
					result = new PdfRgbColor((byte)red, (byte)green, (byte)blue);
				}
				else if (lastNames.StartsWith("rgb"))
				{
					lastNames = lastNames.Substring(3);
					lastNames = lastNames.Replace("(", "");
					lastNames = lastNames.Replace(")", "");
					string[] array = lastNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					if (array.Length == 3)
					{
						int red = 0;
						int green = 0;
						int blue = 0;
						int.TryParse(array[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out red);
						int.TryParse(array[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out green);
						int.TryParse(array[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out blue);
						// The byte casts wrap values outside 0 to 255 instead of clamping them,
						// and percentages are not handled.
						result = new PdfRgbColor((byte)red, (byte)green, (byte)blue);
					}
				}
				else if (lastNames == "aliceblue")
				{
					result = new PdfRgbColor((byte)240, (byte)248, (byte)255);
				}
				else if (lastNames == "antiquewhite")
				{
					result = new PdfRgbColor((byte)250, (byte)235, (byte)215);
				}
				else if (lastNames == "aqua")
				{
					result = new PdfRgbColor((byte)0, (byte)255, (byte)255);
				}
				else if (lastNames == "aquamarine")
				{
					result = new PdfRgbColor((byte)127, (byte)255, (byte)212);
				}
				else if (lastNames == "azure")
				{
					result = new PdfRgbColor((byte)240, (byte)255, (byte)255);
				}
				else if (lastNames == "beige")
				{
					result = new PdfRgbColor((byte)245, (byte)245, (byte)220);
				}
				else if (lastNames == "bisque")
				{
					result = new PdfRgbColor((byte)255, (byte)228, (byte)196);
				}
				else if (lastNames == "black")
				{
					result = new PdfRgbColor((byte)0, (byte)0, (byte)0);
				}
				else if (lastNames == "blanchedalmond")
				{
					result = new PdfRgbColor((byte)255, (byte)235, (byte)205);
				}
				else if (lastNames == "blue")
				{
					result = new PdfRgbColor((byte)0, (byte)0, (byte)255);
				}
				else if (lastNames == "blueviolet")
				{
					result = new PdfRgbColor((byte)138, (byte)43, (byte)226);
				}
				else if (lastNames == "brown")
				{
					result = new PdfRgbColor((byte)165, (byte)42, (byte)42);
				}
				else if (lastNames == "burlywood")
				{
					result = new PdfRgbColor((byte)222, (byte)184, (byte)135);
				}
				else if (lastNames == "cadetblue")
				{
					result = new PdfRgbColor((byte)95, (byte)158, (byte)160);
				}
				else if (lastNames == "chartreuse")
				{
					result = new PdfRgbColor((byte)127, (byte)255, (byte)0);
				}
				else if (lastNames == "chocolate")
				{
					result = new PdfRgbColor((byte)210, (byte)105, (byte)30);
				}
				else if (lastNames == "coral")
				{
					result = new PdfRgbColor((byte)255, (byte)127, (byte)80);
				}
				else if (lastNames == "cornflowerblue")
				{
					result = new PdfRgbColor((byte)100, (byte)149, (byte)237);
				}
				else if (lastNames == "cornsilk")
				{
					result = new PdfRgbColor((byte)255, (byte)248, (byte)220);
				}
				else if (lastNames == "crimson")
				{
					result = new PdfRgbColor((byte)220, (byte)20, (byte)60);
				}
				else if (lastNames == "cyan")
				{
					result = new PdfRgbColor((byte)0, (byte)255, (byte)255);
				}
				else if (lastNames == "darkblue")
				{
					result = new PdfRgbColor((byte)0, (byte)0, (byte)139);
				}
				else if (lastNames == "darkcyan")
				{
					result = new PdfRgbColor((byte)0, (byte)139, (byte)139);
				}
				else if (lastNames == "darkgoldenrod")
				{
					result = new PdfRgbColor((byte)184, (byte)134, (byte)11);
				}
				else if (lastNames == "darkgray")
				{
					result = new PdfRgbColor((byte)169, (byte)169, (byte)169);
				}
				else if (lastNames == "darkgreen")
				{
					result = new PdfRgbColor((byte)0, (byte)100, (byte)0);
				}
				else if (lastNames == "darkgrey")
				{
					result = new PdfRgbColor((byte)169, (byte)169, (byte)169);
				}
				else if (lastNames == "darkkhaki")
				{
					result = new PdfRgbColor((byte)189, (byte)183, (byte)107);
				}
				else if (lastNames == "darkmagenta")
				{
					result = new PdfRgbColor((byte)139, (byte)0, (byte)139);
				}
				else if (lastNames == "darkolivegreen")
				{
					result = new PdfRgbColor((byte)85, (byte)107, (byte)47);
				}
				else if (lastNames == "darkorange")
				{
					result = new PdfRgbColor((byte)255, (byte)140, (byte)0);
				}
				else if (lastNames == "darkorchid")
				{
					result = new PdfRgbColor((byte)153, (byte)50, (byte)204);
				}
				else if (lastNames == "darkred")
				{
					result = new PdfRgbColor((byte)139, (byte)0, (byte)0);
				}
				else if (lastNames == "darksalmon")
				{
					result = new PdfRgbColor((byte)233, (byte)150, (byte)122);
				}
				else if (lastNames == "darkseagreen")
				{
					result = new PdfRgbColor((byte)143, (byte)188, (byte)143);
				}
				else if (lastNames == "darkslateblue")
				{
					result = new PdfRgbColor((byte)72, (byte)61, (byte)139);
				}
				else if (lastNames == "darkslategray")
				{
					result = new PdfRgbColor((byte)47, (byte)79, (byte)79);
				}
				else if (lastNames == "darkslategrey")
				{
					result = new PdfRgbColor((byte)47, (byte)79, (byte)79);
				}
				else if (lastNames == "darkturquoise")
				{
					result = new PdfRgbColor((byte)0, (byte)206, (byte)209);
				}
				else if (lastNames == "darkviolet")
				{
					result = new PdfRgbColor((byte)148, (byte)0, (byte)211);
				}
				else if (lastNames == "deeppink")
				{
					result = new PdfRgbColor((byte)255, (byte)20, (byte)147);
				}
				else if (lastNames == "deepskyblue")
				{
					result = new PdfRgbColor((byte)0, (byte)191, (byte)255);
				}
				else if (lastNames == "dimgray")
				{
					result = new PdfRgbColor((byte)105, (byte)105, (byte)105);
				}
				else if (lastNames == "dimgrey")
				{
					result = new PdfRgbColor((byte)105, (byte)105, (byte)105);
				}
				else if (lastNames == "dodgerblue")
				{
					result = new PdfRgbColor((byte)30, (byte)144, (byte)255);
				}
				else if (lastNames == "firebrick")
				{
					result = new PdfRgbColor((byte)178, (byte)34, (byte)34);
				}
				else if (lastNames == "floralwhite")
				{
					result = new PdfRgbColor((byte)255, (byte)250, (byte)240);
				}
				else if (lastNames == "forestgreen")
				{
					result = new PdfRgbColor((byte)34, (byte)139, (byte)34);
				}
				else if (lastNames == "fuchsia")
				{
					result = new PdfRgbColor((byte)255, (byte)0, (byte)255);
				}
				else if (lastNames == "gainsboro")
				{
					result = new PdfRgbColor((byte)220, (byte)220, (byte)220);
				}
				else if (lastNames == "ghostwhite")
				{
					result = new PdfRgbColor((byte)248, (byte)248, (byte)255);
				}
				else if (lastNames == "gold")
				{
					result = new PdfRgbColor((byte)255, (byte)215, (byte)0);
				}
				else if (lastNames == "goldenrod")
				{
					result = new PdfRgbColor((byte)218, (byte)165, (byte)32);
				}
				else if (lastNames == "gray")
				{
					result = new PdfRgbColor((byte)128, (byte)128, (byte)128);
				}
				else if (lastNames == "green")
				{
					result = new PdfRgbColor((byte)0, (byte)128, (byte)0);
				}
				else if (lastNames == "greenyellow")
				{
					result = new PdfRgbColor((byte)173, (byte)255, (byte)47);
				}
				else if (lastNames == "grey")
				{
					result = new PdfRgbColor((byte)128, (byte)128, (byte)128);
				}
				else if (lastNames == "honeydew")
				{
					result = new PdfRgbColor((byte)240, (byte)255, (byte)240);
				}
				else if (lastNames == "hotpink")
				{
					result = new PdfRgbColor((byte)255, (byte)105, (byte)180);
				}
				else if (lastNames == "indianred")
				{
					result = new PdfRgbColor((byte)205, (byte)92, (byte)92);
				}
				else if (lastNames == "indigo")
				{
					result = new PdfRgbColor((byte)75, (byte)0, (byte)130);
				}
				else if (lastNames == "ivory")
				{
					result = new PdfRgbColor((byte)255, (byte)255, (byte)240);
				}
				else if (lastNames == "khaki")
				{
					result = new PdfRgbColor((byte)240, (byte)230, (byte)140);
				}
				else if (lastNames == "lavender")
				{
					result = new PdfRgbColor((byte)230, (byte)230, (byte)250);
				}
				else if (lastNames == "lavenderblush")
				{
					result = new PdfRgbColor((byte)255, (byte)240, (byte)245);
				}
				else if (lastNames == "lawngreen")
				{
					result = new PdfRgbColor((byte)124, (byte)252, (byte)0);
				}
				else if (lastNames == "lemonchiffon")
				{
					result = new PdfRgbColor((byte)255, (byte)250, (byte)205);
				}
				else if (lastNames == "lightblue")
				{
					result = new PdfRgbColor((byte)173, (byte)216, (byte)230);
				}
				else if (lastNames == "lightcoral")
				{
					result = new PdfRgbColor((byte)240, (byte)128, (byte)128);
				}
				else if (lastNames == "lightcyan")
				{
					result = new PdfRgbColor((byte)224, (byte)255, (byte)255);
				}
				else if (lastNames == "lightgoldenrodyellow")
				{
					result = new PdfRgbColor((byte)250, (byte)250, (byte)210);
				}
				else if (lastNames == "lightgray")
				{
					result = new PdfRgbColor((byte)211, (byte)211, (byte)211);
				}
				else if (lastNames == "lightgreen")
				{
					result = new PdfRgbColor((byte)144, (byte)238, (byte)144);
				}
				else if (lastNames == "lightgrey")
				{
					result = new PdfRgbColor((byte)211, (byte)211, (byte)211);
				}
				else if (lastNames == "lightpink")
				{
					result = new PdfRgbColor((byte)255, (byte)182, (byte)193);
				}
				else if (lastNames == "lightsalmon")
				{
					result = new PdfRgbColor((byte)255, (byte)160, (byte)122);
				}
				else if (lastNames == "lightseagreen")
				{
					result = new PdfRgbColor((byte)32, (byte)178, (byte)170);
				}
				else if (lastNames == "lightskyblue")
				{
					result = new PdfRgbColor((byte)135, (byte)206, (byte)250);
				}
				else if (lastNames == "lightslategray")
				{
					result = new PdfRgbColor((byte)119, (byte)136, (byte)153);
				}
				else if (lastNames == "lightslategrey")
				{
					result = new PdfRgbColor((byte)119, (byte)136, (byte)153);
				}
				else if (lastNames == "lightsteelblue")
				{
					result = new PdfRgbColor((byte)176, (byte)196, (byte)222);
				}
				else if (lastNames == "lightyellow")
				{
					result = new PdfRgbColor((byte)255, (byte)255, (byte)224);
				}
				else if (lastNames == "lime")
				{
					result = new PdfRgbColor((byte)0, (byte)255, (byte)0);
				}
				else if (lastNames == "limegreen")
				{
					result = new PdfRgbColor((byte)50, (byte)205, (byte)50);
				}
				else if (lastNames == "linen")
				{
					result = new PdfRgbColor((byte)250, (byte)240, (byte)230);
				}
				else if (lastNames == "magenta")
				{
					result = new PdfRgbColor((byte)255, (byte)0, (byte)255);
				}
				else if (lastNames == "maroon")
				{
					result = new PdfRgbColor((byte)128, (byte)0, (byte)0);
				}
				else if (lastNames == "mediumaquamarine")
				{
					result = new PdfRgbColor((byte)102, (byte)205, (byte)170);
				}
				else if (lastNames == "mediumblue")
				{
					result = new PdfRgbColor((byte)0, (byte)0, (byte)205);
				}
				else if (lastNames == "mediumorchid")
				{
					result = new PdfRgbColor((byte)186, (byte)85, (byte)211);
				}
				else if (lastNames == "mediumpurple")
				{
					result = new PdfRgbColor((byte)147, (byte)112, (byte)219);
				}
				else if (lastNames == "mediumseagreen")
				{
					result = new PdfRgbColor((byte)60, (byte)179, (byte)113);
				}
				else if (lastNames == "mediumslateblue")
				{
					result = new PdfRgbColor((byte)123, (byte)104, (byte)238);
				}
				else if (lastNames == "mediumspringgreen")
				{
					result = new PdfRgbColor((byte)0, (byte)250, (byte)154);
				}
				else if (lastNames == "mediumturquoise")
				{
					result = new PdfRgbColor((byte)72, (byte)209, (byte)204);
				}
				else if (lastNames == "mediumvioletred")
				{
					result = new PdfRgbColor((byte)199, (byte)21, (byte)133);
				}
				else if (lastNames == "midnightblue")
				{
					result = new PdfRgbColor((byte)25, (byte)25, (byte)112);
				}
				else if (lastNames == "mintcream")
				{
					result = new PdfRgbColor((byte)245, (byte)255, (byte)250);
				}
				else if (lastNames == "mistyrose")
				{
					result = new PdfRgbColor((byte)255, (byte)228, (byte)225);
				}
				else if (lastNames == "moccasin")
				{
					result = new PdfRgbColor((byte)255, (byte)228, (byte)181);
				}
				else if (lastNames == "navajowhite")
				{
					result = new PdfRgbColor((byte)255, (byte)222, (byte)173);
				}
				else if (lastNames == "navy")
				{
					result = new PdfRgbColor((byte)0, (byte)0, (byte)128);
				}
				else if (lastNames == "oldlace")
				{
					result = new PdfRgbColor((byte)253, (byte)245, (byte)230);
				}
				else if (lastNames == "olive")
				{
					result = new PdfRgbColor((byte)128, (byte)128, (byte)0);
				}
				else if (lastNames == "olivedrab")
				{
					result = new PdfRgbColor((byte)107, (byte)142, (byte)35);
				}
				else if (lastNames == "orange")
				{
					result = new PdfRgbColor((byte)255, (byte)165, (byte)0);
				}
				else if (lastNames == "orangered")
				{
					result = new PdfRgbColor((byte)255, (byte)69, (byte)0);
				}
				else if (lastNames == "orchid")
				{
					result = new PdfRgbColor((byte)218, (byte)112, (byte)214);
				}
				else if (lastNames == "palegoldenrod")
				{
					result = new PdfRgbColor((byte)238, (byte)232, (byte)170);
				}
				else if (lastNames == "palegreen")
				{
					result = new PdfRgbColor((byte)152, (byte)251, (byte)152);
				}
				else if (lastNames == "paleturquoise")
				{
					result = new PdfRgbColor((byte)175, (byte)238, (byte)238);
				}
				else if (lastNames == "palevioletred")
				{
					result = new PdfRgbColor((byte)219, (byte)112, (byte)147);
				}
				else if (lastNames == "papayawhip")
				{
					result = new PdfRgbColor((byte)255, (byte)239, (byte)213);
				}
				else if (lastNames == "peachpuff")
				{
					result = new PdfRgbColor((byte)255, (byte)218, (byte)185);
				}
				else if (lastNames == "peru")
				{
					result = new PdfRgbColor((byte)205, (byte)133, (byte)63);
				}
				else if (lastNames == "pink")
				{
					result = new PdfRgbColor((byte)255, (byte)192, (byte)203);
				}
				else if (lastNames == "plum")
				{
					result = new PdfRgbColor((byte)221, (byte)160, (byte)221);
				}
				else if (lastNames == "powderblue")
				{
					result = new PdfRgbColor((byte)176, (byte)224, (byte)230);
				}
				else if (lastNames == "purple")
				{
					result = new PdfRgbColor((byte)128, (byte)0, (byte)128);
				}
				else if (lastNames == "red")
				{
					result = new PdfRgbColor((byte)255, (byte)0, (byte)0);
				}
				else if (lastNames == "rosybrown")
				{
					result = new PdfRgbColor((byte)188, (byte)143, (byte)143);
				}
				else if (lastNames == "royalblue")
				{
					result = new PdfRgbColor((byte)65, (byte)105, (byte)225);
				}
				else if (lastNames == "saddlebrown")
				{
					result = new PdfRgbColor((byte)139, (byte)69, (byte)19);
				}
				else if (lastNames == "salmon")
				{
					result = new PdfRgbColor((byte)250, (byte)128, (byte)114);
				}
				else if (lastNames == "sandybrown")
				{
					result = new PdfRgbColor((byte)244, (byte)164, (byte)96);
				}
				else if (lastNames == "seagreen")
				{
					result = new PdfRgbColor((byte)46, (byte)139, (byte)87);
				}
				else if (lastNames == "seashell")
				{
					result = new PdfRgbColor((byte)255, (byte)245, (byte)238);
				}
				else if (lastNames == "sienna")
				{
					result = new PdfRgbColor((byte)160, (byte)82, (byte)45);
				}
				else if (lastNames == "silver")
				{
					result = new PdfRgbColor((byte)192, (byte)192, (byte)192);
				}
				else if (lastNames == "skyblue")
				{
					result = new PdfRgbColor((byte)135, (byte)206, (byte)235);
				}
				else if (lastNames == "slateblue")
				{
					result = new PdfRgbColor((byte)106, (byte)90, (byte)205);
				}
				else if (lastNames == "slategray")
				{
					result = new PdfRgbColor((byte)112, (byte)128, (byte)144);
				}
				else if (lastNames == "slategrey")
				{
					result = new PdfRgbColor((byte)112, (byte)128, (byte)144);
				}
				else if (lastNames == "snow")
				{
					result = new PdfRgbColor((byte)255, (byte)250, (byte)250);
				}
				else if (lastNames == "springgreen")
				{
					result = new PdfRgbColor((byte)0, (byte)255, (byte)127);
				}
				else if (lastNames == "steelblue")
				{
					result = new PdfRgbColor((byte)70, (byte)130, (byte)180);
				}
				else if (lastNames == "tan")
				{
					result = new PdfRgbColor((byte)210, (byte)180, (byte)140);
				}
				else if (lastNames == "teal")
				{
					result = new PdfRgbColor((byte)0, (byte)128, (byte)128);
				}
				else if (lastNames == "thistle")
				{
					result = new PdfRgbColor((byte)216, (byte)191, (byte)216);
				}
				else if (lastNames == "tomato")
				{
					result = new PdfRgbColor((byte)255, (byte)99, (byte)71);
				}
				else if (lastNames == "turquoise")
				{
					result = new PdfRgbColor((byte)64, (byte)224, (byte)208);
				}
				else if (lastNames == "violet")
				{
					result = new PdfRgbColor((byte)238, (byte)130, (byte)238);
				}
				else if (lastNames == "wheat")
				{
					result = new PdfRgbColor((byte)245, (byte)222, (byte)179);
				}
				else if (lastNames == "white")
				{
					result = new PdfRgbColor((byte)255, (byte)255, (byte)255);
				}
				else if (lastNames == "whitesmoke")
				{
					result = new PdfRgbColor((byte)245, (byte)245, (byte)245);
				}
				else if (lastNames == "yellow")
				{
					result = new PdfRgbColor((byte)255, (byte)255, (byte)0);
				}
				else if (lastNames == "yellowgreen")
				{
					result = new PdfRgbColor((byte)154, (byte)205, (byte)50);
				}
			}
			return result;
		}

		/// <summary>
		/// Splits an inline style "a: b; c: d" into a dictionary. Later duplicate keys win. A
		/// non-empty entry without a colon throws when index 1 is read.
		/// </summary>
		internal static Dictionary<string, string> ParseStyle(string lastNames)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			string[] array = lastNames.Split(new char[]
			{
				';'
			});
			string text = "";
			for (int i = 0; i < array.Length; i++)
			{
				string[] array2 = array[i].Split(new char[]
				{
					':'
				});
				text = array2[0].Trim();
				if (text != "")
				{
					dictionary[text] = array2[1].Trim();
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Parses an SVG transform list in order by splitting on parentheses into name and argument
		/// pairs. Unknown names such as skewX are skipped. Returns null when the attribute is
		/// absent.
		/// </summary>
		internal static PdfMatrix ReadTransform(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlName childUrl)
		{
			PdfMatrix pdfMatrix = null;
			string text = null;
			if (lastNames.Attributes.TryGetValue(childUrl, out text))
			{
				pdfMatrix = new PdfMatrix();
				string[] array = text.Split(new char[]
				{
					'(',
					')'
				}, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < array.Length - 1; i += 2)
				{
					string text2 = array[i].Trim();
					if (text2 == "translate")
					{
						string[] array2 = array[i + 1].Trim().Split(new char[]
						{
							' ',
							','
						}, StringSplitOptions.RemoveEmptyEntries);
						double num = 0.0;
						double.TryParse(array2[0], NumberStyles.Float, CultureInfo.InvariantCulture, out num);
						double tx = 0.0;
						if (array2.Length > 1)
						{
							double.TryParse(array2[1], NumberStyles.Float, CultureInfo.InvariantCulture, out tx);
						}
						pdfMatrix.Translate(num, tx);
					}
					else if (text2 == "rotate")
					{
						string[] array5 = array[i + 1].Trim().Split(new char[]
						{
							' ',
							','
						}, StringSplitOptions.RemoveEmptyEntries);
						double degrees = 0.0;
						if (array5.Length > 0)
						{
							double.TryParse(array5[0], NumberStyles.Float, CultureInfo.InvariantCulture, out degrees);
						}
						if (array5.Length >= 3)
						{
							double rcx = 0.0;
							double rcy = 0.0;
							double.TryParse(array5[1], NumberStyles.Float, CultureInfo.InvariantCulture, out rcx);
							double.TryParse(array5[2], NumberStyles.Float, CultureInfo.InvariantCulture, out rcy);
							pdfMatrix.Translate(rcx, rcy);
							pdfMatrix.Rotate(degrees);
							pdfMatrix.Translate(-rcx, -rcy);
						}
						else
						{
							pdfMatrix.Rotate(degrees);
						}
					}
					else if (text2 == "scale")
					{
						string[] array3 = array[i + 1].Trim().Split(new char[]
						{
							' ',
							','
						}, StringSplitOptions.RemoveEmptyEntries);
						double num2 = 0.0;
						double.TryParse(array3[0], NumberStyles.Float, CultureInfo.InvariantCulture, out num2);
						// A one-argument scale is uniform, so "scale(2)" becomes 2,2.
						double sy = num2;
						if (array3.Length > 1)
						{
							double.TryParse(array3[1], NumberStyles.Float, CultureInfo.InvariantCulture, out sy);
						}
						pdfMatrix.Scale(num2, sy);
					}
					else if (text2 == "matrix")
					{
						string[] array4 = array[i + 1].Trim().Split(new char[]
						{
							' ',
							','
						}, StringSplitOptions.RemoveEmptyEntries);
						double sx = 0.0;
						double.TryParse(array4[0], NumberStyles.Float, CultureInfo.InvariantCulture, out sx);
						double skewx = 0.0;
						double.TryParse(array4[1], NumberStyles.Float, CultureInfo.InvariantCulture, out skewx);
						double skewy = 0.0;
						double.TryParse(array4[2], NumberStyles.Float, CultureInfo.InvariantCulture, out skewy);
						double sy = 0.0;
						double.TryParse(array4[3], NumberStyles.Float, CultureInfo.InvariantCulture, out sy);
						double tx = 0.0;
						double.TryParse(array4[4], NumberStyles.Float, CultureInfo.InvariantCulture, out tx);
						double ty = 0.0;
						double.TryParse(array4[5], NumberStyles.Float, CultureInfo.InvariantCulture, out ty);
						pdfMatrix.Multiply(new PdfMatrix(sx, skewx, skewy, sy, tx, ty));
					}
				}
			}
			return pdfMatrix;
		}

		/// <summary>
		/// Resolves a presentation property, walking up ancestors until it is found. At each node
		/// the explicit attribute wins over the inline style, then the class rule, then the
		/// element-name rule. Returns "" when nothing is found.
		/// </summary>
		internal static string GetStyleValue(Mivoza.Pdf.Core.Xml.XmlNode lastNames, Mivoza.Pdf.Core.Xml.XmlName childUrl)
		{
			string text = "";
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			Mivoza.Pdf.Core.Xml.XmlNode xmlNode = lastNames;
			Mivoza.Pdf.Core.Xml.XmlName xmlName = new Mivoza.Pdf.Core.Xml.XmlName("class");
			while (xmlNode != null)
			{
				if (xmlNode.Attributes.TryGetValue(childUrl, out text))
				{
					// Attributes overwrite entries gathered from descendants' stylesheet or style
					// values, because those are stored in the same dictionary. The accumulated
					// entries make the nearer node win only for style keys.
					dictionary[childUrl.Value] = text;
				}
				Dictionary<string, string> style = xmlNode.Style;
				if (style != null)
				{
					foreach (KeyValuePair<string, string> current in style)
					{
						if (!dictionary.ContainsKey(current.Key))
						{
							dictionary[current.Key] = current.Value;
						}
					}
				}
				if (xmlNode.Document.Css != null)
				{
					string text2 = null;
					if (xmlNode.Attributes.TryGetValue(xmlName, out text2) && xmlNode.Document.Css.ContainsKey("." + text2))
					{
						foreach (KeyValuePair<string, string> current2 in xmlNode.Document.Css["." + text2])
						{
							if (!dictionary.ContainsKey(current2.Key))
							{
								dictionary[current2.Key] = current2.Value;
							}
						}
					}
					if (xmlNode.Document.Css.ContainsKey(xmlNode.Name.Value))
					{
						foreach (KeyValuePair<string, string> current3 in xmlNode.Document.Css[xmlNode.Name.Value])
						{
							if (!dictionary.ContainsKey(current3.Key))
							{
								dictionary[current3.Key] = current3.Value;
							}
						}
					}
				}
				if (dictionary.TryGetValue(childUrl.Value, out text))
				{
					break;
				}
				xmlNode = xmlNode.ParentNode;
			}
			if (text == null)
			{
				text = "";
			}
			return text;
		}

		/// <summary>
		/// Converts an SVG endpoint arc to centre form. Returns [rx, ry, cx, cy, start angle, sweep
		/// angle], with the angles in degrees. Arguments are start point, end point, rx, ry, x-axis
		/// rotation in degrees, large-arc flag and sweep flag.
		/// </summary>
		internal static double[] ToCenterArc(PdfPoint lastNames, PdfPoint childUrl, double queryToken, double lineSet, double reasonDisposed, bool variableInitialized, bool pathEnabled)
		{
			double[] array = new double[6];
			double x = lastNames.X;
			double y = lastNames.Y;
			double x2 = childUrl.X;
			double y2 = childUrl.Y;
			// Half the chord, rotated into the ellipse's own axes below. For a start of (10,0) and
			// an end of (0,10), this gives (5,-5) before rotation.
			double num = (x - x2) / 2.0;
			double num2 = (y - y2) / 2.0;
			double num3 = reasonDisposed * 3.1415926535897931 / 180.0;
			double x3 = Math.Cos(num3);
			double y3 = Math.Sin(num3);
			double num4 = x3 * num + y3 * num2;
			double num5 = -y3 * num + x3 * num2;
			// Negative radii are taken by magnitude, so a sign on rx or ry never changes the arc.
			queryToken = Math.Abs(queryToken);
			lineSet = Math.Abs(lineSet);
			double num6 = queryToken * queryToken;
			double num7 = lineSet * lineSet;
			double num8 = num4 * num4;
			double num9 = num5 * num5;
			double num10 = num8 / num6 + num9 / num7;
			// A value above 1 means the radii are too small to span the two points. Both radii are
			// scaled up by sqrt of that value so that the ellipse passes exactly through both
			// points. For example, 2 scales them by about 1.414.
			if (num10 > 1.0)
			{
				queryToken = Math.Sqrt(num10) * queryToken;
				lineSet = Math.Sqrt(num10) * lineSet;
				num6 = queryToken * queryToken;
				num7 = lineSet * lineSet;
			}
			// The centre lies on opposite sides of the chord depending on whether the large-arc
			// and sweep flags match.
			double num11 = (variableInitialized == pathEnabled) ?-1 : 1;
			double num12 = (num6 * num7 - num6 * num9 - num7 * num8) / (num6 * num9 + num7 * num8);
			// Rounding can push the radicand slightly below zero once the radii have been scaled
			// to fit exactly. Clamping it avoids a NaN from Math.Sqrt.
			num12 = ((num12 < 0.0) ? 0.0 : num12);
			double num13 = num11 * Math.Sqrt(num12);
			double num14 = num13 * (queryToken * num5 / lineSet);
			double num15 = num13 * -(lineSet * num4 / queryToken);
			double num16 = (x + x2) / 2.0;
			double num17 = (y + y2) / 2.0;
			double num18 = num16 + (x3 * num14 - y3 * num15);
			double num19 = num17 + (y3 * num14 + x3 * num15);
			double num20 = num4 - num14;
			double num21 = num5 - num15;
			double num22 = -num4 - num14;
			double num23 = -num5 - num15;
			double num27;
			double num25 = Math.Sqrt(num20 * num20 + num21 * num21);
			num27 = num20;
			// The start angle is measured from the x axis to the vector from the centre to the
			// start point. Its sign comes from the y component, because Acos alone only yields 0
			// to 180.
			double value = ((num21 < 0.0) ?-1.0 : 1.0) * Math.Acos(num27 / num25);
			value = value * 180.0 / 3.1415926535897931;
			num25 = Math.Sqrt((num20 * num20 + num21 * num21) * (num22 * num22 + num23 * num23));
			num27 = num20 * num22 + num21 * num23;
			// The sweep is the signed angle between the start and end vectors. The sign of the
			// cross product picks the direction.
			double num24 = ((num20 * num23 - num21 * num22 < 0.0) ?-1.0 : 1.0) * Math.Acos(num27 / num25);
			num24 = num24 * 180.0 / 3.1415926535897931;
			// The sweep is forced to be negative when the sweep flag is false and positive when it
			// is true. For example, +90 becomes -270 when the flag is false.
			if (!pathEnabled && num24 > 0.0)
			{
				num24 -= 360.0;
			}
			else if (pathEnabled && num24 < 0.0)
			{
				num24 += 360.0;
			}
			// The modulo keeps both angles within (-360, 360). A full 360 sweep therefore
			// collapses to 0.
			num24 %= 360.0;
			value %= 360.0;
			array[0] = queryToken;
			array[1] = lineSet;
			array[2] = num18;
			array[3] = num19;
			array[4] = value;
			array[5] = num24;
			return array;
		}
	}
}
