using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Ligature substitution: for each covered first glyph, a set of ligatures. Each ligature lists
    /// its remaining components.
    /// </summary>
    internal class OtfLigatureSubstitution : OtfSubstitutionSubtable
    {
        public OtfLigatureSubstitution()
        {
        }

        private ushort format;
        private ushort coverageOffset;
        private OtfCoverage coverage;
        private OtfLigature[][] ligatureSets;

        internal ushort ReduceDialog
        {
            get
            {
                return format;
            }
            set
            {
                format = value;
            }
        }

        internal ushort ChangeQueue
        {
            get
            {
                return coverageOffset;
            }
            set
            {
                coverageOffset = value;
            }
        }

        internal OtfCoverage FreeImage
        {
            get
            {
                return coverage;
            }
            set
            {
                coverage = value;
            }
        }

        internal OtfLigature[][] ExtractEmulator
        {
            get
            {
                return ligatureSets;
            }
            set
            {
                ligatureSets = value;
            }
        }

        internal static OtfLigatureSubstitution Read(Stream stream)
        {
            long start = stream.Position;

            OtfLigatureSubstitution lookup = new OtfLigatureSubstitution();

            lookup.format = DisposeBitmap(stream, ref lookup.isValid);
            lookup.coverageOffset = DisposeBitmap(stream, ref lookup.isValid);
            ushort setCount = DisposeBitmap(stream, ref lookup.isValid);
            ushort[] setOffsets = new ushort[setCount];
            DisableAssistant(stream, setOffsets, ref lookup.isValid);

            // Without coverage, BatchBuildOptions returns its input unchanged.
            if (lookup.coverageOffset > 0)
            {
                stream.Seek(start + lookup.coverageOffset, SeekOrigin.Begin);
                lookup.coverage = OtfCoverage.Read(stream);
            }

            lookup.ligatureSets = new OtfLigature[setCount][];

            for (int setIndex = 0; setIndex < setCount; setIndex++)
            {
                // Unlike the context readers, a zero set offset is not skipped. It seeks to the
                // subtable start.
                stream.Seek(start + setOffsets[setIndex], SeekOrigin.Begin);
                ushort ligatureCount = DisposeBitmap(stream, ref lookup.isValid);
                ushort[] ligatureOffsets = new ushort[ligatureCount];
                DisableAssistant(stream, ligatureOffsets, ref lookup.isValid);
                lookup.ligatureSets[setIndex] = new OtfLigature[ligatureCount];

                for (int ligatureIndex = 0; ligatureIndex < ligatureCount; ligatureIndex++)
                {
                    // Ligature offsets are relative to their ligature set.
                    stream.Seek(start + setOffsets[setIndex] + ligatureOffsets[ligatureIndex], SeekOrigin.Begin);
                    lookup.ligatureSets[setIndex][ligatureIndex] = OtfLigature.Read(stream);
                }
            }
            return lookup;
        }

        /// <summary>
        /// Replaces the first ligature whose components match the glyphs after a covered glyph, so
        /// font order decides between overlapping ligatures. A result is built only when coverage
        /// exists.
        /// </summary>
        internal override ushort[] GetSubstitutions(params ushort[] glyphs)
        {
            List<ushort> result = new List<ushort>();

            if (coverage != null)
            {
                for (int index = 0; index < glyphs.Length; index++)
                {
                    int coverageIndex = coverage.IndexOf(glyphs[index]);
                    if (coverageIndex >= 0 && coverageIndex < ligatureSets.Length)
                    {
                        OtfLigature[] ligatures = ligatureSets[coverageIndex];
                        bool substituted = false;
                        for (int ligatureIndex = 0; ligatureIndex < ligatures.Length; ligatureIndex++)
                        {
                            int matched = 0;
                            // This breaks on the first mismatch, or when the glyphs run out early,
                            // leaving matched short of the component count.
                            for (int position = index + 1; position < glyphs.Length && matched < ligatures[ligatureIndex].Components.Length; position++, matched++)
                            {
                                if (glyphs[position] != ligatures[ligatureIndex].Components[matched])
                                {
                                    break;
                                }
                            }
                            // A ligature with only one component has an empty component array and
                            // matches the covered glyph by itself.
                            if (matched == ligatures[ligatureIndex].Components.Length)
                            {
                                substituted = true;
                                result.Add(ligatures[ligatureIndex].LigatureGlyph);
                                // Skips the consumed components. For example, "f f i" at index 0
                                // emits one glyph and resumes at index 3.
                                index += matched;
                                break;
                            }
                        }
                        if (!substituted)
                        {
                            result.Add(glyphs[index]);
                        }
                    }
                    else
                    {
                        result.Add(glyphs[index]);
                    }
                }
                glyphs = result.ToArray();
            }
            return glyphs;
        }

        public virtual string RemoveTextFile()
        {
            return "Ligature lookup";
        }
    }
}
