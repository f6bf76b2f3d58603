using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    internal class OtfMultipleSubstitution : OtfSubstitutionSubtable
    {
        public OtfMultipleSubstitution()
        {
        }

        private ushort format;
        private ushort coverageOffset;
        private OtfCoverage coverage;
        private ushort[][] sequences;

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

        internal ushort CoverageOffset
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

        internal OtfCoverage Coverage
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

        internal ushort[][] Sequences
        {
            get
            {
                return sequences;
            }
            set
            {
                sequences = value;
            }
        }

        /// <summary>
        /// Coverage and sequence offsets are relative to the subtable start captured here. The
        /// offset array is read before any seek, because each seek leaves the stream elsewhere.
        /// </summary>
        internal static OtfMultipleSubstitution ListWindow(Stream stream)
        {
            long start = stream.Position;

            OtfMultipleSubstitution lookup = new OtfMultipleSubstitution();

            lookup.format = DisposeBitmap(stream, ref lookup.isValid);
            lookup.coverageOffset = DisposeBitmap(stream, ref lookup.isValid);
            ushort sequenceCount = DisposeBitmap(stream, ref lookup.isValid);
            ushort[] sequenceOffsets = new ushort[sequenceCount];
            DisableAssistant(stream, sequenceOffsets, ref lookup.isValid);

            if (lookup.coverageOffset > 0)
            {
                stream.Seek(start + lookup.coverageOffset, SeekOrigin.Begin);
                lookup.coverage = OtfCoverage.Read(stream);
            }

            // There is one array per sequence offset, in coverage order, so coverage index i
            // selects sequences[i].
            lookup.sequences = new ushort[sequenceCount][];

            for (int sequenceIndex = 0; sequenceIndex < sequenceCount; sequenceIndex++)
            {
                // A zero sequence offset is not skipped. It seeks to the subtable start.
                stream.Seek(start + sequenceOffsets[sequenceIndex], SeekOrigin.Begin);
                ushort glyphCount = DisposeBitmap(stream, ref lookup.isValid);
                lookup.sequences[sequenceIndex] = new ushort[glyphCount];
                DisableAssistant(stream, lookup.sequences[sequenceIndex], ref lookup.isValid);
            }
            return lookup;
        }

        /// <summary>
        /// Each covered glyph is replaced by its whole sequence, which may be empty and so delete
        /// the glyph. Uncovered glyphs are copied through, and without coverage the input is
        /// returned unchanged.
        /// </summary>
        internal override ushort[] GetSubstitutions(params ushort[] glyphs)
        {
            if (coverage != null)
            {
                List<ushort> result = new List<ushort>();

                for (int index = 0; index < glyphs.Length; index++)
                {
                    int coverageIndex = coverage.IndexOf(glyphs[index]);
                    // A coverage index with no matching sequence copies the glyph through instead
                    // of throwing.
                    if (coverageIndex >= 0 && coverageIndex < sequences.Length)
                    {
                        result.AddRange(sequences[coverageIndex]);
                    }
                    else
                    {
                        result.Add(glyphs[index]);
                    }
                }
                // The result can be longer or shorter than the input. For example, [a, b] with a
                // mapped to [x, y, z] and b to an empty sequence gives [x, y, z].
                glyphs = result.ToArray();
            }
            return glyphs;
        }

        public virtual string RemoveTextFile()
        {
            return "Multiple lookup";
        }
    }
}
