/*
 * Represents a PDF free text annotation whose text, font, colors and border are kept in the
 * DisposeToolbar dictionary and turned into a normal appearance stream. Most property setters
 * write their entries (/Contents, /C, the /BS border style, the /DA default appearance string and
 * /DR resources) and then call DeployNode, which rebuilds the appearance from those entries. The
 * /DA string is written by BuildDefaultAppearance and parsed back by TextColor and SelectResource,
 * so font and text color round-trip through that string. DeployNode emits, in order, an optional
 * opacity state, the border, the interior fill, and then the wrapped text lines inside a BT/ET
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.Graphics;
using System.Globalization;

namespace Mivoza.Pdf.Annotations
{
	public class PdfFreeTextAnnotation : PdfMarkupAnnotation
	{
		/// <summary>
		/// Creates a new annotation with a black one-unit border and Courier 12. The order matters:
		/// the Font setter rebuilds /DA from the color that TextColor parses out of the existing
		/// /DA.
		/// </summary>
		public PdfFreeTextAnnotation()
		{
			this.DisposeToolbar[PdfNames.Subtype] = PdfNames.FreeText;
			// Seeds /DA with black RGB text so that TextColor has a color to return when the Font
			// setter below rewrites /DA with the font's name and size followed by the same black
			// color.
			this.DisposeToolbar[PdfNames.DA] = new PdfCosString("/Courier 12 Tf 0 0 0 rg");

			this.BorderColor = new PdfRgbColor(0, 0, 0);
			// The BorderColor setter has just created /BS without /W, so the getter already
			// reports 1. The setter therefore sees no change, and /W stays absent.
			this.BorderWidth = 1;

			this.Font = new PdfStandardFont(PdfStandardFontFace.Courier, 12);

			this.annotationType = PdfAnnotationType.FreeText;
		}

		/// <summary>
		/// Wraps an existing annotation dictionary and sets no defaults, so Font comes only from
		/// what SelectResource finds in /DA and the font resources.
		/// </summary>
		internal PdfFreeTextAnnotation(PdfCosDictionary dictionary)
			: base(dictionary)
		{
			this.annotationType = PdfAnnotationType.FreeText;

			//解析当前图标使用的字体资源
			this.SelectResource();
		}

		public override string Contents
		{
			get
			{
				return base.Contents;
			}
			set
			{
				// The appearance is rebuilt only on a real change, so assigning the same text
				// again does nothing. A null value writes a null /Contents entry.
				if (value != this.Contents)
				{
					if (value != null)
					{
						this.DisposeToolbar[PdfNames.Contents] = new PdfCosString(value);
					}
					else
					{
						this.DisposeToolbar[PdfNames.Contents] = null;
					}

					this.DeployNode();
				}
			}
		}

		/// <summary>
		/// Optional font used only for drawing the text in DeployNode, where it takes precedence
		/// over Font. Setting it does not rebuild the appearance, so it first shows up at the next
		/// DeployNode call.
		/// </summary>
		protected PdfFont appearanceFont;
		public PdfFont AppearanceFont
		{
			get
			{
				return this.appearanceFont;
			}
			set
			{
				this.appearanceFont = value;
			}
		}

		public PdfColor InteriorColor
		{
			get
			{
				PdfColor color = null;

				// Reads /C. One, three or four components give gray, RGB or CMYK, and any other
				// count yields null. RGB components in 0..1 are scaled to bytes with rounding,
				// e.g. 0.5 gives 0.5*255+0.5 = 128.
				PdfCosArray colorArray = this.DisposeToolbar[PdfNames.C] as PdfCosArray;
				if (colorArray != null)
				{
					double[] colorShadows = colorArray.ReplaceContext();
					switch (colorShadows.Length)
					{
						case 1:
							color = new PdfGrayColor(colorShadows[0]);
							break;
						case 3:
							color = new PdfRgbColor((byte)(colorShadows[0] * 255 + 0.5), (byte)(colorShadows[1] * 255 + 0.5), (byte)(colorShadows[2] * 255 + 0.5));
							break;
						case 4:
							color = new PdfCmykColor(colorShadows[0], colorShadows[1], colorShadows[2], colorShadows[3]);
							break;
					}
				}

				return color;
			}
			set
			{
				if (value != null)
				{
					// Only gray, RGB and CMYK are accepted, matching the three component counts
					// the getter maps back to a color.
					if (value.ColorSpace.Type != PdfColorSpaceType.Gray)
					{
						if (value.ColorSpace.Type != PdfColorSpaceType.Rgb)
						{
							if (value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
							{
								throw new ArgumentOutOfRangeException("InteriorColor", "InteriorColor must be Gray, RGB or CMYK.");
							}
						}
					}

					// The color's ShowServer components become the /C array, and null writes a
					// null /C entry instead. Either way the appearance is rebuilt.
					double[] colorShadows = value.ShowServer;
					this.DisposeToolbar[PdfNames.C] = new PdfCosArray(colorShadows);
				}
				else
				{
					this.DisposeToolbar[PdfNames.C] = null;
				}

				this.DeployNode();
			}
		}

		public PdfColor BorderColor
		{
			get
			{
				PdfColor color = null;

				// Border color lives as /BC inside the /BS dictionary. Without /BS or /BC the
				// result is null, which makes DrawBorder skip the border.
				PdfCosDictionary borderStyle = this.DisposeToolbar[PdfNames.BS] as PdfCosDictionary;
				if (borderStyle != null)
				{
					PdfCosArray colorArray = borderStyle[PdfNames.BC] as PdfCosArray;
					if (colorArray != null)
					{
						double[] colorShadows = colorArray.ReplaceContext();
						switch (colorShadows.Length)
						{
							case 1:
								color = new PdfGrayColor(colorShadows[0]);
								break;
							case 3:
								color = new PdfRgbColor((byte)(colorShadows[0] * 255 + 0.5), (byte)(colorShadows[1] * 255 + 0.5), (byte)(colorShadows[2] * 255 + 0.5));
								break;
							case 4:
								color = new PdfCmykColor(colorShadows[0], colorShadows[1], colorShadows[2], colorShadows[3]);
								break;
						}
					}
				}

				return color;
			}
			set
			{
				// A missing /BS dictionary is created first and given /S under the S key, so /BC
				// always has a dictionary to live in.
				PdfCosDictionary borderStyle = this.DisposeToolbar[PdfNames.BS] as PdfCosDictionary;
				if (borderStyle == null)
				{
					borderStyle = new PdfCosDictionary();
					this.DisposeToolbar[PdfNames.BS] = borderStyle;
					borderStyle[PdfNames.S] = PdfNames.S;
				}

				if (value != null)
				{
					if (value.ColorSpace.Type != PdfColorSpaceType.Gray)
					{
						if (value.ColorSpace.Type != PdfColorSpaceType.Rgb)
						{
							if (value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
							{
								throw new ArgumentOutOfRangeException("BorderColor", "BorderColor must be Gray, RGB or CMYK.");
							}
						}
					}

					double[] colorShadows = value.ShowServer;
					borderStyle[PdfNames.BC] = new PdfCosArray(colorShadows);
				}
				else
				{
					borderStyle[PdfNames.BC] = null;
				}

				this.DeployNode();
			}
		}

		public double BorderWidth
		{
			get
			{
				// Defaults to 1 both when /BS is absent and, through the fallback passed to
				// DeployNode, when /BS has no /W.
				double borderWidth = 1;

				PdfCosDictionary borderStyle = this.DisposeToolbar[PdfNames.BS] as PdfCosDictionary;
				if (borderStyle != null)
				{
					borderWidth = borderStyle.DeployNode("/W", 1);
				}

				return borderWidth;
			}
			set
			{
				// Negative widths are rejected. Zero is allowed; DrawBorder then draws nothing and
				// reserves no space.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("BorderWidth");
				}

				// Because this compares with the getter, assigning the effective default of 1 to
				// an annotation without /W writes nothing.
				if (value != this.BorderWidth)
				{
					PdfCosDictionary borderStyle = this.DisposeToolbar[PdfNames.BS] as PdfCosDictionary;
					if (borderStyle == null)
					{
						borderStyle = new PdfCosDictionary();
						this.DisposeToolbar[PdfNames.BS] = borderStyle;
						borderStyle[PdfNames.S] = PdfNames.S;
					}

					borderStyle[PdfNames.W] = new PdfCosNumber(value);

					this.DeployNode();
				}
			}
		}

		/// <summary>
		/// Backing field for Font. SelectResource writes it directly, so loading an annotation
		/// neither rewrites /DA nor triggers DeployNode.
		/// </summary>
		PdfFont font;
		public PdfFont Font
		{
			get
			{
				return this.font;
			}
			set
			{
				// Rewrites /DA, and /DR when the font is not null, using the color currently
				// parsed from /DA, so changing the font keeps the text color.
				this.font = value;
				this.UpdateDefaultAppearance(this.font, this.TextColor);
				this.DeployNode();
			}
		}

		public PdfColor TextColor
		{
			get
			{
				PdfColor color = null;

				// Scans /DA tokens from the end so the last color operator wins. For example, in
				// "/F1 12 Tf 0.2 0.4 0.6 rg" the rg branch reads 0.6, 0.4 and 0.2 as blue, green
				// and red.
				string daString = AcroFormHelper.GetDefaultAppearance(this.DisposeToolbar);
				if (daString != "")
				{
					string[] daComponents = daString.Split(new char[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = daComponents.Length - 1; i >= 0; i--)
					{
						string daOperator = daComponents[i];
						if (daOperator == "g")
						{
							double shadow;
							bool flag = double.TryParse(daComponents[i - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out shadow);
							color = new PdfGrayColor(shadow);

							break;
						}
						else if (daOperator == "rg")
						{
							double blue, green, red;
							bool flag = double.TryParse(daComponents[i - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out blue);
							flag = double.TryParse(daComponents[i - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out green);
							flag = double.TryParse(daComponents[i - 3], NumberStyles.Float, CultureInfo.InvariantCulture, out red);

							color = new PdfRgbColor((byte)(red * 255 + 0.5), (byte)(green * 255 + 0.5), (byte)(blue * 255 + 0.5));
							break;
						}
						else if (daOperator == "k")
						{
							double black, yellow, magenta, cyan;
							bool flag = double.TryParse(daComponents[i - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out black);
							flag = double.TryParse(daComponents[i - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out yellow);
							flag = double.TryParse(daComponents[i - 3], NumberStyles.Float, CultureInfo.InvariantCulture, out magenta);
							flag = double.TryParse(daComponents[i - 4], NumberStyles.Float, CultureInfo.InvariantCulture, out cyan);

							color = new PdfCmykColor(cyan, magenta, yellow, black);
							break;
						}
						else if (daOperator == "sc")
						{
							// For sc it gathers the numbers just before the operator, walking back
							// until a token fails to parse, so "/F1 12 Tf 0.2 0.4 0.6 sc" stops at
							// Tf with three values. Counts other than 1, 3 or 4 leave color null
							// and the scan continues toward the start.
							List<double> shadows = new List<double>();
							for (int j = i - 1; j >= 0; j--)
							{
								double shadow = 0;
								if (!double.TryParse(daComponents[j], out shadow))
								{
									break;
								}

								shadows.Insert(0, shadow);
							}

							switch (shadows.Count)
							{
								case 1:
									color = new PdfGrayColor(shadows[0]);
									break;
								case 3:
									color = new PdfRgbColor((byte)(shadows[0] * 255 + 0.5), (byte)(shadows[1] * 255 + 0.5), (byte)(shadows[2] * 255 + 0.5));
									break;
								case 4:
									color = new PdfCmykColor(shadows[0], shadows[1], shadows[2], shadows[3]);
									break;
							}

							if (color != null)
							{
								break;
							}
						}
					}
				}

				// Null when /DA is empty or holds no recognised color operator.
				return color;
			}
			set
			{
				// Null is allowed and produces a /DA without a color operator. Other color spaces
				// are rejected before anything is written.
				if (value != null)
				{
					if (value.ColorSpace.Type != PdfColorSpaceType.Gray)
					{
						if (value.ColorSpace.Type != PdfColorSpaceType.Rgb)
						{
							if (value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
							{
								throw new ArgumentOutOfRangeException("TextColor", "TextColor must be Gray, RGB or CMYK.");
							}
						}
					}
				}

				// Uses the font field rather than reparsing /DA, so /DA ends up holding exactly
				// the current font and this color.
				this.UpdateDefaultAppearance(this.font, value);
				this.DeployNode();
			}
		}

		/// <summary>
		/// Overridden so that changing the annotation rectangle regenerates the appearance at the
		/// new size.
		/// </summary>
		internal override PdfStandardRectangle HideServer
		{
			get
			{
				return base.HideServer;
			}
			set
			{
				base.HideServer = value;
				this.DeployNode();
			}
		}

		/// <summary>
		/// Recovers Font from /DA. The string is split on spaces and slashes, so "/Courier 12 Tf 0
		/// 0 0 rg" yields the tokens Courier, 12 and Tf, and the name is rebuilt as "/Courier" with
		/// size 12.
		/// </summary>
		internal override void SelectResource()
		{
			base.SelectResource();

			string fontName = "";
			double fontSize = 0;
			string daString = AcroFormHelper.GetDefaultAppearance(this.DisposeToolbar);
			if (daString != "")
			{
				string[] daComponents = daString.Split(new char[] { ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
				// The backward walk does not stop at a match, so when /DA holds several Tf
				// operators the one nearest the start is kept.
				for (int i = daComponents.Length - 1; i >= 0; i--)
				{
					string daOperator = daComponents[i];
					if (daOperator == "Tf")
					{
						if (i - 2 >= 0)
						{
							fontName = "/" + daComponents[i - 2];
						}

						bool flag = double.TryParse(daComponents[i - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out fontSize);
					}
				}
			}

			// If no font name is found, or AcroFormHelper.FindFontResource returns null, the font
			// field keeps whatever value it already had.
			if (fontName != "")
			{
				PdfCosDictionary fontDictionary = AcroFormHelper.FindFontResource(this.DisposeToolbar, fontName);
				if (fontDictionary != null)
				{
					this.font = PdfFont.DisconnectOptions(fontDictionary);
					if (this.font != null)
					{
						// PdfFont.DisconnectOptions builds the font from the resource dictionary,
						// and its size is then taken from the number in /DA.
						this.font.Size = fontSize;
					}
				}
			}
		}

		/// <summary>
		/// Keeps /DA and /DR in step: /DA names the font, and /DR's /Font entry is replaced by a
		/// dictionary holding only that font under the same DisableForm key. A null font still
		/// rewrites /DA but leaves /DR as it was.
		/// </summary>
		private void UpdateDefaultAppearance(PdfFont font, PdfColor color)
		{
			string daString = this.BuildDefaultAppearance(font, color);
			this.DisposeToolbar[PdfNames.DA] = new PdfCosString(daString);

			if (font != null)
			{
				PdfCosDictionary resourceDictionary = this.DisposeToolbar[PdfNames.DR] as PdfCosDictionary;
				if (resourceDictionary == null)
				{
					resourceDictionary = new PdfCosDictionary();
					this.DisposeToolbar[PdfNames.DR] = resourceDictionary;
				}

				PdfCosDictionary fontResources = new PdfCosDictionary();
				fontResources[font.DisableForm] = font.SelectConfig;
				resourceDictionary[PdfNames.Font] = fontResources;
			}
		}

		/// <summary>
		/// Builds the /DA text. The font part is "&lt;DisableForm&gt; &lt;size&gt; Tf ", and the
		/// color operator depends on the component count: 1 gives g, 3 gives rg, 4 gives k, while
		/// other counts or a null color add nothing. The 0.###### format keeps at most six decimals
		/// and drops trailing zeros, so 1/3 prints as 0.333333 and 12.0 as 12.
		/// </summary>
		private string BuildDefaultAppearance(PdfFont font, PdfColor color)
		{
			string fontOperator = "";
			if (font != null)
			{
				fontOperator = string.Format(CultureInfo.InvariantCulture, "{0} {1:0.######} Tf ", font.DisableForm, font.Size);
			}

			string colorOperator = "";
			if (color != null)
			{
				double[] shadows = color.ShowServer;
				switch (shadows.Length)
				{
					case 1:
						colorOperator = string.Format(CultureInfo.InvariantCulture, "{0:0.######} g ", shadows[0]);
						break;
					case 3:
						colorOperator = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} rg ", shadows[0], shadows[1], shadows[2]);
						break;
					case 4:
						colorOperator = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######} k ", shadows[0], shadows[1], shadows[2], shadows[3]);
						break;
				}
			}

			return fontOperator + colorOperator;
		}

		/// <summary>
		/// Regenerates the normal appearance from the current entries. It returns at once while the
		/// rectangle is empty, so setters can call it before a rectangle exists without effect.
		/// </summary>
		internal override void DeployNode()
		{
			if (this.HideServer.IsEmpty)
			{
				return;
			}

			PdfStandardRectangle rectangle = this.HideServer;

			//计算写字字符串的区域
			int rotation = this.Rotation;
			double width = rectangle.Width;
			double height = rectangle.Height;
			// For quarter-turn rotations the box is drawn with width and height swapped, e.g. a
			// 200 by 50 rectangle at rotation 90 gets a 50 by 200 appearance.
			switch (rotation)
			{
				case 90:
				case 270:
				case -90:
				case -270:
					double temp = width;
					width = height;
					height = temp;
					break;
			}
			this.NormalAppearance = new PdfAnnotationAppearance(width, height);
			this.NormalAppearance.Graphics.RebuildControl();

			PdfCosArray matrix = this.AllocateDialog();
			this.appearance.ContentStreamContainer[PdfNames.Matrix] = matrix;

			PdfCosDictionary streamResources = this.appearance.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
			if (streamResources == null)
			{
				streamResources = new PdfCosDictionary();
				this.appearance.ContentStreamContainer[PdfNames.Resources] = streamResources;
			}
			PdfCosArray procSet = new PdfCosArray();
			procSet.Add(PdfNames.PDF);
			procSet.Add(PdfNames.Text);
			procSet.Add(PdfNames.ImageC);
			procSet.Add(PdfNames.ImageB);
			procSet.Add(PdfNames.ImageI);
			streamResources[PdfNames.ProcSet] = procSet;

			//处理透明值
			if (this.Opacity < 1 && this.Opacity >= 0)
			{
				PdfCosDictionaryContainer gsDictionary = new PdfCosDictionaryContainer();
				gsDictionary[PdfNames.Type] = PdfNames.ExtGState;
				gsDictionary[PdfNames.CA] = new PdfCosNumber(this.Opacity);
				gsDictionary[PdfNames.ca] = new PdfCosNumber(this.Opacity);

				PdfCosDictionary opacityDictionary = new PdfCosDictionary();
				opacityDictionary["/Opacity"] = gsDictionary;
				streamResources[PdfNames.ExtGState] = opacityDictionary;
				this.appearance.Graphics.SearchPlugin.InternalStream.UpdateRegistry("/Opacity gs\r\n");
			}
			//边框预留空间
			double[] borderWidths = this.DrawBorder(this.appearance, false);
			this.appearance.Graphics.SearchPlugin.InternalStream.ListResource(borderWidths[0], borderWidths[1], width - borderWidths[0] - borderWidths[2], height - borderWidths[1] - borderWidths[3], 0);
			this.appearance.Graphics.SearchPlugin.InternalStream.UnregisterPartition();

			// In stream order the interior fill follows the border, and it is drawn only when /C
			// holds a gray, RGB or CMYK color.
			PdfColor fillColor = this.InteriorColor;
			if (fillColor != null)
			{
				this.FillInterior(this.appearance, fillColor);
			}

			// Without a font no text is written, and the stream is closed holding only the border
			// and fill.
			if (this.Font == null)
			{
				this.appearance.Graphics.CompressAndClose();
				return;
			}

			//写文本
			PdfCosDictionary resourceDictionary = this.DisposeToolbar[PdfNames.DR] as PdfCosDictionary;
			if (resourceDictionary == null)
			{
				resourceDictionary = new PdfCosDictionary();
				this.DisposeToolbar[PdfNames.DR] = resourceDictionary;
			}
			PdfCosDictionary fontResources = new PdfCosDictionary();
			resourceDictionary[PdfNames.Font] = fontResources;
			fontResources[this.Font.DisableForm] = this.Font.SelectConfig;

			string daString = this.BuildDefaultAppearance(this.Font, this.TextColor);
			this.DisposeToolbar[PdfNames.DA] = new PdfCosString(daString);

			//优先使用appearanceFont并解决文字识别问题
			string contents = this.Contents ?? "";
			// Fonts are chosen in this order: appearanceFont when set, otherwise Font. When Font
			// is a PdfTrueTypeFont, the result of ToggleSelection replaces it if the text has any
			// character above code 255 or if ttFont.GenerateDomain.ShowServer returns false for
			// the text.
			PdfFont font = this.appearanceFont;
			if (font == null)
			{
				font = this.Font;
				PdfTrueTypeFont ttFont = font as PdfTrueTypeFont;
				if (ttFont != null)
				{
					bool flag = false;
					// A null Contents was turned into an empty string above, so this loop always
					// has text to scan.
					for (int i = 0; i < contents.Length; i++)
					{
						if (contents[i] > 255)
						{
							flag = true;
							break;
						}
					}

					if (flag || !ttFont.GenerateDomain.ShowServer(contents))
					{
						font = ttFont.ToggleSelection();
					}
				}
			}

			// The chosen font receives the whole text before it is registered in the stream's own
			// /Font resources under its DisableForm key. That entry can differ from the /DR one
			// when appearanceFont or the ToggleSelection result is used.
			font.CloseActivator(contents);
			PdfCosDictionary appFontResources = streamResources[PdfNames.Font] as PdfCosDictionary;
			if (appFontResources == null)
			{
				appFontResources = new PdfCosDictionary();
				streamResources[PdfNames.Font] = appFontResources;
			}
			appFontResources[font.DisableForm] = font.SelectConfig;

			// Text is wrapped in a /Tx marked-content section and a BT/ET block, and is opened
			// with a DA string built from the chosen font rather than from Font.
			this.appearance.Graphics.SearchPlugin.InternalStream.UpdateRegistry("/Tx BMC\nBT\n");
			string textAppearance = this.BuildDefaultAppearance(font, this.TextColor);
			this.appearance.Graphics.SearchPlugin.InternalStream.UpdateRegistry(textAppearance);
			this.appearance.Graphics.SearchPlugin.InternalStream.UpdateRegistry("\n");

			List<string> lines = null;
			double dx = 0;
			double dy = 1.2f;

			// Lines are wrapped to the full appearance width by TextLayoutHelper.SearchPartition.
			PdfStringLayoutOptions options = new PdfStringLayoutOptions();
			options.Width = width;
			lines = TextLayoutHelper.SearchPartition(contents, font, options);

			// The first baseline sits one font size below the top. When the box is shorter than
			// the font size, it falls back to 1.
			dx = height - font.Size;
			if (dx < 0)
			{
				dx = 1;
			}

			double tdValue = dx;
			double delta = borderWidths[0] * 2;
			double pre = 0;
			// Td moves relative to the previous line, so the first move is (delta, dx) and later
			// ones are (0, -size*dy), because pre then equals delta. With border 1, height 40 and
			// size 12: delta = max(2, 2) = 2, the first Td is (2, 28), and each following line
			// moves about (0, -14.4), since dy holds the float 1.2.
			for (int i = 0; i < lines.Count; i++)
			{
				delta = Math.Max(borderWidths[0] * 2, 2);

				this.appearance.Graphics.SearchPlugin.InternalStream.BuildBuilder(new double[] { delta - pre, tdValue });
				this.appearance.Graphics.SearchPlugin.InternalStream.UpdateRegistry("Td\n");

				// Trailing CR and LF are removed before the font encodes the line, and the
				// returned bytes are written directly ahead of the Tj operator.
				byte[] lineByts = font.SelectAssembly(lines[i].TrimEnd(new char[] { '\r', '\n' }), false);
				this.appearance.Graphics.SearchPlugin.InternalStream.Write(lineByts, 0, lineByts.Length);
				this.appearance.Graphics.SearchPlugin.InternalStream.UpdateRegistry(" Tj\n");

				pre = delta;

				tdValue = -font.Size * dy;
			}

			this.appearance.Graphics.SearchPlugin.InternalStream.UpdateRegistry("ET\nEMC\n");

			this.appearance.Graphics.CompressAndClose();
		}

		/// <summary>
		/// Outlines the box along a path half the border width in from each edge, e.g. width 2 on a
		/// 100 by 40 box gives corners (1, 1) and (99, 39). When the color is null or the width is
		/// 0, nothing is drawn and all four returned widths are 0.
		/// </summary>
		private double[] DrawBorder(PdfAnnotationAppearance appearance, bool colorIsStroke)
		{
			PdfColor color = this.BorderColor;
			double borderWidth = this.BorderWidth;
			double left = 0;
			double bottom = 0;
			double right = 0;
			double top = 0;
			if (color != null)
			{
				if (borderWidth > 0)
				{
					double width = appearance.Width;
					double height = appearance.Height;

					appearance.Graphics.SearchPlugin.InternalStream.UnregisterDeployment(borderWidth / 2, borderWidth / 2);
					appearance.Graphics.SearchPlugin.InternalStream.ViewAssistant(width - borderWidth / 2, borderWidth / 2);
					appearance.Graphics.SearchPlugin.InternalStream.ViewAssistant(width - borderWidth / 2, height - borderWidth / 2);
					appearance.Graphics.SearchPlugin.InternalStream.ViewAssistant(borderWidth / 2, height - borderWidth / 2);
					appearance.Graphics.SearchPlugin.InternalStream.ProcessXmlFile();

					appearance.Graphics.SearchPlugin.InternalStream.SortPciture(color.ColorSpace.SearchOutline);

					// AllocateAspect fills the shared doubleBuffer field with the color's
					// components, and its return value is passed on as the count of components to
					// use.
					int opLength = color.AllocateAspect(this.doubleBuffer, 0);

					appearance.Graphics.SearchPlugin.InternalStream.DeployClient(color.ColorSpace, this.doubleBuffer, 0, opLength);
					appearance.Graphics.SearchPlugin.InternalStream.DisconnectServer(borderWidth);
					appearance.Graphics.SearchPlugin.InternalStream.FreeConfig();

					left = bottom = right = top = borderWidth;
				}
			}

			return new double[] { left, bottom, right, top };
		}

		/// <summary>
		/// Fills the whole appearance box from (0, 0) to its width and height, reusing the
		/// doubleBuffer field for the fill color's components.
		/// </summary>
		private void FillInterior(PdfAnnotationAppearance appearance, PdfColor fillColor)
		{
			double width = appearance.Width;
			double height = appearance.Height;

			appearance.Graphics.SearchPlugin.InternalStream.UnregisterDeployment(0, 0);
			appearance.Graphics.SearchPlugin.InternalStream.ViewAssistant(width, 0);
			appearance.Graphics.SearchPlugin.InternalStream.ViewAssistant(width, height);
			appearance.Graphics.SearchPlugin.InternalStream.ViewAssistant(0, height);
			appearance.Graphics.SearchPlugin.InternalStream.ProcessXmlFile();

			appearance.Graphics.SearchPlugin.InternalStream.CloseActivator(fillColor.ColorSpace.SearchOutline);

			int cLength = fillColor.AllocateAspect(this.doubleBuffer, 0);

			appearance.Graphics.SearchPlugin.InternalStream.PrintLine(fillColor.ColorSpace, this.doubleBuffer, 0, cLength);

			appearance.Graphics.SearchPlugin.InternalStream.GenerateDomain();
		}
	}
}
