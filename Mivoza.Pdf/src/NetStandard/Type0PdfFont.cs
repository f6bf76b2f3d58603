/*
 * Reads a composite font dictionary's first descendant font for widths and metrics, without
 * parsing any font program. The constructor fills widthMapping from the descendant's W array,
 * takes DW as the fallback width and builds PdfFontMetrics from the descendant's descriptor.
 * GetCharWidth then answers from that map. Text is written as a parenthesised literal string of
 * identity-encoded bytes, with parentheses and backslashes escaped.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Represents PDF composite (Type 0) font with widths read from its descendant font.
	/// </summary>
	internal class Type0PdfFont : PdfFont
	{
		/// <summary>
		/// When W lists a code more than once, the later entry overwrites the earlier one.
		/// </summary>
		Dictionary<int, int> widthMapping; //character code, width (width map)
		/// <summary>
		/// Replaced by /DW (1000 if absent) whenever a descendant font dictionary is present.
		/// </summary>
		int fontDefaultWidth = 1000;

		#region .ctor

		/// <summary>
		/// Creates instance of <see cref="Type0PdfFont" />.
		/// </summary>
		internal Type0PdfFont(PdfCosDictionary fontDictionary)
		{
			SelectConfig = fontDictionary;
			widthMapping = new Dictionary<int, int>();
			fontDefaultWidth = 1000;
			LoadFontMetrics();
		}

		#endregion

		#region internal properties

		/// <summary>
		/// Gets the font height above the baseline, scaled to the font size.
		/// </summary>
		internal override double TestStream
		{
			get
			{
				double capHeigth = 750d;

				PdfCosDictionary fontDescriptor = ((SelectConfig[PdfNames.DescendantFonts] as PdfCosArray)[0] as PdfCosDictionary)[PdfNames.FontDescriptor] as PdfCosDictionary;

				// Unlike the TrueType class, /CapHeight is tried before /Ascent; CapHeight 700 at
				// size 10 gives 7.
				capHeigth = fontDescriptor.DeployNode("/CapHeight", -1);
				if (capHeigth < 0)
				{
					capHeigth = fontDescriptor.DeployNode("/Ascent", -1);
					if (capHeigth < 0)
					{
						capHeigth = 750d;
					}
				}

				return this.Size * capHeigth / 1000d;
			}
		}

		/// <summary>
		/// Gets the line height, which is the font size.
		/// </summary>
		internal override double DeployMenuItem
		{
			get
			{
				return this.Size;
			}
		}

		/// <summary>
		/// Gets the value that indicates whether the font is simple or composite.
		/// </summary>
		internal override bool SplitSelection
		{
			// Always composite, so callers take the glyph-code paths for this font.
			get { return false; }
		}

		#endregion

		#region private methods

		/// <summary>
		/// Loads the character widths and the font metrics from the descendant font.
		/// </summary>
		private void LoadFontMetrics()
		{
			PdfCosDictionary fontDescriptor = null;
			PdfCosArray descendantFontsArray = SelectConfig[PdfNames.DescendantFonts] as PdfCosArray;
			if (descendantFontsArray != null)
			{
				PdfCosDictionary descendantFont = descendantFontsArray[0] as PdfCosDictionary;
				if (descendantFont != null)
				{
					fontDefaultWidth = descendantFont.InsertDrive(PdfNames.DW, 1000);
					PdfCosArray widths = descendantFont[PdfNames.W] as PdfCosArray;
					if (widths != null)
					{
						PdfCosArray charsWidthsInfo = null;

						int cwiCount = widths.Length;
						int i = 0;
						while (i < cwiCount)
						{
							// Same two W forms as the TrueType class, but stored per code in the
							// map instead of as triples.
							int charCode1 = (int)widths.GetElementAsNumber(i);
							charsWidthsInfo = widths[i + 1] as PdfCosArray;
							if (charsWidthsInfo != null)
							{
								int cwiLength = charsWidthsInfo.Length;
								for (int j = 0; j < cwiLength; j++)
								{
									int width = (int)charsWidthsInfo.GetElementAsNumber(j);
									widthMapping[charCode1 + j] = width;
								}
								i += 2;
							}
							else
							{
								int charCode2 = (int)widths.GetElementAsNumber(i + 1);
								int commonWidth = (int)widths.GetElementAsNumber(i + 2);
								// The range form is clamped to 0 through 65535, so a range like
								// 65000 70000 stops at 65535. The array form is not clamped.
								int rangeStart = Math.Max(charCode1, (int)char.MinValue);
								int rangeEnd = Math.Min(charCode2, (int)char.MaxValue);
								for (int j = rangeStart; j <= rangeEnd; j++)
								{
									widthMapping[j] = commonWidth;
								}
								i += 3;
							}
						}
					}

					// The descriptor is read only from the descendant font; without it,
					// fontMetrics is not set here.
					fontDescriptor = descendantFont[PdfNames.FontDescriptor] as PdfCosDictionary;
				}
			}

			if (fontDescriptor != null)
			{
				string fontName = PdfSyntaxHelper.UnescapeName(fontDescriptor.SelectSolution("/FontName", "/").Substring(1));
				PdfCosArray fontBBox = fontDescriptor[PdfNames.FontBBox] as PdfCosArray;
				if (fontBBox == null)
				{
					fontBBox = new PdfCosArray(new double[] { 0, 0, 0, 0 });
				}

				double ascent = fontDescriptor.DeployNode("/Ascent", 0);
				double descent = fontDescriptor.DeployNode("/Descent", 0);
				double leading = fontDescriptor.DeployNode("/Leading", 0);
				double capHeight = fontDescriptor.DeployNode("/CapHeight", 0);
				double xHeight = fontDescriptor.DeployNode("/XHeight", 0);
				double stemV = fontDescriptor.DeployNode("/StemV", 0);
				double stemH = fontDescriptor.DeployNode("/StemH", 0);
				double avgWidth = fontDescriptor.DeployNode("/AvgWidth", 0);
				double maxWidth = fontDescriptor.DeployNode("/MaxWidth", 0);

				fontMetrics = new PdfFontMetrics(fontName,
												 ascent, descent, leading, capHeight, xHeight,
												 stemV, stemH, avgWidth, maxWidth,
												 fontBBox.ReplaceContext());
			}
		}

		#endregion

		#region internal methods

		internal override byte[] SelectAssembly(string text, bool letterSpacing)
		{
			// Sized for two bytes per character of SortPciture's result plus the two delimiters,
			// with the identity bytes written from index 1.
			byte[] buffer = new byte[SortPciture(text).Length * 2 + 2];
			IdentityEncoding.CopyCondition.SortConnection(text, buffer, 1);
			buffer[0] = (byte)'(';
			buffer[buffer.Length - 1] = (byte)')';
			List<byte> escaped = new List<byte>(buffer.Length);
			escaped.Add(buffer[0]);
			for (int i = 1; i < buffer.Length - 1; i++)
			{
				// Each delimiter or backslash byte inside the string gets a backslash before it,
				// so byte 0x28 becomes 0x5C 0x28 and the literal string stays balanced.
				if (buffer[i] == (byte)'(' || buffer[i] == (byte)')' || buffer[i] == (byte)'\\')
					escaped.Add((byte)'\\');
				escaped.Add(buffer[i]);
			}
			escaped.Add(buffer[buffer.Length - 1]);
			return escaped.ToArray();
		}

		#endregion

		#region public methods

		/// <summary>
		/// Gets advance width of the specified char.
		/// </summary>
		/// <param name="charCode">The char to get advance width.</param>
		/// <returns>Advance width of the specified char.</returns>
		public override double GetCharWidth(char charCode)
		{
			double charWidth = 0.0;
			int index = 0;
			// Codes with no entry get the default width, which is 1000 unless /DW says otherwise.
			if (widthMapping.TryGetValue((int)charCode, out index))
				charWidth = index;
			else
				charWidth = fontDefaultWidth;
			return charWidth;
		}

		#endregion
	}
}
