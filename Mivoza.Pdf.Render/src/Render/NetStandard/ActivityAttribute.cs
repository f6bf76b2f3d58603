/*
 * Reads an sfnt font, either a single face or one face of a collection, from a seekable stream and
 * turns its tables into the metrics and lookup data the DockingPaneScope base works with.
 * LoadCondition only checks the first value of a stream to decide whether it looks like a
 * supported font. ResolveStore does the rest: it reads the collection header, seeks to the chosen
 * face and builds the table directory. It then either returns the raw CFF table bytes, or reads
 * the TrueType tables in a fixed order and copies the resulting metrics into inherited fields. The
 * table readers share one scratch buffer and fill instance fields that later readers depend on, so
 * the properties return null until ResolveStore has filled them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;
using Mivoza.Pdf.Services;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Holds one parsed face; each ResolveStore call overwrites the table fields, so an instance
    /// reflects the face read last.
    /// </summary>
    internal class ActivityAttribute : DockingPaneScope
    {
        /// <summary>
        /// Scratch space handed to every PdfNumberReader call; one array serves all reads on the
        /// instance instead of allocating per number.
        /// </summary>
        byte[] buffer;
        /// <summary>
        /// Collection description: the tag, version value and the absolute stream position of every
        /// face, filled by ReadCollectionHeader.
        /// </summary>
        AssistantQueue fontCollection;
        OffsetTable offsetTable;
        HeadTable headTable;
        MaxpTable maxpTable;
        CmapTable cmapTable;
        PostTable postTable;
        HheaTable hheaTable;
        HmtxTable hmtxTable;
        OS2Table os2Table;
        /// <summary>
        /// Maps each table tag to its directory entry; only entries whose data lies within the
        /// stream are kept, and a later entry with the same tag replaces an earlier one.
        /// </summary>
        Dictionary<PdfTrueTypeTags, DirectoryEntry> tableDirectory;
        /// <summary>
        /// Byte offsets of each glyph into glyphData, sized one past the glyph count so
        /// neighbouring entries bound every glyph.
        /// </summary>
        int[] glyphOffsets;
        /// <summary>
        /// Copy of the whole glyf table; glyphOffsets index into this stream from zero, not into
        /// the font file.
        /// </summary>
        MemoryStream glyphData;

        internal ActivityAttribute()
        {
            this.buffer = new byte[1024];

            this.fontCollection = new AssistantQueue();

            base.currentSession = AddinService.idLength;
        }


        /// <summary>
        /// Horizontal metrics from hmtx; null until ResolveStore has read a face that has that
        /// table.
        /// </summary>
        internal HmtxTable InsertBitmap => this.hmtxTable;

        /// <summary>
        /// Loca offsets; null when ResolveStore has not run, the face took the CFF path, or the
        /// loca table is absent.
        /// </summary>
        internal int[] OpenIcon => this.glyphOffsets;

        /// <summary>
        /// The in-memory glyf data; null under the same conditions as the loca offsets.
        /// </summary>
        internal MemoryStream BatchBuildResource => this.glyphData;

        /// <summary>
        /// The cmap encoding records with their decoded code-to-glyph maps, or null when no cmap
        /// table was read.
        /// </summary>
        internal override EncodingRecord[] BatchBuildTreeNode => this.cmapTable?.EncodingRecords;


        /// <summary>
        /// Accepts the stream only when its first unsigned 32-bit value equals one of six known
        /// header values. The stream is left past that value, so a caller must seek back before
        /// calling ResolveStore.
        /// </summary>
        internal static bool LoadCondition(Stream stream)
        {
            // The method is static and cannot use the instance buffer, so it passes its own small
            // scratch array.
            long version = PdfNumberReader.ReadUInt(stream, new byte[8]);

            if (version == 0x00010000 || version == 0x74746366 || version == 0x4F54544F || version == 0x74727565 || version == 0x74797031 || version == 0x00020000)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Parses face faceIndex and returns the raw CFF table bytes when the face has one; for a
        /// TrueType face it fills the inherited metrics, calls ViewConnection and returns null. The
        /// stream must support Seek and Length, and its current position is taken as the start of
        /// the font data.
        /// </summary>
        internal byte[] ResolveStore(Stream stream, int faceIndex)
        {
            this.ReadCollectionHeader(stream);

            // Negative face indices are treated as the first face rather than rejected; indices at
            // or past the face count throw.
            if(faceIndex < 0)
            {
                faceIndex = 0;
            }

            if (faceIndex >= this.fontCollection.UnregisterResource.Length)
            {
                 throw new ArgumentOutOfRangeException(nameof(faceIndex));
            }

            // Face positions are absolute, so the offset table is read from the face start even
            // inside a collection.
            _ = stream.Seek(this.fontCollection.UnregisterResource[faceIndex], SeekOrigin.Begin);

            this.ReadOffsetTable(stream);

            this.ReadTableDirectory(stream);

            // A face with a CFF table returns here before ReadTables, so none of the metric
            // assignments below and no ViewConnection call happen for it.
            if (this.tableDirectory.ContainsKey(PdfTrueTypeTags.CFF))
            {
                return this.ReadCffTable(stream);
            }
            else
            {
                // Records the number of faces and the chosen face index in the inherited state.
                this.CloneOptions = this.fontCollection.UnregisterResource.Length;

                this.SortPackage = faceIndex;

                // ReadTables must come first, since every assignment below reads a table it fills.
                this.ReadTables(stream);

                this.SearchOutline = (int)this.maxpTable.NumGlyphs;

                // The font bounding box comes from the four head-table bounds in font units, in
                // the order they were read.
                this.lastContainer = new BoundingBox(this.headTable.Bounds[0], this.headTable.Bounds[1], this.headTable.Bounds[2], this.headTable.Bounds[3]);

                this.sessionCount = this.headTable.UnitsPerEm;

                this.lockID = (short)this.hheaTable.Ascender;

                this.addressCache = (short)this.hheaTable.Descender;

                // Line height from hhea: ascender 1900, descender -500 and line gap 0 give 1900 -
                // (-500) + 0 = 2400; the descender is negative, so subtracting it adds its size.
                this.CleanAction = (short)(this.lockID - this.addressCache + this.hheaTable.LineGap);

                // When hhea reports both ascender and descender as zero, the vertical metrics fall
                // back to OS/2: the typo values when either of them is nonzero, otherwise the win
                // values.
                if (this.lockID == 0 && this.addressCache == 0 && this.os2Table != null)
                {
                    if (this.os2Table.TypoAscender != 0 || this.os2Table.TypoDescender != 0)
                    {
                        this.lockID = this.os2Table.TypoAscender;

                        this.addressCache = this.os2Table.TypoDescender;

                        this.filterMap = (short)(this.lockID - this.addressCache + this.os2Table.TypoLineGap);
                    }
                    else
                    {
                        this.lockID = (short)this.os2Table.WinAscent;

                        // WinDescent is a positive distance below the baseline, so it is negated
                        // to match the sign of the hhea descender; WinAscent 900 and WinDescent
                        // 300 give 900, -300 and a height of 1200.
                        this.addressCache = (short)-this.os2Table.WinDescent;

                        this.filterMap = (short)(this.lockID - this.addressCache);
                    }
                }

                this.colorSet = (short)this.hheaTable.AdvanceWidthMax;

                // childId takes the current filterMap, which within this method only the OS/2
                // fallback above assigns.
                this.childId = this.filterMap;

                if (this.postTable != null)
                {
                    // The underline offset moves the stored position down by half the thickness,
                    // using integer division: position -100 and thickness 50 give -100 - 25 =
                    // -125.
                    this.generatorAvailable = (short)(this.postTable.UnderlinePosition - (this.postTable.UnderlineThickness / 2));

                    this.cancelToken = (short)this.postTable.UnderlineThickness;
                }

                this.lastFont = new PdfMatrix();
            }

            // Runs only on the TrueType path, after every inherited metric above is set.
            this.ViewConnection();

            // Returning null is what tells this path apart from the CFF one, which returns the
            // table bytes.
            return null;
        }


        /// <summary>
        /// If the first value is not the collection tag, the stream holds one face, and its only
        /// position is where reading started. Otherwise the header gives a version, a face count
        /// and one 32-bit offset per face, each relative to that start position.
        /// </summary>
        void ReadCollectionHeader(Stream stream)
        {
            // The collection tag is recorded even when the font turns out to be a single face.
            this.fontCollection.UnregisterStream = 0x74746366;

            long startPosition = stream.Position;

            uint tag = PdfNumberReader.ReadUInt(stream, this.buffer);

            if (tag != 0x74746366)
            {
                this.fontCollection.AddStore = 0x00010000;

                this.fontCollection.UnregisterResource = new long[] { startPosition };
            }
            else
            {
                // The collection version is read only to move past it.
                uint collectionVersion = PdfNumberReader.ReadUInt(stream, this.buffer);

                uint numFonts = PdfNumberReader.ReadUInt(stream, this.buffer);

                // A face count of zero yields an empty array, which ResolveStore then rejects for
                // every index.
                this.fontCollection.UnregisterResource = new long[numFonts];

                for (int i = 0; i < numFonts; i++)
                {
                    // Font data starting at stream position 100 with a face offset of 12 gives an
                    // absolute face position of 112.
                    this.fontCollection.UnregisterResource[i] = startPosition + PdfNumberReader.ReadUInt(stream, this.buffer);
                }
            }
        }


        /// <summary>
        /// Reads the 12-byte offset table at the face start; afterwards only NumTables is used, to
        /// bound the directory loop.
        /// </summary>
        void ReadOffsetTable(Stream stream)
        {
            this.offsetTable = new OffsetTable();
            this.offsetTable.SfntVersion = PdfNumberReader.ReadUInt(stream, this.buffer);
            this.offsetTable.NumTables = PdfNumberReader.ReadUShort(stream, this.buffer);
            this.offsetTable.SearchRange = PdfNumberReader.ReadUShort(stream, this.buffer);
            this.offsetTable.EntryRange = PdfNumberReader.ReadUShort(stream, this.buffer);
            this.offsetTable.RangeShift = PdfNumberReader.ReadUShort(stream, this.buffer);
        }


        /// <summary>
        /// Each directory entry is 16 bytes: tag, checksum, offset and length, read in that order.
        /// </summary>
        void ReadTableDirectory(Stream stream)
        {
            this.tableDirectory = new Dictionary<PdfTrueTypeTags, DirectoryEntry>();

            for (int i = 0; i < this.offsetTable.NumTables; i++)
            {
                DirectoryEntry entry = new DirectoryEntry();
                entry.Tag = PdfNumberReader.ReadUInt(stream, this.buffer);
                entry.CheckSum = PdfNumberReader.ReadUInt(stream, this.buffer);

                uint offset = PdfNumberReader.ReadUInt(stream, this.buffer);
                entry.Offset = offset;

                uint length = PdfNumberReader.ReadUInt(stream, this.buffer);
                entry.Length = length;

                // The end is computed as a ulong so that offset plus length cannot wrap around 32
                // bits. An entry ending past the stream is dropped, and the later readers then
                // treat that table as absent: offset 4000 and length 200 in a 4100-byte stream end
                // at 4200 and are skipped.
                ulong tableEnd = (ulong)offset + length;

                long streamLength = stream.Length;

                if (tableEnd <= (ulong)streamLength)
                {
                    // Casting the raw tag to PdfTrueTypeTags keys the dictionary; a tag with no
                    // named member is still stored under its numeric value.
                    this.tableDirectory[(PdfTrueTypeTags)entry.Tag] = entry;
                }
            }
        }


        /// <summary>
        /// Order matters. head comes first because hmtx, OS/2 and loca use UnitsPerEm or
        /// IndexToLocFormat. maxp precedes post and loca, which size arrays by its glyph count.
        /// hhea precedes hmtx, which sizes its arrays by NumberOfHMetrics.
        /// </summary>
        void ReadTables(Stream stream)
        {
            this.ReadHeadTable(stream);
            this.ReadMaxpTable(stream);
            this.ReadCmapTable(stream);
            this.ReadPostTable(stream);
            this.ReadHheaTable(stream);
            this.ReadHmtxTable(stream);
            this.ReadOS2Table(stream);
            this.ReadLocaTable(stream);
            this.ReadGlyfTable(stream);
        }


        /// <summary>
        /// Throws when head is missing or UnitsPerEm is zero, the latter because ReadHmtxTable
        /// divides by it. Checksum adjustment, magic number and lowest ppem are read only to move
        /// past them, and each date is kept as two 32-bit halves.
        /// </summary>
        void ReadHeadTable(Stream stream)
        {
            this.headTable = new HeadTable();

            if (this.tableDirectory.ContainsKey(PdfTrueTypeTags.head))
            {
                DirectoryEntry entry = this.tableDirectory[PdfTrueTypeTags.head];

                _ = stream.Seek((long)entry.Offset, SeekOrigin.Begin);

                this.headTable.Version = PdfNumberReader.ReadUInt(stream, this.buffer);
                this.headTable.FontRevision = PdfNumberReader.ReadUInt(stream, this.buffer);

                uint checkSumAdjustment = PdfNumberReader.ReadUInt(stream, this.buffer);

                uint magicNumber = PdfNumberReader.ReadUInt(stream, this.buffer);
                this.headTable.Flags = PdfNumberReader.ReadUShort(stream, this.buffer);
                this.headTable.UnitsPerEm = PdfNumberReader.ReadUShort(stream, this.buffer);

                if (this.headTable.UnitsPerEm == 0)
                {
                    throw new InvalidOperationException("Invalid UnitsPerEm entry in head table in TrueType font.");
                }

                this.headTable.Created1 = PdfNumberReader.ReadInt(stream, this.buffer);
                this.headTable.Created2 = PdfNumberReader.ReadInt(stream, this.buffer);
                this.headTable.Modified1 = PdfNumberReader.ReadInt(stream, this.buffer);
                this.headTable.Modified2 = PdfNumberReader.ReadInt(stream, this.buffer);
                this.headTable.Bounds = new double[4];
                this.headTable.Bounds[0] = PdfNumberReader.ReadShort(stream, this.buffer);
                this.headTable.Bounds[1] = PdfNumberReader.ReadShort(stream, this.buffer);
                this.headTable.Bounds[2] = PdfNumberReader.ReadShort(stream, this.buffer);
                this.headTable.Bounds[3] = PdfNumberReader.ReadShort(stream, this.buffer);
                this.headTable.MacStyle = PdfNumberReader.ReadUShort(stream, this.buffer);

                ushort lowestRecPpem = PdfNumberReader.ReadUShort(stream, this.buffer);

                this.headTable.FontDirection = PdfNumberReader.ReadShort(stream, this.buffer);
                this.headTable.IndexToLocFormat = PdfNumberReader.ReadShort(stream, this.buffer);
                this.headTable.GlyphDataFormat = PdfNumberReader.ReadShort(stream, this.buffer);
            }
            else
            {
                 throw new InvalidOperationException("Invalid TrueType font. head table is missing.");
            }
        }


        /// <summary>
        /// Reads only the version and glyph count; a missing maxp leaves maxpTable as it was.
        /// </summary>
        void ReadMaxpTable(Stream stream)
        {
            if (this.tableDirectory.ContainsKey(PdfTrueTypeTags.maxp))
            {
                DirectoryEntry entry = this.tableDirectory[PdfTrueTypeTags.maxp];

                this.maxpTable = new MaxpTable();

                _ = stream.Seek((long)entry.Offset, SeekOrigin.Begin);

                this.maxpTable.Version = PdfNumberReader.ReadInt(stream, this.buffer);
                this.maxpTable.NumGlyphs = PdfNumberReader.ReadUShort(stream, this.buffer);
            }
        }


        /// <summary>
        /// A first pass reads every encoding record, and a second pass then seeks to each subtable,
        /// since the record list must be fully read before seeking away from it. Only formats 0, 4
        /// and 6 are decoded; any other format leaves that record's map untouched.
        /// </summary>
        void ReadCmapTable(Stream stream)
        {
            if (this.tableDirectory.ContainsKey(PdfTrueTypeTags.cmap))
            {
                this.cmapTable = new CmapTable();

                DirectoryEntry entry = this.tableDirectory[PdfTrueTypeTags.cmap];

                _ = stream.Seek((long)entry.Offset, SeekOrigin.Begin);

                this.cmapTable.Version = PdfNumberReader.ReadUShort(stream, this.buffer);
                this.cmapTable.NumTables = PdfNumberReader.ReadUShort(stream, this.buffer);
                this.cmapTable.EncodingRecords = new EncodingRecord[this.cmapTable.NumTables];

                for (int i = 0; i < this.cmapTable.NumTables; i++)
                {
                    this.cmapTable.EncodingRecords[i] = new EncodingRecord();
                    this.cmapTable.EncodingRecords[i].PlatformID = PdfNumberReader.ReadUShort(stream, this.buffer);
                    this.cmapTable.EncodingRecords[i].EncodingID = PdfNumberReader.ReadUShort(stream, this.buffer);
                    this.cmapTable.EncodingRecords[i].Offset = PdfNumberReader.ReadInt(stream, this.buffer);

                    // The PdfFontEncoding is chosen from the platform and encoding IDs alone,
                    // before the subtable itself is read.
                    this.cmapTable.EncodingRecords[i].Encoding = AddForm(this.cmapTable.EncodingRecords[i].PlatformID, this.cmapTable.EncodingRecords[i].EncodingID);
                }

                for (int recordIndex = 0; recordIndex < this.cmapTable.NumTables; recordIndex++)
                {
                    // Subtable offsets are relative to the start of cmap; a target before the
                    // stream start, or at or past its end, is skipped rather than read.
                    if ((long)entry.Offset + this.cmapTable.EncodingRecords[recordIndex].Offset >= 0)
                    {
                        if (entry.Offset + this.cmapTable.EncodingRecords[recordIndex].Offset < stream.Length)
                        {
                            _ = stream.Seek((long)entry.Offset + this.cmapTable.EncodingRecords[recordIndex].Offset, SeekOrigin.Begin);

                            this.cmapTable.EncodingRecords[recordIndex].Format = PdfNumberReader.ReadUShort(stream, this.buffer);
                            // The subtable length is kept because format 4 needs it to size its
                            // glyph index array.
                            int length = PdfNumberReader.ReadUShort(stream, this.buffer);
                            this.cmapTable.EncodingRecords[recordIndex].Language = PdfNumberReader.ReadUShort(stream, this.buffer);

                            switch (this.cmapTable.EncodingRecords[recordIndex].Format)
                            {
                                // Format 0 gives one glyph byte for each of the codes 0 to 255.
                                case 0:

                                    for (ushort code = 0; code < 256; code++)
                                    {
                                        this.cmapTable.EncodingRecords[recordIndex].EncodingMap[(char)code] = PdfNumberReader.ReadByte(stream);
                                    }

                                    break;

                                case 4:

                                    // Format 4 stores segCount doubled, hence the halving; its
                                    // parallel arrays follow as end codes, a reserved pad, start
                                    // codes, deltas and range offsets.
                                    ushort segCount = (ushort)(PdfNumberReader.ReadUShort(stream, this.buffer) / 2);
                                    ushort searchRange = PdfNumberReader.ReadUShort(stream, this.buffer);
                                    ushort entrySelector = PdfNumberReader.ReadUShort(stream, this.buffer);
                                    ushort rangeShift = PdfNumberReader.ReadUShort(stream, this.buffer);

                                    ushort[] startCodes = new ushort[segCount];
                                    ushort[] endCodes = new ushort[segCount];
                                    int[] idDeltas = new int[segCount];
                                    ushort[] idRangeOffsets = new ushort[segCount];

                                    for (int i = 0; i < segCount; i++)
                                    {
                                        endCodes[i] = PdfNumberReader.ReadUShort(stream, this.buffer);
                                    }

                                    ushort reservedPad = PdfNumberReader.ReadUShort(stream, this.buffer);

                                    ushort glyphCount = 0;

                                    for (int i = 0; i < segCount; i++)
                                    {
                                        startCodes[i] = PdfNumberReader.ReadUShort(stream, this.buffer);

                                        if (endCodes[i] != 0xFFFF)
                                        {
                                            glyphCount += (ushort)((endCodes[i] - startCodes[i]) + 1);
                                        }
                                    }

                                    for (int i = 0; i < segCount; i++)
                                    {
                                        // Deltas are read as signed values and widened to int, so
                                        // adding one to a code can lower the glyph ID as well as
                                        // raise it.
                                        idDeltas[i] = PdfNumberReader.ReadShort(stream, this.buffer);
                                    }

                                    for (int i = 0; i < segCount; i++)
                                    {
                                        idRangeOffsets[i] = PdfNumberReader.ReadUShort(stream, this.buffer);
                                    }

                                    // The fixed 16 bytes of header and pad, plus four arrays of 2
                                    // * segCount bytes each, are removed, and what remains is the
                                    // glyph index array. Length 64 with segCount 4 leaves 64 - (32
                                    // + 16) = 16 bytes, so eight entries; a length too small for
                                    // the arrays yields zero entries.
                                    length = length - ((segCount * 8) + 16);

                                    if (length <= 0)
                                    {
                                        length = 0;
                                    }


                                    ushort[] glyphIdArray = new ushort[length / 2];

                                    for (int i = 0; i < glyphIdArray.Length; i++)
                                    {
                                        glyphIdArray[i] = PdfNumberReader.ReadUShort(stream, this.buffer);
                                    }

                                    int mappedCount = 0;

                                    for (int segment = 0; segment < segCount; segment++)
                                    {
                                        // A segment ending at 0xFFFF is skipped, which also keeps
                                        // the ushort code loop from wrapping past 0xFFFF and never
                                        // ending.
                                        if (endCodes[segment] != 0xFFFF)
                                        {
                                            for (ushort code = startCodes[segment]; code <= endCodes[segment]; code++)
                                            {
                                                ushort glyphId = 0;

                                                // A nonzero range offset means the glyph comes from
                                                // glyphIdArray. The offset counts bytes from the
                                                // segment's own range-offset slot, so the index
                                                // takes away the slots that follow it. With segCount
                                                // 4, segment 2, range offset 8 and a code three past
                                                // the start: (8 + 6) / 2 - 5 + 3 = 5.
                                                if (idRangeOffsets[segment] > 0)
                                                {
                                                    int glyphIndex = (((idRangeOffsets[segment] + ((segment + 1) * 2)) / 2) - (segCount + 1) + (code - startCodes[segment])) % 0x10000;

                                                    if (glyphIndex >= 0 && glyphIndex < glyphIdArray.Length)
                                                    {
                                                        glyphId = glyphIdArray[glyphIndex];
                                                        // An array entry of zero stays zero, the missing
                                                        // glyph, without the delta; any other entry has the
                                                        // delta added modulo 0x10000.
                                                        if (glyphId != 0)
                                                        {
                                                            glyphId = (ushort)((glyphId + idDeltas[segment]) % 0x10000);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // With a range offset of zero the glyph is the code
                                                    // plus the delta modulo 0x10000; code 0x41 with
                                                    // delta 3 gives glyph 0x44.
                                                    glyphId = (ushort)((code + idDeltas[segment]) % 0x10000);
                                                }

                                                this.cmapTable.EncodingRecords[recordIndex].EncodingMap[(char)code] = glyphId;

                                                // Codes 0xF001 to 0xF8FF are also registered under
                                                // their low byte, so 0xF041 is entered under 0x41 as
                                                // well, unless the map already holds that low code.
                                                // This lets single-byte codes reach glyphs stored in
                                                // this range.
                                                if (code >= 0xF001 && code < 0xF900)
                                                {
                                                    ushort lowByte = (ushort)(code & 0xFF);

                                                    if (!this.cmapTable.EncodingRecords[recordIndex].EncodingMap.ContainsKey((char)lowByte))
                                                    {
                                                        this.cmapTable.EncodingRecords[recordIndex].EncodingMap[(char)lowByte] = glyphId;
                                                    }
                                                }

                                                mappedCount++;
                                            }
                                        }
                                    }

                                    break;

                                case 6:

                                    // Format 6 maps a contiguous run of codes: firstCode 32 with
                                    // entryCount 3 fills codes 32, 33 and 34 with the next three
                                    // glyph IDs.
                                    ushort firstCode = PdfNumberReader.ReadUShort(stream, this.buffer);
                                    ushort entryCount = PdfNumberReader.ReadUShort(stream, this.buffer);

                                    for (ushort i = 0; i < entryCount; i++)
                                    {
                                        this.cmapTable.EncodingRecords[recordIndex].EncodingMap[(char)(i + firstCode)] = PdfNumberReader.ReadUShort(stream, this.buffer);
                                    }

                                    break;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reads the fixed post header; GlyphNames is sized from the maxp glyph count, so maxpTable
        /// must already be read. The names are not filled here, and the memory-usage fields are
        /// read only to advance the stream.
        /// </summary>
        void ReadPostTable(Stream stream)
        {
            if (this.tableDirectory.ContainsKey(PdfTrueTypeTags.post))
            {
                this.postTable = new PostTable();

                DirectoryEntry entry = this.tableDirectory[PdfTrueTypeTags.post];

                this.postTable.GlyphNames = new string[this.maxpTable.NumGlyphs];

                _ = stream.Seek((long)entry.Offset, SeekOrigin.Begin);

                this.postTable.Version = PdfNumberReader.ReadUInt(stream, this.buffer);
                this.postTable.ItalicAngle = PdfNumberReader.ReadUInt(stream, this.buffer);
                // Underline position and thickness feed the underline metrics set in ResolveStore.
                this.postTable.UnderlinePosition = PdfNumberReader.ReadShort(stream, this.buffer);
                this.postTable.UnderlineThickness = PdfNumberReader.ReadShort(stream, this.buffer);
                this.postTable.IsFixedPitch = PdfNumberReader.ReadUInt(stream, this.buffer);
                uint minMemType42 = PdfNumberReader.ReadUInt(stream, this.buffer);
                uint maxMemType42 = PdfNumberReader.ReadUInt(stream, this.buffer);
                uint minMemType1 = PdfNumberReader.ReadUInt(stream, this.buffer);
                uint maxMemType1 = PdfNumberReader.ReadUInt(stream, this.buffer);
            }
        }


        /// <summary>
        /// Throws when hhea is missing, because ResolveStore and ReadHmtxTable both read it
        /// unconditionally; the four reserved shorts are read only to reach MetricDataFormat and
        /// NumberOfHMetrics.
        /// </summary>
        void ReadHheaTable(Stream stream)
        {
            if (this.tableDirectory.ContainsKey(PdfTrueTypeTags.hhea))
            {
                this.hheaTable = new HheaTable();

                DirectoryEntry entry = this.tableDirectory[PdfTrueTypeTags.hhea];

                _ = stream.Seek((long)entry.Offset, SeekOrigin.Begin);

                this.hheaTable.Version = PdfNumberReader.ReadUInt(stream, this.buffer);
                this.hheaTable.Ascender = PdfNumberReader.ReadShort(stream, this.buffer);
                this.hheaTable.Descender = PdfNumberReader.ReadShort(stream, this.buffer);
                this.hheaTable.LineGap = PdfNumberReader.ReadShort(stream, this.buffer);
                this.hheaTable.AdvanceWidthMax = PdfNumberReader.ReadUShort(stream, this.buffer);
                this.hheaTable.MinLeftSideBearing = PdfNumberReader.ReadShort(stream, this.buffer);
                this.hheaTable.MinRightSideBearing = PdfNumberReader.ReadShort(stream, this.buffer);
                this.hheaTable.XMaxExtent = PdfNumberReader.ReadShort(stream, this.buffer);
                this.hheaTable.CaretSlopRise = PdfNumberReader.ReadShort(stream, this.buffer);
                this.hheaTable.CaretSlopRun = PdfNumberReader.ReadShort(stream, this.buffer);
                this.hheaTable.CaretOffset = PdfNumberReader.ReadShort(stream, this.buffer);

                short reserved1 = PdfNumberReader.ReadShort(stream, this.buffer);
                short reserved2 = PdfNumberReader.ReadShort(stream, this.buffer);
                short reserved3 = PdfNumberReader.ReadShort(stream, this.buffer);
                short reserved4 = PdfNumberReader.ReadShort(stream, this.buffer);
                this.hheaTable.MetricDataFormat = PdfNumberReader.ReadShort(stream, this.buffer);
                this.hheaTable.NumberOfHMetrics = PdfNumberReader.ReadUShort(stream, this.buffer);
            }
            else
            {
                throw new InvalidOperationException("Missing hhea table in TrueType font.");
            }
        }


        /// <summary>
        /// Reads NumberOfHMetrics pairs of advance width and left side bearing; a missing hmtx
        /// leaves the field as it was.
        /// </summary>
        void ReadHmtxTable(Stream stream)
        {
            if (this.tableDirectory.ContainsKey(PdfTrueTypeTags.hmtx))
            {
                this.hmtxTable = new HmtxTable();

                DirectoryEntry entry = this.tableDirectory[PdfTrueTypeTags.hmtx];

                _ = stream.Seek((long)entry.Offset, SeekOrigin.Begin);

                this.hmtxTable.Widths = new ushort[this.hheaTable.NumberOfHMetrics];
                this.hmtxTable.AdvanceWidth = new ushort[this.hheaTable.NumberOfHMetrics];
                this.hmtxTable.LeftSideBearing = new short[this.hheaTable.NumberOfHMetrics];

                for (int i = 0; i < this.hmtxTable.Widths.Length; i++)
                {
                    ushort advanceWidth = PdfNumberReader.ReadUShort(stream, this.buffer);
                    // Each advance is rescaled to 1000 units per em and rounded by adding 0.5
                    // before truncation: advance 1229 at 2048 units per em gives 600.10 + 0.5,
                    // stored as 600.
                    this.hmtxTable.Widths[i] = (ushort)(advanceWidth * 1000d / this.headTable.UnitsPerEm + 0.5);
                    this.hmtxTable.AdvanceWidth[i] = advanceWidth;
                    this.hmtxTable.LeftSideBearing[i] = PdfNumberReader.ReadShort(stream, this.buffer);
                }
            }
        }


        /// <summary>
        /// The OS/2 tail depends on its version: code page ranges are read from version 1 on,
        /// x-height and cap height from version 2 on.
        /// </summary>
        void ReadOS2Table(Stream stream)
        {
            if (this.tableDirectory.ContainsKey(PdfTrueTypeTags.OS_2))
            {
                this.os2Table = new OS2Table();
                DirectoryEntry entry = this.tableDirectory[PdfTrueTypeTags.OS_2];

                _ = stream.Seek((long)entry.Offset, SeekOrigin.Begin);

                ushort version = PdfNumberReader.ReadUShort(stream, this.buffer);

                this.os2Table.AvgCharWidth = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.WeightClass = PdfNumberReader.ReadUShort(stream, this.buffer);
                this.os2Table.WidthClass = PdfNumberReader.ReadUShort(stream, this.buffer);
                this.os2Table.Type = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.SubscriptXSize = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.SubscriptYSize = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.SubscriptXOffset = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.SubscriptYOffset = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.SuperscriptXSize = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.SuperscriptYSize = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.SuperscriptXOffset = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.SuperscriptYOffset = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.StrikeoutSize = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.StrikeoutPosition = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.FamilyClass = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.Panose = new byte[10];
                _ = stream.Read(this.os2Table.Panose, 0, 10);
                // After Panose, 16 bytes of Unicode range bits are skipped to reach the vendor ID.
                _ = stream.Seek(16, SeekOrigin.Current);
                this.os2Table.VendorID = new byte[4];
                _ = stream.Read(this.os2Table.VendorID, 0, 4);

                this.os2Table.Selection = PdfNumberReader.ReadUShort(stream, this.buffer);
                this.os2Table.FirstCharIndex = PdfNumberReader.ReadUShort(stream, this.buffer);
                this.os2Table.LastCharIndex = PdfNumberReader.ReadUShort(stream, this.buffer);
                this.os2Table.TypoAscender = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.TypoDescender = PdfNumberReader.ReadShort(stream, this.buffer);
                this.os2Table.TypoLineGap = PdfNumberReader.ReadShort(stream, this.buffer);
                // TypoLeading is derived, not read: ascender 800, descender -200 and gap 90 give
                // 1090.
                this.os2Table.TypoLeading = (short)(this.os2Table.TypoAscender - this.os2Table.TypoDescender + this.os2Table.TypoLineGap);
                this.os2Table.WinAscent = PdfNumberReader.ReadUShort(stream, this.buffer);
                this.os2Table.WinDescent = PdfNumberReader.ReadUShort(stream, this.buffer);
                this.os2Table.CodePageRange1 = 0;
                this.os2Table.CodePageRange2 = 0;

                if (version > 0)
                {
                    this.os2Table.CodePageRange1 = (int)PdfNumberReader.ReadUInt(stream, this.buffer);
                    this.os2Table.CodePageRange2 = (int)PdfNumberReader.ReadUInt(stream, this.buffer);
                }

                if (version > 1)
                {
                    this.os2Table.XHeight = PdfNumberReader.ReadShort(stream, this.buffer);
                    this.os2Table.CapHeight = PdfNumberReader.ReadShort(stream, this.buffer);
                }
                else
                {
                    // Older tables have no cap height, so it is estimated as 0.7 em, truncated:
                    // 0.7 * 2048 = 1433.6, stored as 1433.
                    this.os2Table.CapHeight = (int)(0.7 * this.headTable.UnitsPerEm);
                }
            }
        }


        /// <summary>
        /// Builds glyphOffsets with NumGlyphs + 1 entries. The short format (0) stores offsets
        /// divided by two, so each value is doubled, and a stored 150 becomes byte 300. The long
        /// format (1) stores byte offsets directly, and any other format value leaves every offset
        /// at zero.
        /// </summary>
        void ReadLocaTable(Stream stream)
        {
            if (this.tableDirectory.ContainsKey(PdfTrueTypeTags.loca))
            {
                DirectoryEntry entry = this.tableDirectory[PdfTrueTypeTags.loca];

                this.glyphOffsets = new int[this.maxpTable.NumGlyphs + 1];

                _ = stream.Seek((long)entry.Offset, SeekOrigin.Begin);

                if (this.headTable.IndexToLocFormat == 0)
                {
                    for (int i = 0; i < this.glyphOffsets.Length; i++)
                    {
                        this.glyphOffsets[i] = PdfNumberReader.ReadUShort(stream, this.buffer) * 2;
                    }
                }
                else if (this.headTable.IndexToLocFormat == 1)
                {
                    for (int i = 0; i < this.glyphOffsets.Length; i++)
                    {
                        this.glyphOffsets[i] = (int)PdfNumberReader.ReadUInt(stream, this.buffer);
                    }
                }
            }
        }


        /// <summary>
        /// Copies the whole glyf table into memory, so later glyph reads do not touch the source
        /// stream.
        /// </summary>
        void ReadGlyfTable(Stream stream)
        {
            if (this.tableDirectory.ContainsKey(PdfTrueTypeTags.glyf))
            {
                DirectoryEntry entry = this.tableDirectory[PdfTrueTypeTags.glyf];

                byte[] data = new byte[entry.Length];

                _ = stream.Seek((long)entry.Offset, SeekOrigin.Begin);

                _ = stream.Read(data, 0, data.Length);

                this.glyphData = new MemoryStream(data);
            }
        }


        /// <summary>
        /// Returns the CFF table's raw bytes, or null when the directory holds no CFF entry.
        /// </summary>
        byte[] ReadCffTable(Stream stream)
        {
            byte[] data = null;

            if (this.tableDirectory.ContainsKey(PdfTrueTypeTags.CFF))
            {
                DirectoryEntry entry = this.tableDirectory[PdfTrueTypeTags.CFF];

                data = new byte[entry.Length];

                _ = stream.Seek((long)entry.Offset, SeekOrigin.Begin);

                _ = stream.Read(data, 0, data.Length);
            }

            return data;
        }


        /// <summary>
        /// Checks the rules in order and the first match wins: (1, 0) gives MacRoman, (3, 1) gives
        /// Symbol, (3, 2) gives ShiftJis, and a pair such as (0, 3) falls through to
        /// PlatformDefault.
        /// </summary>
        internal static PdfFontEncoding AddForm(int platformId, int encodingId)
        {
            if (platformId == 2)
            {
                if (encodingId == -1)
                {
                    return PdfFontEncoding.Symbol;
                }
            }

            if (platformId == 0 && encodingId == -1)
            {
                return PdfFontEncoding.Symbol;
            }

            if (platformId == 1 && encodingId == 0)
            {
                return PdfFontEncoding.MacRoman;
            }

            if (platformId == 3 && encodingId == 0)
            {
                return PdfFontEncoding.WinAnsi;
            }

            if (platformId == 3 && encodingId == 10)
            {
                return PdfFontEncoding.Symbol;
            }

            if (platformId == 3 && encodingId == 1)
            {
                return PdfFontEncoding.Symbol;
            }
            else if (platformId == 3 && encodingId == 2)
            {
                return PdfFontEncoding.ShiftJis;
            }
            else if (platformId == 3 && encodingId == 3)
            {
                return PdfFontEncoding.Big5;
            }
            else if (platformId == 3 && encodingId == 4)
            {
                return PdfFontEncoding.PRC;
            }
            else if (platformId == 3 && encodingId == 5)
            {
                return PdfFontEncoding.WansungKorean;
            }
            else if (platformId == 3 && encodingId == 6)
            {
                return PdfFontEncoding.JohabKorean;
            }

            return PdfFontEncoding.PlatformDefault;
        }


        /// <summary>
        /// Each call builds a fresh ClientStream over this instance and returns what its ViewLine
        /// gives for the glyph index, so no reader object is kept between glyph requests.
        /// </summary>
        protected override GlyphDefinition EditContext(int glyphIndex)
        {
            ClientStream glyphReader = new ClientStream(this);
            return glyphReader.ViewLine(glyphIndex);
        }
    }
}
