/*
 * Maps character codes taken from PDF string bytes to CIDs or other values, using a list of code
 * ranges plus a shared pool of ushort values. A table is filled by Parse from a CMap stream, by
 * CreateIdentity, or by the predefined builders chosen in GetPredefined. Parse and CreateIdentity
 * add ranges through AddRange and then call CompactRanges, which sorts the ranges and merges
 * neighbours, moving scattered single codes into pool-backed tables. ReadCharCode uses the
 * codespace ranges to cut the next code from a byte string. MapCode or MapCharCode then
 * binary-search the sorted ranges, falling back to BaseCMap when no range covers the code.
 */
using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal partial class CMap
    {
        string cmapName;
        /// <summary>
        /// Fallback table: when no range of this CMap covers a code, MapCode and MapCharCode pass
        /// the code on to it, and it may have a base of its own in turn.
        /// </summary>
        CMap baseCMap;
        bool horizontal;
        /// <summary>
        /// Each entry gives a byte count and the Low to High code values that ReadCharCode accepts
        /// for codes of exactly that many bytes.
        /// </summary>
        List<CMapCodespaceRange> codespaceRanges;
        /// <summary>
        /// Kept sorted by Start with no overlaps after CompactRanges, because MapCode and
        /// MapCharCode binary-search it; entries added straight through MappingRanges must keep
        /// that order themselves.
        /// </summary>
        List<CMapRange> mappingRanges;
        /// <summary>
        /// Pool shared by all ranges: a Table range's Value is the index of its first entry here,
        /// and a MultipleValues range's Value is the index of a count followed by that many values.
        /// </summary>
        List<ushort> mappedValues;

        internal CMap()
        {
            codespaceRanges = new List<CMapCodespaceRange>();
            mappingRanges = new List<CMapRange>();
            mappedValues = new List<ushort>();
        }


        internal string Name
        {
            get { return this.cmapName; }
            set { this.cmapName = value; }
        }

        internal CMap BaseCMap
        {
            get { return this.baseCMap; }
            set { this.baseCMap = value; }
        }

        internal bool Horizontal
        {
            get { return this.horizontal; }
            set { this.horizontal = value; }
        }

        internal List<CMapCodespaceRange> CodespaceRanges
        {
            get { return this.codespaceRanges; }
        }

        internal List<CMapRange> MappingRanges
        {
            get { return this.mappingRanges; }
        }

        internal List<ushort> MappedValues
        {
            get { return this.mappedValues; }
        }

        /// <summary>
        /// Appends to the pool only while it holds fewer than 65536 entries, so every index still
        /// fits the ushort Value of a range; at the cap it adds nothing and returns false, and
        /// callers then leave the range unmerged.
        /// </summary>
        bool AddValue(ushort par_ArrayElement)
        {
            if (mappedValues.Count >= 65536)
            {
                return false;
            }

            mappedValues.Add(par_ArrayElement);
            return true;
        }

        /// <summary>
        /// Adds codes par_SymbolRefTo through par_SymbolRefToMax, mapped from par_MinValuesChanged
        /// upward; a reversed pair adds nothing.
        /// </summary>
        internal void AddRange(ushort par_SymbolRefTo, ushort par_SymbolRefToMax, CMapRangeKind par_ConfigSerializer, ushort par_MinValuesChanged)
        {
            if (par_SymbolRefTo > par_SymbolRefToMax)
            {
                return;
            }

            // Spans wider than 16383 are split recursively, each later piece starting 16383 codes
            // further on with its value advanced by the same amount, so no stored Length exceeds
            // 16383; the list is not sorted here.
            if (par_SymbolRefToMax - par_SymbolRefTo > 16383)
            {
                AddRange(par_SymbolRefTo, (ushort)(par_SymbolRefTo + 16383), par_ConfigSerializer, par_MinValuesChanged);
                AddRange((ushort)(par_SymbolRefTo + 16383), par_SymbolRefToMax, par_ConfigSerializer, (ushort)(par_MinValuesChanged + 16383));
            }
            else
            {
                CMapRange cmap_section = new CMapRange();
                cmap_section.Start = par_SymbolRefTo;
                // Length is End minus Start, so a single code has Length 0 and a range of 10 to 12
                // has Length 2.
                cmap_section.Length = (ushort)(par_SymbolRefToMax - par_SymbolRefTo);
                cmap_section.Kind = par_ConfigSerializer;
                cmap_section.Value = par_MinValuesChanged;

                mappingRanges.Add(cmap_section);
            }
        }


        /// <summary>
        /// A one-code mapping becomes Single and any wider one becomes Range; both go through
        /// AddRange, so the value for code c is par_MinValuesChanged plus c minus the start.
        /// </summary>
        internal void AddMapping(ushort par_SymbolRefTo, ushort par_SymbolRefToMax, ushort par_MinValuesChanged)
        {
            CMapRangeKind rangeType = CMapRangeKind.Single;
            if (par_SymbolRefToMax - par_SymbolRefTo != 0)
            {
                rangeType = CMapRangeKind.Range;
            }

            AddRange(par_SymbolRefTo, par_SymbolRefToMax, rangeType, par_MinValuesChanged);
        }

        /// <summary>
        /// Sorts the ranges and merges neighbours in place, with i as the last kept slot and j as
        /// the one being read; entries after i are removed at the end. Example: Single 10 to value
        /// 100 and Single 11 to 101 become one Range 10 to 11 from 100, while Single 10 to 100 and
        /// Single 11 to 50 become a Table of Length 1 whose two values are appended to the pool.
        /// </summary>
        internal void CompactRanges()
        {
            // Zero or one range is left as it is, and the read of mappingRanges[1] below needs at
            // least two entries.
            if (mappingRanges.Count <= 1)
            {
                return;
            }

            mappingRanges.Sort(CMapRange.ByStart);

            int i = 0;

            int j = 1;
            CMapRange compareRange = mappingRanges[j];
            for (; j < mappingRanges.Count; j++)
            {
                // MultipleValues ranges are never merged; they are copied to the next kept slot.
                if (mappingRanges[j].Kind == CMapRangeKind.MultipleValues)
                {
                    mappingRanges[++i] = mappingRanges[j];
                }
                else if (mappingRanges[i].End + 1 == mappingRanges[j].Start)
                {
                    // Here j starts right after i ends; this test asks whether j's value also
                    // carries on from i's, as in i covering 10 to 12 from 100 and j starting at 13
                    // with value 103.
                    if (mappingRanges[i].End - mappingRanges[i].Start + mappingRanges[i].Value + 1 == mappingRanges[j].Value)
                    {
                        if (mappingRanges[i].Kind == CMapRangeKind.Single || mappingRanges[i].Kind == CMapRangeKind.Range)
                        {
                            // A Single or Range grows into a Range only while the joined span
                            // stays within 16383, the same cap AddRange keeps.
                            if (mappingRanges[j].End - mappingRanges[i].Start <= 16383)
                            {
                                mappingRanges[i].Kind = CMapRangeKind.Range;
                                mappingRanges[i].Length = (ushort)(mappingRanges[j].End - mappingRanges[i].Start);
                                continue;
                            }
                        }

                        // A Table takes a following Single by appending j's value to the pool and
                        // stretching its Length over j's code; a full pool leaves j as its own
                        // range.
                        if (mappingRanges[i].Kind == CMapRangeKind.Table)
                        {
                            if (mappingRanges[j].Kind == CMapRangeKind.Single)
                            {
                                if (mappingRanges[j].End - mappingRanges[i].Start <= 16383)
                                {
                                    if (AddValue(mappingRanges[j].Value))
                                    {
                                        mappingRanges[i].Length = (ushort)(mappingRanges[j].End - mappingRanges[i].Start);
                                    }
                                    else
                                    {
                                        mappingRanges[++i] = mappingRanges[j];
                                    }

                                    continue;
                                }
                            }
                        }

                        // A Range after a Table is never folded in and is kept as its own entry.
                        if (mappingRanges[i].Kind == CMapRangeKind.Table)
                        {
                            if (mappingRanges[j].Kind == CMapRangeKind.Range)
                            {
                                mappingRanges[++i] = mappingRanges[j];
                                continue;
                            }
                        }

                        mappingRanges[++i] = mappingRanges[j];
                        continue;
                    }


                    // With no value continuity, two neighbouring Single codes become a two-entry
                    // Table: both values go to the pool and i's Value points at the first of them.
                    if (mappingRanges[i].Kind == CMapRangeKind.Single)
                    {
                        if (mappingRanges[j].Kind == CMapRangeKind.Single)
                        {
                            bool failedMarker = false;
                            failedMarker |= !AddValue(mappingRanges[i].Value);
                            failedMarker |= !AddValue(mappingRanges[j].Value);

                            if (failedMarker == false)
                            {
                                mappingRanges[i].Kind = CMapRangeKind.Table;
                                mappingRanges[i].Length = (ushort)(mappingRanges[j].End - mappingRanges[i].Start);
                                // Count minus 2 is the index of the first of the two values just
                                // appended; with 40 entries before, they sit at 40 and 41 and
                                // Value becomes 40.
                                mappingRanges[i].Value = (ushort)(mappedValues.Count - 2);
                            }
                            else
                            {
                                mappingRanges[++i] = mappingRanges[j];
                            }
                            continue;
                        }
                    }

                    // A Table also absorbs a following Single whose value does not continue, as
                    // long as the span stays within 16383 and the pool has room.
                    if (mappingRanges[i].Kind == CMapRangeKind.Table)
                    {
                        if (mappingRanges[j].Kind == CMapRangeKind.Single)
                        {
                            if (mappingRanges[j].End - mappingRanges[i].Start <= 16383)
                            {
                                if (!AddValue(mappingRanges[j].Value))
                                {
                                    mappingRanges[++i] = mappingRanges[j];
                                }
                                else
                                {
                                    mappingRanges[i].Length = (ushort)(mappingRanges[j].End - mappingRanges[i].Start);
                                }
                                continue;
                            }
                        }
                    }

                    // Any other adjacent pair stays apart.
                    mappingRanges[++i] = mappingRanges[j];
                }
                else
                {
                    // A gap between i and j means nothing merges; j moves to the next kept slot.
                    ++i;
                    mappingRanges[i] = mappingRanges[j];
                }
            }

            // Drops the slots left over once merged ranges have been folded into earlier ones.
            mappingRanges.RemoveRange(i + 1, mappingRanges.Count - i - 1);
        }

        /// <summary>
        /// Reads one to four bytes from index as a big-endian code and returns as soon as the code
        /// so far fits a codespace range of that byte count, checking the last-added range first;
        /// bytes reports how many were used. Example: with a two-byte range 33088 to 40956 and no
        /// one-byte range holding 129, bytes 129 and 64 give 33088 with bytes set to 2. With no
        /// match it returns 0 and bytes 1, so the caller can advance one byte.
        /// </summary>
        internal int ReadCharCode(byte[] array, int index, out int bytes)
        {
            int code = 0;
            for (int i = 0; i < Math.Min(array.Length - index, 4); i++)
            {
                code = code << 8 | array[i + index];

                for (int j = codespaceRanges.Count - 1; j >= 0; j--)
                {
                    if (codespaceRanges[j].ByteCount == i + 1)
                    {
                        if (code >= codespaceRanges[j].Low)
                        {
                            if (code <= codespaceRanges[j].High)
                            {
                                bytes = i + 1;
                                return code;
                            }
                        }
                    }
                }
            }

            bytes = 1;
            return 0;
        }

        /// <summary>
        /// Binary search for the range holding c; Single and Range give c minus Start plus Value,
        /// so c 120 in a range starting at 100 with Value 2000 gives 2020, and a Table returns the
        /// pool entry at that index instead.
        /// </summary>
        internal int MapCode(int c)
        {
            int min = 0;
            int max = mappingRanges.Count - 1;
            int mid = 0;

            while (min <= max)
            {
                mid = (min + max) / 2;

                if (c < mappingRanges[mid].Start)
                {
                    max = mid - 1;
                }
                else if (c > mappingRanges[mid].End)
                {
                    min = mid + 1;
                }
                else
                {
                    int result = c - mappingRanges[mid].Start + mappingRanges[mid].Value;

                    if (mappingRanges[mid].Kind == CMapRangeKind.Table)
                    {
                        return mappedValues[result];
                    }
                    else if (mappingRanges[mid].Kind == CMapRangeKind.MultipleValues)
                    {
                        // A code with several values cannot be given as one number here, so -1 is
                        // returned; MapCharCode returns them.
                        return -1;
                    }
                    else
                    {
                        return result;
                    }
                }
            }

            // Codes outside all ranges fall back to the base CMap, and without one give -1.
            if (baseCMap != null)
            {
                return baseCMap.MapCode(c);
            }

            return -1;
        }

        /// <summary>
        /// Same search as MapCode, but writes the result into values and returns how many were
        /// written; values must be long enough for the largest MultipleValues count.
        /// </summary>
        internal int MapCharCode(int c, int[] values)
        {
            int mid = 0;
            int offset = 0;
            int min = 0;
            int max = mappingRanges.Count - 1;

            while (min <= max)
            {
                mid = (min + max) / 2;

                if (c < mappingRanges[mid].Start)
                {
                    max = mid - 1;
                }
                else if (c > mappingRanges[mid].End)
                {
                    min = mid + 1;
                }
                else
                {
                    offset = c - mappingRanges[mid].Start + mappingRanges[mid].Value;

                    if (mappingRanges[mid].Kind == CMapRangeKind.Table)
                    {
                        values[0] = mappedValues[offset];
                        return 1;
                    }
                    else if (mappingRanges[mid].Kind == CMapRangeKind.MultipleValues)
                    {
                        // Value points at a count in the pool followed by the values: with Value 7
                        // and pool[7] equal to 2, pool[8] and pool[9] are copied and 2 is
                        // returned.
                        ushort start = (ushort)mappingRanges[mid].Value;

                        for (int i = 0; i < mappedValues[start]; i++)
                        {
                            values[i] = mappedValues[start + i + 1];
                        }

                        return mappedValues[start];
                    }
                    else
                    {
                        values[0] = offset;
                        return 1;
                    }
                }
            }

            if (baseCMap != null)
            {
                return baseCMap.MapCharCode(c, values);
            }

            // Zero written values means the code is unmapped here and in any base CMap.
            return 0;
        }


        /// <summary>
        /// par_Ordering is stored as the codespace byte count, so ReadCharCode accepts codes of
        /// that many bytes from 0 to 65535, and each code maps to itself.
        /// </summary>
        internal static CMap CreateIdentity(bool par_Horizontal, int par_Ordering)
        {
            CMap ret = new CMap();
            ret.Name = "Identity-" + (par_Horizontal == false ? "V" : "H");
            ret.Horizontal = par_Horizontal;

            ret.CodespaceRanges.Add(new CMapCodespaceRange((ushort)par_Ordering, 0, 0xFFFF));
            // AddRange splits the full 0 to 65535 span into pieces no longer than 16383, and
            // CompactRanges only merges within that same limit.
            ret.AddMapping(0, 65535, 0);
            ret.CompactRanges();

            return ret;
        }

        /// <summary>
        /// Reads the tokens of a CMap stream and keeps only the codespace, cidchar and cidrange
        /// sections; other tokens, such as names or usecmap, are ignored, so Name and BaseCMap stay
        /// unset and Horizontal stays true.
        /// </summary>
        internal static CMap Parse(Core.Cos.PdfCosStream par_CMapStream)
        {
            CMap ret = new CMap();
            ret.Horizontal = true;

            byte[] token = new byte[16384];

            bool isCIDChar = false;
            bool isCIDRange = false;
            bool isCodespace = false;
            Core.PdfBlockStream stream = par_CMapStream.DecodedStream as Core.PdfBlockStream;

            bool eof = false;
            int dataRead = 0;
            PdfTokenKind tt = PdfTokenKind.EndOfFile;

            int index = 0;
            // Holds each operand as a pair of code and token byte length, so two operands fill
            // four slots and three fill six.
            ushort[] values = new ushort[128];

            PdfLexer cmapReader = new PdfLexer(stream);

            while (eof == false)
            {
                dataRead = cmapReader.ReadToken(token, out tt);

                if (dataRead < 0 || tt == PdfTokenKind.EndOfFile)
                {
                    eof = true;
                    break;
                }

                // The trimmed text serves only to spot section keywords; operand values are read
                // from the raw token bytes.
                string tok = System.Text.Encoding.UTF8.GetString(token, 0, dataRead).Trim();

                if (tok == "begincodespacerange")
                {
                    isCodespace = true;
                    index = 0;
                    continue;
                }

                if (tok == "endcodespacerange")
                {
                    isCodespace = false;
                    continue;
                }

                if (tok == "begincidchar")
                {
                    isCIDChar = true;
                    index = 0;
                    continue;
                }
                else if (tok == "begincidrange")
                {
                    isCIDRange = true;
                    index = 0;
                    continue;
                }

                if (tok == "endcidchar")
                {
                    isCIDChar = false;
                    continue;
                }
                else if (tok == "endcidrange")
                {
                    isCIDRange = false;
                    continue;
                }

                if (isCodespace == true)
                {
                    // A codespace entry is a low and a high token; once both are read, the low
                    // token's byte length becomes ByteCount, so two-byte tokens give a range for
                    // codes of 2 bytes.
                    values[index++] = ReadCode(token, dataRead);
                    values[index++] = (ushort)dataRead;

                    if (index == 4)
                    {
                        ret.CodespaceRanges.Add(new CMapCodespaceRange(values[1], values[0], values[2]));
                        index = 0;
                    }
                }
                else if (isCIDChar == true || isCIDRange == true)
                {
                    // Strings are read as codes by ReadCode and other tokens as decimal numbers,
                    // so in a code and CID pair the CID is decimal.
                    if (tt == PdfTokenKind.String)
                    {
                        values[index++] = ReadCode(token, dataRead);
                    }
                    else
                    {
                        values[index++] = (ushort)ParseDecimal(token, dataRead);
                    }

                    values[index++] = (ushort)dataRead;

                    if (index == 4)
                    {
                        // A cidchar entry, code then CID, is complete at four slots and maps that
                        // one code.
                        if (isCIDChar == true)
                        {
                            ret.AddRange(values[0], values[0], CMapRangeKind.Single, values[2]);
                            index = 0;
                        }
                        else if (isCIDRange == false)
                        {
                            index = 0;
                        }
                    }

                    // A cidrange entry, low, high and first CID, completes at six slots and maps
                    // the whole span upward from that CID.
                    if (index == 6)
                    {
                        if (isCIDRange == true)
                        {
                            ret.AddRange(values[0], values[2], CMapRangeKind.Range, values[4]);
                        }
                        index = 0;
                    }
                    continue;
                }
            }

            // Sorts and merges what was added, which the binary searches of MapCode and
            // MapCharCode rely on.
            ret.CompactRanges();
            return ret;
        }

        /// <summary>
        /// Reads one whitespace-separated token, skipping leading spaces, tabs, CR and LF, and
        /// stops at the next such byte, at end of stream or when the buffer is full; returns the
        /// byte count, 0 if only whitespace remained.
        /// </summary>
        private static int ReadToken(System.IO.Stream par_InputStream, byte[] par_Array)
        {
            int dataRead = 0;
            int c = 0;
            bool valid = false;
            while (dataRead < par_Array.Length)
            {
                c = par_InputStream.ReadByte();

                if (c == -1)
                {
                    break;
                }

                if (c == 32 || c == '\n' || c == '\r' || c == '\t')
                {
                    if (valid == true)
                    {
                        break;
                    }
                    continue;
                }

                par_Array[dataRead++] = (byte)c;
                valid = true;
            }
            return dataRead;
        }

        /// <summary>
        /// One-byte tokens give their byte and two-byte tokens a big-endian value; any other length
        /// yields 0. Example: bytes 18 and 52 give 4660.
        /// </summary>
        private static ushort ReadCode(byte[] array, int length)
        {
            ushort result = 0;
            if (length == 1)
            {
                result = array[0];
            }
            else if (length == 2)
            {
                //high byte first
                result = (ushort)(256 * array[0] + array[1]);
            }
            return result;
        }

        /// <summary>
        /// Weights each byte, right to left, by a power of ten as its value minus '0', so "123"
        /// gives 3 + 20 + 100; nothing checks for non-digits or a sign, and callers casting to
        /// ushort wrap values above 65535, so 65536 becomes 0.
        /// </summary>
        private static int ParseDecimal(byte[] par_ArrayOfCharacters, int par_CountOfCharacters)
        {
            int result = 0, place_savor = 1;

            for (int i = par_CountOfCharacters - 1; i >= 0; i--)
            {
                result += (par_ArrayOfCharacters[i] - '0') * place_savor;
                place_savor *= 10;
            }

            return result;
        }

        /// <summary>
        /// Maps a predefined CMap name, with its leading slash, to the loader that builds it; a
        /// null name gives null and an unknown one throws NotSupportedException. Some names share a
        /// loader, such as both 90ms-RKSJ variants, and UniJIS-UCS2-H uses the UniJIS-UTF16-H
        /// loader.
        /// </summary>
        internal static CMap GetPredefined(string par_CMapName)
        {
            CMap result = null;

            if (par_CMapName != null)
            {
                switch (par_CMapName)
                {
                    case "/Adobe-GB1-UCS2":
                        result = LoadAdobeGb1Ucs2();
                        break;

                    case "/UniCNS-UTF16-H":
                        result = LoadUniCnsUtf16H();
                        break;

                    case "/UniJIS-UTF16-H":
                        result = LoadUniJisUtf16H();
                        break;

                    case "/Adobe-Japan1-UCS2":
                    case "/Adobe-Japan2-UCS2":
                        result = LoadAdobeJapan1Ucs2();
                        break;

                    case "/Adobe-Korea1-UCS2":
                        result = LoadAdobeKorea1Ucs2();
                        break;

                    case "/83pv-RKSJ-H":
                        result = Load83pvRksjH();
                        break;

                    case "/90ms-RKSJ-H":
                    case "/90ms-RKSJ-V":
                        result = Load90msRksjH();
                        break;

                    case "/KSCpc-EUC-H":
                        result = LoadKscpcEucH();
                        break;

                    case "/KSCms-UHC-H":
                        result = LoadKscmsUhcH();
                        break;

                    case "/90msp-RKSJ-H":
                        result = Load90mspRksjH();
                        break;

                    case "/UniGB-UCS2-H":
                        result = LoadUniGbUcs2H();
                        break;

                    case "/UniGB-UCS2-V":
                        result = CreateUniGbUcs2V();
                        break;

                    case "/UniKS-UCS2-H":
                        result = LoadUniKsUcs2H();
                        break;

                    case "/UniCNS-UCS2-H":
                        result = LoadUniCnsUcs2H();
                        break;

                    case "/UniGB-UTF16-H":
                        result = LoadUniGbUtf16H();
                        break;

                    case "/UniJIS-UCS2-H":
                        result = LoadUniJisUtf16H();
                        break;

                    case "/UniKS-UTF16-H":
                        result = LoadUniKsUtf16H();
                        break;

                    case "/GBK-EUC-H":
                        result = LoadGbkEucH();
                        break;

                    case "/KSC-EUC-H":
                        result = LoadKscEucH();
                        break;

                    case "/GBK2K-H":
                    case "/GBK2K-V":
                        result = LoadGbk2kH();
                        break;

                    case "/Adobe-CNS1-UCS2":
                        result = LoadAdobeCns1Ucs2();
                        break;

                    case "/UniJIS-UCS2-HW-H":
                        result = CreateUniJisUcs2HwH();
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }

            return result;
        }
    }
}
