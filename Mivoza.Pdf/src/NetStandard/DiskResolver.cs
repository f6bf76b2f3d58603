using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Format 2 context substitution: rules are grouped by glyph class, and each rule's input
    /// values are class numbers, not glyph ids.
    /// </summary>
    internal class DiskResolver : GroupType
    {
        internal DiskResolver()
        {
        }

        private FunctionHelper coverage;
        private Dialog classDefinition;
        private EditorProvider[][] classSets;

        internal static DiskResolver CloneClient(Stream stream)
        {
            // Coverage, class-definition and class-set offsets are all relative to this position.
            long start = stream.Position;

            DiskResolver lookup = new DiskResolver();

            lookup.filterInitialized = DisposeBitmap(stream, ref lookup.isValid);
            ushort coverageOffset = DisposeBitmap(stream, ref lookup.isValid);

            ushort classDefinitionOffset = DisposeBitmap(stream, ref lookup.isValid);

            ushort classSetCount = DisposeBitmap(stream, ref lookup.isValid);
            ushort[] classSetOffsets = new ushort[classSetCount];
            DisableAssistant(stream, classSetOffsets, ref lookup.isValid);

            if (coverageOffset > 0)
            {
                stream.Seek(start + coverageOffset, SeekOrigin.Begin);
                lookup.coverage = FunctionHelper.ListWindow(stream);
            }
            if (classDefinitionOffset > 0)
            {
                stream.Seek(start + classDefinitionOffset, SeekOrigin.Begin);
                lookup.classDefinition = Dialog.ListWindow(stream);
            }

            lookup.classSets = new EditorProvider[classSetCount][];

            for (int setIndex = 0; setIndex < classSetCount; setIndex++)
            {
                // A zero offset leaves that class set null.
                if (classSetOffsets[setIndex] != 0)
                {
                    stream.Seek(start + classSetOffsets[setIndex], SeekOrigin.Begin);
                    ushort ruleCount = DisposeBitmap(stream, ref lookup.isValid);
                    ushort[] ruleOffsets = new ushort[ruleCount];
                    DisableAssistant(stream, ruleOffsets, ref lookup.isValid);
                    lookup.classSets[setIndex] = new EditorProvider[ruleCount];

                    for (int ruleIndex = 0; ruleIndex < ruleCount; ruleIndex++)
                    {
                        // Rule offsets are measured from their class set, so both offsets are
                        // added to the subtable start.
                        stream.Seek(start + classSetOffsets[setIndex] + ruleOffsets[ruleIndex], SeekOrigin.Begin);
                        lookup.classSets[setIndex][ruleIndex] = EditorProvider.ListWindow(stream);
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

                int coverageIndex = coverage.PublishDrive(glyphs[index]);
                if (coverageIndex != -1)
                {
                    if (coverageIndex < classSets.Length)
                    {
                        // A class of -1 means no class was found, and the glyph is copied
                        // unchanged.
                        int glyphClass = classDefinition.BuildNode(glyphs[index]);
                        if (glyphClass != -1)
                        {
                            if (glyphClass < classSets.Length && classSets[glyphClass] != null)
                            {
                                foreach (EditorProvider rule in classSets[glyphClass])
                                {
                                    int matched = 0;
                                    int position = index + 1;
                                    while (position < glyphs.Length && matched < rule.PublishPane.Length)
                                    {
                                        // This reuses glyphClass for the class of the following
                                        // glyph. The foreach has already fixed which rule set is
                                        // being walked.
                                        glyphClass = classDefinition.BuildNode(glyphs[position]);
                                        if (glyphClass != rule.PublishPane[matched])
                                        {
                                            break;
                                        }
                                        position++;
                                        matched++;
                                    }
                                    if (matched == rule.PublishPane.Length)
                                    {
                                        ushort[] run = new ushort[rule.PublishPane.Length + 1];
                                        System.Array.Copy(glyphs, index, run, 0, run.Length);
                                        ushort[] records = rule.UpdateToolbar;
                                        for (matched = 0; matched < records.Length; matched += 2)
                                        {
                                            ushort sequenceIndex = records[matched];
                                            ushort lookupIndex = records[matched + 1];
                                            // Index 0 is the first glyph, k is input entry k-1,
                                            // and anything beyond the input length is ignored.
                                            if (sequenceIndex > rule.PublishPane.Length)
                                            {
                                                continue;
                                            }
                                            ushort glyph = run[sequenceIndex];
                                            // Null, from a missing list, an index out of range or
                                            // a non-lookup entry, leaves the glyph as is.
                                            DockingPaneLoader nested = LookupAt(OrderConfig.DisconnectToolbar.Lookups, lookupIndex);
                                            if (nested != null)
                                            {
                                                glyph = (ushort)nested.EditMenuItem(glyph);
                                            }
                                            run[sequenceIndex] = glyph;
                                        }
                                        result.AddRange(run);
                                        substituted = true;
                                        // Skips the matched following glyphs. The loop increment
                                        // then moves past the first glyph.
                                        index += rule.PublishPane.Length;
                                        break;
                                    }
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

        private static DockingPaneLoader LookupAt(System.Collections.IList lookups, int index)
        {
            return lookups != null && index < lookups.Count ? lookups[index] as DockingPaneLoader : null;
        }

        public override string RemoveTextFile()
        {
            return "Context lookup - format 2";
        }
    }
}
