/*
 * Reads an OpenType cmap table from a stream and turns each encoding subtable into a code-to-glyph
 * dictionary on its encoding record. ListWindow reads the version, the record count and every
 * encoding record in sequence. Only then does it seek to each record's subtable, so all record
 * headers are consumed before any seek moves the stream. Formats 0, 2, 4, 6 and 12 fill the
 * record's EncodingMap; any other format leaves the map empty but still stores the format number.
 * BatchBuildLine and ReduceFunction then pick one parsed record by its platform and encoding IDs.
 */
using System;
using Mivoza.Pdf.Core.Encodings;
using System.IO;
using System.ComponentModel;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
    /// <summary>
    /// <para>The OpenType 'cmap' table defines tables that map characters to glyph
    /// indices. At a minimum, 'cmap' SHOULD include a subtable for Unicode
    /// platform, Unicode encoding Platform 0 (Unicode), encoding ID 3 (Unicode 2.0).
    /// </para>
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class OtfCmapTable : OtfTable
    {
        /// <summary>
        /// <para>Table version number (0).
        /// </para>
        /// </summary>
        /// <remarks>
        /// <value>Unsigned 2-byte integer.</value>
        /// </remarks>
        private UInt16 versionNumber;

        /// <summary>
        /// <para>Number of encoding tables that follow.
        /// </para>
        /// </summary>
        /// <remarks>
        /// <value>Unsigned 2-byte integer.</value>
        /// </remarks>
        private UInt16 numberOfTables;

        /// <summary>
        /// <para>The OpenType 'cmap' table maps character codes to glyph indices.
        /// Most OpenType fonts will include a subtable that defines a mapping
        /// from Unicode character codes to the glyph identifiers used in the
        /// font's 'glyf' table. These subtables are identified by a platform
        /// identifier and an encoding identifier.
        /// </para>
        /// </summary>
        private OtfEncodingRecordTable[] tables;

        internal OtfCmapTable()
        {
            tag = 1668112752; // "cmap"
        }

        internal UInt16 UncheckStore

        {
            get { return versionNumber; }

            set { versionNumber = value; }
        }

        /// <summary>
        /// Setting this count does not resize EncodingRecords; the lookup methods loop over the
        /// array's own Length.
        /// </summary>
        internal UInt16 UnregisterAssembly

        {
            get { return numberOfTables; }

            set { numberOfTables = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public OtfEncodingRecordTable[] EncodingRecords

        {
            get { return tables; }

            set { tables = value; }
        }

        /// <summary>
        /// Returns the first record whose platform and encoding IDs both match, or null when none
        /// does. EncodingRecords must be set first, since the loop reads its Length.
        /// </summary>
        internal OtfEncodingRecordTable BatchBuildLine(UInt16 platformId, UInt16 encodingId)
        {
            for (Int32 i = 0; i < tables.Length; i++)
            {
                if (tables[i].PlatformID == platformId)
                {
                    if (tables[i].EncodingID == encodingId)
                    {
                        return tables[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Treats excludedPairs as a flat list of (platform, encoding) pairs, so {3, 1, 0, 3} rules
        /// out (3,1) and (0,3). It returns the first record matching none of them, or null if every
        /// record is excluded. The array needs an even length, because each pair reads index j + 1.
        /// </summary>
        internal OtfEncodingRecordTable ReduceFunction(UInt16[] excludedPairs)
        {
            for (Int32 i = 0; i < tables.Length; i++)
            {
                bool excluded = false;
                for (Int32 j = 0; j < excludedPairs.Length; j += 2)
                {
                    if (tables[i].PlatformID == excludedPairs[j])
                    {
                        if (tables[i].EncodingID == excludedPairs[j + 1])
                        {
                            excluded = true;
                        }
                    }
                }

                if (!excluded)
                {
                    return tables[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the high byte whose subHeaderKeys entry, divided by 8, points at subheader
        /// subHeaderIndex. Subheader 0 always maps to high byte 0, and an index no key points at
        /// also returns 0. For example, subHeaderKeys[0x81] = 8 gives subheader 1, so
        /// FindHighByte(keys, 1) returns 0x81 unless a lower byte also has key 8.
        /// </summary>
        private static Int32 FindHighByte(UInt16[] subHeaderKeys, Int32 subHeaderIndex)
        {
            if (subHeaderIndex == 0)
            {
                return 0;
            }

            for (Int32 i = 0; i < subHeaderKeys.Length; i++)
            {
                if (subHeaderKeys[i] / 8 == subHeaderIndex)
                {
                    return i;
                }
            }

            return 0;
        }

        internal static OtfCmapTable ListWindow(Stream stream, UInt32 length)
        {
            Int64 position = stream.Position;

            // Subtable offsets in the encoding records are added to this position, so it is
            // captured before any field is read.
            Int64 tableStart = position;

            OtfCmapTable table = new OtfCmapTable();
            // The bounds check runs only when a length is given; with zero, IsValid is left as it
            // is.
            if (length > 0)
            {
                table.IsValid = tableStart + length <= stream.Length;
            }

            // Each read gets isValid by reference, so the reader can change the flag as it goes.
            table.versionNumber = DisposeBitmap(stream, ref table.isValid);
            table.numberOfTables = DisposeBitmap(stream, ref table.isValid);

            table.tables = new OtfEncodingRecordTable[table.numberOfTables];

            for (Int32 recordIndex = 0; recordIndex < table.numberOfTables; recordIndex++)
            {
                // Records are read back to back with a zero length, so none of them checks its own
                // bounds.
                table.tables[recordIndex] = OtfEncodingRecordTable.ListWindow(stream, 0);
            }

            for (Int32 recordIndex = 0; recordIndex < table.EncodingRecords.Length; recordIndex++)
            {
                if (table.EncodingRecords[recordIndex].FreeWindow < 0)
                {
                    continue;
                }
                // A record whose offset reaches the stream length is skipped and keeps an empty
                // map.
                if (table.EncodingRecords[recordIndex].FreeWindow >= stream.Length)
                {
                    continue;
                }

                stream.Seek(tableStart + table.EncodingRecords[recordIndex].FreeWindow, SeekOrigin.Begin);

                // The format number is stored before the switch, so a record with an unhandled
                // format still reports it.
                table.EncodingRecords[recordIndex].ReduceDialog = DisposeBitmap(stream, ref table.isValid);

                switch (table.EncodingRecords[recordIndex].ReduceDialog)
                {
                    case 0:

                        // Format 0 holds one glyph value per code 0 to 255, each read with
                        // EnableBuilder. The length field is read only to advance the stream.
                        UInt16 length0 = DisposeBitmap(stream, ref table.isValid); //length

                        table.EncodingRecords[recordIndex].DetachPath = DisposeBitmap(stream, ref table.isValid);

                        for (UInt16 code = 0; code < 256; code++)
                        {
                            table.EncodingRecords[recordIndex].EncodingMap[code] = EnableBuilder(stream, ref table.isValid);
                        }

                        break;

                    case 2:
                        // high-byte mapping
                        UInt16 length2 = DisposeBitmap(stream, ref table.isValid); //length

                        table.EncodingRecords[recordIndex].DetachPath = DisposeBitmap(stream, ref table.isValid);

                        // There is one key per possible high byte; dividing a key by 8 gives a
                        // subheader index, and the largest index fixes how many subheaders follow.
                        UInt16[] subHeaderKeys = new UInt16[256];

                        Int32 maxSubHeaderIndex = 0;

                        for (Int32 i = 0; i < subHeaderKeys.Length; i++)
                        {
                            subHeaderKeys[i] = DisposeBitmap(stream, ref table.isValid);

                            maxSubHeaderIndex = Math.Max(maxSubHeaderIndex, subHeaderKeys[i] / 8);
                        }

                        // Parallel arrays hold one entry per subheader, index 0 through
                        // maxSubHeaderIndex.
                        UInt16[] firstCodeValues = new UInt16[maxSubHeaderIndex + 1];
                        UInt16[] entryCountValues = new UInt16[maxSubHeaderIndex + 1];
                        Int16[] idDeltaValues = new Int16[maxSubHeaderIndex + 1];
                        UInt16[] idRangeOffsetValues = new UInt16[maxSubHeaderIndex + 1];
                        Int64[] idRangeOffsetPositions = new Int64[maxSubHeaderIndex + 1];

                        for (Int32 p = 0; p <= maxSubHeaderIndex; p++)
                        {
                            firstCodeValues[p] = DisposeBitmap(stream, ref table.isValid); //firstCode
                            entryCountValues[p] = DisposeBitmap(stream, ref table.isValid); //entryCount
                            idDeltaValues[p] = DisposeBookmark(stream, ref table.isValid); //idDelta

                            // idRangeOffset counts from its own field, so the position just before
                            // reading it is kept for the seek below.
                            idRangeOffsetPositions[p] = stream.Position;

                            idRangeOffsetValues[p] = DisposeBitmap(stream, ref table.isValid); //idRangeOffset
                        }

                        for (Int32 p = 0; p <= maxSubHeaderIndex; p++)
                        {
                            Int32 startCode = firstCodeValues[p];
                            // Jumps to this subheader's first glyph value, idRangeOffset bytes
                            // past the position of its own idRangeOffset field.
                            stream.Seek(idRangeOffsetPositions[p] + idRangeOffsetValues[p], SeekOrigin.Begin);

                            for (Int32 entry = 0; entry < entryCountValues[p]; entry++)
                            {
                                // Example: high byte 0x81, firstCode 0x40 and entry 2 give code
                                // 0x8142. Subheader 0 uses high byte 0, giving one-byte codes.
                                Int32 charCode = (FindHighByte(subHeaderKeys, p) << 8) + (startCode + entry);
                                Int32 rawGlyphId = DisposeBitmap(stream, ref table.isValid);
                                // A raw value of 0 stays 0; any other gets idDelta added modulo
                                // 65536. So raw 10 with delta -3 gives 7, and raw 2 with delta -5
                                // gives 65533.
                                Int32 glyphId = rawGlyphId == 0 ? 0 : (rawGlyphId + idDeltaValues[p] + 65536) % 65536;

                                table.EncodingRecords[recordIndex].EncodingMap[(UInt16)charCode] = glyphId;
                            }
                        }

                        break;

                    case 4:
                        // segmented-mapping-to-delta
                        Int32 lengthx = DisposeBitmap(stream, ref table.isValid);

                        table.EncodingRecords[recordIndex].DetachPath = DisposeBitmap(stream, ref table.isValid);

                        // The field read here is twice the segment count, so halving it gives the
                        // number of segments that sizes every array below.
                        UInt16 twoSegCount = (UInt16)(DisposeBitmap(stream, ref table.isValid) / 2);

                        // The binary-search fields are read only to advance the stream;
                        // entrySelector is discarded.
                        UInt16 searchRange = DisposeBitmap(stream, ref table.isValid);
                        DisposeBitmap(stream, ref table.isValid); //entrySelector
                        UInt16 rangeShift = DisposeBitmap(stream, ref table.isValid);

                        // endCodes, firstCodes, idDeltas, idRangeOffsets, glyphIndexArrays
                        UInt16[] firstCodes = new UInt16[twoSegCount];
                        UInt16[] endCodes = new UInt16[twoSegCount];
                        Int32[] idDeltas = new Int32[twoSegCount];
                        UInt16[] idRangeOffsets = new UInt16[twoSegCount];

                        // endCodes come first, then a pad field, then the start codes, deltas and
                        // range offsets, in the order the subtable stores them.
                        for (Int32 p = 0; p < twoSegCount; p++)
                        {
                            endCodes[p] = DisposeBitmap(stream, ref table.isValid);
                        }

                        UInt16 reservedPad = DisposeBitmap(stream, ref table.isValid);

                        UInt16 glyphIndexArraysCount = 0;

                        for (Int32 p = 0; p < twoSegCount; p++)
                        {
                            firstCodes[p] = DisposeBitmap(stream, ref table.isValid);
                            if (endCodes[p] != 0xFFFF)
                            {
                                glyphIndexArraysCount += (UInt16)(endCodes[p] - firstCodes[p] + 1);
                            }
                        }

                        for (Int32 p = 0; p < twoSegCount; p++)
                        {
                            idDeltas[p] = DisposeBookmark(stream, ref table.isValid);
                        }

                        for (Int32 p = 0; p < twoSegCount; p++)
                        {
                            idRangeOffsets[p] = (UInt16)DisposeBitmap(stream, ref table.isValid);
                        }

                        // What remains after 16 bytes of fixed fields and the four per-segment
                        // arrays is the glyph index array. For length 56 and 4 segments that is 56
                        // - 48 = 8 bytes, or 4 entries; a negative remainder is clamped to 0.
                        lengthx = lengthx - ((twoSegCount * 8) + 16);

                        if (lengthx <= 0)
                        {
                            lengthx = 0;
                        }

                        UInt16[] glyphIndexArray = new UInt16[lengthx / 2];

                        for (Int32 p = 0; p < glyphIndexArray.Length; p++)
                        {
                            glyphIndexArray[p] = DisposeBitmap(stream, ref table.isValid);
                        }

                        Int32 index = 0;

                        for (Int32 p = 0; p < twoSegCount; p++)
                        {
                            // A segment ending at 0xFFFF is skipped, which also keeps the UInt16
                            // counter below from wrapping past its end.
                            if (endCodes[p] != 0xFFFF)
                            {
                                for (UInt16 i = firstCodes[p]; i <= endCodes[p]; i++)
                                {
                                    UInt16 gid = 0x0000;

                                    // A nonzero range offset means the glyph comes from
                                    // glyphIndexArray rather than from the code itself.
                                    if (idRangeOffsets[p] > 0)
                                    {
                                        // Converts the byte offset counted from this segment's
                                        // idRangeOffset entry into an index into glyphIndexArray,
                                        // which starts segmentCount - p entries after that entry.
                                        // With 2 segments, p = 0, offset 4 and the segment's first
                                        // code, the index is (4 + 2) / 2 - 3 + 0 = 0.
                                        Int32 gidIndex = (((idRangeOffsets[p]
                                                            + ((p + 1) * 2)) / 2) - (twoSegCount + 1)
                                                             + (i - firstCodes[p])) % 0x10000;

                                        // An index outside the array leaves the glyph at 0. A
                                        // found glyph of 0 stays 0; any other gets the segment's
                                        // delta.
                                        if (gidIndex >= 0 && gidIndex < glyphIndexArray.Length)
                                        {
                                            gid = glyphIndexArray[gidIndex];
                                            if (gid != 0)
                                            {
                                                gid = (UInt16)((gid + idDeltas[p]) % 0x10000);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a range offset the glyph is the code plus delta,
                                        // wrapped to 16 bits by the UInt16 cast; code 65 with
                                        // delta -29 gives glyph 36.
                                        gid = (UInt16)((i + idDeltas[p]) % 0x10000);
                                    }

                                    table.EncodingRecords[recordIndex].EncodingMap[i] = gid;

                                    // Codes 0xF001 to 0xF8FF are also entered under their low byte
                                    // if no entry exists for it yet, so 0xF041 also fills key
                                    // 0x41.
                                    if (i >= 0xF001)
                                    {
                                        if (i < 0xF900)
                                        {
                                            UInt16 gid255 = (UInt16)(i & 0xFF);
                                            if (!table.EncodingRecords[recordIndex].EncodingMap.ContainsKey(gid255))
                                            {
                                                table.EncodingRecords[recordIndex].EncodingMap[gid255] = gid;
                                            }
                                        }
                                    }

                                    index++;
                                }
                            }
                        }

                        break;

                    case 6:
                        // Format 6 maps entryCount consecutive codes, starting at firstCode, to
                        // the glyph values that follow, one per code.
                        UInt16 length6 = DisposeBitmap(stream, ref table.isValid); //length

                        table.EncodingRecords[recordIndex].DetachPath = DisposeBitmap(stream, ref table.isValid);

                        UInt16 firstCode = DisposeBitmap(stream, ref table.isValid);
                        UInt16 entryCount = DisposeBitmap(stream, ref table.isValid);

                        for (UInt16 j = 0; j < entryCount; j++)
                        {
                            table.EncodingRecords[recordIndex].EncodingMap[(UInt16)(j + firstCode)] = DisposeBitmap(stream, ref table.isValid);
                        }

                        break;

                    case 12:

                        // Format 12 opens with a reserved field, then length, language and group
                        // count, the last three read with SortToolbox.
                        DisposeBitmap(stream, ref table.isValid);//reserved

                        UInt32 length12 = SortToolbox(stream, ref table.isValid);
                        // A zero length skips the groups entirely.
                        if (length12 > 0)
                        {
                            UInt32 language = SortToolbox(stream, ref table.isValid); //language
                            UInt32 numGroups = SortToolbox(stream, ref table.isValid);

                            for (UInt32 group = 0; group < (long)numGroups; group++)
                            {
                                UInt32 startCharCode = SortToolbox(stream, ref table.isValid);
                                UInt32 endCharCode = SortToolbox(stream, ref table.isValid);
                                Int32 lastCode = (Int32)endCharCode;
                                UInt32 startGlyphID = SortToolbox(stream, ref table.isValid);
                                Int32 glyphIndex = (Int32)startGlyphID;
                                // Each group maps a run of codes to consecutive glyphs. Start
                                // 0x41, end 0x43 and glyph 10 give 0x41 to 10, 0x42 to 11 and 0x43
                                // to 12; Int32 keys let codes above 0xFFFF in.
                                for (Int32 i = (Int32)startCharCode; i <= lastCode; i++)
                                {
                                    table.EncodingRecords[recordIndex].EncodingMap[i] = glyphIndex;
                                    glyphIndex = glyphIndex + 1;
                                }
                            }
                        }

                        break;
                }
            }

            return table;
        }
    }
}
