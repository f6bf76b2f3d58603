/*
 * Wraps a TrueType or OpenType font for PDF output, built either from an existing font dictionary
 * or by parsing font data from a file or stream. Every constructor path except the copy
 * constructor ends in LoadFontMetrics. It fills a flat width table from /Widths or the descendant
 * font's W and DW entries, and rebuilds PdfFontMetrics from the font descriptor. SplitSelection is
 * true when /Subtype is /TrueType and picks simple-font output: Windows ANSI bytes in literal
 * strings. Otherwise output is composite: two-byte glyph ids in hex strings, with kerning and
 * word-spacing numbers between them. For composite fonts, the parsed data in _otfFont supplies
 * glyph indices, advances and kerning. CloseActivator and ExtractDeployment mark the used glyphs
 * and append any missing widths to the descendant font's W array.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents PDF TrueType font (standard or embedded).
	/// </summary>
	public class PdfTrueTypeFont : PdfFont
	{
		/// <summary>
		/// Parsed font program. It stays null for a dictionary-built font whose FontFile2 stream is
		/// missing or was not extracted, and GetCharWidth then reads _charsWidths instead.
		/// </summary>
		OtfFont _otfFont;
		/// <summary>
		/// Gets or sets the <see cref="OtfFont"/> instance.
		/// </summary>
		internal OtfFont ProcessXmlFile
		{
			get
			{
				return _otfFont;
			}
			set
			{
				_otfFont = value;
			}
		}
		/// <summary>
		/// Feature settings passed to every glyph lookup. No constructor leaves it null, and the
		/// copy constructor gives a fresh default instead of the source's settings.
		/// </summary>
		internal PdfTrueTypeFontFeatures fontHeader;
		/// <summary>
		/// Flat triples of first code, last code and width, read by GetCharWidth in steps of three.
		/// For example, FirstChar 32 with Widths [250 333] gives 32,32,250,33,33,333.
		/// </summary>
		private ushort[] _charsWidths;
		/// <summary>
		/// When true, CloseActivator also records the text's characters with the parsed font, not
		/// only its glyphs.
		/// </summary>
		protected bool enableTextCopy;
		private string fontName;

		/// <summary>
		/// Loads the character width ranges.
		/// </summary>
		private void LoadCharWidths()
		{
			// The /Widths array of a simple font wins. Only when it is absent are the first
			// descendant font's W array and DW default read.
			List<ushort> items = new List<ushort>();

			PdfCosArray widths = null;
			PdfCosNumber dw = null;
			PdfCosArray firstCharArray = SelectConfig[PdfNames.Widths] as PdfCosArray;
			if (firstCharArray == null)
			{
				PdfCosArray descendantFontsArray = SelectConfig[PdfNames.DescendantFonts] as PdfCosArray;
				if (descendantFontsArray != null)
				{
					PdfCosDictionary descendantFont = descendantFontsArray[0] as PdfCosDictionary;
					if (descendantFont != null)
					{
						widths = descendantFont[PdfNames.W] as PdfCosArray;
						dw = descendantFont[PdfNames.DW] as PdfCosNumber;
					}
				}
			}

			if (firstCharArray != null)
			{
				// Each /Widths entry covers one code, counting up from /FirstChar (0 if missing),
				// so each becomes a single-code triple with the width truncated to 16 bits.
				int firstChar = SelectConfig.InsertDrive("/FirstChar", 0);
				for (int j = 0; j < firstCharArray.Length; ++j)
				{
					double width = firstCharArray.GetElementAsNumber(j);
					items.Add((ushort)firstChar);
					items.Add((ushort)firstChar);
					items.Add((ushort)width);
					++firstChar;
				}
			}
			else if (widths != null)
			{
				PdfCosArray charsWidthsInfo = null;

				int cwiCount = widths.Length;
				int i = 0;
				// W mixes two forms. 'c [w1 w2 ...]' gives consecutive codes from c, and 'c1 c2 w'
				// gives one width for the whole range. For example, [10 [500 600] 20 30 700]
				// yields 10,10,500,11,11,600,20,30,700.
				while (i < cwiCount)
				{
					ushort charCode1 = (ushort)widths.GetElementAsNumber(i);
					#region array
					charsWidthsInfo = widths[i + 1] as PdfCosArray;
					if (charsWidthsInfo != null)
					{
						int cwiLength = charsWidthsInfo.Length;
						for (int j = 0; j < cwiLength; j++)
						{
							ushort width = (ushort)charsWidthsInfo.GetElementAsNumber(j);
							items.Add((ushort)(charCode1 + j));
							items.Add((ushort)(charCode1 + j));
							items.Add(width);
						}
						i += 2;
						continue;
					}
					#endregion

					#region charCode2 width
					ushort charCode2 = (ushort)widths.GetElementAsNumber(i + 1);
					ushort commonWidth = (ushort)widths.GetElementAsNumber(i + 2);
					items.Add(charCode1);
					items.Add(charCode2);
					items.Add(commonWidth);
					i += 3;
					#endregion
				}
			}
			else if (dw != null)
			{
				// Reached only when W is absent: one triple spanning all 16-bit codes carries the
				// default width.
				items.Add((ushort)0);
				items.Add((ushort)65535);
				items.Add((ushort)dw.Value);
			}

			// With no width source the array is empty, so GetCharWidth falls back to 1000.
			this._charsWidths = items.ToArray();
		}

		#region .ctor

		/// <summary>
		/// Creates instance of <see cref="PdfTrueTypeFont" /> from font dictionary.
		/// </summary>
		internal PdfTrueTypeFont(PdfCosDictionary fontDictionary, bool extractEmbeddedData)
		{
			fontHeader = new PdfTrueTypeFontFeatures();
			this.SelectConfig = fontDictionary;

			PdfCosDictionary fontDescriptor = SelectConfig[PdfNames.FontDescriptor] as PdfCosDictionary;
			if (fontDescriptor != null)
			{
				PdfCosStream fontFile2Stream = fontDescriptor[PdfNames.FontFile2] as PdfCosStream;

				// The embedded FontFile2 program is parsed only when asked for; otherwise the name
				// is taken from /BaseFont.
				if ((fontFile2Stream != null) &&
					extractEmbeddedData)
				{
					OtfStreamParser otfStreamParser = new OtfStreamParser(fontFile2Stream.DecodedStream, 0, null);
					ProcessXmlFile = otfStreamParser.LoadFont();
					fontName = ProcessXmlFile.DisplayName;
				}
				else
				{
					// Drops the leading slash and any subset tag ending in '+', so /ABCDEF+Arial
					// becomes Arial. Without a descriptor, fontName stays null.
					fontName = fontDictionary.SelectSolution("/BaseFont", "/").Substring(1);
					var index = fontName.IndexOf("+");
					if (index != -1)
					{
						fontName = fontName.Substring(index + 1);
					}
				}
			}

			// /Encoding may be a name, or a dictionary whose /BaseEncoding names the base. When
			// neither is present, an empty name goes to PdfEncoding.SortPciture.
			PdfCosName encodingName = fontDictionary[PdfNames.Encoding] as PdfCosName;
			if (encodingName == null)
			{
				PdfCosDictionary encodingDictionary = fontDictionary[PdfNames.Encoding] as PdfCosDictionary;
				if (encodingDictionary != null)
				{
					encodingName = encodingDictionary[PdfNames.BaseEncoding] as PdfCosName;
				}
			}

			string encodingValue = (encodingName != null) ? encodingName.Value : "";

			encoding = PdfEncoding.SortPciture(encodingValue);
			enableTextCopy = true;
			// Must follow the assignment of SelectConfig, since widths and metrics are read from
			// it.
			LoadFontMetrics();
		}

		/// <summary>
		/// Creates instance of <see cref="PdfTrueTypeFont" /> from font file.
		/// </summary>
		internal PdfTrueTypeFont(string path, int index, double size, bool embed, bool vertical, PdfTrueTypeFontFeatures features)
		{
			// The file stream is disposed as soon as LoadFromStream returns.
			using (Stream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				LoadFromStream(fs, index, size, embed, vertical, features);
			}
		}

		/// <summary>
		/// Creates instance of <see cref="PdfTrueTypeFont" /> from stream.
		/// </summary>
		internal PdfTrueTypeFont(Stream stream, int index, double size, bool embed, bool vertical, PdfTrueTypeFontFeatures features)
		{
			LoadFromStream(stream, index, size, embed, vertical, features);
		}

		/// <summary>
		/// Creates instance of <see cref="PdfTrueTypeFont" />.
		/// </summary>
		internal PdfTrueTypeFont(PdfTrueTypeFont font)
		{
			// The parsed font, dictionary, metrics and width table are shared by reference, so a W
			// array changed in place by ExtractDeployment shows in both instances. _embed is not
			// copied and reads false on the copy.
			Size = font.Size;
			_otfFont = font.ProcessXmlFile;
			this.SelectConfig = font.SelectConfig;
			fontMetrics = font.fontMetrics;
			encoding = font.GenerateDomain;
			this.enableTextCopy = font.enableTextCopy;
			this._charsWidths = font._charsWidths;
			this.fontName = font.fontName;
            fontHeader = new PdfTrueTypeFontFeatures();
		}

		#endregion

		#region internal properties

		internal override bool UnregisterToolbar
		{
			get { return false; }
		}

		private bool _embed;
		/// <summary>
		/// Returns true when font has embedded font file.
		/// </summary>
		internal bool UnregisterDeployment
		{
			get
			{
				return _embed;
			}
			set
			{
				// Only a font whose _embed is currently true is changed; once it is false, later
				// sets have no effect.
				if (_embed)
				{
					_embed = value;
					_otfFont.IsSubset = _embed;

					if (!_embed)
					{
						// When embedding is switched off, the subset tag is removed and the result
						// is written to both /BaseFont and /Name, so /ABCDEF+Arial becomes /Arial.
						string baseFont = SelectConfig.SelectSolution("/BaseFont", "");
						int index = baseFont.IndexOf("+");
						if (index >= 0)
						{
							baseFont = "/" + baseFont.Substring(index + 1);
						}

						SelectConfig[PdfNames.BaseFont] = new PdfCosName(baseFont);
						SelectConfig[PdfNames.Name] = new PdfCosName(baseFont);
					}
				}
			}
		}

		/// <summary>
		/// Gets the font height above the baseline, scaled to the font size.
		/// </summary>
		internal override double TestStream
		{
			get
			{
				// Prefers /Ascent, then /CapHeight, then 750, all in thousandths of the em. For
				// example, Ascent 905 at size 12 gives 10.86.
				double ascent = 750d;

				PdfCosDictionary fontDescriptor = null;
				if (SplitSelection)
				{
					fontDescriptor = SelectConfig[PdfNames.FontDescriptor] as PdfCosDictionary;
				}
				else
				{
					fontDescriptor = ((SelectConfig[PdfNames.DescendantFonts] as PdfCosArray)[0] as PdfCosDictionary)[PdfNames.FontDescriptor] as PdfCosDictionary;
				}

				ascent = fontDescriptor.DeployNode("/Ascent", -1);
				if (ascent < 0)
				{
					ascent = fontDescriptor.DeployNode("/CapHeight", -1);
					if (ascent < 0)
					{
						ascent = 750d;
					}
				}

				return this.Size * ascent / 1000d;
			}
		}

		/// <summary>
		/// Gets the line height, enlarged when the font's ascent and descent exceed the em size.
		/// </summary>
		internal override double DeployMenuItem
		{
			get
			{
				double fontSize = this.Size;
				// Ascent plus the absolute Descent, in thousandths of the em. For example, 905 and
				// -212 give 1117, so size 10 yields 11.17, while totals up to 1000 keep the plain
				// size.
				double fntSize = fontMetrics.Ascent + Math.Abs(fontMetrics.Descent);
				if (fntSize > 1000.0)
				{
					fontSize = fntSize / 1000 * (this.Size);
				}
				return fontSize;
			}
		}

		/// <summary>
		/// Gets the value that indicates whether the font is simple or composite.
		/// </summary>
		internal override bool SplitSelection
		{
			// Chooses between simple and composite handling in the encoding, metric and subsetting
			// members of this class.
			get { return SelectConfig.SelectSolution("/Subtype", "") == "/TrueType"; }
		}

		#endregion

		/// <summary>
		/// Gets the font name.
		/// </summary>
		public string Name
		{
			get { return fontName; }
		}

		private void LoadFromStream(Stream stream, int index, double size, bool embed, bool vertical, PdfTrueTypeFontFeatures fontFeatures)
		{
			// Size is set first. fontHeader is then replaced by the given features, or a default
			// one, before it feeds both the tag list and the parser.
			Size = size;

            if (fontFeatures == null)
            {
                fontFeatures = new PdfTrueTypeFontFeatures();
            }
            this.fontHeader = fontFeatures;

            //get features tags
            int[] features = Mivoza.Pdf.Graphics.Fonts.Otf.OtfParser.lastVariable;
            if (fontHeader != null)
            {
                int[] moreFeatures = fontHeader.CopyStream();
                if (moreFeatures.Length > 0)
                {
                    int[] newFeatures = new int[features.Length + moreFeatures.Length];
                    System.Array.Copy(features, newFeatures, features.Length);
                    System.Array.Copy(moreFeatures, 0, newFeatures, features.Length, moreFeatures.Length);
                    features = newFeatures;
                }
            }

			OtfStreamParser parser = new OtfStreamParser(stream, index, features);
            ProcessXmlFile = parser.SearchPartition(fontHeader, vertical);

			InitializeFont(embed, vertical);
		}

		/// <summary>
		/// Initializes the font from the parsed font data.
		/// </summary>
		private void InitializeFont(bool embed, bool vertical)
		{
			// _embed is set true regardless of the embed argument, which only reaches
			// GetFontResources.
			this._embed = true;
			enableTextCopy = true;
			encoding = WinAnsiEncoding.DeployMenuItem;
			fontName = ProcessXmlFile.DisplayName;
			SelectConfig = ProcessXmlFile.GetFontResources(embed, vertical);
			// Widths and metrics are read from the dictionary just built by GetFontResources.
			LoadFontMetrics();
		}

		/// <summary>
		/// Loads the character widths and the font metrics.
		/// </summary>
		private void LoadFontMetrics()
		{
			// Widths are reloaded from SelectConfig on each call, so ToggleSelection calls this
			// again after swapping the dictionary.
			this.LoadCharWidths();
			// The descriptor sits on the font dictionary for simple fonts and on the first
			// descendant font for composite ones. Without either, fontMetrics keeps its previous
			// value.
			PdfCosDictionary fontDescriptor = SelectConfig[PdfNames.FontDescriptor] as PdfCosDictionary;
			if (fontDescriptor == null)
			{
				PdfCosArray descendantFontsArray = SelectConfig[PdfNames.DescendantFonts] as PdfCosArray;
				if (descendantFontsArray != null)
				{
					PdfCosDictionary descendantFont = descendantFontsArray[0] as PdfCosDictionary;
					if (descendantFont != null)
					{
						fontDescriptor = descendantFont[PdfNames.FontDescriptor] as PdfCosDictionary;
					}
				}
			}

			if (fontDescriptor != null)
			{
				// Drops the leading slash of /FontName and unescapes the rest; a missing name
				// becomes an empty string.
				string fontName = PdfSyntaxHelper.UnescapeName(fontDescriptor.SelectSolution("/FontName", "/").Substring(1));
				PdfCosArray fontBBox = fontDescriptor[PdfNames.FontBBox] as PdfCosArray;
				if (fontBBox == null)
				{
					fontBBox = new PdfCosArray(new double[] { 0, 0, 0, 0 });
				}

				// Each metric missing from the descriptor defaults to 0.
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

		#region internal methods

		internal PdfTrueTypeFont ToggleSelection()
		{
			PdfTrueTypeFont subsetFont = this;

			// Makes sure parsed font data exists. It comes from the embedded FontFile2 stream, or
			// else from the stream OtfParser.CopyStream returns. When neither yields data, this
			// instance itself is returned.
			if (_otfFont == null)
			{
				PdfCosDictionary fontDescriptor = SelectConfig[PdfNames.FontDescriptor] as PdfCosDictionary;
				if (fontDescriptor != null)
				{
					PdfCosStream fontFile2Stream = fontDescriptor[PdfNames.FontFile2] as PdfCosStream;
					if (fontFile2Stream != null)
					{
						OtfStreamParser otfStreamParser = new OtfStreamParser(fontFile2Stream.DecodedStream, 0, null);
						ProcessXmlFile = otfStreamParser.LoadFont();
					}
					else
					{
						Stream decodedStream = OtfParser.CopyStream(DisableForm, 0);
						if (decodedStream != null)
						{
							OtfStreamParser otfStreamParser = new OtfStreamParser(decodedStream);
							ProcessXmlFile = otfStreamParser.LoadFont();
							decodedStream = null;
						}
					}
				}
			}

			if (_otfFont != null)
			{
				// Builds a separate font from the same dictionary without re-parsing. It shares
				// this instance's parsed data and is then given a new dictionary from
				// GetFontResources(true, true), with widths and metrics reloaded from it.
				subsetFont = new PdfTrueTypeFont(this.SelectConfig, false);
				subsetFont.ProcessXmlFile = _otfFont;
				subsetFont.SelectConfig = _otfFont.GetFontResources(true, true);
				subsetFont.Size = Size;
				subsetFont.LoadFontMetrics();
			}

			return subsetFont;
		}

		#endregion

		#region public methods

		internal override double DeployClient(string text)
		{
			if (UnregisterToolbar)
			{
				double width = 0;

				if (text != null)
				{
					if (text.Length == 1)
					{
						width = GetCharWidth(text[0]);
					}
					else
					{
						// Sums the advances of consecutive glyphs plus the kerning adjustment
						// between each pair. A single character goes through GetCharWidth instead.
						int glyph = _otfFont.GetGlyphIndex(text[0], fontHeader);
						width = _otfFont.GetHorizontalAdvance(glyph);

						for (int i = 1; i < text.Length; i++)
						{
							int prevGlyph = glyph;
							int gpgn = _otfFont.GetGlyphIndex(text[i], fontHeader);

							int gnWidth = _otfFont.GetHorizontalAdvance(gpgn);
							width += gnWidth;

							short adj = _otfFont.GetKerning(prevGlyph, gpgn);
							width += adj;

							glyph = gpgn;
						}
					}
				}

				double italicValue = 0;
				if (Bold)
				{
					if (Italic)
					{
						italicValue = Size / 10.0 * 0.39;
					}
				}

				// Widths are in thousandths of the em, so the sum scales by Size / 1000. Bold
				// italic text adds 0.039 × Size, which is 0.468 at size 12.
				return width * Size / 1000.0 + italicValue;
			}

			return base.DeployClient(text);
		}

		public override byte[] EncodeString(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			byte[] buffer = null;

			// Simple fonts yield one WinAnsi byte per character after SortPciture. Composite fonts
			// with parsed data yield two big-endian bytes per glyph id.
			if (SplitSelection)
			{
				text = SortPciture(text);
				buffer = WinAnsiEncoding.DeployMenuItem.SortConnection(text);
			}
			else
			{
				if (_otfFont != null)
				{
					buffer = new byte[text.Length * 2];

					for (int i = 0; i < text.Length; i++)
					{
						int gid = _otfFont.GetGlyphIndex(text[i], fontHeader);

						// A character with a negative glyph index keeps two zero bytes, so the
						// output length stays twice the text length. Glyph 0x0123 becomes 0x01,
						// 0x23.
						if (gid >= 0)
						{
							//save char code
							buffer[2 * i + 0] = (byte)((gid >> 8) & 0xFF);
							buffer[2 * i + 1] = (byte)((gid) & 0xFF);
						}
					}
				}
				else
				{
					// Without parsed data, the font's own encoding maps the text.
					buffer = encoding.SortConnection(text);
				}
			}

			return buffer;
		}

		internal override byte[] SelectAssembly(string text, bool letterSpacing)
		{
			byte[] buffer = null;

			if (SplitSelection)
			{
				// Simple fonts produce a literal string: SortPciture's result wrapped in
				// parentheses, then encoded.
				text = "(" + SortPciture(text) + ")";
				buffer = encoding.SortConnection(text);
			}
			else
			{
				StringBuilder stringBuilder = new StringBuilder("<");

				if (_otfFont != null)
				{
					// Text becomes code points and is shaped with the features into glyph ids, and
					// the loops below walk those glyph ids, not the characters.
					int[] codePoints = _otfFont.GetSymbolCodes(text);
					int[] shaped = _otfFont.ConvertToGlyphIndex(codePoints, fontHeader);

					if (letterSpacing && shaped.Length > 1)
					{
						int first = shaped[0];
						stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", (first >> 8) & 0xFF, (first & 0xFF));

						for (int i = 1; i < shaped.Length; i++)
						{
							int second = shaped[i];

							// A nonzero kerning value is written between two hex runs, negated
							// because a positive number in a text array pulls the next glyph
							// closer. Kerning -50 gives ...>50<....
							short value = _otfFont.GetKerning(first, second);
							if (value != 0)
							{
								stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ">{0:0.####}<", -value);
							}
							stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", (second >> 8) & 0xFF, (second & 0xFF));

							first = second;
						}
					}
					else
					{

						for (int i = 0; i < shaped.Length; i++)
						{
							int gid = shaped[i];
							// Negative glyph ids are skipped here, unlike EncodeString, which
							// keeps zero bytes for them.
							if (gid >= 0)
							{
								stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", (gid >> 8) & 0xFF, (gid & 0xFF));
							}
						}
					}
				}
				else
				{
					// Without parsed data, each encoded byte is written as two hex digits.
					buffer = encoding.SortConnection(text);
					for (int i = 0; i < buffer.Length; ++i)
					{
						stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}", buffer[i]);
					}
				}

				stringBuilder.Append(">");
				// The finished hex text is plain ASCII, so the WinAnsi conversion turns each
				// character into its single byte.
				buffer = WinAnsiEncoding.DeployMenuItem.SortConnection(stringBuilder.ToString());
			}

			return buffer;
		}

		internal override byte[] UnregisterPartition(string text, double wordSpacing, bool wordSpacingNotEmpty)
		{
			byte[] buffer = null;

			if (SplitSelection)
			{
				// Simple fonts defer to the base class, with its word-spacing flag forced off.
				buffer = base.UnregisterPartition(text, wordSpacing, false);
			}
			else
			{
				int spacesCount = 0;

				for (int i = 0; i < text.Length; ++i)
				{
					if (text[i] == ' ')
					{
						spacesCount++;
					}
				}

				string wsa = "";
				if (spacesCount > 0)
				{
					// The leftover width is spread evenly over the spaces and scaled to
					// thousandths of the em. With target 100, text width 90, 2 spaces and size 10,
					// n = 1000 × 10 / 2 / 10 = 500.
					double n = 1000 * (wordSpacing - DeployClient(text)) / spacesCount / Size;
					// The number is -n, which adds the gap; a negative n, when the text is wider
					// than the target, gives a positive number that narrows it.
					wsa = string.Format(CultureInfo.InvariantCulture, ">{0:0.######}<", -n);
				}

				StringBuilder stringBuilder = new StringBuilder("<");

				// With the flag set, kerning between neighbouring glyphs is also written, and the
				// spacing number follows any kerning number, just before the space glyph. Glyph
				// ids here are looked up per character, without shaping.
				if (wordSpacingNotEmpty && text.Length > 1)
				{
					int firstGlyph = _otfFont.GetGlyphIndex(text[0], fontHeader);
					stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", (firstGlyph >> 8) & 0xFF, (firstGlyph) & 0xFF);
					for (int i = 1; i < text.Length; ++i)
					{
						int secondGlyph = _otfFont.GetGlyphIndex(text[i], fontHeader);

						//process kerning;
						short value = _otfFont.GetKerning(firstGlyph, secondGlyph);
						if (value != 0)
						{
							stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ">{0:0.####}<", -value);
						}
						if (text[i] == ' ')
						{
							stringBuilder.Append(wsa);
						}
						stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", (secondGlyph >> 8) & 0xFF, (secondGlyph) & 0xFF);
						firstGlyph = secondGlyph;
					}
				}
				else
				{
					for (int i = 0; i < text.Length; ++i)
					{
						if (text[i] == ' ')
						{
							stringBuilder.Append(wsa);
						}
						int secondGlyph = _otfFont.GetGlyphIndex(text[i], fontHeader);
						// A missing glyph (-1) is written as glyph 0, so every character still
						// takes four hex digits.
						if (secondGlyph == -1)
						{
							secondGlyph = 0;
						}
						stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", (secondGlyph >> 8) & 0xFF, (secondGlyph) & 0xFF);
					}
				}

				stringBuilder.Append(">");

				buffer = WinAnsiEncoding.DeployMenuItem.SortConnection(stringBuilder.ToString());
			}

			return buffer;
		}

		/// <summary>
		/// Adds the glyphs to the subset and their widths to the font's width array.
		/// </summary>
		internal void ExtractDeployment(int[] glyphs)
		{
			// Marks the glyphs as used in the parsed font. For composite fonts, every non-negative
			// glyph id then gets an entry in the descendant font's W array.
			_otfFont.SetUsedWideCharsFonts(glyphs);
			if (!SplitSelection)
			{
				PdfCosArray widths = ((SelectConfig[PdfNames.DescendantFonts] as PdfCosArray)[0] as PdfCosDictionary)[PdfNames.W] as PdfCosArray;

				for (int i = 0; i < glyphs.Length; ++i)
				{
					bool found = false;
					int charCode = glyphs[i];
					if (charCode >= 0)
					{
						int j = 0;
						// Both W forms are checked. 'c1 c2 w' matches as a range and is stepped
						// over by three entries. 'c [widths]' matches when the id falls within the
						// array's span and is stepped over by two.
						while (j < widths.Length)
						{
							double charCode1 = widths.GetElementAsNumber(j);
							PdfCosNumber cos1 = widths.SortPath(j + 1) as PdfCosNumber;
							if (cos1 != null)
							{
								double charCode2 = cos1.Value;

								if (charCode1 <= charCode && charCode <= charCode2)
								{
									found = true;
									break;
								}

								j += 2;
							}
							else
							{
								PdfCosArray cwiArray = widths[j + 1] as PdfCosArray;
								if (cwiArray != null)
								{
									if (charCode1 <= charCode)
									{
										if (charCode < charCode1 + cwiArray.Length)
										{
											found = true;
											break;
										}
									}
									++j;
								}
							}
							j++;
						}
						if (!found)
						{
							// An unlisted glyph is appended as 'id [advance]', so glyph 36 with
							// advance 722 adds 36 [722]. The W array inside SelectConfig is
							// changed in place.
							double charWidth = _otfFont.GetHorizontalAdvance(charCode);
							PdfCosArray charsWidthsInfo = new PdfCosArray(new double[] { charWidth });
							widths.Add(new PdfCosNumber(charCode));
							widths.Add(charsWidthsInfo);
						}
					}
				}
			}
		}

		internal override void CloseActivator(string text)
		{
			if (_otfFont != null)
			{
				// Shapes the text with the same calls as SelectAssembly, so the subset and the W
				// array receive the glyph ids that method writes for this text.
				var codepoints = _otfFont.GetSymbolCodes(text);
				var shaped = _otfFont.ConvertToGlyphIndex(codepoints, fontHeader);

				ExtractDeployment(shaped);

				if (enableTextCopy)
				{
					_otfFont.SetUsedWideCharsFonts(text, fontHeader);
				}
			}
		}

		internal ushort ListResource(int glyph)
		{
			ushort width = 0;

			if (_otfFont != null)
			{
				// The advance is truncated to 16 bits; without parsed data the width is 0.
				width = (ushort)_otfFont.GetHorizontalAdvance(glyph);
			}

			return width;
		}

		internal int AttachPath(int[] glyphs)
		{
			int width = 0;

			// Sums the advances in font units; advances 500 and 600 give 1100.
			for (int i = 0; i < glyphs.Length; i++)
			{
				width += ListResource(glyphs[i]);
			}

			return width;
		}

		public int GetGlyphEmWidth(int glyph)
		{
			int charWidth = 0;

			if (_otfFont != null)
			{
				// Same lookup as ListResource, but returned as an int without truncation.
				charWidth = _otfFont.GetHorizontalAdvance(glyph);
			}

			return charWidth;
		}
		/// <summary>
		/// Add the mapped charactes for the subset.
		/// </summary>
		/// <param name="chars">The chars to subset.</param>
		public void UpdateCharsSubset(char[] chars)
		{
			string subsetChars = new string(chars);

			// The characters go through the same shaping and subsetting path as text written with
			// this font.
			CloseActivator(subsetChars);
		}
		/// <summary>
		/// Add the mapped glyphs for the subset.
		/// </summary>
		/// <param name="glyphs">The glyphs to subset.</param>
		public void UpdateGlyphsSubset(int[] glyphs)
		{
			ExtractDeployment(glyphs);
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

			if (_otfFont != null)
			{
				// With parsed data, the advance comes from the glyph index.
				int gid = _otfFont.GetGlyphIndex(charCode, fontHeader);
				charWidth = _otfFont.GetHorizontalAdvance(gid);
			}
			else
			{
				if (_charsWidths != null)
				{
					// The first triple whose range holds the code wins; a code outside every range
					// keeps 0 and ends up as 1000.
					for (int i = 0; i < _charsWidths.Length; i += 3)
					{
						if ((charCode >= (char)_charsWidths[i]) && (charCode <= (char)_charsWidths[i + 1]))
						{
							charWidth = _charsWidths[i + 2];
							break;
						}
					}
				}

				if (charWidth == 0.0)
				{
					charWidth = 1000.0;
				}
			}

			return charWidth;
		}

		/// <summary>
		/// Gets glyph outline data.
		/// </summary>
		public PdfPath GetGlyphOutline(int codePoint)
		{
			PdfPath drawPath = null;

			// Expects parsed font data and returns null when the code point has no glyph (-1).
			int gid = _otfFont.GetGlyphIndex(codePoint, fontHeader);
			if (gid != -1)
			{
				drawPath = _otfFont.GetGlyphGeometry(gid);
			}

			return drawPath;
		}

		#endregion
	}
}
