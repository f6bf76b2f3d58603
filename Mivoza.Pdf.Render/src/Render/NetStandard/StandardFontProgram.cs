namespace Mivoza.Pdf.Render.NetStandard
{
    class StandardFontProgram : FontProgram
    {
        private StandardFont lastNames;

        public StandardFontProgram() { }

        internal override Mivoza.Pdf.Graphics.Fonts.Otf.OtfEncodingRecordTable[] AttachDrive
        {
            get { return lastNames.AttachDrive; }
        }

        internal override string[] GlyphNames
        {
            get { return lastNames.GlyphNames; }
            set { lastNames.GlyphNames = value; }
        }

        /// <summary>
        /// Loads metrics into a fresh StandardFont and replaces any earlier one. The forwarding
        /// members dereference it, so this must run before them.
        /// </summary>
        internal void TestActivity(string lastVariable)
        {
            lastNames = new StandardFont();
            // This is an exact, case-sensitive match, and only this one name is redirected to
            // "/Courier".
            if (lastVariable == "/Lucida Console")
            {
                lastNames.SelectFont("/Courier");
            }
            else
            {
                lastNames.SelectFont(lastVariable);
            }
            // Resets the name table to 256 empty slots after loading, whatever the load put there.
            lastNames.GlyphNames = new string[256];
            unitsPerEm = lastNames.UnitsPerEm;
            fontBBox = lastNames.FontBBox;
        }

        internal FontProgramKind ChangeMenu
        {
            get { return FontProgramKind.Type1; }
        }

        internal override int ProcessDrive(string lastVariable)
        {
            return lastNames.ProcessDrive(lastVariable);
        }

        internal override int DeleteAssembly(int lastVariable)
        {
            return lastNames.DeleteAssembly(lastVariable);
        }

        /// <summary>
        /// Builds a new invoker on every call, so nothing is cached between glyphs.
        /// </summary>
        protected override Rendering.Core.Fonts.GlyphDefinition CleanDrive(int lastVariable)
        {
            BuiltInGlyphDecoder invoker = new BuiltInGlyphDecoder(lastNames);
            return invoker.GetGlyph(lastVariable);
        }
    }
}
