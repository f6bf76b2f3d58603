using System;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Represents a standard CJK font.
	/// </summary>
	internal class DiskAttribute : PdfFont
	{
		#region Fields...

		private DatabaseStream standardFontFace;

		#endregion

		#region Constructor...

		/// <summary>
		/// Initializes a new instance of the DiskAttribute class.
		/// </summary>
		/// <param name="standardFontFace">Predefined standard font face value.</param>
		/// <param name="size">The size of the font.</param>
		internal DiskAttribute(PdfStandardFontFace standardFontFace, double size)
		{
			int cjkStandardFont = (int)standardFontFace;
			// Predefined CJK faces are numbered from 100 in PdfStandardFontFace, so subtracting
			// 100 yields the DatabaseStream index; the font dictionary must exist before metrics
			// are read from it.
			this.standardFontFace = (DatabaseStream)(cjkStandardFont - 100);

			Size = size;
			LoadNetwork = CreateFontDictionary();

			LoadFontMetrics();
		}

		internal DiskAttribute(DatabaseStream standardFont, double size)
		{
			this.standardFontFace = standardFont;

			Size = size;
			LoadNetwork = CreateFontDictionary();

			LoadFontMetrics();
		}

		internal DiskAttribute(PdfCosDictionary descendant)
		{
			// The dictionary comes from an existing document, so standardFontFace is left at its
			// default and no dictionary is built.
			LoadNetwork = descendant;
			LoadFontMetrics();
		}

		#endregion

		#region Properties...

		/// <summary>
		/// Gets predefined standard font.
		/// </summary>
		internal DatabaseStream QuotePciture
		{
			get { return this.standardFontFace; }
			set
			{
				// The dictionary is rebuilt only on an actual change; metrics loaded by the
				// constructor are not reloaded here.
				if (value != this.standardFontFace)
				{
					this.standardFontFace = value;
					LoadNetwork = CreateFontDictionary();
				}
			}
		}

		#endregion

		#region Methods...

		/// <devdoc>
		///    <para>Gets the width of the specified character.</para>
		/// </devdoc>
		public override double GetCharWidth(char character)
		{
			// Get the character width.
			double width = ChangeBitmap(character);

			// Return the character width.
			return width;
		}

		internal double ChangeBitmap(char data)
		{
			// Set the character width.
			if (data < 256)
			{
				// Codes below 256 are half width (500 units) and all others full width (1000
				// units), in thousandths of the font size.
				return 500;
			}
			else
			{
				return 1000;
			}
		}

		private PdfCosDictionaryContainer CreateFontDictionary()
		{
			var standard = (int)standardFontFace;
			// Four faces share one metrics row, so standard / 4 selects the row; face 6 uses row
			// 1. Per-face values such as the font name still use the full index.
			var threshold = standard / 4;

			// Create the cid system info dictionary.
			var cidSystemInfo = new PdfCosDictionary();
			cidSystemInfo[PdfNames.Panose] = new PdfCosString(SelectionAttribute.fontEnabled[threshold][3]);

			// Create the font descriptor dictionary.
			var fontDescriptor = new PdfCosDictionaryContainer();
			fontDescriptor[PdfNames.Type] = PdfNames.FontDescriptor;
			fontDescriptor[PdfNames.FontName] = new PdfCosName(SelectionAttribute.categoryInstance[standard]);
			fontDescriptor[PdfNames.Flags] = new PdfCosNumber(SelectionAttribute.parentUrl[threshold]);
			fontDescriptor[PdfNames.FontBBox] = new PdfCosRawString(SelectionAttribute.pathPosition[threshold]);
			fontDescriptor[PdfNames.ItalicAngle] = new PdfCosNumber(SelectionAttribute.previousUri[threshold][0]);
			fontDescriptor[PdfNames.Ascent] = new PdfCosNumber(SelectionAttribute.previousUri[threshold][1]);
			fontDescriptor[PdfNames.Descent] = new PdfCosNumber(SelectionAttribute.previousUri[threshold][2]);
			fontDescriptor[PdfNames.Leading] = new PdfCosNumber(SelectionAttribute.previousUri[threshold][3]);
			fontDescriptor[PdfNames.CapHeight] = new PdfCosNumber(SelectionAttribute.previousUri[threshold][4]);
			fontDescriptor[PdfNames.XHeight] = new PdfCosNumber(SelectionAttribute.previousUri[threshold][5]);
			fontDescriptor[PdfNames.StemV] = new PdfCosNumber(SelectionAttribute.previousUri[threshold][6]);
			fontDescriptor[PdfNames.StemH] = new PdfCosNumber(SelectionAttribute.previousUri[threshold][7]);
			fontDescriptor[PdfNames.AvgWidth] = new PdfCosNumber(SelectionAttribute.previousUri[threshold][8]);
			fontDescriptor[PdfNames.MaxWidth] = new PdfCosNumber(SelectionAttribute.previousUri[threshold][9]);
			fontDescriptor[PdfNames.MissingWidth] = new PdfCosNumber(SelectionAttribute.previousUri[threshold][10]);
			fontDescriptor[PdfNames.Style] = cidSystemInfo;

			// Create the cid system info dictionary (base font).
			var baseCidSystemInfo = new PdfCosDictionary();
			baseCidSystemInfo[PdfNames.Registry] = new PdfCosString(SelectionAttribute.fontEnabled[threshold][0]);
			baseCidSystemInfo[PdfNames.Ordering] = new PdfCosString(SelectionAttribute.fontEnabled[threshold][1]);
			baseCidSystemInfo[PdfNames.Supplement] = new PdfCosRawString(SelectionAttribute.fontEnabled[threshold][2]);

			// Create the base desceandant font dictionary.
			var descendantFont = new PdfCosDictionaryContainer();
			descendantFont[PdfNames.Type] = PdfNames.Font;
			descendantFont[PdfNames.Subtype] = PdfNames.CIDFontType2;
			descendantFont[PdfNames.BaseFont] = new PdfCosName(SelectionAttribute.categoryInstance[standard]);
			descendantFont[PdfNames.CIDSystemInfo] = baseCidSystemInfo;
			descendantFont[PdfNames.FontDescriptor] = fontDescriptor;
			descendantFont[PdfNames.W] = new PdfCosRawString(SelectionAttribute.rootId[threshold]);
			// Glyphs missing from the W array default to 1000 units, matching the full-width value
			// used by ChangeBitmap.
			descendantFont[PdfNames.DW] = new PdfCosNumber(1000);

			// Create the base font dictionary.
			var dictionary = new PdfCosDictionaryContainer()
			{
				[PdfNames.Type] = PdfNames.Font,
				[PdfNames.Subtype] = PdfNames.Type0,
				[PdfNames.Encoding] = new PdfCosName(SelectionAttribute.userDataCollection[threshold]),
				[PdfNames.BaseFont] = new PdfCosName(SelectionAttribute.categoryInstance[standard])
			};

			var descendantFonts = new PdfCosArray();
			descendantFonts.Add(descendantFont);
			dictionary[PdfNames.DescendantFonts] = descendantFonts;
			return dictionary;
		}

		private void LoadFontMetrics()
		{
			var descendantFont = (LoadNetwork[PdfNames.DescendantFonts] as PdfCosArray)[0] as PdfCosDictionary;
			var fontDescriptor = descendantFont[PdfNames.FontDescriptor] as PdfCosDictionary;
			var fontName = RegistryInfo.DisconnectBuilder(fontDescriptor.SelectSolution("/FontName", "/").Substring(1));

			var bbox = fontDescriptor[PdfNames.FontBBox] as PdfCosArray;
			if (bbox == null)
			{
				var rawBbox = fontDescriptor[PdfNames.FontBBox] as PdfCosRawString;
				if (rawBbox != null)
				{
					// The raw string may hold brackets; splitting on them and spaces leaves the
					// four numbers. A part that does not parse becomes 0.
					var parts = rawBbox.Value.Split(new char[] { ' ', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
					// If bbox contais 4 elements.
					if (parts.Length == 4)
					{
						bbox = new PdfCosArray();
						double value = 0;
						for (int i = 0; i < parts.Length; ++i)
						{
							Double.TryParse(parts[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
							bbox.Add(new PdfCosNumber(value));
						}
					}
				}
			}

			// If font bbox cannot be determined.
			if (bbox == null)
			{
				// Any bbox other than four numbers falls back to a 1000-unit square.
				bbox = new PdfCosArray(new double[] { 0.0, 0.0, 1000.0, 1000.0 });
			}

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

		#endregion

		#region IFont implementation...

		internal override double TestStream
		{
			get
			{
				// Get the cjk standard font metrics.
				var standard = (int)standardFontFace;
				var threshold = standard / 4;

				// Get the cap height of all characters.
				var height = SelectionAttribute.previousUri[threshold][4];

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

		protected internal override int GetFittedTextLength(string text, double width, PdfStringLayoutOptions slo)
		{
			var length = text.Length;

			// Represents the index.
			var index = 0;
			var lastIndex = 0;
			var lastSpace = 0;
			// lastBreak starts at -1 so it can match index only after a line break has been seen.
			var lastBreak = -1;

			// Represents the current string width.
			double current = 0;

			// Represents the fitted length.
			int fitted = 0;

			// Represents the word wrap chars.
			char[] delimiters = { ' ', '\r', '\n' };

			// Make the fit.
			while (index < length)
			{
				// Save last char position.
				lastIndex = index;

				// If the char is space.
				if (text[index] == ' ')
				{
					lastSpace = index;
				}

				// If characters are ‘\r’ and ‘\n’.
				if (text[index] == '\r' || text[index] == '\n')
				{
					lastBreak = index;
					break;
				}

				// Gets the character width.
				double cw = QuoteDialog(text[index]) * Size / 1000.0;

				// If we are reach width.
				if ((current + cw) > width)
				{
					break;
				}

				// Add char to current width.
				current += cw;

				// Go to next char.
				index++;
			}

			// If character are '\r' and '\n'.
			if (lastBreak == index)
			{
				// The break character itself is counted, so the next line starts after it.
				fitted = lastBreak + 1;
			}
			else if (!(lastIndex == index) && !(index == length))
			{
				// The loop stopped on the very first character, which does not fit; the first word
				// is taken whole instead of returning 0, so the caller always progresses.
				if (lastIndex == 0)
				{
					if (lastSpace == 0)
					{
						// lastSpace is 0 here, so the search starts at the beginning of the text.
						var lastSpaceIndex = text.IndexOfAny(delimiters, lastSpace);
						if (lastSpaceIndex == -1)
						{
							fitted = text.Length;
						}
						else
						{
							fitted = lastSpaceIndex + 1;
						}
					}
					else
					{
						fitted = lastSpace + 1;
					}
				}
				else
				{
					// Width overflowed after some characters fit; the character at lastIndex,
					// which did not fit, is still included in the count.
					fitted = lastIndex + 1;
				}
			}
			else
			{
				fitted = index;
			}

			// Return fitted length.
			return fitted;
		}

		internal override byte[] SelectAssembly(string text, bool translate)
		{
			// Create the string.
			var builder = new StringBuilder("<");
			for (int i = 0; i < text.Length; ++i)
			{
				var ch = (int)text[i];
				// Each UTF-16 unit is written as two big-endian bytes in a hex string, matching
				// the two-byte codes of the font encoding.
				builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:X02}{1:X02}", ((ch >> 8) & 0xff),
					(ch & 0xff));
			}

			builder.Append(">");
			return AssemblyOptions.IncreaseAssembly.NavigateStub(builder.ToString());
		}

		internal override byte[] UnregisterPartition(string text, double width, bool countsWords)
		{
			// Get words count.
			var wordsCount = 0;
			for (int i = 0; i < text.Length; ++i)
			{
				if (text[i] == ' ')
					wordsCount += 1;
			}

			var formatString = "";

			// If total words count is greater than 0.
			if (wordsCount > 0)
			{
				// Get the distance.
				var distance = (1000.0 * (width - DeployClient(text))) / wordsCount / Size;
				// The adjustment closes the hex string, adds a negative kerning number (negative
				// widens the gap), and reopens the string before each space.
				formatString = string.Format(System.Globalization.CultureInfo.InvariantCulture, ">-{0:0.######}<", distance);
			}

			// Create the string.
			var builder = new StringBuilder("<");
			for (int i = 0; i < text.Length; ++i)
			{
				if (text[i] == ' ')
				{
					builder.Append(formatString);
				}

				var ch = (int)text[i];
				builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:X02}{1:X02}", ((ch >> 8) & 0xff),
									 (ch & 0xff));
			}

			builder.Append(">");
			return AssemblyOptions.IncreaseAssembly.NavigateStub(builder.ToString());
		}

		#endregion
	}
}
