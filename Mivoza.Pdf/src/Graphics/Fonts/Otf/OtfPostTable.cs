using System.ComponentModel;
using System.IO;
using System.Text;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	/// <summary>
	/// Reader of the 'post' table: italic angle, underline metrics, the fixed-pitch flag and, for
	/// a version 2.0 table, the glyph names.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OtfPostTable : OtfTable
	{
		// The 258 glyph names of the standard Macintosh ordering, which version 1.0 tables use
		// as they are and version 2.0 tables index below 258.
		private static readonly string[] macintoshGlyphNames = new string[]
		{
			".notdef", ".null", "nonmarkingreturn", "space", "exclam", "quotedbl", "numbersign", "dollar",
			"percent", "ampersand", "quotesingle", "parenleft", "parenright", "asterisk", "plus", "comma",
			"hyphen", "period", "slash", "zero", "one", "two", "three", "four",
			"five", "six", "seven", "eight", "nine", "colon", "semicolon", "less",
			"equal", "greater", "question", "at", "A", "B", "C", "D",
			"E", "F", "G", "H", "I", "J", "K", "L",
			"M", "N", "O", "P", "Q", "R", "S", "T",
			"U", "V", "W", "X", "Y", "Z", "bracketleft", "backslash",
			"bracketright", "asciicircum", "underscore", "grave", "a", "b", "c", "d",
			"e", "f", "g", "h", "i", "j", "k", "l",
			"m", "n", "o", "p", "q", "r", "s", "t",
			"u", "v", "w", "x", "y", "z", "braceleft", "bar",
			"braceright", "asciitilde", "Adieresis", "Aring", "Ccedilla", "Eacute", "Ntilde", "Odieresis",
			"Udieresis", "aacute", "agrave", "acircumflex", "adieresis", "atilde", "aring", "ccedilla",
			"eacute", "egrave", "ecircumflex", "edieresis", "iacute", "igrave", "icircumflex", "idieresis",
			"ntilde", "oacute", "ograve", "ocircumflex", "odieresis", "otilde", "uacute", "ugrave",
			"ucircumflex", "udieresis", "dagger", "degree", "cent", "sterling", "section", "bullet",
			"paragraph", "germandbls", "registered", "copyright", "trademark", "acute", "dieresis", "notequal",
			"AE", "Oslash", "infinity", "plusminus", "lessequal", "greaterequal", "yen", "mu",
			"partialdiff", "summation", "product", "pi", "integral", "ordfeminine", "ordmasculine", "Omega",
			"ae", "oslash", "questiondown", "exclamdown", "logicalnot", "radical", "florin", "approxequal",
			"Delta", "guillemotleft", "guillemotright", "ellipsis", "nonbreakingspace", "Agrave", "Atilde", "Otilde",
			"OE", "oe", "endash", "emdash", "quotedblleft", "quotedblright", "quoteleft", "quoteright",
			"divide", "lozenge", "ydieresis", "Ydieresis", "fraction", "currency", "guilsinglleft", "guilsinglright",
			"fi", "fl", "daggerdbl", "periodcentered", "quotesinglbase", "quotedblbase", "perthousand", "Acircumflex",
			"Ecircumflex", "Aacute", "Edieresis", "Egrave", "Iacute", "Icircumflex", "Idieresis", "Igrave",
			"Oacute", "Ocircumflex", "apple", "Ograve", "Uacute", "Ucircumflex", "Ugrave", "dotlessi",
			"circumflex", "tilde", "macron", "breve", "dotaccent", "ring", "cedilla", "hungarumlaut",
			"ogonek", "caron", "Lslash", "lslash", "Scaron", "scaron", "Zcaron", "zcaron",
			"brokenbar", "Eth", "eth", "Yacute", "yacute", "Thorn", "thorn", "minus",
			"multiply", "onesuperior", "twosuperior", "threesuperior", "onehalf", "onequarter", "threequarters", "franc",
			"Gbreve", "gbreve", "Idotaccent", "Scedilla", "scedilla", "Cacute", "cacute", "Ccaron",
			"ccaron", "dcroat"
		};

		internal OtfPostTable()
		{
			this.tag = 1886352244U;
		}

		/// <summary>
		/// The italic angle in degrees counter-clockwise from the vertical.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public double ViewIcon
		{
			get
			{
				return this.italicAngle;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short UnderlinePosition
		{
			get
			{
				return this.underlinePosition;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short UnderlineThickness
		{
			get
			{
				return this.underlineThickness;
			}
		}

		/// <summary>
		/// The isFixedPitch value: not zero for a monospaced font.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public uint ReplaceDomain
		{
			get
			{
				return this.isFixedPitch;
			}
		}

		/// <summary>
		/// The name of each glyph by glyph index, or null when the table has no names.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string[] GlyphNames
		{
			get
			{
				return this.glyphNames;
			}
			set
			{
				this.glyphNames = value;
			}
		}

		internal static OtfPostTable ListWindow(Stream stream, uint length)
		{
			long position = stream.Position;
			OtfPostTable table = new OtfPostTable();
			if (length > 0U)
			{
				// With a known length, the table is invalid if it runs past the end of the stream.
				// A zero length skips this check.
				table.IsValid = (position + (long)((ulong)length) <= stream.Length);
			}
			// Reads go in table order and must not be reordered; isValid is passed along by ref.
			uint version = OtfTable.SortToolbox(stream, ref table.isValid);
			table.italicAngle = OtfTable.ExtractOptions(stream, ref table.isValid);
			table.underlinePosition = OtfTable.DisposeBookmark(stream, ref table.isValid);
			table.underlineThickness = OtfTable.DisposeBookmark(stream, ref table.isValid);
			table.isFixedPitch = OtfTable.SortToolbox(stream, ref table.isValid);
			// minMemType42, maxMemType42, minMemType1 and maxMemType1 are not used.
			for (int i = 0; i < 4; i++)
			{
				OtfTable.SortToolbox(stream, ref table.isValid);
			}
			// Version 1.0 uses the standard names. The copy keeps changes made through GlyphNames
			// away from the shared array.
			if (version == 0x00010000U)
			{
				table.glyphNames = (string[])macintoshGlyphNames.Clone();
			}
			else if (version == 0x00020000U && table.isValid)
			{
				ushort glyphCount = OtfTable.DisposeBitmap(stream, ref table.isValid);
				ushort[] nameIndexes = new ushort[glyphCount];
				OtfTable.DisableAssistant(stream, nameIndexes, ref table.isValid);
				int customCount = 0;
				for (int i = 0; i < nameIndexes.Length; i++)
				{
					// Indexes of 258 and up refer to the names stored after the index array. The
					// highest index sets how many are read: 260 means three.
					if (nameIndexes[i] >= 258 && nameIndexes[i] - 257 > customCount)
					{
						customCount = nameIndexes[i] - 257;
					}
				}
				string[] customNames = new string[customCount];
				long end = position + length;
				for (int i = 0; i < customCount && table.isValid; i++)
				{
					// Each name is a length byte followed by that many ASCII bytes.
					int nameLength = stream.ReadByte();
					// A name past the table end marks the table invalid, and the names not read
					// stay null.
					if (nameLength < 0 || (length > 0U && stream.Position + nameLength > end))
					{
						table.isValid = false;
						break;
					}
					byte[] bytes = new byte[nameLength];
					int read = stream.Read(bytes, 0, nameLength);
					// A short read keeps only the bytes actually read.
					customNames[i] = Encoding.ASCII.GetString(bytes, 0, read);
				}
				table.glyphNames = new string[glyphCount];
				for (int i = 0; i < glyphCount; i++)
				{
					int index = nameIndexes[i];
					if (index < 258)
					{
						table.glyphNames[i] = macintoshGlyphNames[index];
					}
					else if (index - 258 < customNames.Length)
					{
						table.glyphNames[i] = customNames[index - 258];
					}
				}
			}
			return table;
		}

		private double italicAngle;

		private short underlinePosition;

		private short underlineThickness;

		private uint isFixedPitch;

		private string[] glyphNames;
	}
}
