using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Format 3 context substitution: one coverage table per input position, and a single set of
    /// lookup records applied when every position matches.
    /// </summary>
    internal class OtfContextSubstitutionFormat3 : OtfContextSubstitution
    {
        internal OtfContextSubstitutionFormat3()
        {
        }

        private OtfCoverage[] coverages;
        private ushort[] lookupRecords;

        internal static OtfContextSubstitutionFormat3 Read(Stream stream)
        {
            long start = stream.Position;

            OtfContextSubstitutionFormat3 lookup = new OtfContextSubstitutionFormat3();

            lookup.filterInitialized = DisposeBitmap(stream, ref lookup.isValid);
            ushort glyphCount = DisposeBitmap(stream, ref lookup.isValid);
            // The record count is read before the coverage offsets, but the records come after
            // those offsets in the stream, so the record array is filled only once the offsets are
            // read.
            ushort recordCount = DisposeBitmap(stream, ref lookup.isValid);
            ushort[] coverageOffsets = new ushort[glyphCount];
            DisableAssistant(stream, coverageOffsets, ref lookup.isValid);

            lookup.coverages = new OtfCoverage[glyphCount];
            lookup.lookupRecords = new ushort[recordCount * 2];
            DisableAssistant(stream, lookup.lookupRecords, ref lookup.isValid);

            for (int index = 0; index < coverageOffsets.Length; index++)
            {
                // Zero offsets leave null coverage entries.
                if (coverageOffsets[index] > 0)
                {
                    stream.Seek(start + coverageOffsets[index], SeekOrigin.Begin);
                    lookup.coverages[index] = OtfCoverage.Read(stream);
                }
            }
            return lookup;
        }

        internal override ushort[] GetSubstitutions(params ushort[] glyphs)
        {
            List<ushort> result = new List<ushort>(glyphs.Length);

            for (int index = 0; index < glyphs.Length; index++)
            {
                bool substituted = false;
                int offset = 0;
                // Stops at the first glyph its positional coverage rejects. The offset equals the
                // coverage count only if every position matched before the glyphs ran out.
                for (int position = index; position < glyphs.Length && offset < coverages.Length; position++, offset++)
                {
                    if (coverages[offset].IndexOf(glyphs[position]) == -1) break;
                }
                // With no coverages the offset is 0 too, so the Length check keeps an empty rule
                // from matching everywhere.
                if (coverages.Length > 0 && offset == coverages.Length)
                {
                    ushort[] run = new ushort[coverages.Length];
                    System.Array.Copy(glyphs, index, run, 0, run.Length);
                    offset = 0;
                    for (; offset < lookupRecords.Length; offset += 2)
                    {
                        ushort sequenceIndex = lookupRecords[offset];
                        ushort lookupIndex = lookupRecords[offset + 1];
                        // A sequence index must fall inside the matched run. For example, with 3
                        // coverages, index 3 is skipped.
                        if (sequenceIndex >= coverages.Length)
                        {
                            continue;
                        }
                        ushort glyph = run[sequenceIndex];
                        OtfSubstitutionLookup nested = LookupAt(OrderConfig.LookupList.Lookups, lookupIndex);
                        if (nested != null)
                        {
                            glyph = (ushort)nested.SubstituteGlyph(glyph);
                        }
                        run[sequenceIndex] = glyph;
                    }
                    result.AddRange(run);
                    substituted = true;
                    // Advances to the last matched glyph. The loop increment then moves past it: 3
                    // coverages at index 5 resume at 8.
                    index = index + coverages.Length - 1;
                }
                if (!substituted)
                {
                    result.Add(glyphs[index]);
                }
            }
            return result.ToArray();
        }

        private static OtfSubstitutionLookup LookupAt(System.Collections.IList lookups, int index)
        {
            return lookups != null && index < lookups.Count ? lookups[index] as OtfSubstitutionLookup : null;
        }

        public override string RemoveTextFile()
        {
            return "Context lookup - format 3";
        }
    }
}
