using Mivoza.Pdf.Graphics.Fonts.Otf;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Base of the font programs that are parsed from a font file: the file's units per em,
    /// bounding box, glyph count, active cmap record and program kind are the font values of
    /// FontProgram.
    /// </summary>
    internal abstract class FontFileProgram : FontProgram
    {
        protected FontProgramKind _fontType
        {
            get { return kind; }
            set { kind = value; }
        }

        protected ushort _unitsPerEm
        {
            get { return unitsPerEm; }
            set { unitsPerEm = value; }
        }

        protected BoundingBox _fontBBox
        {
            get { return fontBBox; }
            set { fontBBox = value; }
        }

        protected int GlyphCount
        {
            get { return glyphCount; }
            set { glyphCount = value; }
        }

        protected OtfEncodingRecordTable _activeEncodingRecord
        {
            get { return activeEncodingRecord; }
            set { activeEncodingRecord = value; }
        }

        /// <summary>
        /// Glyph name of each code: the page font's encoding once it is set, else the program's own.
        /// </summary>
        protected string[] _fontProgramGlyphNames
        {
            get { return glyphNames ?? GlyphNames; }
        }
    }
}
