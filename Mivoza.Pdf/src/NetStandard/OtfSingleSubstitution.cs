using System;
using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Single substitution subtable: format 1 adds a fixed delta to every covered glyph id, format 2 maps a
    /// coverage index to an entry in Substitutes.
    /// </summary>
    internal class OtfSingleSubstitution : OtfSubstitutionSubtable
    {
        private ushort substFormat;
        private ushort coverageOffset;
        private OtfCoverage coverage;
        private Int16 deltaGlyphId;
        private ushort glyphCount;
        private ushort[] substitutes;

        public OtfSingleSubstitution()
        {
        }

        internal ushort SubstFormat
        {
            get => substFormat;
            set => substFormat = value;
        }

        internal ushort CoverageOffset
        {
            get => coverageOffset;
            set => coverageOffset = value;
        }

        internal OtfCoverage Coverage
        {
            get => coverage;
            set => coverage = value;
        }

        internal Int16 DeltaGlyphId
        {
            get => deltaGlyphId;
            set => deltaGlyphId = value;
        }

        internal ushort GlyphCount
        {
            get => glyphCount;
            set => glyphCount = value;
        }

        internal ushort[] Substitutes
        {
            get => substitutes;
            set => substitutes = value;
        }

        /// <summary>
        /// Expects the stream at the start of the subtable; the coverage offset is measured from
        /// that position, and the stream is left after the coverage table.
        /// </summary>
        internal static OtfSingleSubstitution Parse(Stream myStream)
        {
            var startPosition = myStream.Position;

            var subTable = new OtfSingleSubstitution();

            subTable.substFormat = OtfTable.ReadUShort(myStream, ref subTable.isValid);

            subTable.coverageOffset = OtfTable.ReadUShort(myStream, ref subTable.isValid);

            switch (subTable.substFormat)
            {
                case 1:
                    subTable.deltaGlyphId = OtfTable.ReadShort(myStream, ref subTable.isValid);
                    break;

                case 2:
                    subTable.glyphCount = OtfTable.ReadUShort(myStream, ref subTable.isValid);
                    subTable.substitutes = new ushort[subTable.glyphCount];
                    OtfTable.ReadUShortArray(myStream, subTable.substitutes, ref subTable.isValid);
                    break;

                // An unknown format is still returned, marked invalid, and GetSubstitution then
                // leaves glyphs unchanged.
                default:
                    subTable.isValid = false;
                    break;
            }

            // A zero offset means no coverage table is read, so format 2 will never substitute.
            if (subTable.coverageOffset > 0)
            {
                var s = myStream.Seek(startPosition + subTable.coverageOffset, SeekOrigin.Begin);

                subTable.coverage = OtfCoverage.Parse(myStream);
            }

            return subTable;
        }

        internal override int GetSubstitution(int gid)
        {
            int substitute = gid;

            switch (substFormat)
            {
                case 1:
                    // Format 1 applies the delta only to glyphs listed in coverage; e.g. a covered
                    // gid 10 with delta -3 gives 7.
                    if ((coverage != null) && (coverage.GetCoverageIndex(gid) >= 0))
                    {
                        substitute = gid + deltaGlyphId;
                    }
                    break;

                case 2:
                    {
                        if (coverage != null)
                        {
                            var coverageIndex = coverage.GetCoverageIndex(gid);

                            // A glyph outside coverage (negative index) or past the end of
                            // Substitutes keeps its own id.
                            if ((coverageIndex >= 0) && (coverageIndex < substitutes.Length))
                            {
                                substitute = substitutes[coverageIndex];
                            }
                        }

                        break;
                    }
            }

            return substitute;
        }

        /// <summary>
        /// Overwrites the passed array in place and returns that same array.
        /// </summary>
        internal override ushort[] GetSubstitutions(params ushort[] gid)
        {
            for (var i = 0; i < gid.Length; i++)
            {
                gid[i] = (ushort)GetSubstitution(gid[i]);
            }

            return gid;
        }

        public virtual string GetName()
        {
            return "Single lookup";
        }
    }
}
