/*
 * Builds and measures fonts for the built-in CJK faces listed in PdfCjkFontData. A face index is
 * turned into a three-level Type0 font dictionary (Type0 font, one CIDFontType2 descendant, its
 * FontDescriptor), which LoadFontData then reads back into PdfFontMetrics; one constructor takes
 * an existing dictionary instead. Widths come from a fixed two-value rule rather than the W table.
 * Text is written as two-byte hex strings, and the justified variant adds per-space TJ
 * adjustments.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
	internal class PdfNetStandardFont : PdfFont
	{
		private CjkFontFace fontFaceKind;

		internal PdfNetStandardFont(PdfStandardFontFace fontFace, double fontSize)
		{
			// Subtracting 100 maps the standard-face value onto CjkFontFace, so 105 becomes face
			// 5. The face must be set before GetFontDictionary, and SelectConfig before
			// LoadFontData.
			int num = (int)fontFace;
			this.fontFaceKind = (CjkFontFace)(num - 100);
			base.Size = fontSize;
			base.SelectConfig = GetFontDictionary();
			LoadFontData();
		}

		internal PdfNetStandardFont(CjkFontFace fontFaceKind, double fontSize)
		{
			this.fontFaceKind = fontFaceKind;
			base.Size = fontSize;
			base.SelectConfig = GetFontDictionary();
			LoadFontData();
		}

		internal PdfNetStandardFont(PdfCosDictionary fontDictionary)
		{
			// The face stays at its default value here, and TestStream uses that face, not this
			// dictionary, for its cap height.
			base.SelectConfig = fontDictionary;
			LoadFontData();
		}

		internal CjkFontFace FontFaceKind
		{
			get
			{
				return this.fontFaceKind;
			}
			set
			{
				// Rebuilds only when the face changes, and replaces SelectConfig, so a dictionary
				// passed to the constructor is discarded.
				if (value != this.fontFaceKind)
				{
					this.fontFaceKind = value;
					base.SelectConfig = GetFontDictionary();
					LoadFontData();
				}
			}
		}

		public override double GetCharWidth(char ch)
		{
			return GetCharWidthTable(ch);
		}

		internal double GetCharWidthTable(char ch)
		{
			// Codes below U+0100 get 500 and all others 1000, in thousandths of the font size as
			// GetFittedTextLength scales them.
			if (ch < '\u0100')
			{
				return 500.0;
			}
			return 1000.0;
		}

		private PdfCosDictionaryContainer GetFontDictionary()
		{
			CjkFontFace faceKind = this.fontFaceKind;
			int num = (int)faceKind;
			// The face index selects the name and index / 4 selects the family row; face 13 gives
			// '/HYGoThic-Medium,Bold' with family 3, Adobe Korea1.
			int familyIndex = num / 4;
			PdfCosDictionary pdfCosDictionary = new PdfCosDictionary();
			pdfCosDictionary[PdfNames.Panose] = new PdfCosString(PdfCjkFontData.CidSystemInfo[familyIndex][3]);
			PdfCosDictionaryContainer cosDictionary = new PdfCosDictionaryContainer();
			cosDictionary[PdfNames.Type] = PdfNames.FontDescriptor;
			cosDictionary[PdfNames.FontName] = new PdfCosName(PdfCjkFontData.FontNames[num]);
			cosDictionary[PdfNames.Flags] = new PdfCosNumber((double)PdfCjkFontData.Flags[familyIndex]);
			// FontBBox and W are raw strings written verbatim, so LoadFontData has to parse
			// FontBBox back out of this string form.
			cosDictionary[PdfNames.FontBBox] = new PdfCosRawString(PdfCjkFontData.FontBBoxes[familyIndex]);
			cosDictionary[PdfNames.ItalicAngle] = new PdfCosNumber(PdfCjkFontData.Metrics[familyIndex][0]);
			cosDictionary[PdfNames.Ascent] = new PdfCosNumber(PdfCjkFontData.Metrics[familyIndex][1]);
			cosDictionary[PdfNames.Descent] = new PdfCosNumber(PdfCjkFontData.Metrics[familyIndex][2]);
			cosDictionary[PdfNames.Leading] = new PdfCosNumber(PdfCjkFontData.Metrics[familyIndex][3]);
			cosDictionary[PdfNames.CapHeight] = new PdfCosNumber(PdfCjkFontData.Metrics[familyIndex][4]);
			cosDictionary[PdfNames.XHeight] = new PdfCosNumber(PdfCjkFontData.Metrics[familyIndex][5]);
			cosDictionary[PdfNames.StemV] = new PdfCosNumber(PdfCjkFontData.Metrics[familyIndex][6]);
			cosDictionary[PdfNames.StemH] = new PdfCosNumber(PdfCjkFontData.Metrics[familyIndex][7]);
			cosDictionary[PdfNames.AvgWidth] = new PdfCosNumber(PdfCjkFontData.Metrics[familyIndex][8]);
			cosDictionary[PdfNames.MaxWidth] = new PdfCosNumber(PdfCjkFontData.Metrics[familyIndex][9]);
			cosDictionary[PdfNames.MissingWidth] = new PdfCosNumber(PdfCjkFontData.Metrics[familyIndex][10]);
			cosDictionary[PdfNames.Style] = pdfCosDictionary;
			PdfCosDictionary pdfCosDictionary2 = new PdfCosDictionary();
			pdfCosDictionary2[PdfNames.Registry] = new PdfCosString(PdfCjkFontData.CidSystemInfo[familyIndex][0]);
			pdfCosDictionary2[PdfNames.Ordering] = new PdfCosString(PdfCjkFontData.CidSystemInfo[familyIndex][1]);
			pdfCosDictionary2[PdfNames.Supplement] = new PdfCosRawString(PdfCjkFontData.CidSystemInfo[familyIndex][2]);
			PdfCosDictionaryContainer pdfCosDictionaryContainer = new PdfCosDictionaryContainer();
			pdfCosDictionaryContainer[PdfNames.Type] = PdfNames.Font;
			pdfCosDictionaryContainer[PdfNames.Subtype] = PdfNames.CIDFontType2;
			pdfCosDictionaryContainer[PdfNames.BaseFont] = new PdfCosName(PdfCjkFontData.FontNames[num]);
			pdfCosDictionaryContainer[PdfNames.CIDSystemInfo] = pdfCosDictionary2;
			pdfCosDictionaryContainer[PdfNames.FontDescriptor] = cosDictionary;
			pdfCosDictionaryContainer[PdfNames.W] = new PdfCosRawString(PdfCjkFontData.Widths[familyIndex]);
			pdfCosDictionaryContainer[PdfNames.DW] = new PdfCosNumber(1000.0);
			PdfCosDictionaryContainer pdfCosDictionaryContainer2 = new PdfCosDictionaryContainer();
			pdfCosDictionaryContainer2[PdfNames.Type] = PdfNames.Font;
			pdfCosDictionaryContainer2[PdfNames.Subtype] = PdfNames.Type0;
			pdfCosDictionaryContainer2[PdfNames.Encoding] = new PdfCosName(PdfCjkFontData.Encodings[familyIndex]);
			pdfCosDictionaryContainer2[PdfNames.BaseFont] = new PdfCosName(PdfCjkFontData.FontNames[num]);
			PdfCosArray pdfCosArray = new PdfCosArray();
			pdfCosArray.Add(pdfCosDictionaryContainer);
			pdfCosDictionaryContainer2[PdfNames.DescendantFonts] = pdfCosArray;
			return pdfCosDictionaryContainer2;
		}

		private void LoadFontData()
		{
			// Reads the descriptor through DescendantFonts[0], so SelectConfig must have that
			// structure; the name is unescaped after its leading slash is dropped.
			PdfCosDictionary fontDescriptor = ((base.SelectConfig[PdfNames.DescendantFonts] as PdfCosArray)[0] as PdfCosDictionary)[PdfNames.FontDescriptor] as PdfCosDictionary;
			string fontName = PdfLexer.UnescapeName(fontDescriptor.SelectSolution("/FontName", "/").Substring(1));
			PdfCosArray pdfCosArray = fontDescriptor[PdfNames.FontBBox] as PdfCosArray;
			double ascent;
			double descent;
			double leading;
			double capHeight;
			double xHeight;
			double stemV;
			double stemH;
			double avgWidth;
			double maxWidth;
			if (pdfCosArray == null)
			{
				// A FontBBox built by GetFontDictionary is a raw string, so it is split on spaces
				// and brackets. It is used only when there are exactly four tokens, and a token
				// that fails to parse becomes 0; otherwise the box falls back to 0 0 1000 1000.
				PdfCosRawString pdfCosRawString = fontDescriptor[PdfNames.FontBBox] as PdfCosRawString;
				if (pdfCosRawString != null)
				{
					string[] array = pdfCosRawString.Value.Split(new char[3]
					{
						' ',
						'[',
						']'
					}, StringSplitOptions.RemoveEmptyEntries);
					if (array.Length == 4)
					{
						pdfCosArray = new PdfCosArray();
						double result = 0.0;
						for (int i = 0; i < array.Length; i++)
						{
							double.TryParse(array[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
							pdfCosArray.Add(new PdfCosNumber(result));
						}
					}
				}
			}
			if (pdfCosArray == null)
			{
				pdfCosArray = new PdfCosArray(new double[4]
				{
					0.0,
					0.0,
					1000.0,
					1000.0
				});
			}
			ascent = fontDescriptor.DeployNode("/Ascent", 0.0);
			descent = fontDescriptor.DeployNode("/Descent", 0.0);
			leading = fontDescriptor.DeployNode("/Leading", 0.0);
			capHeight = fontDescriptor.DeployNode("/CapHeight", 0.0);
			xHeight = fontDescriptor.DeployNode("/XHeight", 0.0);
			stemV = fontDescriptor.DeployNode("/StemV", 0.0);
			stemH = fontDescriptor.DeployNode("/StemH", 0.0);
			avgWidth = fontDescriptor.DeployNode("/AvgWidth", 0.0);
			maxWidth = fontDescriptor.DeployNode("/MaxWidth", 0.0);
			base.fontMetrics = new PdfFontMetrics(fontName, ascent, descent, leading, capHeight, xHeight, stemV, stemH, avgWidth, maxWidth, pdfCosArray.ReplaceContext());
		}

		internal override double TestStream
		{
			get
			{
				// Uses the table CapHeight for the face's family: Size 10 with family 0 (718)
				// gives 7.18.
				int num = (int)this.fontFaceKind;
				int index = num / 4;
				return base.Size * PdfCjkFontData.Metrics[index][4] / 1000.0;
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

		protected internal override int GetFittedTextLength(string text, double width, PdfStringLayoutOptions slo)
		{
			int length = text.Length;
			int i = 0;
			int num = 0;
			int num2 = 0;
			int num3 = -1;
			double num4 = 0.0;
			double num5 = 0.0;
			int result = 0;
			char[] separator = new char[3]
			{
				' ',
				'\r',
				'\n'
			};
			// Walks the characters, adding each width scaled by Size / 1000, and stops at a CR or
			// LF or before the first character that would exceed the width.
			while (true)
			{
				if (i >= length)
				{
					break;
				}
				num = i;
				if (text[i] == ' ')
				{
					num2 = i;
				}
				if (text[i] == '\r' || text[i] == '\n')
				{
					num3 = i;
					break;
				}
				num4 = this.GetCharWidth(text[i]) * base.Size / 1000.0;
				if (num5 + num4 > width)
				{
					break;
				}
				num5 += num4;
				i++;
			}
			// A CR or LF stop returns the count through the line break itself, so 'ab' then LF
			// then 'cd' gives 3 when it fits. Otherwise the count that fit is returned: at Size 10
			// and width 10 each ASCII character is 5 wide, so 'abc' gives 2, because the second
			// reaches exactly 10 and the third would exceed it.
			if (num3 == i)
			{
				result = num3 + 1;
			}
			else if (num == i || i == length)
			{
				result = i;
			}
			else if (num == 0)
			{
				if (num2 == 0)
				{
					int num6 = text.IndexOfAny(separator, num2);
					if (num6 == -1)
					{
						result = text.Length;
					}
					else
					{
						result = num6 + 1;
					}
				}
				else
				{
					result = num2 + 1;
				}
			}
			else
			{
				result = num + 1;
			}
			return result;
		}

		internal override byte[] SelectAssembly(string text, bool option)
		{
			// Writes each UTF-16 code unit as four hex digits, high byte first, inside angle
			// brackets, matching the two-byte encodings in PdfCjkFontData; 'A' becomes <0041>. The
			// text is all ASCII before WinAnsiTextCodec converts it.
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("<");
			for (int i = 0; i < text.Length; i++)
			{
				int num = text[i];
				stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:X02}{1:X02}", (num >> 8) & 0xFF, num & 0xFF);
			}
			stringBuilder.Append(">");
			return WinAnsiTextCodec.Instance.GetBytes(stringBuilder.ToString());
		}

		internal override byte[] UnregisterPartition(string strData, double wordSpacing, bool option)
		{
			int num = 0;
			for (int i = 0; i < strData.Length; i++)
			{
				if (strData[i] == ' ')
				{
					num++;
				}
			}
			string text = "";
			if (num > 0)
			{
				// Spreads the gap between wordSpacing and DeployClient's value over the spaces in
				// thousandths of text space. For example, wordSpacing 120, DeployClient 100, 2
				// spaces and Size 10 give 1000 * 20 / 2 / 10 = 1000, written as '>-1000<'.
				double d = 1000.0 * (wordSpacing - this.DeployClient(strData)) / (double)num / base.Size;
				text = string.Format(System.Globalization.CultureInfo.InvariantCulture, ">-{0:0.######}<", d);
			}
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("<");
			for (int j = 0; j < strData.Length; j++)
			{
				if (strData[j] == ' ')
				{
					// Closing and reopening the hex string places the adjustment number between
					// two strings, as in a TJ array, just before each space glyph; with no spaces
					// nothing is inserted.
					stringBuilder.Append(text);
				}
				int num2 = strData[j];
				stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:X02}{1:X02}", (num2 >> 8) & 0xFF, num2 & 0xFF);
			}
			stringBuilder.Append(">");
			return WinAnsiTextCodec.Instance.GetBytes(stringBuilder.ToString());
		}
	}
}
