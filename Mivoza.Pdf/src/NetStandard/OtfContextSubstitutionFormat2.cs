using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Format 2 context substitution: rules are grouped by glyph class, and each rule's input
    /// values are class numbers, not glyph ids.
    /// </summary>
    internal class OtfContextSubstitutionFormat2 : OtfContextSubstitution
    {
        internal OtfContextSubstitutionFormat2()
        {
        }

        private OtfCoverage coverage;
        private OtfClassDefinition classDefinition;
        private OtfContextRule[][] classSets;

        internal static OtfContextSubstitutionFormat2 Read(Stream stream)
        {
            // Coverage, class-definition and class-set offsets are all relative to this position.
            long start = stream.Position;

            OtfContextSubstitutionFormat2 lookup = new OtfContextSubstitutionFormat2();

            lookup.filterInitialized = DisposeBitmap(stream, ref lookup.isValid);
            ushort coverageOffset = DisposeBitmap(stream, ref lookup.isValid);

            ushort classDefinitionOffset = DisposeBitmap(stream, ref lookup.isValid);

            ushort classSetCount = DisposeBitmap(stream, ref lookup.isValid);
            ushort[] classSetOffsets = new ushort[classSetCount];
            DisableAssistant(stream, classSetOffsets, ref lookup.isValid);

            if (coverageOffset > 0)
            {
                stream.Seek(start + coverageOffset, SeekOrigin.Begin);
                lookup.coverage = OtfCoverage.Read(stream);
            }
            if (classDefinitionOffset > 0)
            {
                stream.Seek(start + classDefinitionOffset, SeekOrigin.Begin);
                lookup.classDefinition = OtfClassDefinition.Read(stream);
            }

            lookup.classSets = new OtfContextRule[classSetCount][];

            for (int setIndex = 0; setIndex < classSetCount; setIndex++)
            {
                // A zero offset leaves that class set null.
                if (classSetOffsets[setIndex] != 0)
                {
                    stream.Seek(start + classSetOffsets[setIndex], SeekOrigin.Begin);
                    ushort ruleCount = DisposeBitmap(stream, ref lookup.isValid);
                    ushort[] ruleOffsets = new ushort[ruleCount];
                    DisableAssistant(stream, ruleOffsets, ref lookup.isValid);
                    lookup.classSets[setIndex] = new OtfContextRule[ruleCount];

                    for (int ruleIndex = 0; ruleIndex < ruleCount; ruleIndex++)
                    {
                        // Rule offsets are measured from their class set, so both offsets are
                        // added to the subtable start.
                        stream.Seek(start + classSetOffsets[setIndex] + ruleOffsets[ruleIndex], SeekOrigin.Begin);
                        lookup.classSets[setIndex][ruleIndex] = OtfContextRule.Read(stream);
                    }
                }
            }

            return lookup;
        }

        /// <summary>
        /// A covered glyph picks the rule set of its class. A rule matches when the classes of the
        /// following glyphs equal its input values in order. The first match emits its run with
        /// the lookup records' substitutions, and unmatched glyphs are copied through.
        /// </summary>
        internal override ushort[] GetSubstitutions(params ushort[] glyphs)
        {
            List<ushort> result = new List<ushort>(glyphs.Length);

            for (int index = 0; index < glyphs.Length; index++)
            {
                bool substituted = false;

                int coverageIndex = coverage.IndexOf(glyphs[index]);
                if (coverageIndex != -1)
                {
                    // A class of -1 means no class was found, and the glyph is copied
                    // unchanged.
                    int glyphClass = classDefinition.GetClass(glyphs[index]);
                    if (glyphClass != -1)
                    {
                        if (glyphClass < classSets.Length && classSets[glyphClass] != null)
                        {
                            foreach (OtfContextRule rule in classSets[glyphClass])
                            {
                                int matched = 0;
                                int position = index + 1;
                                while (position < glyphs.Length && matched < rule.Input.Length)
                                {
                                    // This reuses glyphClass for the class of the following
                                    // glyph. The foreach has already fixed which rule set is
                                    // being walked.
                                    glyphClass = classDefinition.GetClass(glyphs[position]);
                                    if (glyphClass != rule.Input[matched])
                                    {
                                        break;
                                    }
                                    position++;
                                    matched++;
                                }
                                if (matched == rule.Input.Length)
                                {
                                    ushort[] run = new ushort[rule.Input.Length + 1];
                                    System.Array.Copy(glyphs, index, run, 0, run.Length);
                                    ushort[] records = rule.UpdateToolbar;
                                    for (matched = 0; matched < records.Length; matched += 2)
                                    {
                                        ushort sequenceIndex = records[matched];
                                        ushort lookupIndex = records[matched + 1];
                                        // Index 0 is the first glyph, k is input entry k-1,
                                        // and anything beyond the input length is ignored.
                                        if (sequenceIndex > rule.Input.Length)
                                        {
                                            continue;
                                        }
                                        ushort glyph = run[sequenceIndex];
                                        // Null, from a missing list, an index out of range or
                                        // a non-lookup entry, leaves the glyph as is.
                                        OtfSubstitutionLookup nested = LookupAt(OrderConfig.LookupList.Lookups, lookupIndex);
                                        if (nested != null)
                                        {
                                            glyph = (ushort)nested.SubstituteGlyph(glyph);
                                        }
                                        run[sequenceIndex] = glyph;
                                    }
                                    result.AddRange(run);
                                    substituted = true;
                                    // Skips the matched following glyphs. The loop increment
                                    // then moves past the first glyph.
                                    index += rule.Input.Length;
                                    break;
                                }
                            }
                        }
                    }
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
            return "Context lookup - format 2";
        }
    }
}
