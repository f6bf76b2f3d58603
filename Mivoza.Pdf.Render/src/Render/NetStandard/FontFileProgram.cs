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
            get { return messageAvailable; }
            set { messageAvailable = value; }
        }

        protected ushort _unitsPerEm
        {
            get { return childColor; }
            set { childColor = value; }
        }

        protected BoundingBox _fontBBox
        {
            get { return managerSet; }
            set { managerSet = value; }
        }

        protected int GlyphCount
        {
            get { return AllocateDatabase; }
            set { AllocateDatabase = value; }
        }

        protected OtfEncodingRecordTable _activeEncodingRecord
        {
            get { return wrapperInitialized; }
            set { wrapperInitialized = value; }
        }

        /// <summary>
        /// Glyph name of each code: the page font's encoding once it is set, else the program's own.
        /// </summary>
        protected string[] _fontProgramGlyphNames
        {
            get { return nameAvailable ?? ShowEditor; }
        }
    }
}
