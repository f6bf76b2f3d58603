using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Ligature substitution: for each covered first glyph, a set of ligatures. Each ligature lists
    /// its remaining components.
    /// </summary>
    internal class LineLoader : OtfSubstitutionSubtable
    {
        public LineLoader()
        {
        }

        private ushort format;
        private ushort coverageOffset;
        private FunctionHelper coverage;
        private EmulatorStream[][] ligatureSets;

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

        internal FunctionHelper FreeImage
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

        internal EmulatorStream[][] ExtractEmulator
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

        internal static LineLoader ListWindow(Stream stream)
        {
            long start = stream.Position;

            LineLoader lookup = new LineLoader();

            lookup.format = DisposeBitmap(stream, ref lookup.isValid);
            lookup.coverageOffset = DisposeBitmap(stream, ref lookup.isValid);
            ushort setCount = DisposeBitmap(stream, ref lookup.isValid);
            ushort[] setOffsets = new ushort[setCount];
            DisableAssistant(stream, setOffsets, ref lookup.isValid);

            // Without coverage, BatchBuildOptions returns its input unchanged.
            if (lookup.coverageOffset > 0)
            {
                stream.Seek(start + lookup.coverageOffset, SeekOrigin.Begin);
                lookup.coverage = FunctionHelper.ListWindow(stream);
            }

            lookup.ligatureSets = new EmulatorStream[setCount][];

            for (int setIndex = 0; setIndex < setCount; setIndex++)
            {
                // Unlike the context readers, a zero set offset is not skipped. It seeks to the
                // subtable start.
                stream.Seek(start + setOffsets[setIndex], SeekOrigin.Begin);
                ushort ligatureCount = DisposeBitmap(stream, ref lookup.isValid);
                ushort[] ligatureOffsets = new ushort[ligatureCount];
                DisableAssistant(stream, ligatureOffsets, ref lookup.isValid);
                lookup.ligatureSets[setIndex] = new EmulatorStream[ligatureCount];

                for (int ligatureIndex = 0; ligatureIndex < ligatureCount; ligatureIndex++)
                {
                    // Ligature offsets are relative to their ligature set.
                    stream.Seek(start + setOffsets[setIndex] + ligatureOffsets[ligatureIndex], SeekOrigin.Begin);
                    lookup.ligatureSets[setIndex][ligatureIndex] = EmulatorStream.ListWindow(stream);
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
                    int coverageIndex = coverage.PublishDrive(glyphs[index]);
                    if (coverageIndex >= 0 && coverageIndex < ligatureSets.Length)
                    {
                        EmulatorStream[] ligatures = ligatureSets[coverageIndex];
                        bool substituted = false;
                        for (int ligatureIndex = 0; ligatureIndex < ligatures.Length; ligatureIndex++)
                        {
                            int matched = 0;
                            // This breaks on the first mismatch, or when the glyphs run out early,
                            // leaving matched short of the component count.
                            for (int position = index + 1; position < glyphs.Length && matched < ligatures[ligatureIndex].RemoveFile.Length; position++, matched++)
                            {
                                if (glyphs[position] != ligatures[ligatureIndex].RemoveFile[matched])
                                {
                                    break;
                                }
                            }
                            // A ligature with only one component has an empty component array and
                            // matches the covered glyph by itself.
                            if (matched == ligatures[ligatureIndex].RemoveFile.Length)
                            {
                                substituted = true;
                                result.Add(ligatures[ligatureIndex].AddMenuItem);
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
