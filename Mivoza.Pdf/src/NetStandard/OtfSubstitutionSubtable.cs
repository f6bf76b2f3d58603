using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Base subtable: by default it maps a glyph to -1 and a sequence to null. Subclasses override
    /// one or both.
    /// </summary>
    internal class OtfSubstitutionSubtable : OtfTable
    {
        public OtfSubstitutionSubtable()
        {
        }

        internal virtual int GetSubstitution(int glyph)
        {
            return -1;
        }

        internal virtual ushort[] GetSubstitutions(params ushort[] glyphs)
        {
            return null;
        }
    }
}
