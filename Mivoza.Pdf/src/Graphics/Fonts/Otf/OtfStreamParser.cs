using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	/// <summary>
	/// Reads a TrueType/OpenType font, or one font of a collection, into an OtfFont: the offset
	/// table, the table directory and then each table through its own reader. When a list of
	/// table tags is given only those tables are read, besides head, maxp and hhea, which the
	/// others depend on.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OtfStreamParser
	{
		private const int HeadTag = 0x68656164;
		private const int MaxpTag = 0x6D617870;
		private const int HheaTag = 0x68686561;
		private const int HmtxTag = 0x686D7478;
		private const int CmapTag = 0x636D6170;
		private const int Os2Tag = 0x4F532F32;
		private const int PostTag = 0x706F7374;
		private const int LocaTag = 0x6C6F6361;
		private const int GlyfTag = 0x676C7966;
		private const int CffTag = 0x43464620;
		private const int NameTag = 0x6E616D65;
		private const int KernTag = 0x6B65726E;
		private const int GsubTag = 0x47535542;
		private const int CpalTag = 0x4350414C;
		private const int ColrTag = 0x434F4C52;
		private const int CblcTag = 0x43424C43;
		private const int CbdtTag = 0x43424454;
		private const int SvgTag = 0x53564720;

		private Stream stream;
		private int fontIndex;
		/// <summary>
		/// Null means every table in the directory is read. Otherwise only tables whose tag is
		/// listed are read, but head, maxp and hhea are always read when present.
		/// </summary>
		private int[] tableTags;

		public OtfStreamParser(Stream stream)
			: this(stream, 0, null)
		{
		}

		/// <summary>
		/// fontIndex is checked only when the stream holds a collection; for a single font it is
		/// ignored.
		/// </summary>
		public OtfStreamParser(Stream stream, int fontIndex, int[] tableTags)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			this.stream = stream;
			this.fontIndex = fontIndex;
			this.tableTags = tableTags;
		}

		/// <summary>
		/// Reads the font with no optional layout features.
		/// </summary>
		public OtfFont LoadFont()
		{
			return SearchPartition(new PdfTrueTypeFontFeatures(), false);
		}

		/// <summary>
		/// Reads the font; the features decide which substitutions of the GSUB table are prepared.
		/// </summary>
		internal OtfFont SearchPartition(PdfTrueTypeFontFeatures features, bool vertical)
		{
			if (features == null)
				features = new PdfTrueTypeFontFeatures();

			Stream input = stream;
			// Reading seeks to each table's offset, so a stream that cannot seek is first copied
			// into memory. The copy starts at the stream's current position, and that position
			// becomes offset 0.
			if (!input.CanSeek)
			{
				MemoryStream copy = new MemoryStream();
				input.CopyTo(copy);
				input = copy;
			}
			// A seekable stream is always read from position 0, whatever its current position, so
			// the font must start there.
			input.Seek(0, SeekOrigin.Begin);

			bool isValid = true;
			uint version = OtfTable.SortToolbox(input, ref isValid);
			// In a collection header the second value is skipped, the third is the font count, and
			// one offset per font follows. Each offset counts from the start of the stream.
			if (version == (uint)OtfTableTag.Ttcf)
			{
				OtfTable.SortToolbox(input, ref isValid);
				uint fontCount = OtfTable.SortToolbox(input, ref isValid);
				// The check runs before the offsets array is sized, so a bad index never reaches
				// offsets[fontIndex].
				if (fontIndex < 0 || fontIndex >= fontCount)
					throw new ArgumentOutOfRangeException("fontIndex", "Font index cannot be less than zero or greater than number of fonts in the collection.");

				uint[] offsets = new uint[fontCount];
				OtfTable.NavigateNetwork(input, offsets, ref isValid);
				input.Seek(offsets[fontIndex], SeekOrigin.Begin);
				version = OtfTable.SortToolbox(input, ref isValid);
			}

			if (version != 0x00010000U && version != (uint)OtfTableTag.True && version != (uint)OtfTableTag.Otto)
				throw new PdfInvalidDataException("The stream does not hold a TrueType or OpenType font.");

			ushort tableCount = OtfTable.DisposeBitmap(input, ref isValid);
			// searchRange, entrySelector and rangeShift are not needed to read the directory.
			OtfTable.DisposeBitmap(input, ref isValid);
			OtfTable.DisposeBitmap(input, ref isValid);
			OtfTable.DisposeBitmap(input, ref isValid);

			Dictionary<int, DirectoryEntry> directory = new Dictionary<int, DirectoryEntry>();
			// The loop stops at the first short read. The exception after the loop then reports
			// the truncation.
			for (int i = 0; i < tableCount && isValid; i++)
			{
				DirectoryEntry entry = new DirectoryEntry();
				entry.Tag = OtfTable.SortToolbox(input, ref isValid);
				entry.CheckSum = OtfTable.SortToolbox(input, ref isValid);
				entry.Offset = OtfTable.SortToolbox(input, ref isValid);
				entry.Length = OtfTable.SortToolbox(input, ref isValid);
				// The sum is taken as long so that it cannot wrap. In uint, offset 0xFFFFFFF0 plus
				// length 0x20 would wrap to 0x10 and pass. An entry that runs past the end of the
				// stream is dropped, so its table reads as absent.
				if ((long)entry.Offset + entry.Length <= input.Length)
				{
					// When a tag appears twice, the later entry replaces the earlier one.
					directory[(int)entry.Tag] = entry;
				}
			}

			if (!isValid)
				throw new PdfInvalidDataException("The font table directory is truncated.");

			OtfFont font = new OtfFont();
			font.CharacteristicsPdfFontFeatures = features;

			// head and maxp are read first because unitsPerEm and glyphCount below come from them.
			// hhea, hmtx, loca and kern take those values.
			DirectoryEntry headEntry = Seek(input, directory, HeadTag, true);
			if (headEntry != null)
				font.HeadTable = Add(font, OtfHeadTable.ListWindow(input, headEntry.Length));

			DirectoryEntry maxpEntry = Seek(input, directory, MaxpTag, true);
			if (maxpEntry != null)
				font.MaxpTable = Add(font, OtfMaxpTable.ListWindow(input, maxpEntry.Length));

			// This falls back to 1000 when head is missing or gives 0.
			int unitsPerEm = (font.HeadTable != null && font.HeadTable.UnitsPerEm != 0) ? font.HeadTable.UnitsPerEm : 1000;
			// With no maxp, loca is read with a glyph count of 0.
			int glyphCount = font.MaxpTable != null ? font.MaxpTable.NumGlyphs : 0;

			DirectoryEntry hheaEntry = Seek(input, directory, HheaTag, true);
			if (hheaEntry != null)
				font.HheaTable = Add(font, OtfHheaTable.ListWindow(input, hheaEntry.Length, unitsPerEm));

			// hmtx is read only after hhea, because it needs a value that hhea holds.
			DirectoryEntry entryToRead = Seek(input, directory, HmtxTag, false);
			if (entryToRead != null && font.HheaTable != null)
				font.HmtxTable = Add(font, OtfHmtxTable.ListWindow(input, entryToRead.Length, font.HheaTable.ConnectFunction, unitsPerEm));

			entryToRead = Seek(input, directory, Os2Tag, false);
			if (entryToRead != null)
				font.Os2Table = Add(font, OtfOS2Table.ListWindow(input, entryToRead.Length));

			entryToRead = Seek(input, directory, PostTag, false);
			if (entryToRead != null)
				font.PostTable = Add(font, OtfPostTable.ListWindow(input, entryToRead.Length));

			entryToRead = Seek(input, directory, CmapTag, false);
			if (entryToRead != null)
				font.CmapTable = Add(font, OtfCmapTable.ListWindow(input, entryToRead.Length));

			entryToRead = Seek(input, directory, LocaTag, false);
			// loca needs a value from head, so it is skipped when head was not read.
			if (entryToRead != null && font.HeadTable != null)
				Add(font, OtfLocaTable.ListWindow(input, entryToRead.Length, font.HeadTable.LoadTextFile, glyphCount));

			entryToRead = Seek(input, directory, GlyfTag, false);
			if (entryToRead != null)
				Add(font, OtfGlyfTable.ListWindow(input, entryToRead.Length));

			entryToRead = Seek(input, directory, CffTag, false);
			if (entryToRead != null)
				Add(font, OtfCffTable.ListWindow(input, entryToRead.Length));

			entryToRead = Seek(input, directory, NameTag, false);
			if (entryToRead != null)
				Add(font, OtfNameTable.Read(input, entryToRead.Length));

			entryToRead = Seek(input, directory, KernTag, false);
			if (entryToRead != null)
				font.KerningTable = Add(font, OtfKernTable.Parse(input, entryToRead.Length, (ushort)unitsPerEm));

			entryToRead = Seek(input, directory, GsubTag, false);
			if (entryToRead != null)
				font.GlyphSubstitution = Add(font, OtfGsubTable.Parse(input, entryToRead.Length, features));

			// The color glyph tables that PdfType3Font draws from.
			entryToRead = Seek(input, directory, CpalTag, false);
			if (entryToRead != null)
				Add(font, OtfCpalTable.ListWindow(input, entryToRead.Length));

			entryToRead = Seek(input, directory, ColrTag, false);
			if (entryToRead != null)
				Add(font, OtfColrTable.ListWindow(input, entryToRead.Length));

			entryToRead = Seek(input, directory, CblcTag, false);
			if (entryToRead != null)
				Add(font, OtfCblcTable.ListWindow(input, entryToRead.Length));

			entryToRead = Seek(input, directory, CbdtTag, false);
			if (entryToRead != null)
				Add(font, OtfCbdtTable.Parse(input, entryToRead.Length));

			entryToRead = Seek(input, directory, SvgTag, false);
			if (entryToRead != null)
				Add(font, OtfSvgTable.Parse(input, entryToRead.Length));

			// Widths are set only after every table is read, and only when hmtx was read.
			if (font.HmtxTable != null)
				font.SetFontSymbolsWidths();

			return font;
		}

		/// <summary>
		/// Positions the stream at a table and returns its entry, or null when the font lacks the
		/// table or the caller's tag list leaves it out.
		/// </summary>
		private DirectoryEntry Seek(Stream input, Dictionary<int, DirectoryEntry> directory, int tag, bool required)
		{
			DirectoryEntry entry;
			if (!directory.TryGetValue(tag, out entry))
				return null;

			// A required table ignores the tag list, but it still returns null when the directory
			// lacks it.
			if (!required && tableTags != null && Array.IndexOf(tableTags, tag) == -1)
				return null;

			// Each reader starts at its own table's offset, so nothing depends on where the
			// previous reader stopped.
			input.Seek(entry.Offset, SeekOrigin.Begin);
			return entry;
		}

		private static T Add<T>(OtfFont font, T table) where T : OtfTable
		{
			// Each table is registered under its own tag, and a later table with the same tag
			// replaces the earlier one.
			font.TableTags[(int)table.tag] = table;
			return table;
		}
	}
}
