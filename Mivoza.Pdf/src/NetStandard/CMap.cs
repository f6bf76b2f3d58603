/*
 * Builds and queries a map from character codes of up to two bytes to CIDs or UTF-16 text, in the
 * form a PDF CMap stream describes. Parse reads a stream's codespace, cid and bf sections into
 * code ranges, CreateIdentity builds a map that gives each code back unchanged, and LoadPredefined
 * picks a named map, most of them read from resource files. Ranges either hold a base value
 * directly or point into the shared m_values list, which stores lookup tables and counted text
 * sequences. SortRanges must run after all ranges are added, because it orders them for the binary
 * search in MapCharCode and folds neighbours together. GetCodespaceLength splits a byte string
 * into codes by the codespace ranges, and MapCharCode turns each code into a CID or text units,
 * falling back to the map in Next when no range holds the code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    internal partial class CMap
    {
        /// <summary>
        /// LoadServed sets this to the bare file name and CreateIdentity to "Identity-H" or
        /// "Identity-V"; Parse leaves it null.
        /// </summary>
        string m_name;
        /// <summary>
        /// Both MapCharCode overloads consult this map when no range of this map holds a code, so
        /// maps can be chained; null ends the chain.
        /// </summary>
        CMap m_next;
        /// <summary>
        /// False after the constructor until Parse, LoadServed or CreateIdentity sets it.
        /// </summary>
        bool m_isHorizontal;

        /// <summary>
        /// GetCodespaceLength tests these in list order to decide how many bytes form one code.
        /// </summary>
        List<CodespaceRange> m_codespaceList;
        /// <summary>
        /// MapCharCode's binary search needs these ordered and compacted by SortRanges, so a range
        /// added afterwards is not reliably found until SortRanges runs again.
        /// </summary>
        List<CMapCodeRange> m_ranges;
        /// <summary>
        /// Shared store for Table ranges, one value per code, and Sequence ranges, a count followed
        /// by that many units; the Value of such a range is an index into it.
        /// </summary>
        List<ushort> m_values;

        /// <summary>
        /// The lists start empty, with no name, no next map and IsHorizontal false, until a factory
        /// method sets them.
        /// </summary>
        internal CMap()
        {
            m_codespaceList = new List<CodespaceRange>();
            m_ranges = new List<CMapCodeRange>();
            m_values = new List<ushort>();
        }

        internal string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        internal CMap Next
        {
            get { return m_next; }
            set { m_next = value; }
        }

        internal bool IsHorizontal
        {
            get { return m_isHorizontal; }
            set { m_isHorizontal = value; }
        }

        /// <summary>
        /// Returns the live list, so entries a caller adds take part in GetCodespaceLength at once.
        /// </summary>
        internal List<CodespaceRange> CodespaceList
        {
            get { return m_codespaceList; }
        }

        /// <summary>
        /// Returns the live list; ranges added through it skip AddRange's splitting into spans of
        /// at most 0x3FFF.
        /// </summary>
        internal List<CMapCodeRange> Ranges
        {
            get { return m_ranges; }
        }

        internal List<ushort> Values
        {
            get { return m_values; }
        }
        /// <summary>
        /// The cap of 65536 entries keeps every index within 0..65535, so it fits the ushort Value
        /// of a range that points here. Once full it adds nothing and returns false, and callers
        /// then keep ranges unmerged.
        /// </summary>
        bool AddValue(ushort value)
        {
            if (m_values.Count >= 65536)
                return false;
            m_values.Add(value);
            return true;
        }

        internal void AddRange(ushort start, ushort end, CMapRangeKind valueKind,
                               ushort codespaceValue)
        {
            // Reversed bounds add nothing.
            if (start > end)
                return;

            // Longer spans are cut in two recursively. The second half starts at the first half's
            // last code, with its value moved by the same 0x3FFF, so that code gets one value from
            // either half. For example, 0..65535 at value 0 gives 0..16383 at 0 and 16383..65535
            // at 16383, which is cut again.
            if (end - start > 0x3FFF)
            {
                AddRange(start, (ushort)(start + 0x3FFF), valueKind, codespaceValue);
                AddRange((ushort)(start + 0x3FFF), end, valueKind, (ushort)(codespaceValue + 0x3FFF));
                return;
            }

            CMapCodeRange range = new CMapCodeRange();
            range.Start = start;
            // Length is the count of codes minus one, so a single code has Length 0.
            range.Length = (ushort)(end - start);
            range.Kind = valueKind;
            // For Single and Range this is the value of Start; for Table and Sequence it is an
            // index into m_values.
            range.Value = codespaceValue;

            m_ranges.Add(range);
        }

        internal void AddCidRange(ushort start, ushort end, ushort cidValue)
        {
            // A one-code span is stored with the Single kind and a longer span with
            // Range. SortRanges uses the kind to decide which neighbours it may merge.
            AddRange(start, end,
                     end - start == 0
                     ? CMapRangeKind.Single
                     : CMapRangeKind.Range, cidValue);
        }

        /// <summary>
        /// Maps the codes start..end to UTF-16 text given big-endian in text[0..size), its last
        /// unit counting up from code to code as a bfrange does. Text of one unit becomes a cid
        /// range; longer text goes into m_values as its unit count followed by the units, which
        /// the Sequence kind reads back.
        /// </summary>
        internal void AddText(ushort start, ushort end, byte[] text, int size)
        {
            // Two bytes make one UTF-16 unit; an odd trailing byte is dropped.
            int units = size / 2;
            if (units <= 1)
            {
                // One unit needs no m_values entries. ReadCode takes one or two bytes and gives 0
                // for any other size.
                AddCidRange(start, end, ReadCode(text, size));
                return;
            }
            for (int code = start; code <= end; code++)
            {
                // Each code needs its units plus one count slot. Once they would pass the 65536
                // cap, the remaining codes are left unmapped.
                if (m_values.Count + units + 1 > 65536)
                    return;
                // The index is taken before the count is written, so the range points at the
                // count.
                ushort index = (ushort)m_values.Count;
                AddValue((ushort)units);
                for (int i = 0; i < units; i++)
                    AddValue((ushort)(256 * text[2 * i] + text[2 * i + 1] + (i == units - 1 ? code - start : 0)));
                // Each code gets its own one-code Sequence range, which SortRanges never merges.
                AddRange((ushort)code, (ushort)code, CMapRangeKind.Sequence, index);
            }
        }

        internal void SortRanges()
        {
            if (m_ranges.Count <= 1)
                return;

            // CompareByStart gives the order that MapCharCode's binary search and the neighbour
            // tests below rely on.
            m_ranges.Sort(new System.Comparison<CMapCodeRange>(CMapCodeRange.CompareByStart));

            // Compaction happens in place. j indexes the last kept range, the one later ranges may
            // fold into. Each curr is either folded into prev, continuing without moving j, or
            // copied to slot j+1.
            int j = 0;
            for (int k = 1; k < m_ranges.Count; k++)
            {
                CMapCodeRange prev = m_ranges[j];
                CMapCodeRange curr = m_ranges[k];
                if (curr.Kind == CMapRangeKind.Sequence)
                {
                    m_ranges[++j] = m_ranges[k];
                    continue;
                }
                // Only a range whose first code directly follows prev's last code can fold; a gap
                // or an overlap keeps both ranges.
                if (prev.End + 1 != curr.Start)
                {
                    m_ranges[++j] = m_ranges[k];
                    continue;
                }
                // True when curr's value equals what prev would give for the code after its end.
                // Example: prev maps 0x10 to 5 and curr maps 0x11..0x14 from 6; 0+5+1 is 6, so
                // prev becomes a Range of Length 4, and 0x13 still gives 3+5 = 8.
                if (prev.End - prev.Start + prev.Value + 1 == curr.Value)
                {
                    if (prev.Kind == CMapRangeKind.Single || prev.Kind == CMapRangeKind.Range)
                    {
                        // Folding stops at the 0x3FFF span limit that AddRange keeps.
                        if (curr.End - prev.Start <= 0x3FFF)
                        {
                            // Two contiguous runs become one Range range, so the value
                            // stays the code offset plus the base value.
                            prev.Kind = CMapRangeKind.Range;
                            prev.Length = (ushort)(curr.End - prev.Start);
                            continue;
                        }
                    }
                    // A Single next to a Table extends the table in the same way as in the else
                    // branch below.
                    if (prev.Kind == CMapRangeKind.Table)
                    {
                        if (curr.Kind == CMapRangeKind.Single)
                        {
                            if (curr.End - prev.Start <= 0x3FFF)
                            {
                                // curr's value is appended after the existing entries, and
                                // MapCharCode reads it at prev.Value plus the code's offset from
                                // prev.Start. If m_values is full, curr stays a range of its own.
                                if (AddValue(curr.Value))
                                {
                                    prev.Length = (ushort)(curr.End - prev.Start);
                                    continue;
                                }
                                else
                                {
                                    m_ranges[++j] = m_ranges[k];
                                    continue;
                                }
                            }
                        }
                    }
                    // A Range after a Table keeps its own range, since a table holds one value per
                    // code.
                    if (prev.Kind == CMapRangeKind.Table)
                    {
                        if (curr.Kind == CMapRangeKind.Range)
                        {
                            m_ranges[++j] = m_ranges[k];
                            continue;
                        }
                    }
                }
                else
                {
                    // Neighbouring single codes whose values do not continue each other become a
                    // two-entry Table. Example: 0x20→7 and 0x21→3 append 7 and 3 at indices n and
                    // n+1. prev gets Length 1 and Value n, and 0x21 then reads m_values[1+n],
                    // which is 3.
                    if (prev.Kind == CMapRangeKind.Single)
                    {
                        if (curr.Kind == CMapRangeKind.Single)
                        {
                            if (AddValue(prev.Value) && AddValue(curr.Value))
                            {
                                prev.Kind = CMapRangeKind.Table;
                                prev.Length = (ushort)(curr.End - prev.Start);
                                prev.Value = (ushort)(m_values.Count - 2);
                                continue;
                            }
                            else
                            {
                                m_ranges[++j] = m_ranges[k];
                                continue;
                            }
                        }
                    }
                    if (prev.Kind == CMapRangeKind.Table)
                    {
                        if (curr.Kind == CMapRangeKind.Single)
                        {
                            if (curr.End - prev.Start <= 0x3FFF)
                            {
                                if (AddValue(curr.Value))
                                {
                                    prev.Length = (ushort)(curr.End - prev.Start);
                                    continue;
                                }
                                else
                                {
                                    m_ranges[++j] = m_ranges[k];
                                    continue;
                                }
                            }
                        }
                    }
                }
                // Any other pair keeps curr as a separate range.
                m_ranges[++j] = m_ranges[k];
            }

            // Drops the slots beyond j that compaction left behind.
            m_ranges.RemoveRange(j + 1, m_ranges.Count - j - 1);
        }

        /// <summary>
        /// Builds a big-endian code from up to four bytes at offset, one byte at a time. After each
        /// byte it tests the codespace ranges of that byte count, and the first hit returns the
        /// code with its byte count. Example: bytes 81 40 with a one-byte range 00..80 and a
        /// two-byte range 8140..9FFC: 0x81 misses, 0x8140 hits, and matchedCount is 2.
        /// </summary>
        internal int GetCodespaceLength(byte[] charCodes, int offset, out int matchedCount)
        {
            int result = 0;
            // Near the end of the array fewer bytes are read; at or past the end the count is zero
            // or negative, so the loop is skipped.
            int count = Math.Min(charCodes.Length - offset, 4);

            for (int i = 0; i < count; i++)
            {
                result = (result << 8) | charCodes[i + offset];

                for (int j = 0; j < m_codespaceList.Count; j++)
                {
                    CodespaceRange item = m_codespaceList[j];
                    if (item.ByteCount == (i + 1))
                    {
                        if (result >= item.Low)
                        {
                            if (result <= item.High)
                            {
                                matchedCount = i + 1;
                                return result;
                            }
                        }
                    }
                }
            }

            // With no match the caller is told to step one byte, and the code is 0.
            matchedCount = 1;
            return 0;
        }

        /// <summary>
        /// Binary search over the sorted ranges, returning a CID, a table value or -1.
        /// </summary>
        internal int MapCharCode(int charCode)
        {
            int left = 0;
            int right = m_ranges.Count - 1;

            while (left <= right)
            {
                int mid = (left + right) >> 1;
                if (charCode < m_ranges[mid].Start)
                {
                    right = mid - 1;
                }
                else
                {
                    if (charCode > m_ranges[mid].End)
                    {
                        left = mid + 1;
                    }
                    else
                    {
                        // The code's offset from the range start is added to the range's base
                        // value. For Single and Range this is the CID itself; for Table it is an
                        // index.
                        int cid = charCode - m_ranges[mid].Start + m_ranges[mid].Value;
                        switch (m_ranges[mid].Kind)
                        {
                            case CMapRangeKind.Table:
                                // For Table the offset is an index into m_values and is
                                // bounds-checked before it is read.
                                if (cid < 0 || cid >= m_values.Count)
                                    return -1;
                                return m_values[cid];

                            // Text of several units cannot be returned as one int; the overload
                            // that fills cids returns it.
                            case CMapRangeKind.Sequence:
                                return -1;

                            default:
                                return cid;
                        }
                    }
                }
            }

            // Only codes that no range of this map holds go on to the next map. A code found here
            // as a Sequence, or with a Table index out of bounds, ends with -1.
            if (m_next != null)
                return m_next.MapCharCode(charCode);

            return -1;
        }

        /// <summary>
        /// Writes the result into cids and returns how many entries it wrote, or 0 when the code is
        /// unmapped or its data does not fit. The Table and default cases write cids[0] with no
        /// length check, so cids needs at least one slot.
        /// </summary>
        internal int MapCharCode(int charCode, int[] cids)
        {
            int left = 0;
            int right = m_ranges.Count - 1;

            while (left <= right)
            {
                int mid = (left + right) >> 1;
                if (charCode < m_ranges[mid].Start)
                {
                    right = mid - 1;
                }
                else
                {
                    if (charCode > m_ranges[mid].End)
                    {
                        left = mid + 1;
                    }
                    else
                    {
                        int cid = charCode - m_ranges[mid].Start + m_ranges[mid].Value;
                        switch (m_ranges[mid].Kind)
                        {
                            case CMapRangeKind.Table:
                                if (cid < 0 || cid >= m_values.Count)
                                    return 0;
                                cids[0] = m_values[cid];
                                return 1;

                            case CMapRangeKind.Sequence:
                                // For a Sequence, Value points at the count that AddText wrote,
                                // and the units follow it.
                                int firstValueIndex = m_ranges[mid].Value;
                                if (firstValueIndex >= m_values.Count)
                                    return 0;
                                int digitCount = m_values[firstValueIndex];
                                // Both cids and m_values must hold every unit. The last unit sits
                                // at firstValueIndex + digitCount, so that index must be below the
                                // count. Example: m_values[4..6] holding 2, 0x0066, 0x0069 gives
                                // cids {0x0066, 0x0069} and a return of 2.
                                if (digitCount > cids.Length || firstValueIndex + digitCount >= m_values.Count)
                                    return 0;
                                for (int i = 0; i < digitCount; ++i)
                                    cids[i] = m_values[firstValueIndex + i + 1];

                                return m_values[firstValueIndex];

                            default:
                                cids[0] = cid;
                                return 1;
                        }
                    }
                }
            }

            // As in the other overload, only codes unheld by any range here reach the next map.
            if (m_next != null)
                return m_next.MapCharCode(charCode, cids);

            return 0;
        }

        internal static CMap CreateIdentity(bool horizontal, int id)
        {
            CMap result = new CMap();

            result.m_name = "Identity-" + (horizontal ? "H" : "V");
            result.m_isHorizontal = horizontal;
            // id goes in the position where Parse passes the low code's byte length; the bounds
            // cover every 16-bit code.
            result.CodespaceList.Add(new CodespaceRange((ushort)id, 0, 65535));
            // AddRange splits this one Range into pieces whose values equal their start codes, so
            // each code maps to itself. For example, 20000 falls in 16383..32766 at value 16383
            // and gives 20000.
            result.AddCidRange(0, 65535, 0);
            // Orders the pieces for MapCharCode.
            result.SortRanges();

            return result;
        }

        /// <summary>
        /// Reads tokens from the decoded stream and tracks which begin/end section is open. Tokens
        /// outside a section are ignored. Reading stops when the parser returns a negative size or
        /// the EndOfFile kind.
        /// </summary>
        internal static CMap Parse(PdfCosStream cmapStream)
        {
            CMap result = new CMap();

            // Parse always marks the map horizontal.
            result.m_isHorizontal = true;

            // Holds one token at a time; the next token overwrites it.
            byte[] buffer = new byte[16384];

            bool begincidchar = false;
            bool begincidrange = false;
            bool begincodespacerange = false;
            bool beginbfchar = false;
            bool beginbfrange = false;

            PdfBlockStream blockStr = cmapStream.DecodedStream as PdfBlockStream;
            bool eof = false;
            int size = 0;

            // Counts the slots of parseValues filled for the entry in progress. Each operand token
            // takes two slots, its code and its byte size, so an entry uses at most six of the
            // 128.
            int valCount = 0;
            ushort[] parseValues = new ushort[128];
            PdfTokenizer parser = new PdfTokenizer(blockStr);

            PdfObjectTokenType kind = PdfObjectTokenType.EndOfFile;

            while (!eof)
            {
                size = parser.ReadToken(buffer, out kind);
                if (size < 0 || kind == PdfObjectTokenType.EndOfFile)
                {
                    eof = true;
                    break;
                }

                // Tokens are decoded as UTF-8 and trimmed for comparison with the section
                // keywords; operand tokens fall through to default.
                string cmd = Encoding.UTF8.GetString(buffer, 0, size).Trim();
                switch (cmd)
                {
                    case "begincodespacerange":
                        begincodespacerange = true;
                        // Each begin keyword resets valCount, so operands left from an earlier
                        // section do not shift the new entries; end keywords only close the
                        // section.
                        valCount = 0;
                        break;
                    case "endcodespacerange":
                        begincodespacerange = false;
                        break;
                    case "begincidchar":
                        begincidchar = true;
                        valCount = 0;
                        break;
                    case "begincidrange":
                        begincidrange = true;
                        valCount = 0;
                        break;
                    case "endcidchar":
                        begincidchar = false;
                        break;
                    case "endcidrange":
                        begincidrange = false;
                        break;
                    case "beginbfchar":
                        beginbfchar = true;
                        valCount = 0;
                        break;
                    case "beginbfrange":
                        beginbfrange = true;
                        valCount = 0;
                        break;
                    case "endbfchar":
                        beginbfchar = false;
                        break;
                    case "endbfrange":
                        beginbfrange = false;
                        break;
                    default:
                        {
                            if (begincodespacerange)
                            {
                                // Two code tokens, low and high, make one codespace range.
                                // Example: tokens 81 40 and 9F FC give {0x8140, 2, 0x9FFC, 2} and
                                // CodespaceRange(2, 0x8140, 0x9FFC).
                                parseValues[valCount++] = ReadCode(buffer, size);
                                parseValues[valCount++] = (ushort)size;
                                if (valCount == 4)
                                {
                                    result.CodespaceList.Add(new CodespaceRange(parseValues[1], parseValues[0], parseValues[2]));
                                    valCount = 0;
                                }
                            }
                            else if (begincidchar || begincidrange)
                            {
                                // Tokens of the String kind are read as raw bytes, and all
                                // others as decimal text.
                                if (kind == PdfObjectTokenType.String)
                                    parseValues[valCount++] = ReadCode(buffer, size);
                                else
                                    parseValues[valCount++] = (ushort)ParseDecimal(buffer, size);

                                // For a decimal token, the size slot holds its digit count.
                                parseValues[valCount++] = (ushort)size;
                                if (valCount == 4)
                                {
                                    if (begincidchar)
                                    {
                                        // One cidchar entry becomes a range of a single code.
                                        // Codes of more than two bytes do not fit the map's
                                        // 16-bit codes, so their entries are skipped.
                                        if (parseValues[1] <= 2)
                                            result.AddRange(parseValues[0], parseValues[0], CMapRangeKind.Single, parseValues[2]);
                                        valCount = 0;
                                    }
                                    else if (!begincidrange)
                                        valCount = 0;
                                }
                                // A cidrange entry is a low code, a high code and the first CID.
                                // Example: codes 00 20 and 00 7E with 1 give AddRange(0x20, 0x7E,
                                // Range, 1), so 0x21 maps to 2.
                                if (valCount == 6)
                                {
                                    if (begincidrange && parseValues[1] <= 2)
                                    {
                                        result.AddRange(parseValues[0], parseValues[2], CMapRangeKind.Range, parseValues[4]);
                                    }
                                    valCount = 0;
                                }
                            }
                            else if (beginbfchar || beginbfrange)
                            {
                                // A bfchar entry is a code and its UTF-16 text, a bfrange entry
                                // two codes and the text of the first; the text is the last token.
                                parseValues[valCount++] = ReadCode(buffer, size);
                                parseValues[valCount++] = (ushort)size;
                                // buffer still holds the token just read, so AddText takes the
                                // text straight from it; a bfchar passes its one code as both
                                // start and end.
                                if (valCount == (beginbfchar ? 4 : 6))
                                {
                                    result.AddText(parseValues[0], beginbfchar ? parseValues[0] : parseValues[2], buffer, size);
                                    valCount = 0;
                                }
                            }
                        }
                        break;
                }
            }

            // Sorting runs once, after every section has been read.
            result.SortRanges();

            return result;
        }
        /// <summary>
        /// Reads one whitespace-separated token byte by byte. Leading spaces, LF, CR and tabs are
        /// skipped. The token ends at the next such byte, which is consumed, at the end of the
        /// stream, or when buffer is full. Returns its length, which is 0 when only whitespace or
        /// nothing was left.
        /// </summary>
        static int ReadToken(Stream str, byte[] buffer)
        {
            int i = 0;
            int val = 0;
            bool valueParsed = false;

            while (i < buffer.Length)
            {
                val = str.ReadByte();
                if (val == -1)
                    break;

                if (val == 0x20 || val == 0x0A || val == 0x0D || val == 0x09)
                {
                    if (valueParsed)
                        break;
                    continue;
                }

                buffer[i++] = (byte)val;
                valueParsed = true;
            }

            return i;
        }
        /// <summary>
        /// Returns the big-endian value of one or two bytes: size 1 gives buffer[0], and size 2
        /// gives 256*b0+b1, so 81 40 gives 33088. Any other size gives 0.
        /// </summary>
        static ushort ReadCode(byte[] buffer, int size)
        {
            ushort result = 0;
            if (size == 1)
            {
                result = buffer[0];
            }
            else
            {
                if (size == 2)
                {
                    result = (ushort)(256 * buffer[0] + buffer[1]);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads ASCII digits from last to first, adding each byte less 48 times a growing power of
        /// ten. "123" gives 3 + 20 + 100 = 123, and size 0 gives 0.
        /// </summary>
        static int ParseDecimal(byte[] buffer, int size)
        {
            int mult = 1;
            int value = 0;

            for (int i = size - 1; i >= 0; --i)
            {
                value += (buffer[i] - 48) * mult;
                mult = mult * 10;
            }

            return value;
        }

        /// <summary>
        /// Reads a predefined CMap from the Adobe CMap resources served on this machine: the
        /// folder named by MIVOZA_PDF_CMAP_DIR, by default poppler-data's /usr/share/poppler/cMap,
        /// holds them as &lt;Registry-Ordering&gt;/&lt;name&gt;.
        /// </summary>
        static CMap LoadServed(string ordering, string name)
        {
            // The variable is read on every load; when it is empty or unset, the default folder is
            // used.
            string folder = Environment.GetEnvironmentVariable("MIVOZA_PDF_CMAP_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = "/usr/share/poppler/cMap";

            PdfCosStream cmapStream = new PdfCosStream();
            // File.OpenRead throws when the file or folder is missing, and the exception reaches
            // the caller of LoadPredefined.
            using (FileStream file = File.OpenRead(Path.Combine(folder, ordering, name)))
                cmapStream.InternalStream = new PdfBlockStream(file);

            CMap result = Parse(cmapStream);
            // The name is the bare file name, without the leading slash that LoadPredefined's
            // names carry.
            result.Name = name;
            result.IsHorizontal = true;
            return result;
        }

        /// <summary>
        /// Each loader names the ordering folder and the file for one predefined map.
        /// </summary>
        static CMap LoadAdobeGb1Ucs2() { return LoadServed("Adobe-GB1", "Adobe-GB1-UCS2"); }
        static CMap LoadUniCnsUtf16H() { return LoadServed("Adobe-CNS1", "UniCNS-UTF16-H"); }
        static CMap LoadUniJisUtf16H() { return LoadServed("Adobe-Japan1", "UniJIS-UTF16-H"); }
        static CMap LoadAdobeJapan1Ucs2() { return LoadServed("Adobe-Japan1", "Adobe-Japan1-UCS2"); }
        static CMap LoadAdobeKorea1Ucs2() { return LoadServed("Adobe-Korea1", "Adobe-Korea1-UCS2"); }
        static CMap Load83pvRksjH() { return LoadServed("Adobe-Japan1", "83pv-RKSJ-H"); }
        static CMap Load90msRksjH() { return LoadServed("Adobe-Japan1", "90ms-RKSJ-H"); }
        static CMap LoadKscpcEucH() { return LoadServed("Adobe-Korea1", "KSCpc-EUC-H"); }
        static CMap LoadKscmsUhcH() { return LoadServed("Adobe-Korea1", "KSCms-UHC-H"); }
        static CMap Load90mspRksjH() { return LoadServed("Adobe-Japan1", "90msp-RKSJ-H"); }
        static CMap LoadUniGbUcs2H() { return LoadServed("Adobe-GB1", "UniGB-UCS2-H"); }
        static CMap LoadUniKsUcs2H() { return LoadServed("Adobe-Korea1", "UniKS-UCS2-H"); }
        static CMap LoadUniCnsUcs2H() { return LoadServed("Adobe-CNS1", "UniCNS-UCS2-H"); }
        static CMap LoadUniGbUtf16H() { return LoadServed("Adobe-GB1", "UniGB-UTF16-H"); }
        static CMap LoadUniKsUtf16H() { return LoadServed("Adobe-Korea1", "UniKS-UTF16-H"); }
        static CMap LoadGbkEucH() { return LoadServed("Adobe-GB1", "GBK-EUC-H"); }
        static CMap LoadKscEucH() { return LoadServed("Adobe-Korea1", "KSC-EUC-H"); }
        static CMap LoadGbk2kH() { return LoadServed("Adobe-GB1", "GBK2K-H"); }
        static CMap LoadAdobeCns1Ucs2() { return LoadServed("Adobe-CNS1", "Adobe-CNS1-UCS2"); }

        /// <summary>
        /// Matches a PDF name, leading slash included, and returns a newly built map; the file
        /// loaders read and parse again on every call. Some names share a loader: "/90ms-RKSJ-V"
        /// and "/GBK2K-V" give the H maps with IsHorizontal true, "/Adobe-Japan2-UCS2" reads the
        /// Japan1 file, and "/UniJIS-UCS2-H" reads the UTF16 file. Names not listed throw
        /// NotSupportedException.
        /// </summary>
        internal static CMap LoadPredefined(string name)
        {
            switch (name)
            {
                case "/Adobe-GB1-UCS2":
                    return LoadAdobeGb1Ucs2();
                case "/UniCNS-UTF16-H":
                    return LoadUniCnsUtf16H();
                case "/UniJIS-UTF16-H":
                    return LoadUniJisUtf16H();
                case "/Adobe-Japan1-UCS2":
                case "/Adobe-Japan2-UCS2":
                    return LoadAdobeJapan1Ucs2();
                case "/Adobe-Korea1-UCS2":
                    return LoadAdobeKorea1Ucs2();
                case "/83pv-RKSJ-H":
                    return Load83pvRksjH();
                case "/90ms-RKSJ-H":
                case "/90ms-RKSJ-V":
                    return Load90msRksjH();
                case "/KSCpc-EUC-H":
                    return LoadKscpcEucH();
                case "/KSCms-UHC-H":
                    return LoadKscmsUhcH();
                case "/90msp-RKSJ-H":
                    return Load90mspRksjH();
                case "/UniGB-UCS2-H":
                    return LoadUniGbUcs2H();
                case "/UniGB-UCS2-V":
                    return CreateUniGbUcs2V();
                case "/UniKS-UCS2-H":
                    return LoadUniKsUcs2H();
                case "/UniCNS-UCS2-H":
                    return LoadUniCnsUcs2H();
                case "/UniGB-UTF16-H":
                    return LoadUniGbUtf16H();
                case "/UniJIS-UCS2-H":
                    return LoadUniJisUtf16H();
                case "/UniKS-UTF16-H":
                    return LoadUniKsUtf16H();
                case "/GBK-EUC-H":
                    return LoadGbkEucH();
                case "/KSC-EUC-H":
                    return LoadKscEucH();
                case "/GBK2K-H":
                case "/GBK2K-V":
                    return LoadGbk2kH();
                case "/Adobe-CNS1-UCS2":
                    return LoadAdobeCns1Ucs2();
                case "/UniJIS-UCS2-HW-H":
                    return CreateUniJisUcs2HwH();
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
