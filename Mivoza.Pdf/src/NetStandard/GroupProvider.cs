/*
 * Builds a font from a PDF font dictionary that has a DescendantFonts array, reading widths and
 * metrics from its first descendant. The constructor stores the dictionary in SelectConfig and
 * then calls UpdateControl. That method fills a code-to-width map from the W array, takes DW as
 * the default width and creates a PdfFontMetrics from the FontDescriptor. GetCharWidth answers
 * from that map, and TestStream scales the descriptor's cap height by Size.
 */
namespace Mivoza.Pdf.NetStandard
{
	using System.Collections.Generic;
	using Mivoza.Pdf.Core;
	using Mivoza.Pdf.Core.Cos;
	using Mivoza.Pdf.Graphics;

	internal class GroupProvider : PdfFont
	{
		/// <summary>
		/// Widths keyed by character code, filled from the W array; codes absent from it fall back
		/// to logList.
		/// </summary>
		private Dictionary<int, int> urlAvailable;
		/// <summary>
		/// Default width, which is 1000 unless the descendant font's DW entry gives another value.
		/// </summary>
		private int logList;

		internal GroupProvider(PdfCosDictionary fontDictionary)
		{
			this.SelectConfig = fontDictionary;
			urlAvailable = new Dictionary<int, int>();
			logList = 1000;
			UpdateControl();
		}

		internal override double TestStream
		{
			get
			{
				double height = 750d;
				PdfCosDictionary fontDescriptor = null;

				PdfCosArray descendantFonts = this.SelectConfig[PdfNames.DescendantFonts] as PdfCosArray;
				fontDescriptor = ((descendantFonts[0] as PdfCosDictionary)[PdfNames.FontDescriptor] as PdfCosDictionary);
				// CapHeight is tried first, then Ascent, then 750, and a negative result triggers
				// each fallback; for example, a CapHeight of 700 at Size 12 gives 8.4.
				height = fontDescriptor.DeployNode("/CapHeight", -1d);
				if (height < 0d)
				{
					height = fontDescriptor.DeployNode("/Ascent", -1d);
					if (height < 0d)
					{
						height = 750d;
					}
				}

				return Size * height / 1000d;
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
				return false;
			}
		}

		private void UpdateControl()
		{

			PdfCosDictionary fontDescriptor = null;

			PdfCosArray descendantFonts = this.SelectConfig[PdfNames.DescendantFonts] as PdfCosArray;
			if (descendantFonts != null)
			{
				PdfCosDictionary cidFont = descendantFonts[0] as PdfCosDictionary;
				if (cidFont != null)
				{
					logList = cidFont.InsertDrive(PdfNames.DW, 1000);
					PdfCosArray ws = cidFont[PdfNames.W] as PdfCosArray;
					if (ws != null)
					{
						int length = ws.Length;
						PdfCosArray characterWidthsArray = null;
						// The W array mixes two forms: a start code followed by an array of
						// consecutive widths, or a start code, an end code and one width for the
						// whole range. i advances by 2 or 3 to match the form.
						for (int i = 0; i < length; )
						{
							int start = (int)ws.GetElementAsNumber(i);
							characterWidthsArray = ws[i + 1] as PdfCosArray;
							if (characterWidthsArray != null)
							{
								int l2 = characterWidthsArray.Length;
								for (int j = 0; j < l2; j++)
								{
									int widths1 = (int)characterWidthsArray.GetElementAsNumber(j);
									// For example, start 10 with [500 600] gives code 10 width 500
									// and code 11 width 600.
									urlAvailable[start + j] = widths1;
								}

								i += 2;
							}
							else
							{
								int end = (int)ws.GetElementAsNumber(i + 1);
								int width = (int)ws.GetElementAsNumber(i + 2);
								// For example, 20 22 300 sets codes 20, 21 and 22 to width 300.
								for (int j = start; j <= end; j++)
								{
									urlAvailable[j] = width;
								}

								i += 3;
							}
						}
					}

					fontDescriptor = cidFont[PdfNames.FontDescriptor] as PdfCosDictionary;
				}
			}

			if (fontDescriptor != null)
			{
				// The name is stored with a leading slash, which Substring(1) strips before the
				// name is decoded to text.
				string fontFamily = AddinCollection.DecodeNameToText(fontDescriptor.SelectSolution("/FontName", "/").Substring(1));
				PdfCosArray fontBBox = fontDescriptor[PdfNames.FontBBox] as PdfCosArray;
				if (fontBBox == null)
				{
					// A missing FontBBox becomes four zeros, so the metrics still get a four-value
					// box.
					fontBBox = new PdfCosArray(new double[] { 0d, 0d, 0d, 0d });
				}

				// Each descriptor entry that is missing defaults to 0.
				double fontAscent = fontDescriptor.DeployNode("/Ascent", 0d);
				double fontDescent = fontDescriptor.DeployNode("/Descent", 0d);
				double fontLeading = fontDescriptor.DeployNode("/Leading", 0d);
				double fontCapHeight = fontDescriptor.DeployNode("/CapHeight", 0d);
				double fontXHeight = fontDescriptor.DeployNode("/XHeight", 0d);
				double fontStemV = fontDescriptor.DeployNode("/StemV", 0d);
				double fontStemH = fontDescriptor.DeployNode("/StemH", 0d);
				double fontAvgWidth = fontDescriptor.DeployNode("/AvgWidth", 0d);
				double fontMaxWidth = fontDescriptor.DeployNode("/MaxWidth", 0d);

				fontMetrics = new PdfFontMetrics(fontFamily, fontAscent, fontDescent, fontLeading, fontCapHeight, fontXHeight, fontStemV, fontStemH, fontAvgWidth, fontMaxWidth, fontBBox.ReplaceContext());
			}
		}

		public override byte[] EncodeString(string text)
		{
			text = "(" + this.AddPlugin(text) + ")";
			return ConnectionStack.FormatAddin.ProcessControl(text);
		}

		public override double GetCharWidth(char charCode)
		{
			int charWidth = this.logList;
			// TryGetValue overwrites charWidth even when the code is missing, so the default has
			// to be assigned again in this branch.
			if (!urlAvailable.TryGetValue(charCode, out charWidth))
			{
				charWidth = this.logList;
			}

			return charWidth;
		}
	}
}
