/*
 * Wraps an existing Type0 font dictionary. The constructor reads the first descendant font's DW
 * and W entries into a per-code width map and builds PdfFontMetrics from its FontDescriptor.
 * GetCharWidth then answers from that map, falling back to the default width, and TestStream
 * derives a cap height scaled to the font size from the descriptor.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
	internal class PdfCommonFont : PdfFont
	{
		private Dictionary<int, int> fontWidths;

		private int fontDefaultWidth;

		internal PdfCommonFont(PdfCosDictionary fontDictionary)
		{
			// SelectConfig must be set before LoadFontData, which reads everything from it; 1000
			// remains the default width when there is no descendant font.
			base.SelectConfig = fontDictionary;
			this.fontWidths = new Dictionary<int, int>();
			this.fontDefaultWidth = 1000;
			LoadFontData();
		}

		internal override double TestStream
		{
			get
			{
				double capHeight = 750.0;
				PdfCosDictionary pdfCosDictionary = null;
				// Prefers CapHeight, then Ascent, then 750; with Size 12 and CapHeight 700 the
				// result is 8.4.
				pdfCosDictionary = ((base.SelectConfig[PdfNames.DescendantFonts] as PdfCosArray)[0] as PdfCosDictionary)[PdfNames.FontDescriptor] as PdfCosDictionary;
				capHeight = pdfCosDictionary.DeployNode("/CapHeight", -1.0);
				if (capHeight < 0.0)
				{
					capHeight = pdfCosDictionary.DeployNode("/Ascent", -1.0);
					if (capHeight < 0.0)
					{
						capHeight = 750.0;
					}
				}
				return base.Size * capHeight / 1000.0;
			}
		}

		internal override double DeployMenuItem
		{
			get
			{
				return base.Size;
			}
		}

		internal override bool SplitSelection
		{
			get
			{
				return false;
			}
		}

		private void LoadFontData()
		{
			PdfCosDictionary pdfCosDictionary = null;
			PdfCosArray pdfCosArray = base.SelectConfig[PdfNames.DescendantFonts] as PdfCosArray;
			if (pdfCosArray != null)
			{
				PdfCosDictionary pdfCosDictionary2 = pdfCosArray[0] as PdfCosDictionary;
				if (pdfCosDictionary2 != null)
				{
					this.fontDefaultWidth = pdfCosDictionary2.Allocate(PdfNames.DW, 1000);
					PdfCosArray arr = pdfCosDictionary2[PdfNames.W] as PdfCosArray;
					if (arr != null)
					{
						int i = arr.Length;
						PdfCosArray pdfCosArray2 = null;
						int num = 0;
						int num2;
						// Each W entry starts with a first code. A following array means 'first
						// [w0 w1 ...]' and consumes two elements; otherwise 'first last w'
						// consumes three. Later entries overwrite earlier ones for the same code.
						while (num < i)
						{
							int num3 = (int)arr.GetElementAsNumber(num);
							pdfCosArray2 = (arr[num + 1] as PdfCosArray);
							int num4;
							if (pdfCosArray2 != null)
							{
								int num5 = pdfCosArray2.Length;
								for (int j = 0; j < num5; j++)
								{
									num2 = (int)pdfCosArray2.GetElementAsNumber(j);
									// Codes run upward from the first code, so '7712 [500 600]'
									// sets 7712 to 500 and 7713 to 600.
									this.fontWidths[num3 + j] = num2;
								}
								num += 2;
							}
							else
							{
								num4 = (int)arr.GetElementAsNumber(num + 1);
								num2 = (int)arr.GetElementAsNumber(num + 2);
								// Range entries are clamped to 0 through char.MaxValue, so '1 95
								// 500' fills codes 1 to 95 and a range past 65535 stops there.
								int first = System.Math.Max(num3, 0);
								int last = System.Math.Min(num4, (int)char.MaxValue);
								for (int k = first; k <= last; k++)
								{
									this.fontWidths[k] = num2;
								}
								num += 3;
							}
						}
					}
					pdfCosDictionary = (pdfCosDictionary2[PdfNames.FontDescriptor] as PdfCosDictionary);
				}
			}
			// Metrics are rebuilt only when a descriptor was found. Substring(1) drops the leading
			// slash of the name, and a missing FontBBox becomes four zeros.
			if (pdfCosDictionary != null)
			{
				string fontName = ResourceStream.UnregisterResource(pdfCosDictionary.SelectSolution("/FontName", "/").Substring(1));
				PdfCosArray pdfCosArray3 = pdfCosDictionary[PdfNames.FontBBox] as PdfCosArray;
				if (pdfCosArray3 == null)
				{
					pdfCosArray3 = new PdfCosArray(new double[4]);
				}
				double ascent = pdfCosDictionary.DeployNode("/Ascent", 0.0);
				double descent = pdfCosDictionary.DeployNode("/Descent", 0.0);
				double leading = pdfCosDictionary.DeployNode("/Leading", 0.0);
				double capHeight = pdfCosDictionary.DeployNode("/CapHeight", 0.0);
				double xHeight = pdfCosDictionary.DeployNode("/XHeight", 0.0);
				double stemV = pdfCosDictionary.DeployNode("/StemV", 0.0);
				double stemH = pdfCosDictionary.DeployNode("/StemH", 0.0);
				double avgWidth = pdfCosDictionary.DeployNode("/AvgWidth", 0.0);
				double maxWidth = pdfCosDictionary.DeployNode("/MaxWidth", 0.0);
				base.fontMetrics = new PdfFontMetrics(fontName, ascent, descent, leading, capHeight, xHeight, stemV, stemH, avgWidth, maxWidth, pdfCosArray3.EditNode());
			}
		}

		public override byte[] EncodeString(string text)
		{
			string s = "(" + DisposeWindow(text) + ")";
			return PartitionOptions.ListWindow.QuoteActivity(s);
		}

		/// <summary>
		/// Returns the W width for the code, or DW (1000 unless given) when the code has no entry.
		/// </summary>
		public override double GetCharWidth(char ch)
		{
			int width = this.fontDefaultWidth;
			if (!this.fontWidths.TryGetValue((int)ch, out width))
			{
				width = this.fontDefaultWidth;
			}
			return width;
		}
	}
}
