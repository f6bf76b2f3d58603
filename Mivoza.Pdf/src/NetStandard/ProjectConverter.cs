using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Represents a true type font.
	/// </summary>
	internal class ProjectConverter : PdfFont
	{
		#region Fields...

		private System.Collections.Generic.Dictionary<int, int> characterWidths;
		private int defaultWidth;

		#endregion

		#region Constructor...

		internal ProjectConverter(PdfCosDictionary descendantFont)
		{
			LoadNetwork = descendantFont;
			characterWidths = new System.Collections.Generic.Dictionary<int, int>();
			// Default of 1000 applies until the descendant DW entry, if any, replaces it.
			defaultWidth = 1000;
			LoadFontMetrics();
		}
		#endregion

		#region IFont implementation...

		internal override double TestStream
		{
			get
			{
				// Get the default cap height.
				var height = 750.0;

				// Get the type0 font descriptor.
				PdfCosDictionary fontDescriptor = null;
				fontDescriptor = ((LoadNetwork[PdfNames.DescendantFonts] as PdfCosArray)[0] as PdfCosDictionary)
					[PdfNames.FontDescriptor] as PdfCosDictionary;

				// Get the cap height of all characters.
				height = fontDescriptor.DeployNode("/CapHeight", -1);

				// If the capheight is failed to load.
				if (height < 0)
				{
					// Get the CapHeight as Ascent.
					height = fontDescriptor.DeployNode("/Ascent", -1);

					// If failed is failed to load
					if (height < 0)
					{
						// Set to default capheight.
						height = 750.0;
					}
				}

				// Get the font size multiplier to get the real cap height.
				return (Size * height) / 1000;
			}
		}

		internal override double DeployMenuItem
		{
			get
			{
				return Size;
			}
		}

		internal override bool SplitSelection
		{
			get
			{
				// Return false.
				return false;
			}
		}
		#endregion

		private void LoadFontMetrics()
		{
			PdfCosDictionary fontDescriptor = null;

			// Get the descendant fonts array.
			var descendantFonts = LoadNetwork[PdfNames.DescendantFonts] as PdfCosArray;
			if (descendantFonts != null)
			{
				// Get descendant font.
				var descendantFont = descendantFonts[0] as PdfCosDictionary;
				if (descendantFont != null)
				{
					// Get the default width.
					defaultWidth = descendantFont.InsertDrive(PdfNames.DW, 1000);

					// Get the widths.
					var widths = descendantFont[PdfNames.W] as PdfCosArray;
					if (widths != null)
					{
						PdfCosArray arr = null;
						var length = widths.Length;
						for (int i = 0; i < length;)
						{
							// W entries come either as "first [w1 w2 ...]" giving consecutive
							// codes, or as "first last w" giving one width for a range.
							var first = (int)widths.GetElementAsNumber(i);
							arr = widths[i + 1] as PdfCosArray;
							if (arr != null)
							{
								var arrLength = arr.Length;
								for (int k = 0; k < arrLength; ++k)
								{
									var width = (int)arr.GetElementAsNumber(k);
									characterWidths[first + k] = width;
								}

								i += 2;
							}
							else
							{
								var last = (int)widths.GetElementAsNumber(i + 1);
								var width = (int)widths.GetElementAsNumber(i + 2);

								// Only character codes that can be looked up are stored.
								var start = System.Math.Max(first, 0);
								var end = System.Math.Min(last, (int)char.MaxValue);
								for (int k = start; k <= end; ++k)
								{
									characterWidths[k] = width;
								}

								i += 3;
							}
						}
					}

					// Get the font descriptor.
					fontDescriptor = descendantFont[PdfNames.FontDescriptor] as PdfCosDictionary;
				}
			}

			if (fontDescriptor != null)
			{
				var fontName = RegistryInfo.DisconnectBuilder(fontDescriptor.SelectSolution("/FontName", "/").Substring(1));

				var bbox = fontDescriptor[PdfNames.FontBBox] as PdfCosArray;
				if (bbox == null)
					bbox = new PdfCosArray(new double[4]);

				var ascent = fontDescriptor.DeployNode("/Ascent", 0);
				var descent = fontDescriptor.DeployNode("/Descent", 0);
				var leading = fontDescriptor.DeployNode("/Leading", 0);
				var capHeight = fontDescriptor.DeployNode("/CapHeight", 0);
				var xHeight = fontDescriptor.DeployNode("/XHeight", 0);
				var stemv = fontDescriptor.DeployNode("/StemV", 0);
				var stemh = fontDescriptor.DeployNode("/StemH", 0);
				var avgWidth = fontDescriptor.DeployNode("/AvgWidth", 0);
				var maxWidth = fontDescriptor.DeployNode("/MaxWidth", 0);
				fontMetrics = new PdfFontMetrics(fontName, ascent, descent, leading, capHeight, xHeight, stemv, stemh, avgWidth, maxWidth, bbox.DeleteGroup());
			}
		}

		internal override byte[] SelectAssembly(string text, bool translate)
		{
			text = "(" + ChangeProject(text) + ")";
			return ActionSerializer.IncreaseAssembly.NavigateStub(text);
		}

		public override double GetCharWidth(char data)
		{
			var width = defaultWidth;
			// TryGetValue overwrites width with 0 on a miss, so the default is assigned again.
			if (characterWidths.TryGetValue((int)data, out width) == false)
			{
				width = defaultWidth;
			}

			return width;
		}
	}
}
