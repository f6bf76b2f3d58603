/*
 * Holds the parsed tables of one TrueType/OpenType font, keyed by their 32-bit tag, and turns them
 * into what a PDF writer needs. Text is mapped to glyph ids through cmap subtables, with optional
 * GSUB substitutions and ligatures, and metrics come from the hmtx-backed arrays. Outlines are
 * rebuilt from glyf/loca into PdfPath objects scaled to 1000 text units. Font dictionaries are
 * built in one of two forms: a simple TrueType font with WinAnsiEncoding, or a Type0 font with a
 * CIDFontType2 descendant and Identity-H encoding. _symbolMap collects used glyphs for
 * GetFontToIndexCMap and GetBaseFontNameStream, and SetFontSymbolsWidths must fill _symbolWidths
 * before the simple TrueType dictionary is built.
 */
namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Globalization;

	using Mivoza.Pdf;
	using Mivoza.Pdf.Core;
	using Mivoza.Pdf.Core.Cos;
	using Mivoza.Pdf.NetStandard;
	using Mivoza.Pdf.Services;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public partial class OtfFont
	{
		// теги таблиц шрифта
		private const int NameTableTag = 1851878757; // 'name'
		private const int KernTableTag = 1801810542; // 'kern'
		private const int GlyfTableTag = 1735162214; // 'glyf'
		private const int LocaTableTag = 1819239265; // 'loca'

		// перевод координат глифа в единицы текстового пространства
		private const double TextSpaceUnits = 1000d;
		/// <summary>
		/// Read from the head table on every use, so _head must be set before outlines or
		/// descriptors are built; a font with 2048 units per em gives 2048 here.
		/// </summary>
		private double GlyphDesignUnits => _head.UnitsPerEm;

		/// <summary>
		/// Set by GetFontResources to the value of its random argument, that is, whether a random
		/// subset prefix was put on the name.
		/// </summary>
		private bool _isSubset;
		/// <summary>
		/// Scratch buffer handed to every PdfNumberReader short, ushort and F2Dot14 read, so all
		/// glyph parsing on an instance shares it.
		/// </summary>
		private byte[] _tmp;
		private PdfTrueTypeFontFeatures _features;
		/// <summary>
		/// Lookup from table tag to parsed table; GetFontTable reads from it, and the name, kern,
		/// glyf and loca tables are found only here, not in typed fields.
		/// </summary>
		private Dictionary<int,OtfTable> _tableTags;
		private OtfMaxpTable _maxp;
		private OtfHmtxTable _hmtx;
		private OtfCmapTable _cmap;
		private OtfHeadTable _head;
		private OtfHheaTable _hhea;

		private OtfOS2Table _os2;
		private OtfPostTable _post;

		private OtfGdefTable _pdfXfontStream;
		private OtfGsubTable _glyphSubstitution;
		private OtfVariationInstance _fontVariationInstance;
		private OtfKernTable _kerningTable;
		/// <summary>
		/// Starts true; exposed as BaseFontCharacters, passed into Type0CMapBuilder.SearchOutline,
		/// and overwritten with the builder's value after each CMap build.
		/// </summary>
		private bool _minimize;

		/// <summary>
		/// Maps a glyph id to the character codes it stands for; SetUsedWideCharsFonts writes it,
		/// while the CMap builder and GetBaseFontNameStream read it.
		/// </summary>
		private Dictionary<int,int[]> _symbolMap;
		/// <summary>
		/// One width per byte code 0 to 255; null until SetFontSymbolsWidths runs, and GetFont
		/// copies it into the Widths array.
		/// </summary>
		private double[] _symbolWidths;

		internal OtfFont()
		{
			_tableTags = new Dictionary<int, OtfTable>();
			_tmp = new byte[32];
			_minimize = true;
			_symbolMap = new Dictionary<int, int[]>();
			// The map starts with glyph 0 mapped to the single code 0, since a new int[1] holds a
			// zero.
			_symbolMap[0] = new int[1];
		}

		internal bool IsSubset
		{
			get { return _isSubset; }
			set { _isSubset = value; }
		}

		internal PdfTrueTypeFontFeatures CharacteristicsPdfFontFeatures
		{
			set { _features = value; }
			get { return _features; }
		}

		internal Dictionary<int, OtfTable> TableTags
		{
			get { return _tableTags; }
			set { _tableTags = value; }
		}

		// Обязательные таблицы
		[EditorBrowsable(EditorBrowsableState.Never)]
		public OtfMaxpTable MaxpTable
		{
			get { return _maxp; }
			internal set { _maxp = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public OtfHmtxTable HmtxTable
		{
			get { return _hmtx; }
			internal set { _hmtx = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public OtfCmapTable CmapTable
		{
			get { return _cmap; }
			internal set { _cmap = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public OtfHeadTable HeadTable
		{
			get { return _head; }
			internal set { _head = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public OtfHheaTable HheaTable
		{
			get { return _hhea; }
			internal set { _hhea = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public OtfOS2Table Os2Table
		{
			get { return _os2; }
			internal set { _os2 = value; }
		}

		// Не обязательные таблицы
		[EditorBrowsable(EditorBrowsableState.Never)]
		public OtfPostTable PostTable
		{
			get { return _post; }
			internal set { _post = value; }
		}

		internal OtfGdefTable PdfXfontStream
		{
			set { _pdfXfontStream = value; }
		}

		internal OtfGsubTable GlyphSubstitution
		{
			get { return _glyphSubstitution; }
			set { _glyphSubstitution = value; }
		}

		internal OtfVariationInstance FontVariationInstance
		{
			get { return _fontVariationInstance; }
			set { _fontVariationInstance = value; }
		}

		internal OtfKernTable KerningTable
		{
			get { return _kerningTable; }
			set { _kerningTable = value; }
		}

		/// <summary>
		/// Falls back to the literal "Unknown" when no table is registered under the name tag or it
		/// is not an OtfNameTable.
		/// </summary>
		internal string DisplayName
		{
			get {

				// имя шрифта из таблицы name
				OtfNameTable weightClass = GetFontTable(NameTableTag) as OtfNameTable;
				if ( weightClass != null)
				return weightClass.LatinFontFamily;

				else return "Unknown";
			}
		}

		/// <summary>
		/// Alias for _minimize; note that GetFontToIndexCMap may change the value as a side effect.
		/// </summary>
		internal bool BaseFontCharacters
		{
			get { return _minimize; }
			set { _minimize = value; }
		}

		/// <summary>
		/// Returns null when the tag is absent, because TryGetValue leaves the out value at its
		/// default.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public OtfTable GetFontTable(int tableTag)
		{
			OtfTable table = null;
			bool result = _tableTags.TryGetValue(tableTag, out table);
			return table;
		}

		/// <summary>
		/// The pair key puts prev in the high 16 bits and current in the low 16, e.g. prev 0x12 and
		/// current 0x34 give 0x00120034. Subtables are searched in order and the first match wins;
		/// 0 means no pair. A kern table must be registered, as its subtables are read without a
		/// null test.
		/// </summary>
		internal short GetKerning( int prev, int current ) {
			short result = (short)0;
			uint key = unchecked( ((uint)(prev << 16) ) + (uint)( current ) );
			OtfKernTable tableKern = GetFontTable( KernTableTag ) as OtfKernTable;

			for ( int j = 0; j < tableKern.Subtables.Length; j++ ) {
				if ( tableKern.Subtables[j].KerningPairs.TryGetValue( key, out result ) )
					return result;
			}
			return (short)0;
		}

		#region Метод для получения данных для обеспечения работы шрифта в PDF
		/// <summary>
		/// Returns 750 for the -1 "not found" glyph id and when the advance array is empty. An id
		/// past the array's end takes the last entry, matching the hmtx rule that glyphs after the
		/// last metric share its advance.
		/// </summary>
		internal int GetHorizontalAdvance(int gid)
		{
			if (gid == -1)
				return 750;

			if (gid >= _hmtx.JoinContext.Length)
			{
				if (_hmtx.JoinContext.Length != 0)
					return _hmtx.JoinContext[_hmtx.JoinContext.Length - 1];
				return 750;
			}

			return _hmtx.JoinContext[gid];
		}

		/// <summary>
		/// Same lookup pattern as GetHorizontalAdvance, over the ResolvePath array and with 1536 as
		/// the default for -1 or an empty array.
		/// </summary>
		internal ushort GetAdvanceHeight(int gid)
		{
			if (gid == -1)
				return 1536;

			if (gid >= _hmtx.ResolvePath.Length)
			{
				if (_hmtx.ResolvePath.Length != 0)
					return _hmtx.ResolvePath[_hmtx.ResolvePath.Length - 1];
				return 1536;
			}

			return _hmtx.ResolvePath[gid];
		}

		/// <summary>
		/// Widens the UTF-16 code unit to int and uses the int overload, so a surrogate half is
		/// looked up on its own.
		/// </summary>
		internal int GetGlyphIndex(char unicode, PdfTrueTypeFontFeatures features)
		{
			return GetGlyphIndex((int)unicode, features);
		}

		// получить glyph id по unicode коду знака
		// здесь используется таблица кодировок - нужно смотреть, есть ли такой знак вообще в шрифте
		// и есть ли кодировка для него.
		internal int GetGlyphIndex(int unicode, PdfTrueTypeFontFeatures features)
		{
			// Если задана таблица GSUB, фичи могут влиять на glyphs
			int glyphIndex = -1;
			// Without a cmap every code is unmapped, and -1 is the sentinel that
			// GetHorizontalAdvance and the callers below test for.
			if (_cmap == null)
				return glyphIndex;

			// А Здесь проверяем используются ли такие кодировки
			// в данной таблице
			OtfEncodingRecordTable table = _cmap.BatchBuildLine(3, 1);
			// Subtables are queried in a fixed order: the pair (3,1) first, then (3,0), (1,0),
			// (0,3) and (3,10). As a last resort ReduceFunction gets the same pairs as a flat
			// list. The first subtable that contains the code decides the glyph.
			if (table != null)
			{
				if (table.EncodingMap.ContainsKey(unicode))
					glyphIndex = table.EncodingMap[unicode];
				else if (unicode < 256)
				{
					// For a code below 256 that the first subtable lacks, the first char returned
					// by the WinAnsi helper is tried as a key in that same subtable.
					char[] chars = WinAnsiEncoding.DeployMenuItem.JoinSymbol(unicode);
					if (table.EncodingMap.ContainsKey(chars[0]))
						glyphIndex = table.EncodingMap[chars[0]];
				}
			}

			// Each later lookup runs only while the glyph is still -1, so a hit in an earlier
			// subtable is never replaced.
			if (glyphIndex == -1)
			{
				OtfEncodingRecordTable table20 = _cmap.BatchBuildLine(3, 0);
				if (table20 != null)
				{
					if (table20.EncodingMap.ContainsKey(unicode))
						glyphIndex = table20.EncodingMap[unicode];
				}
			}

			if (glyphIndex == -1)
			{
				OtfEncodingRecordTable table30 = _cmap.BatchBuildLine(1, 0);
				if (table30 != null)
				{
					if (table30.EncodingMap.ContainsKey(unicode))
						glyphIndex = table30.EncodingMap[unicode];
				}
			}

			if (glyphIndex == -1)
			{
				OtfEncodingRecordTable table31 = _cmap.BatchBuildLine(0, 3);
				if (table31 != null)
				{
					if (table31.EncodingMap.ContainsKey(unicode))
						glyphIndex = table31.EncodingMap[unicode];
				}
			}

			if (glyphIndex == -1)
			{
				OtfEncodingRecordTable table310 = _cmap.BatchBuildLine(3, 10);
				if (table310 != null)
				{
					if (table310.EncodingMap.ContainsKey(unicode))
						glyphIndex = table310.EncodingMap[unicode];
				}
			}

			if (glyphIndex == -1)
			{
				OtfEncodingRecordTable tableGeneral = _cmap.ReduceFunction(new ushort[] { 3, 1, 3, 0, 1, 0, 0, 3, 3, 10 });
				if (tableGeneral != null)
				{
					if (tableGeneral.EncodingMap.ContainsKey(unicode))
						glyphIndex = tableGeneral.EncodingMap[unicode];
				}
			}

			// Substitutions apply only to a found glyph and only with a GSUB table. They are
			// exclusive and checked in order: vertical, small caps for uppercase, small caps for
			// lowercase, then old-style figures, so only the first enabled feature takes effect.
			if (glyphIndex != -1)
			{
				if (features.EnableVerticalGlyphs && _glyphSubstitution != null)
					glyphIndex = _glyphSubstitution.SubstituteVertical(glyphIndex);
				else if (features.EnableSmallCapsForUppercase && _glyphSubstitution != null)
					glyphIndex = _glyphSubstitution.SubstituteSmallCapsForUppercase(glyphIndex);
				else if (features.EnableSmallCapsForLowercase && _glyphSubstitution != null)
					glyphIndex = _glyphSubstitution.SubstituteSmallCapsForLowercase(glyphIndex);
				else if (features.EnableOldStyleFigures && _glyphSubstitution != null)
					glyphIndex = _glyphSubstitution.SubstituteOldStyleFigure(glyphIndex);
			}
			return glyphIndex;
		}

		// Метод для преобразования строки в набор id шрифта
		// с замещением соответствующим методом
		internal int[] ConvertToGlyphIndex(int[] symbols, PdfTrueTypeFontFeatures features)
		{
			// One slot per input code; codes with no glyph keep -1 here.
			int[] glIndexArray = new int[symbols.Length];

			for (int i = 0; i < symbols.Length; i++)
			{
				glIndexArray[i] = GetGlyphIndex(symbols[i], features);
			}

			// For ligatures the ids are cast to ushort, so in an unchecked context an unmapped -1
			// enters the substitution as 65535.
			if (features.EnableStandardLigatures && _glyphSubstitution != null)
			{
				ushort[] glIndexArrayRep = new ushort[glIndexArray.Length];

				for (int i = 0; i < glIndexArray.Length; i++)
					glIndexArrayRep[i] = (ushort)glIndexArray[i];

				glIndexArrayRep = _glyphSubstitution.SubstituteLigatures(glIndexArrayRep);

				// Ligatures combine several glyphs into one, so a changed length means
				// substitution happened and the ushort result is widened into a new int array.
				if (glIndexArrayRep.Length != glIndexArray.Length)
				{
					glIndexArray = new int[glIndexArrayRep.Length];
					for (int i = 0; i < glIndexArray.Length; i++)
						glIndexArray[i] = glIndexArrayRep[i];
				}
			}
			return glIndexArray;
		}

		/// <summary>
		/// Every listed value becomes a key in the symbol map, mapped to the same fixed one-element
		/// array and overwriting any earlier entry for that key.
		/// </summary>
		internal void SetUsedWideCharsFonts(int[] charCodes)
		{
			for (int i = 0; i < charCodes.Length; i++)
			{
				_symbolMap[charCodes[i]] = new int[] { 42 };
			}
		}

		/// <summary>
		/// Each code point of the string is resolved to a glyph, and only found glyphs are
		/// recorded. Codes 0x80 to 0x9F are stored as the first char the WinAnsi helper returns for
		/// them; other codes are stored as they are. When two codes share a glyph, the later one
		/// overwrites the earlier.
		/// </summary>
		internal void SetUsedWideCharsFonts(string strings, PdfTrueTypeFontFeatures features)
		{
			int[] charCodes = GetSymbolCodes(strings);
			for (int i = 0; i < charCodes.Length; i++)
			{
				int glIndex = GetGlyphIndex(charCodes[i], features);

				if (glIndex >= 0)
				{
					int[] codes;
					if (charCodes[i] >= 0x80 && charCodes[i] < 0xA0)
						codes = new int[] { WinAnsiEncoding.DeployMenuItem.JoinSymbol(charCodes[i])[0] };
					else
						codes = new int[] { charCodes[i] };
					_symbolMap[glIndex] = codes;
				}
			}
		}

		/// <summary>
		/// UTF-32 yields four bytes per code point, so a surrogate pair becomes one value. For
		/// example, "A" followed by U+1F600 gives 8 bytes and then {0x41, 0x1F600}. BlockCopy
		/// reinterprets the little-endian bytes in machine order. Lone surrogates come out as
		/// U+FFFD through the encoding's replacement fallback.
		/// </summary>
		internal int[] GetSymbolCodes(string strings)
		{
			byte[] bytes = System.Text.Encoding.UTF32.GetBytes(strings);

			int[] result = new int[bytes.Length / 4];
			System.Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);

			return result;
		}
		#endregion

		#region Метод для получения данных для работы
		/// <summary>
		/// Builds the CMap stream from the current symbol map, so every SetUsedWideCharsFonts call
		/// must come first. The builder's AllocateAspect output, when present, is written into the
		/// caller's blocks rather than returned, and the builder's final SearchOutline value is
		/// kept for the next call.
		/// </summary>
		internal PdfBlockStream GetFontToIndexCMap(PdfBlockStream blocks)
		{
			Type0CMapBuilder cmapStream = new Type0CMapBuilder(this, _symbolMap);

			cmapStream.SearchOutline = _minimize;
			PdfBlockStream result = cmapStream.FormatDrive();

			if (cmapStream.AllocateAspect != null)
			{
				cmapStream.AllocateAspect.WriteTo(blocks);
			}

			_minimize = cmapStream.SearchOutline;
			return result;
		}

		/// <summary>
		/// Needs both glyf and loca. A glyph's byte length is the difference of two consecutive
		/// loca offsets, so the index must be below offsets.Length - 1. A length of 10 bytes or
		/// less, which is at most the contour count plus the four bounding-box shorts, yields null.
		/// Any exception is swallowed, leaving whatever path was already built.
		/// </summary>
		internal PdfPath GetGlyphGeometry(int glyphIndex)
		{
			PdfPath glyphPath = null;
			OtfGlyfTable glyfTable = GetFontTable(GlyfTableTag) as OtfGlyfTable;
			OtfLocaTable locaTable = GetFontTable(LocaTableTag) as OtfLocaTable;

			if ((locaTable != null) && (glyfTable != null))
			{
				uint[] offsets = locaTable.Offsets;
				try
				{
					if ((glyphIndex >= 0) && (offsets != null) && (glyphIndex < (offsets.Length - 1)))
					{
						uint offset = offsets[glyphIndex];
						if ((offsets[glyphIndex + 1] - offset) > 10)
						{
							glyphPath = new PdfPath();
							MemoryStream tableStream = new MemoryStream(glyfTable.TableData);
							// The stream covers the whole glyf table, so loca offsets can be used
							// directly as positions in it.
							long seek = tableStream.Seek(offsets[glyphIndex], SeekOrigin.Begin);

							// number of contours
							short contoursCount = PdfNumberReader.ReadShort(tableStream, _tmp);
							PdfMatrix matrix = new PdfMatrix();

							// A positive contour count means a simple outline; zero or negative
							// goes to the composite reader, which continues from the current
							// stream position just after the count.
							if (contoursCount > 0)
							{
								// simple glyph
								ProcessSimpleGlyph(tableStream, offsets, glyphIndex, glyphPath, null);
							}
							else
							{
								// composite glyph
								ProcessCompositeGlyph(tableStream, offsets, glyphPath);
							}
						}
					}
				}
				catch { }
			}
			return glyphPath;
		}

		// Обработка данных для простого глифа
		private void ProcessSimpleGlyph(Stream tableStream, uint[] locaOffsets, int glyphIndex, PdfPath glyphPath, PdfMatrix matrix)
		{
			if ((glyphIndex < 0) || (glyphIndex >= locaOffsets.Length))
			{
				return;
			}
			long seek = tableStream.Seek(locaOffsets[glyphIndex], SeekOrigin.Begin);
			short contoursCount = PdfNumberReader.ReadShort(tableStream, _tmp);
			// Counts outside 1 to 128 add nothing, so a composite component that is itself
			// composite, with a negative count, is silently skipped.
			if ((contoursCount <= 0) || (contoursCount > 128))
			{
				return;
			}

			// x min
			short xMin = PdfNumberReader.ReadShort(tableStream, _tmp);
			// y min
			PdfNumberReader.ReadShort(tableStream, _tmp);
			// x max
			short xMax = PdfNumberReader.ReadShort(tableStream, _tmp);
			// y max
			short yMax = PdfNumberReader.ReadShort(tableStream, _tmp);

			PdfPoint[] phantomPoints = new PdfPoint[]{ new PdfPoint(), new PdfPoint(),
														new PdfPoint(), new PdfPoint()};

			int counter = 0;
			ushort[] endPoints = new ushort[contoursCount];
			for (counter = 0; counter < contoursCount; counter++)
			{
				endPoints[counter] = PdfNumberReader.ReadUShort(tableStream, _tmp);
			}

			// After the contour end indices comes the instruction length, and the instructions are
			// skipped with a relative seek. The last end index plus one is the point count, e.g.
			// end points {3, 9} give 10 points.
			int temp = PdfNumberReader.ReadUShort(tableStream, _tmp);
			long seek2 = tableStream.Seek(temp, SeekOrigin.Current);

			// instructions
			int pointCount = endPoints[endPoints.Length - 1] + 1;

			// как указывает спецификация TrueType - создаются фантомные точки для xMin, yMin, xMax, yMax
			PdfPoint[] points = new PdfPoint[pointCount + 4];
			// аннотация о флагах которые указаны для данного глифа
			byte[] signatures = new byte[pointCount + 4];

			counter = 0;

			byte giflag;
			byte legacy;
			// A flag with the repeat bit is followed by a count of extra points that share it,
			// e.g. a count of 2 fills three points. The counter moves inside the inner loop, and
			// copies past pointCount are dropped so a bad count cannot overrun the arrays.
			for (; counter < pointCount; counter++)
			{
				giflag = (byte)PdfNumberReader.ReadByte(tableStream);
				signatures[counter] = giflag;
				points[counter] = new PdfPoint();

				// if the flag bit 3 is set, the next byte specifies
				// the number of repeat flags, which indicates how many the next have
				if ((signatures[counter] & 0x08) == 0x08) // repeat
				{
					// the number of times to repeat the flag (repeat count could also be 0)
					for (legacy = (byte)PdfNumberReader.ReadByte(tableStream); legacy > 0; legacy--)
					{
						counter++;
						if (counter < pointCount)
						{
							signatures[counter] = giflag;
							points[counter] = new PdfPoint();
						}
					}
				}
			}

			// calculate X coordinates
			int xByte = 0;
			int xcoordinates = 0;
			counter = 0;

			// Deltas add up into absolute positions, e.g. deltas 100, -20 and a "same" flag give x
			// values 100, 80 and 80.
			for (; counter < pointCount; counter++)
			{
				xByte = 0;

				// if x short vector flag bit set
				if ((signatures[counter] & 0x02) != 0)
				{
					// short vector: one unsigned byte
					xByte = PdfNumberReader.ReadByte(tableStream);

					// if next bit is not set: xByte has to be negated
					if ((signatures[counter] & 0x10) == 0)
					{
						xByte = -xByte;
					}
				}
				else
				{
					// next bit set means xByte is the same as the previous xByte
					if ((signatures[counter] & 0x10) == 0)
					{
						// two byte signed: "signed int16"
						xByte = PdfNumberReader.ReadShort(tableStream, _tmp);
					}
				}

				xcoordinates += xByte;
				points[counter].X = xcoordinates;

				// reset x short vector and x same flags
				signatures[counter] = (byte)(signatures[counter] & ~0x12);
			}

			// calculate Y coordinates
			int yByte = 0;
			int ycoordinates = 0;
			counter = 0;

			// Uses the y flags 0x04 and 0x20 in the same way; these lie outside the two low bits
			// that CreateGlyphPath reads.
			for (; counter < pointCount; counter++)
			{
				yByte = 0;

				// if y short vector flag bit set
				if ((signatures[counter] & 0x04) != 0)
				{
					// short vector: one unsigned byte
					yByte = PdfNumberReader.ReadByte(tableStream);

					// if next bit is not set: yByte has to be negated
					if ((signatures[counter] & 0x20) == 0)
					{
						yByte = -yByte;
					}
				}
				else
				{
					// next bit set means yByte is the same as the previous yByte
					if ((signatures[counter] & 0x20) == 0)
					{
						// two byte signed: "signed int16"
						yByte = PdfNumberReader.ReadShort(tableStream, _tmp);
					}
				}

				ycoordinates += yByte;
				points[counter].Y = ycoordinates;

				// reset x short vector and x same flags
				signatures[counter] = (byte)(signatures[counter] & ~0x12);
			}

			// The phantom points go after the outline points; CreateGlyphPath visits indices only
			// up to the last contour end, so they never enter the path.
			Array.Copy(phantomPoints, 0, points, pointCount, 4);
			pointCount += 4;

			// сдвиг по первой фантомной точке
			if (phantomPoints[0].X != 0)
			{
				double offset = phantomPoints[0].X;
				counter = 0;

				for (; counter < pointCount; counter++)
				{
					points[counter].X = points[counter].X - offset;
				}
			}

			// The component transform works on font-unit coordinates, before CreateGlyphPath
			// scales them to text units.
			if (matrix != null)
			{
				matrix.TransformPoints(points);
			}

			// A failure while building or appending loses only this glyph's contours, not those
			// already added to glyphPath.
			try
			{
				PdfPath q = CreateGlyphPath(endPoints, points, signatures);
				glyphPath.AddPath(q);
			}
			catch { }
		}

		/// <summary>
		/// Reads the bounding box and then component records until the MORE_COMPONENTS bit 0x0020
		/// is clear. Every record is parsed before any component is drawn, because
		/// ProcessSimpleGlyph seeks the shared stream to other glyphs.
		/// </summary>
		private void ProcessCompositeGlyph(Stream tableStream, uint[] locaOffsets, PdfPath glyphPath)
		{
			OtfCompositeGlyph compositeGlyph = null;
			ushort flags = (ushort)0;
			List<OtfCompositeGlyph> glyphs = new List<OtfCompositeGlyph>();

			short xMin = PdfNumberReader.ReadShort(tableStream, _tmp);
			short yMin = PdfNumberReader.ReadShort(tableStream, _tmp);
			short xMax = PdfNumberReader.ReadShort(tableStream, _tmp);
			short yMax = PdfNumberReader.ReadShort(tableStream, _tmp);

			do
			{
				compositeGlyph = new OtfCompositeGlyph();
				glyphs.Add(compositeGlyph);

				flags = PdfNumberReader.ReadUShort(tableStream, _tmp);

				compositeGlyph.Flags = flags;
				compositeGlyph.GlyphIndex = PdfNumberReader.ReadUShort(tableStream, _tmp);
				compositeGlyph.XScale = 1D;
				compositeGlyph.YScale = 1D;
				if ((flags & 0x0001) == 0x0001)   // ARGS_1_AND_2_ARE_WORDS
				{
					compositeGlyph.Argument1 = PdfNumberReader.ReadShort(tableStream, _tmp);
					compositeGlyph.Argument2 = PdfNumberReader.ReadShort(tableStream, _tmp);
				}
				else
				{
					// One-byte arguments are reinterpreted as signed, e.g. 0xFF becomes -1.
					compositeGlyph.Argument1 = (sbyte)(PdfNumberReader.ReadByte(tableStream));
					compositeGlyph.Argument2 = (sbyte)(PdfNumberReader.ReadByte(tableStream));
				}

				if ((flags & 0x0008) == 0x0008)   // WE_HAVE_A_SCALE
				{
					compositeGlyph.XScale = PdfNumberReader.ReadF2Dot14(tableStream, _tmp);
					compositeGlyph.YScale = compositeGlyph.XScale;
				}
				else if ((flags & 0x0040) == 0x0040)   // WE_HAVE_AN_X_AND_Y_SCALE
				{
					compositeGlyph.XScale = PdfNumberReader.ReadF2Dot14(tableStream, _tmp);
					compositeGlyph.YScale = PdfNumberReader.ReadF2Dot14(tableStream, _tmp);
				}
				else if ((flags & 0x0080) == 0x0080 || flags == 4367) // WE_HAVE_A_TWO_BY_TWO
				{
					compositeGlyph.XScale = PdfNumberReader.ReadF2Dot14(tableStream, _tmp);
					compositeGlyph.Scale01 = PdfNumberReader.ReadF2Dot14(tableStream, _tmp);
					compositeGlyph.Scale10 = PdfNumberReader.ReadF2Dot14(tableStream, _tmp);
					compositeGlyph.YScale = PdfNumberReader.ReadF2Dot14(tableStream, _tmp);
				}

			} while ((flags & 0x0020) != 0);

			// Each component starts from the identity transform: a component without its own
			// scale or xy args uses the identity, not the previous component's values.
			double gxScale = 1.0;
			double g01Scale = 0.0;
			double g10Scale = 0.0;
			double gyScale = 1.0;
			double gxOffset = 0.0;
			double gyOffset = 0.0;
			for (int i = 0; i < glyphs.Count; i++)
			{
				compositeGlyph = glyphs[i];
				gxScale = 1.0;
				g01Scale = 0.0;
				g10Scale = 0.0;
				gyScale = 1.0;
				gxOffset = 0.0;
				gyOffset = 0.0;

				// When this flag is clear, the offsets stay at zero for scale-only components.
				if ((compositeGlyph.Flags & 0x0002) == 0x0002)  // ARGS_ARE_XY_VALUES
				{
					// arguments are xy values
					gxOffset = compositeGlyph.Argument1;
					gyOffset = compositeGlyph.Argument2;
				}

				if (((compositeGlyph.Flags & 0x008) == 0x008) || ((compositeGlyph.Flags & 0x0040) == 0x0040))
				{ // WE_HAVE_A_SCALE or WE_HAVE_AN_X_AND_Y_SCALE
					gxScale = compositeGlyph.XScale;
					gyScale = compositeGlyph.YScale;
				}

				// The two-by-two case takes its offsets from the arguments whether or not
				// ARGS_ARE_XY_VALUES is set, and fills all four matrix entries.
				if (((compositeGlyph.Flags & 0x0080) == 0x0080) || (compositeGlyph.Flags == 4367)) // WE_HAVE_A_TWO_BY_TWO
				{
					gxOffset = compositeGlyph.Argument1;
					gyOffset = compositeGlyph.Argument2;
					gxScale = compositeGlyph.XScale;
					g01Scale = compositeGlyph.Scale01;
					g10Scale = compositeGlyph.Scale10;
					gyScale = compositeGlyph.YScale;
				}

				// The matrix is built from the scale, cross terms and offsets in this order, and
				// the component outline is then read and transformed through it.
				PdfMatrix matrix = new PdfMatrix(gxScale, g01Scale, g10Scale, gyScale, gxOffset, gyOffset);

				ProcessSimpleGlyph(tableStream, locaOffsets, compositeGlyph.GlyphIndex, glyphPath, matrix);
			}
		}

		/// <summary>
		/// Turns each contour, from the current start to its end index, into path segments, with
		/// point type from flags &amp; 0x03: 1 on-curve, 0 off-curve quadratic control, 2 cubic
		/// control. Any invalid sequence returns null and drops the whole glyph's path.
		/// </summary>
		private PdfPath CreateGlyphPath(ushort[] endPoints, PdfPoint[] points, byte[] flags)
		{
			PdfPath result = new PdfPath();

			int start = 0;
			for (int k = 0; k < endPoints.Length; k++)
			{
				bool open = true;
				int end = endPoints[k];

				double fe_x = points[start].X;
				double fe_y = points[start].Y;

				double ls_x = points[end].X;
				double ls_y = points[end].Y;

				byte type = (byte)(flags[start] & 0x03);

				// недопустимый тип первой точки контура
				if (type == 2)
				{
					return null;
				}

				// An off-curve first point cannot start a subpath. If the last point is on-curve,
				// the contour starts there and end moves back one; otherwise it starts at the
				// midpoint, e.g. (0,0) and (100,0) give (50,0). The start-- lets the loop's
				// pre-increment revisit the first point.
				if (type == 0)
				{
					if ((flags[end] & 0x03) == 1)
					{
						fe_x = ls_x;
						fe_y = ls_y;
						end--;
					}
					else
					{
						fe_x = (fe_x + ls_x) / 2;
						fe_y = (fe_y + ls_y) / 2;
					}

					start--;
				}

				// Coordinates are scaled from the head table's units-per-em grid to 1000 text
				// units, e.g. 1024 becomes 500 with 2048 units-per-em.
				result.StartSubpath(fe_x * TextSpaceUnits / GlyphDesignUnits, fe_y * TextSpaceUnits / GlyphDesignUnits);
				// start is advanced before each read, so each segment targets the point after the
				// previous one.
				while (start < end)
				{
					start++;
					type = (byte)(flags[start] & 0x03);

					if (type == 1)
					{
						result.AddLineTo(points[start].X * TextSpaceUnits / GlyphDesignUnits, points[start].Y * TextSpaceUnits / GlyphDesignUnits);
					}
					else if (type == 0)
					{
						// A run of off-curve points becomes quadratic segments, each from a
						// control point to the next on-curve point or to an implied midpoint;
						// controls (0,0) and (100,100) give a curve ending at (50,50).
						bool plus = false;
						double lsLeftX = points[start].X;
						double lsLeftY = points[start].Y;

						while (start < end)
						{
							start++;
							type = (byte)(flags[start] & 0x03);

							double rightX = points[start].X;
							double rightY = points[start].Y;

							if (type == 1)
							{

								result.AllocateAspect(lsLeftX * TextSpaceUnits / GlyphDesignUnits, lsLeftY * TextSpaceUnits / GlyphDesignUnits, rightX * TextSpaceUnits / GlyphDesignUnits, rightY * TextSpaceUnits / GlyphDesignUnits);

								plus = true;
								break;
							}
							else if (type != 0)
							{
								return null;
							}

							// две контрольные точки подряд - промежуточная точка посередине
							double fnt_x = (lsLeftX + rightX) / 2;
							double fnt_y = (lsLeftY + rightY) / 2;
							result.AllocateAspect(lsLeftX * TextSpaceUnits / GlyphDesignUnits, lsLeftY * TextSpaceUnits / GlyphDesignUnits, fnt_x * TextSpaceUnits / GlyphDesignUnits, fnt_y * TextSpaceUnits / GlyphDesignUnits);

							lsLeftX = rightX;
							lsLeftY = rightY;
						}
						// plus means the run ended on an on-curve point and the walk goes on;
						// otherwise the contour ran out on a control point, and it is closed with
						// a curve back to the start point.
						if (plus)
						{
							continue;
						}

						// замкнуть кривой на начальную точку
						result.AllocateAspect(lsLeftX * TextSpaceUnits / GlyphDesignUnits, lsLeftY * TextSpaceUnits / GlyphDesignUnits, fe_x * TextSpaceUnits / GlyphDesignUnits, fe_y * TextSpaceUnits / GlyphDesignUnits);

						open = false;
						break;
					}
					else
					{
						// кубическая кривая требует две контрольные точки подряд
						if ((start + 1) > end || ((flags[start + 1] & 0x03) != 2))
						{
							return null;
						}

						start += 2;   // прыгаем на две точки вправо (КРИВАЯ)

						// расчет координат кубической кривой
						double ctlA_x = points[start - 2].X;
						double ctlA_y = points[start - 2].Y;
						double ctlB_x = points[start - 1].X;
						double ctlB_y = points[start - 1].Y;

						// When the second control is the contour's last point, start passes end
						// and the cubic closes onto the start point.
						if (start <= end)
						{
							// следующая точка является конечной точкой кривой
							double ctlC_x = points[start].X;
							double ctlC_y = points[start].Y;

							result.AddBezierTo(ctlA_x * TextSpaceUnits / GlyphDesignUnits, ctlA_y * TextSpaceUnits / GlyphDesignUnits, ctlB_x * TextSpaceUnits / GlyphDesignUnits, ctlB_y * TextSpaceUnits / GlyphDesignUnits, ctlC_x * TextSpaceUnits / GlyphDesignUnits, ctlC_y * TextSpaceUnits / GlyphDesignUnits);
						}
						else
						{
							// следующая точка является 1-й точкой контура
							result.AddBezierTo(ctlA_x * TextSpaceUnits / GlyphDesignUnits, ctlA_y * TextSpaceUnits / GlyphDesignUnits, ctlB_x * TextSpaceUnits / GlyphDesignUnits, ctlB_y * TextSpaceUnits / GlyphDesignUnits, fe_x * TextSpaceUnits / GlyphDesignUnits, fe_y * TextSpaceUnits / GlyphDesignUnits);
							open = false;
							break;
						}
					}
				}

				// замыкаем контур линией к начальной точке
				if (open)
				{
					result.AddLineTo(fe_x * TextSpaceUnits / GlyphDesignUnits, fe_y * TextSpaceUnits / GlyphDesignUnits);
				}

				// взять следующий контур
				start = endPoints[k] + 1;
			}
			// Each contour began its own subpath, but CloseSubpath is called once after all of
			// them.
			result.CloseSubpath();
			return result;
		}
		#endregion

		#region Внутренний метод для вычисления данных для PDF
		/// <summary>
		/// The stream reflects only the glyphs recorded in the symbol map so far.
		/// </summary>
		internal PdfCosStream GetBaseFontNameStream()
		{
			return PdfFont.DeployReference(_symbolMap);
		}

		/// <summary>
		/// With random set, the name gets a prefix of six letters and a plus sign, such as
		/// "/QWERTY+Family"; without it, the prefix is just the slash. isCid chooses the Type0
		/// Identity-H form over the simple TrueType form.
		/// </summary>
		internal PdfCosDictionaryContainer GetFontResources(bool random, bool isCid)
		{
			Guid guid = Guid.NewGuid();

			// следующая последовательность служит для генерации случайного
			// имени шрифта - субсета, перед вставкой в PDF
			byte[] guidBytes = guid.ToByteArray();

			int multiplier = 0;
			int l = 0;

			for (l = 0; l < guidBytes.Length; l++)
			{
				// Byte l is weighted by 2 to the power 15 - l, so the sum stays below 255 × 65535
				// = 16711425 and fits an int before the tick count is added.
				multiplier += guidBytes[l] * (1 << (15 - l));
			}

			Random r = new Random(Environment.TickCount + multiplier);
			// Next(26) returns 0 to 25, so each code lands in 65 to 90, the letters A to Z.
			int c0 = r.Next(26) + 65; // 65 - код символа 'A'
			int c1 = r.Next(26) + 65;
			int c2 = r.Next(26) + 65;
			int c3 = r.Next(26) + 65;
			int c4 = r.Next(26) + 65;
			int c5 = r.Next(26) + 65;

			string namePrefix;

			if (!random)
				namePrefix = "/";
			else
				namePrefix = string.Format(CultureInfo.InvariantCulture, "/{0}{1}{2}{3}{4}{5}+", (char)c0, (char)c1, (char)c2, (char)c3, (char)c4, (char)c5);

			// Получение имени базового шрифта
			string fontName = "Unknown";
			// название шрифта берётся из таблицы name
			OtfNameTable subBatch = GetFontTable(NameTableTag) as OtfNameTable;
			if ( subBatch != null)
				fontName = subBatch.LatinFontFamily;

			PdfCosDictionaryContainer fontResources;

			if (isCid)
				// Type 0 Dictionary Identity-H представление
				fontResources = GetSubFont(namePrefix, fontName);
			else
				// TrueType представление
				fontResources = GetFont(namePrefix, fontName);

			_isSubset = random;

			return fontResources;
		}

		/// <summary>
		/// Fills the 256-entry width table used by GetFont, so it must run before a non-CID
		/// GetFontResources call. Each byte code is looked up with default features, and codes
		/// below 256 also go through the WinAnsi fallback. A code with no glyph takes the space
		/// glyph's advance, or 0 if space is unmapped too.
		/// </summary>
		internal void SetFontSymbolsWidths()
		{
			PdfTrueTypeFontFeatures features = new PdfTrueTypeFontFeatures();
			_symbolWidths = new double[256];
			for (int i = 0; i < 256; i++)
			{
				int glIndex = GetGlyphIndex((char)i, features);
				if (glIndex != -1)
				{
					_symbolWidths[i] = GetHorizontalAdvance(glIndex);
				}
				else
				{
					glIndex = GetGlyphIndex(' ', features);
					_symbolWidths[i] = (glIndex != -1) ? GetHorizontalAdvance(glIndex) : 0;
				}
			}
		}

		/// <summary>
		/// Builds the simple TrueType dictionary: WinAnsiEncoding, FirstChar 0, LastChar 255 and
		/// the precomputed widths, plus a descriptor whose metrics are scaled by 1000/UnitsPerEm
		/// and truncated toward zero.
		/// </summary>
		private PdfCosDictionaryContainer GetFont(string namePrefix, string fontName)
		{
			// TrueType dictionary представление с кодировкой WinAnsiEncoding

			// sub font descriptor described font properties
			PdfCosDictionaryContainer fontDescription = new PdfCosDictionaryContainer();
			fontDescription[PdfNames.Type] = PdfNames.FontDescriptor;

			// название базового шрифта - DF название нужно писать с префиксом
			fontDescription[PdfNames.FontName] = new PdfCosName(namePrefix + fontName);
			fontDescription[PdfNames.CapHeight] = new PdfCosNumber((int)(((double)((_os2.SelectMemory) * 1000)) / _head.UnitsPerEm));

			// For example, an ascender of 1854 at 2048 units per em gives 905. When the
			// typographic ascender scales to 0, the SelectMemory value that also feeds CapHeight
			// is used instead.
			int asc = (int)(((double)((_os2.STypoAscender) * 1000)) / _head.UnitsPerEm);
			if (asc == 0)
				asc = (int)(((double)((_os2.SelectMemory) * 1000)) / _head.UnitsPerEm);

			fontDescription[PdfNames.Ascent] = new PdfCosNumber(asc);
			// Truncation is toward zero, so a descender of -434 at 2048 units per em gives -211,
			// not -212.
			fontDescription[PdfNames.Descent] = new PdfCosNumber((int)(((double)((_os2.STypoDescender) * 1000)) / _head.UnitsPerEm));
			fontDescription[PdfNames.Leading] = new PdfCosNumber((int)(((double)((_os2.TypoLeading) * 1000)) / _head.UnitsPerEm));
			// StemV - фиксированное значение 80
			fontDescription[PdfNames.StemV] = new PdfCosNumber(80);

			// угол наклона шрифта берётся из таблицы post
			if (_post != null)
				fontDescription[PdfNames.ItalicAngle] = new PdfCosNumber(_post.ViewIcon);
			else
				fontDescription[PdfNames.ItalicAngle] = new PdfCosNumber(0);

			double[] bbox = new double[4];

			// ограничивающий прямоугольник шрифта в единицах 1/1000
			bbox[0] = (((double)(_head.XMin) * (double)1000) / (_head.UnitsPerEm));
			bbox[1] = (((double)(_head.YMin) * (double)1000) / (_head.UnitsPerEm));
			bbox[2] = (((double)(_head.XMax) * (double)1000) / (_head.UnitsPerEm));
			bbox[3] = (((double)(_head.YMax) * (double)1000) / (_head.UnitsPerEm));

			fontDescription[PdfNames.FontBBox] = new PdfCosArray(bbox);

			fontDescription[PdfNames.Flags] = new PdfCosNumber(FontDescriptorFlags);

			// The descriptor stores a plain null node under this key, whereas the font
			// dictionaries store a tagged null that carries this OtfFont instance.
			fontDescription[FlateWriter.xfsTrueTypeParser] = PdfCosNull.FormatNode;

			PdfCosDictionaryContainer fontDictionary = new PdfCosDictionaryContainer();
			// обязательные данные для дескриптора
			fontDictionary[PdfNames.Type] = PdfNames.Font;
			fontDictionary[PdfNames.Subtype] = PdfNames.TrueType;
			// название базового шрифта - DF название нужно писать с префиксом
			fontDictionary[PdfNames.BaseFont] = new PdfCosName(namePrefix + fontName);
			fontDictionary[PdfNames.Name] = new PdfCosName(namePrefix + fontName);
			// кодировка WinAnsiEncoding
			fontDictionary[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;

			fontDictionary[PdfNames.FirstChar] = new PdfCosNumber(0);
			fontDictionary[PdfNames.LastChar] = new PdfCosNumber(255);

			// предварительно рассчитанные ширины символов
			PdfCosArray widths = new PdfCosArray(_symbolWidths);
			fontDictionary[PdfNames.Widths] = widths;


			fontDictionary[PdfNames.FontDescriptor] = fontDescription;
			fontDictionary[FlateWriter.xfsTrueTypeParser] = new PdfCosTaggedNull(this);

			return fontDictionary;
		}

		/// <summary>
		/// Builds a Type0 font with Identity-H encoding over a single CIDFontType2 descendant.
		/// CIDToGIDMap Identity makes two-byte codes in content streams stand directly for glyph
		/// ids. The descriptor is filled the same way as in GetFont.
		/// </summary>
		private PdfCosDictionaryContainer GetSubFont(string namePrefix, string fontName)
		{
			// Type 0 Dictionary Identity-H представление
			PdfCosDictionaryContainer result = new PdfCosDictionaryContainer();

			// дочерний шрифт CIDFontType2
			PdfCosDictionaryContainer descendantFont = new PdfCosDictionaryContainer();

			// дескриптор шрифта
			PdfCosDictionaryContainer fontDescription = new PdfCosDictionaryContainer();
			fontDescription[PdfNames.Type] = PdfNames.FontDescriptor;


			// называние базового шрифта - DF название нужно писать с префиксом
			fontDescription[PdfNames.FontName] = new PdfCosName(namePrefix + fontName);
			fontDescription[PdfNames.CapHeight] = new PdfCosNumber((int)(((double)((_os2.SelectMemory) * 1000)) / _head.UnitsPerEm));
			int asc = (int)(((double)((_os2.STypoAscender) * 1000)) / _head.UnitsPerEm);
			if (asc == 0)
				asc = (int)(((double)((_os2.SelectMemory) * 1000)) / _head.UnitsPerEm);

			fontDescription[PdfNames.Ascent] = new PdfCosNumber(asc);
			fontDescription[PdfNames.Descent] = new PdfCosNumber((int)(((double)((_os2.STypoDescender) * 1000)) / _head.UnitsPerEm));
			fontDescription[PdfNames.Leading] = new PdfCosNumber((int)(((double)((_os2.TypoLeading) * 1000)) / _head.UnitsPerEm));
			// StemV - фиксированное значение 80
			fontDescription[PdfNames.StemV] = new PdfCosNumber(80);

			// угол наклона шрифта берётся из таблицы post
			if (_post != null)
				fontDescription[PdfNames.ItalicAngle] = new PdfCosNumber(_post.ViewIcon);
			else
				fontDescription[PdfNames.ItalicAngle] = new PdfCosNumber(0);

			double[] bbox = new double[4];

			// ограничивающий прямоугольник шрифта в единицах 1/1000
			bbox[0] = (((double)(_head.XMin) * (double)1000) / (_head.UnitsPerEm));
			bbox[1] = (((double)(_head.YMin) * (double)1000) / (_head.UnitsPerEm));
			bbox[2] = (((double)(_head.XMax) * (double)1000) / (_head.UnitsPerEm));
			bbox[3] = (((double)(_head.YMax) * (double)1000) / (_head.UnitsPerEm));

			fontDescription[PdfNames.FontBBox] = new PdfCosArray(bbox);

			fontDescription[PdfNames.Flags] = new PdfCosNumber(FontDescriptorFlags);

			fontDescription[FlateWriter.xfsTrueTypeParser] = PdfCosNull.FormatNode;

			// CID System Info - info decribed CID system
			PdfCosDictionary cidSystemInfo = new PdfCosDictionary();
			cidSystemInfo[PdfNames.Registry] = new PdfCosString("Adobe");
			cidSystemInfo[PdfNames.Ordering] = new PdfCosString("Identity");
			cidSystemInfo[PdfNames.Supplement] = new PdfCosNumber(0);

			descendantFont[PdfNames.Type] = PdfNames.Font;
			descendantFont[PdfNames.Subtype] = PdfNames.CIDFontType2;
			descendantFont[PdfNames.BaseFont] = new PdfCosName(namePrefix + fontName);
			descendantFont[PdfNames.CIDToGIDMap] = PdfNames.Identity;
			descendantFont[PdfNames.CIDSystemInfo] = cidSystemInfo;
			descendantFont[PdfNames.FontDescriptor] = fontDescription;
			// The W array is created empty here, so per-glyph widths are not set by this method.
			descendantFont[PdfNames.W] = new PdfCosArray();

			descendantFont[FlateWriter.xfsTrueTypeParser] = new PdfCosTaggedNull(this);

			// Словарь шрифтов верхнего уровня
			result[PdfNames.Type] = PdfNames.Font;
			result[PdfNames.Subtype] = PdfNames.Type0;
			result[PdfNames.BaseFont] = new PdfCosName(namePrefix + fontName);

			// кодировка выходного шрифта
			result[PdfNames.Encoding] = PdfNames.IdentityH;

			PdfCosArray descendantFonts = new PdfCosArray();
			descendantFonts.Add(descendantFont);
			result[PdfNames.DescendantFonts] = descendantFonts;

			// The tagged null that carries this font is placed on the top-level dictionary as well
			// as on the descendant.
			result[FlateWriter.xfsTrueTypeParser] = new PdfCosTaggedNull(this);

			return result;
		}

		// Флаг
		// Значения
		// FixedPitch 1-й бит  1 - значение (1<<0)
		// Serif      2-й бит  2 - значение (1<<1)
		// Symbolic   3-й бит  4 - значение (1<<2)
		// Script     4-й бит  8 - значение (1<<3)
		// Nonsymbolic6-й бит  32 - значение (1<<5)
		// Italic     7-й бит  64 - значение (1<<6)
		// AllCap     17-й бит 65536 - значение (1<<16)
		// SmallCap   18-й бит 131072 - значение (1<<17)
		// ForceBold  19-й бит 262144 - значение (1<<18)
		internal int FontDescriptorFlags
		{
			// Sets FixedPitch (1) when the post value is nonzero, and exactly one of Symbolic (4)
			// or Nonsymbolic (32) depending on whether cmap has a (3,0) subtable. Italic (64) and
			// ForceBold (262144) come from the head bits 0x0002 and 0x0001. A nonsymbolic font
			// with both head bits gives 32 + 64 + 262144 = 262240.
			get
			{
				int result = 0;

				if (_post != null)
				{
					if (_post.ReplaceDomain != 0)
						result |= 1;
				}

				bool symbolic = (_cmap != null) && (_cmap.BatchBuildLine(3, 0) != null);

				if (symbolic)
				{
					// Symbolic
					result |= 4;
				}
				else
				{
					// Nonsymbolic
					result |= 32;
				}

				// _head is read without a null test, so the head table must be set before the
				// flags are computed.
				if ((_head.JoinDisk & 0x0002) == 0x0002)
				{
					// Italic
					result |= 64;
				}

				if ((_head.JoinDisk & 0x0001) == 0x0001)
				{
					// ForceBold
					result |= 262144;
				}

				return result;
			}
		}
		#endregion
	}
}
