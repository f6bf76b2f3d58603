using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Base subtable: by default it maps a glyph to -1 and a sequence to null. Subclasses override
    /// one or both.
    /// </summary>
    internal class BuilderInfo : OtfTable
    {
        public BuilderInfo()
        {
        }

        internal virtual int EditMenuItem(int glyph)
        {
            return -1;
        }

        internal virtual ushort[] BatchBuildOptions(params ushort[] glyphs)
        {
            return null;
        }
    }
}
