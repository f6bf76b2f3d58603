/*
 * Serves a built-in standard font as a Type 1 font program. Load picks the font by name and copies
 * its metrics into the inherited fields. Name and code lookups forward to the StandardFont, and
 * each BuildGlyph call decodes the outline through a new BuiltInGlyphDecoder.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    class StandardFontProgram : FontProgram
    {
        private StandardFont standardFont;

        public StandardFontProgram() { }

        internal override Mivoza.Pdf.Graphics.Fonts.Otf.OtfEncodingRecordTable[] EncodingRecords
        {
            get { return standardFont.EncodingRecords; }
        }

        internal override string[] GlyphNames
        {
            get { return standardFont.GlyphNames; }
            set { standardFont.GlyphNames = value; }
        }

        /// <summary>
        /// Loads metrics into a fresh StandardFont and replaces any earlier one. The forwarding
        /// members dereference it, so this must run before them.
        /// </summary>
        internal void Load(string lastVariable)
        {
            standardFont = new StandardFont();
            // A request for /Lucida Console loads the /Courier metrics instead; every other name
            // goes to SelectFont unchanged.
            if (lastVariable == "/Lucida Console")
            {
                standardFont.SelectFont("/Courier");
            }
            else
            {
                standardFont.SelectFont(lastVariable);
            }
            // Replaced with 256 null entries, one per code GetGlyph accepts.
            standardFont.GlyphNames = new string[256];
            unitsPerEm = standardFont.UnitsPerEm;
            fontBBox = standardFont.FontBBox;
        }

        /// <summary>
        /// Not an override, and always reports Type1 whatever name was loaded.
        /// </summary>
        internal FontProgramKind CMapKind
        {
            get { return FontProgramKind.Type1; }
        }

        internal override int GetGlyphIndexByName(string lastVariable)
        {
            return standardFont.GetGlyphIndexByName(lastVariable);
        }

        internal override int MapCharacterCode(int lastVariable)
        {
            return standardFont.MapCharacterCode(lastVariable);
        }

        protected override Rendering.Core.Fonts.GlyphDefinition BuildGlyph(int lastVariable)
        {
            BuiltInGlyphDecoder invoker = new BuiltInGlyphDecoder(standardFont);
            return invoker.GetGlyph(lastVariable);
        }
    }
}
