using System.Collections.Generic;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Base of the font programs the renderer draws glyphs from (TrueType, Type 1, CFF, Type 3).
    /// EncodingRecords holds the cmap subtables of the program, ActiveEncodingRecord the one character codes are
    /// looked up in, GlyphNames the built-in encoding (glyph name per code) and Kind the kind
    /// of cmap lookup the program needs.
    /// </summary>
    internal abstract class FontProgram
    {
        private Dictionary<int, GlyphDefinition> glyphCache = new Dictionary<int, GlyphDefinition>();

        /// <summary>
        /// Kind of lookup: TrueType cmap, CFF, Type 3 (no outlines) and so on.
        /// </summary>
        internal FontProgramKind kind;

        /// <summary>
        /// Built-in encoding: glyph name of each code.
        /// </summary>
        internal string[] glyphNames;

        /// <summary>
        /// The cmap subtable codes are looked up in.
        /// </summary>
        internal OtfEncodingRecordTable activeEncodingRecord;

        /// <summary>
        /// Font units per em and font bounding box.
        /// </summary>
        internal ushort unitsPerEm = 1000;
        internal BoundingBox fontBBox;

        /// <summary>
        /// Glyph count, then the vertical metrics in font units: ascender, descender, line gap,
        /// line height, maximum advance, underline position and thickness.
        /// </summary>
        internal int glyphCount;
        internal int ascender;
        internal int descender;
        internal int hheaLineHeight;
        internal int lineHeight;
        internal int resolvedLineHeight;
        internal int maxAdvance;
        internal int underlinePosition;
        internal int underlineThickness;

        /// <summary>
        /// The page font whose glyph is being built.
        /// </summary>
        internal PageFont CurrentPageFont;

        internal OtfEncodingRecordTable ActiveEncodingRecord
        {
            get { return activeEncodingRecord; }
            set { activeEncodingRecord = value; }
        }

        internal FontProgramKind Kind
        {
            get { return kind; }
        }

        internal ushort UnitsPerEm
        {
            get { return unitsPerEm; }
        }

        internal BoundingBox FontBBox
        {
            get { return fontBBox; }
        }

        /// <summary>
        /// Font flags the program reports for a standard font (4 = symbolic).
        /// </summary>
        internal int StandardFontFlags;

        /// <summary>
        /// Family of a symbolic standard font ("Symbol", "ZapfDingbats").
        /// </summary>
        internal string SymbolicFamily;

        internal virtual OtfEncodingRecordTable[] EncodingRecords
        {
            get { return null; }
        }

        internal virtual string[] GlyphNames
        {
            get { return glyphNames; }
            set { glyphNames = value; }
        }

        /// <summary>
        /// Glyph index of a glyph name, or 0 when the program has no such glyph.
        /// </summary>
        internal abstract int GetGlyphIndexByName(string glyphName);

        /// <summary>
        /// Maps a character code to the code the program's own tables use.
        /// </summary>
        internal virtual int MapCharacterCode(int characterCode)
        {
            return characterCode;
        }

        /// <summary>
        /// Builds the outline of a glyph.
        /// </summary>
        protected abstract GlyphDefinition BuildGlyph(int glyphIndex);

        /// <summary>
        /// Picks the cmap subtable codes are looked up in: the Windows Unicode one (3, 1) when the
        /// program has it, else the Windows symbol one (3, 0), else the first.
        /// </summary>
        internal void SelectEncodingRecord()
        {
            OtfEncodingRecordTable[] tables = EncodingRecords;
            if (tables == null || tables.Length == 0)
            {
                return;
            }
            OtfEncodingRecordTable chosen = null;
            foreach (OtfEncodingRecordTable table in tables)
            {
                if (table != null && table.PlatformID == 3 && (table.EncodingID == 1 || (table.EncodingID == 0 && chosen == null)))
                {
                    chosen = table;
                }
            }
            ActiveEncodingRecord = chosen ?? tables[0];
        }

        /// <summary>
        /// Glyph index of a character code through the chosen cmap subtable; 0 (.notdef) when the
        /// code is not mapped.
        /// </summary>
        internal int GetGlyphIndex(int code)
        {
            int glyphIndex;
            if (ActiveEncodingRecord != null && ActiveEncodingRecord.EncodingMap != null && ActiveEncodingRecord.EncodingMap.TryGetValue(MapCharacterCode(code), out glyphIndex))
            {
                return glyphIndex;
            }
            return 0;
        }

        /// <summary>
        /// Outline of a glyph, built once per glyph index and then reused.
        /// </summary>
        internal GlyphDefinition GetGlyph(int glyphIndex, PageFont fontInfo)
        {
            GlyphDefinition glyph;
            if (!glyphCache.TryGetValue(glyphIndex, out glyph))
            {
                CurrentPageFont = fontInfo;
                glyph = BuildGlyph(glyphIndex);
                glyphCache[glyphIndex] = glyph;
            }
            return glyph;
        }
    }
}
