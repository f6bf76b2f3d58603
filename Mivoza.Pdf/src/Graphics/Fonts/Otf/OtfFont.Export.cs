namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Mivoza.Pdf.Core;
	using Mivoza.Pdf.Core.Exceptions;

	/// <summary>
	/// Writes the font program embedded in a PDF file (FontFile2): a TrueType font with the
	/// glyph ids of the original, in which only the glyphs used (and the components of used
	/// composite glyphs) keep their outlines. Hinting instructions are left out, as the tables
	/// they rely on are not carried over.
	/// </summary>
	public partial class OtfFont
	{
		private bool _doNotGenerateSubset;

		/// <summary>
		/// When set, every glyph keeps its outline and the font is not subset.
		/// </summary>
		internal bool DoNotGenerateSubset
		{
			get { return _doNotGenerateSubset; }
			set { _doNotGenerateSubset = value; }
		}

		/// <summary>
		/// Builds the TrueType program. The stream passed in is for a CIDSet; it is left empty,
		/// as CIDSet is optional.
		/// </summary>
		internal PdfBlockStream ExportTrueType(PdfBlockStream cidSet)
		{
			OtfGlyfTable glyfTable = GetFontTable(GlyfTableTag) as OtfGlyfTable;
			OtfLocaTable locaTable = GetFontTable(LocaTableTag) as OtfLocaTable;
			// Without glyf and loca there are no outlines to copy.
			if (glyfTable == null || locaTable == null || _head == null || _hhea == null || _maxp == null || _hmtx == null)
				throw new PdfUnsupportedDataException("Only TrueType outline fonts can be embedded.");

			int glyphCount = _maxp.NumGlyphs;
			uint[] offsets = locaTable.Offsets;
			byte[] glyphData = glyfTable.TableData;

			// Glyph ids stay as they are, so every unused id remains as an empty entry.
			bool[] used = new bool[glyphCount];
			Stack<int> pending = new Stack<int>();
			if (_doNotGenerateSubset)
			{
				for (int gid = 0; gid < glyphCount; gid++)
					pending.Push(gid);
			}
			else
			{
				// Glyph 0 is always kept; TrueType draws it for characters with no glyph.
				pending.Push(0);
				foreach (int gid in _symbolMap.Keys)
				{
					// Keys outside the glyph range are skipped so used[] is never indexed out of
					// range.
					if (gid >= 0 && gid < glyphCount)
						pending.Push(gid);
				}
			}

			// Composite glyphs pull in their components.
			while (pending.Count > 0)
			{
				int gid = pending.Pop();
				// A glyph reached twice, or a composite that names itself, is handled once, so the
				// loop ends.
				if (used[gid])
					continue;
				used[gid] = true;
				byte[] glyph = GetGlyphBytes(glyphData, offsets, gid);
				// A negative contour count marks a composite; 10 bytes is the glyph header.
				if (glyph.Length >= 10 && ReadInt16(glyph, 0) < 0)
				{
					foreach (int component in GetComponents(glyph))
					{
						if (component < glyphCount && !used[component])
							pending.Push(component);
					}
				}
			}

			MemoryStream glyf = new MemoryStream();
			uint[] newOffsets = new uint[glyphCount + 1];
			int[] leftSideBearings = new int[glyphCount];
			int maxPoints = 0, maxContours = 0, maxComponents = 0;
			for (int gid = 0; gid < glyphCount; gid++)
			{
				// An unused glyph gets the same offset as the next one, which makes it
				// zero-length.
				newOffsets[gid] = (uint)glyf.Length;
				if (!used[gid])
					continue;
				byte[] glyph = StripInstructions(GetGlyphBytes(glyphData, offsets, gid));
				if (glyph.Length >= 10)
				{
					leftSideBearings[gid] = ReadInt16(glyph, 2);
					int contours = ReadInt16(glyph, 0);
					if (contours >= 0)
					{
						maxContours = Math.Max(maxContours, contours);
						// The last endPtsOfContours entry is the highest point index: end points 4
						// and 9 give 10 points.
						if (contours > 0 && glyph.Length >= 10 + contours * 2)
							maxPoints = Math.Max(maxPoints, ReadUInt16(glyph, 10 + (contours - 1) * 2) + 1);
					}
					else
					{
						maxComponents = Math.Max(maxComponents, GetComponents(glyph).Count);
					}
				}
				glyf.Write(glyph, 0, glyph.Length);
				// Each glyph starts on a four-byte boundary.
				while (glyf.Length % 4 != 0)
					glyf.WriteByte(0);
			}
			// loca has glyphCount + 1 entries; the last marks the end of the final glyph.
			newOffsets[glyphCount] = (uint)glyf.Length;

			// Ordinal order keeps the table directory sorted by tag.
			SortedDictionary<string, byte[]> tables = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
			tables["glyf"] = glyf.ToArray();
			tables["loca"] = WriteLoca(newOffsets);
			tables["head"] = WriteHead();
			tables["hhea"] = WriteHhea(glyphCount);
			tables["hmtx"] = WriteHmtx(glyphCount, leftSideBearings);
			tables["maxp"] = WriteMaxp(glyphCount, maxPoints, maxContours, maxComponents);
			tables["cmap"] = WriteCmap();
			tables["post"] = WritePost();

			return WriteFont(tables);
		}

		private static byte[] GetGlyphBytes(byte[] glyphData, uint[] offsets, int gid)
		{
			// Ids past the end of loca give an empty glyph.
			if (gid + 1 >= offsets.Length)
				return new byte[0];
			long start = offsets[gid];
			// The end is clamped to the glyf data so a bad loca offset cannot read past it.
			long end = Math.Min(offsets[gid + 1], (uint)glyphData.Length);
			if (start >= end)
				return new byte[0];
			byte[] glyph = new byte[end - start];
			Array.Copy(glyphData, start, glyph, 0, glyph.Length);
			return glyph;
		}

		/// <summary>
		/// The glyph ids a composite glyph places.
		/// </summary>
		private static List<int> GetComponents(byte[] glyph)
		{
			List<int> components = new List<int>();
			int position = 10;
			while (position + 4 <= glyph.Length)
			{
				int flags = ReadUInt16(glyph, position);
				// Each record is flags, glyph index, then arguments and an optional transform.
				components.Add(ReadUInt16(glyph, position + 2));
				position += 4 + ComponentArgumentsLength(flags);
				// Flag 0x20 clear means this record is the last one.
				if ((flags & 0x20) == 0)
					break;
			}
			return components;
		}

		private static int ComponentArgumentsLength(int flags)
		{
			// Flag 0x1 makes the two arguments words rather than bytes. After them come one scale
			// (0x8), separate x and y scales (0x40) or a 2x2 matrix (0x80), each value two bytes.
			int length = (flags & 0x1) != 0 ? 4 : 2;
			if ((flags & 0x8) != 0)
				length += 2;
			else if ((flags & 0x40) != 0)
				length += 4;
			else if ((flags & 0x80) != 0)
				length += 8;
			return length;
		}

		/// <summary>
		/// The glyph without its hinting instructions.
		/// </summary>
		private static byte[] StripInstructions(byte[] glyph)
		{
			if (glyph.Length < 10)
				return glyph;

			int contours = ReadInt16(glyph, 0);
			if (contours >= 0)
			{
				// In a simple glyph the instruction length follows the endPtsOfContours array.
				int lengthOffset = 10 + contours * 2;
				if (lengthOffset + 2 > glyph.Length)
					return glyph;
				int instructionLength = ReadUInt16(glyph, lengthOffset);
				if (instructionLength == 0 || lengthOffset + 2 + instructionLength > glyph.Length)
					return glyph;
				// A 40-byte glyph with 6 instruction bytes becomes 34 bytes. The length field is
				// kept and set to zero.
				byte[] result = new byte[glyph.Length - instructionLength];
				Array.Copy(glyph, 0, result, 0, lengthOffset);
				result[lengthOffset] = 0;
				result[lengthOffset + 1] = 0;
				Array.Copy(glyph, lengthOffset + 2 + instructionLength, result, lengthOffset + 2, glyph.Length - lengthOffset - 2 - instructionLength);
				return result;
			}

			// Composite: the instructions follow the last component, flagged by it.
			int position = 10;
			int lastFlagsPosition = -1;
			while (position + 4 <= glyph.Length)
			{
				int flags = ReadUInt16(glyph, position);
				lastFlagsPosition = position;
				position += 4 + ComponentArgumentsLength(flags);
				if ((flags & 0x20) == 0)
					break;
			}
			// If the records run past the glyph data, the glyph is returned unchanged.
			if (lastFlagsPosition < 0 || position > glyph.Length)
				return glyph;
			// Everything after the last record is instructions and is cut off.
			byte[] composite = new byte[position];
			Array.Copy(glyph, composite, position);
			// Clearing 0x100 tells readers that no instructions follow the last component.
			int lastFlags = ReadUInt16(composite, lastFlagsPosition) & ~0x100;
			composite[lastFlagsPosition] = (byte)(lastFlags >> 8);
			composite[lastFlagsPosition + 1] = (byte)lastFlags;
			return composite;
		}

		/// <summary>
		/// Writes four-byte entries, the long format that WriteHead declares.
		/// </summary>
		private static byte[] WriteLoca(uint[] offsets)
		{
			byte[] loca = new byte[offsets.Length * 4];
			for (int i = 0; i < offsets.Length; i++)
				WriteUInt32(loca, i * 4, offsets[i]);
			return loca;
		}

		private byte[] WriteHead()
		{
			byte[] head = new byte[54];
			WriteUInt32(head, 0, 0x00010000);
			// Written as 16.16 fixed point, so 1.5 becomes 0x00018000.
			WriteUInt32(head, 4, (uint)(int)Math.Round(_head.UpdatePage * 65536));
			// checkSumAdjustment (8) is set once the whole font is written.
			WriteUInt32(head, 12, 0x5F0F3CF5);
			WriteUInt16(head, 16, _head.EnableBitmap);
			WriteUInt16(head, 18, _head.UnitsPerEm);
			// created and modified (20 to 35) stay zero.
			WriteUInt16(head, 36, (ushort)_head.XMin);
			WriteUInt16(head, 38, (ushort)_head.YMin);
			WriteUInt16(head, 40, (ushort)_head.XMax);
			WriteUInt16(head, 42, (ushort)_head.YMax);
			WriteUInt16(head, 44, _head.JoinDisk);
			WriteUInt16(head, 46, _head.ProcessMenu);
			WriteUInt16(head, 48, (ushort)_head.ReplaceVector);
			// Long loca offsets.
			WriteUInt16(head, 50, 1);
			WriteUInt16(head, 52, 0);
			return head;
		}

		private byte[] WriteHhea(int glyphCount)
		{
			byte[] hhea = new byte[36];
			WriteUInt32(hhea, 0, 0x00010000);
			WriteUInt16(hhea, 4, (ushort)_hhea.Ascender);
			WriteUInt16(hhea, 6, (ushort)_hhea.Descender);
			WriteUInt16(hhea, 8, (ushort)_hhea.LineGap);
			WriteUInt16(hhea, 10, _hhea.AdvanceWidthMax);
			WriteUInt16(hhea, 12, (ushort)_hhea.RebuildPath);
			WriteUInt16(hhea, 14, (ushort)_hhea.BatchBuildCondition);
			WriteUInt16(hhea, 16, (ushort)_hhea.UpdateForm);
			WriteUInt16(hhea, 18, (ushort)_hhea.ResolveConnection);
			WriteUInt16(hhea, 20, (ushort)_hhea.CloseClient);
			WriteUInt16(hhea, 22, (ushort)_hhea.ClearConfig);
			// Four reserved words and metricDataFormat stay zero.
			WriteUInt16(hhea, 34, (ushort)glyphCount);
			return hhea;
		}

		private byte[] WriteHmtx(int glyphCount, int[] leftSideBearings)
		{
			ushort[] advances = _hmtx.ResolvePath;
			byte[] hmtx = new byte[glyphCount * 4];
			for (int gid = 0; gid < glyphCount; gid++)
			{
				// Ids past the end of the advance array take its last entry; an empty array gives
				// zero.
				ushort advance = advances.Length == 0 ? (ushort)0 : advances[Math.Min(gid, advances.Length - 1)];
				WriteUInt16(hmtx, gid * 4, advance);
				// The left side bearing is the glyph's xMin; unused glyphs get zero.
				WriteUInt16(hmtx, gid * 4 + 2, (ushort)leftSideBearings[gid]);
			}
			return hmtx;
		}

		private static byte[] WriteMaxp(int glyphCount, int maxPoints, int maxContours, int maxComponents)
		{
			byte[] maxp = new byte[32];
			WriteUInt32(maxp, 0, 0x00010000);
			WriteUInt16(maxp, 4, (ushort)glyphCount);
			WriteUInt16(maxp, 6, (ushort)maxPoints);
			WriteUInt16(maxp, 8, (ushort)maxContours);
			// Composite points and contours are bounded by the simple-glyph maxima times the
			// component count.
			WriteUInt16(maxp, 10, (ushort)Math.Min(0xFFFF, maxPoints * Math.Max(1, maxComponents)));
			WriteUInt16(maxp, 12, (ushort)Math.Min(0xFFFF, maxContours * Math.Max(1, maxComponents)));
			WriteUInt16(maxp, 14, 2);
			// Twilight points, storage, function and instruction definitions, stack and
			// instruction sizes stay zero: the font carries no instructions.
			WriteUInt16(maxp, 28, (ushort)maxComponents);
			WriteUInt16(maxp, 30, (ushort)(maxComponents > 0 ? 1 : 0));
			return maxp;
		}

		/// <summary>
		/// A (3,1) format 4 subtable mapping the characters of the used glyphs to them.
		/// </summary>
		private byte[] WriteCmap()
		{
			SortedDictionary<int, int> map = new SortedDictionary<int, int>();
			foreach (KeyValuePair<int, int[]> entry in _symbolMap)
			{
				if (entry.Value == null)
					continue;
				for (int i = 0; i < entry.Value.Length; i++)
				{
					int unicode = entry.Value[i];
					// Zero and 0xFFFF are left out, the latter being the required last segment,
					// and format 4 cannot hold codes above 0xFFFF. When two glyphs share a code,
					// the first enumerated keeps it.
					if (unicode > 0 && unicode < 0xFFFF && !map.ContainsKey(unicode))
						map[unicode] = entry.Key;
				}
			}

			// One segment per character, then the final 0xFFFF segment.
			List<int> codes = new List<int>(map.Keys);
			int segments = codes.Count + 1;
			// 16 bytes of header and reserved pad, plus four arrays of 2 bytes per segment: 3
			// characters give 4 segments and 48 bytes.
			int length = 16 + segments * 8;
			byte[] subtable = new byte[length];
			WriteUInt16(subtable, 0, 4);
			WriteUInt16(subtable, 2, (ushort)length);
			WriteUInt16(subtable, 6, (ushort)(segments * 2));
			// searchRange is twice the largest power of two not above the segment count: 4 or 5
			// segments give 8, with entrySelector 2.
			int searchRange = 2;
			int entrySelector = 0;
			while (searchRange * 2 <= segments * 2)
			{
				searchRange *= 2;
				entrySelector++;
			}
			WriteUInt16(subtable, 8, (ushort)searchRange);
			WriteUInt16(subtable, 10, (ushort)entrySelector);
			WriteUInt16(subtable, 12, (ushort)(segments * 2 - searchRange));
			int endCodes = 14;
			// The + 2 skips the reserved pad after the endCode array.
			int startCodes = endCodes + segments * 2 + 2;
			int deltas = startCodes + segments * 2;
			int rangeOffsets = deltas + segments * 2;
			for (int i = 0; i < segments; i++)
			{
				int code = i < codes.Count ? codes[i] : 0xFFFF;
				// idDelta is added modulo 65536, so a negative delta wraps correctly: code 65 to
				// glyph 3 stores 65474. Delta 1 maps 0xFFFF to glyph 0.
				int delta = i < codes.Count ? map[code] - code : 1;
				WriteUInt16(subtable, endCodes + i * 2, (ushort)code);
				WriteUInt16(subtable, startCodes + i * 2, (ushort)code);
				WriteUInt16(subtable, deltas + i * 2, (ushort)delta);
				WriteUInt16(subtable, rangeOffsets + i * 2, 0);
			}

			byte[] cmap = new byte[12 + subtable.Length];
			WriteUInt16(cmap, 2, 1);
			WriteUInt16(cmap, 4, 3);
			WriteUInt16(cmap, 6, 1);
			// One encoding record; the subtable starts right after the 12-byte header.
			WriteUInt32(cmap, 8, 12);
			Array.Copy(subtable, 0, cmap, 12, subtable.Length);
			return cmap;
		}

		private byte[] WritePost()
		{
			byte[] post = new byte[32];
			// Version 3.0 carries no glyph names. Without a source post table, the rest stays
			// zero.
			WriteUInt32(post, 0, 0x00030000);
			if (_post != null)
			{
				// The italic angle is written as 16.16 fixed point, so -12.5 becomes 0xFFF38000.
				WriteUInt32(post, 4, (uint)(int)Math.Round(_post.ViewIcon * 65536));
				WriteUInt16(post, 8, (ushort)_post.UnderlinePosition);
				WriteUInt16(post, 10, (ushort)_post.UnderlineThickness);
				WriteUInt32(post, 12, _post.ReplaceDomain);
			}
			return post;
		}

		private static PdfBlockStream WriteFont(SortedDictionary<string, byte[]> tables)
		{
			int tableCount = tables.Count;
			int searchRange = 1;
			int entrySelector = 0;
			// searchRange is 16 times the largest power of two not above the table count: the 8
			// tables here give 128, entrySelector 3 and rangeShift 0.
			while (searchRange * 2 <= tableCount)
			{
				searchRange *= 2;
				entrySelector++;
			}
			searchRange *= 16;

			int offset = 12 + tableCount * 16;
			byte[] directory = new byte[offset];
			WriteUInt32(directory, 0, 0x00010000);
			WriteUInt16(directory, 4, (ushort)tableCount);
			WriteUInt16(directory, 6, (ushort)searchRange);
			WriteUInt16(directory, 8, (ushort)entrySelector);
			WriteUInt16(directory, 10, (ushort)(tableCount * 16 - searchRange));

			MemoryStream body = new MemoryStream();
			int index = 0;
			int headOffset = 0;
			foreach (KeyValuePair<string, byte[]> table in tables)
			{
				int entry = 12 + index * 16;
				for (int i = 0; i < 4; i++)
					directory[entry + i] = (byte)table.Key[i];
				// The head checksum is taken while checkSumAdjustment is still zero.
				WriteUInt32(directory, entry + 4, CheckSum(table.Value));
				WriteUInt32(directory, entry + 8, (uint)(offset + body.Length));
				WriteUInt32(directory, entry + 12, (uint)table.Value.Length);
				if (table.Key == "head")
					headOffset = offset + (int)body.Length;
				body.Write(table.Value, 0, table.Value.Length);
				while (body.Length % 4 != 0)
					body.WriteByte(0);
				index++;
			}

			byte[] font = new byte[offset + body.Length];
			Array.Copy(directory, font, offset);
			Array.Copy(body.ToArray(), 0, font, offset, (int)body.Length);
			// Written last, so that the whole file sums to 0xB1B0AFBA; the uint subtraction wraps.
			WriteUInt32(font, headOffset + 8, 0xB1B0AFBA - CheckSum(font));

			PdfBlockStream result = new PdfBlockStream();
			result.Write(font, 0, font.Length);
			// Rewound so the caller reads from the start of the font.
			result.Position = 0;
			return result;
		}

		private static uint CheckSum(byte[] data)
		{
			uint sum = 0;
			for (int i = 0; i < data.Length; i += 4)
			{
				uint value = 0;
				for (int j = 0; j < 4; j++)
					value = (value << 8) | (i + j < data.Length ? data[i + j] : 0u);
				sum += value;
			}
			return sum;
		}

		private static int ReadInt16(byte[] data, int offset)
		{
			// Big-endian, as in all TrueType tables; the short cast sign-extends.
			return (short)((data[offset] << 8) | data[offset + 1]);
		}

		private static int ReadUInt16(byte[] data, int offset)
		{
			return (data[offset] << 8) | data[offset + 1];
		}

		private static void WriteUInt16(byte[] data, int offset, ushort value)
		{
			data[offset] = (byte)(value >> 8);
			data[offset + 1] = (byte)value;
		}

		private static void WriteUInt32(byte[] data, int offset, uint value)
		{
			data[offset] = (byte)(value >> 24);
			data[offset + 1] = (byte)(value >> 16);
			data[offset + 2] = (byte)(value >> 8);
			data[offset + 3] = (byte)value;
		}
	}
}
