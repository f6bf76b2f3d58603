using System.IO;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Loads the font program a page font is drawn with and holds it in Program. A program
    /// from the file (or a substitution stream) is read by its kind: Type 1, CFF, TrueType or
    /// OpenType; without a program, Type 3 fonts get their CharProcs font and every other font the
    /// built-in outlines of the standard font its name maps to.
    /// </summary>
    internal class FontProgramLoader
    {
        internal FontProgram Program;

        /// <param name="data">The font program, or null.</param>
        /// <param name="subtype">The program or font subtype ("/Type1C", "/TrueType", ...).</param>
        /// <param name="fontName">The base font name.</param>
        /// <param name="index">The font index inside a collection.</param>
        /// <param name="outlines">Whether glyph outlines are drawn from the program (false for Type 3).</param>
        /// <param name="isCidFont">Whether the program is that of a CID font.</param>
        /// <param name="useBuiltInEncoding">Whether a standard font keeps its built-in encoding.</param>
        internal static FontProgramLoader Load(Stream data, string subtype, string fontName, int index, bool outlines, bool isCidFont, bool useBuiltInEncoding)
        {
            FontProgramLoader program = new FontProgramLoader();
            if (data == null)
            {
                if (!outlines || subtype == "/Type3")
                {
                    program.Program = new Type3FontProgram();
                }
                else if (subtype == "" || useBuiltInEncoding)
                {
                    StandardFont standardFont = new StandardFont();
                    standardFont.SelectFont(fontName == "" ? "/Helvetica" : fontName);
                    program.Program = standardFont;
                }
                else
                {
                    StandardFontProgram systemFont = new StandardFontProgram();
                    systemFont.Load(fontName == "" ? "/Helvetica" : fontName);
                    program.Program = systemFont;
                }
                return program;
            }

            long start = data.Position;
            if (subtype == "/Type1C" || subtype == "/CIDFontType0C")
            {
                program.Program = LoadCff(data, isCidFont);
            }
            else if (Type1FontProgram.IsType1Font(data))
            {
                data.Position = start;
                Type1FontProgram type1Font = new Type1FontProgram();
                type1Font.ParsePrivateDictionary(data);
                program.Program = type1Font;
            }
            else
            {
                data.Position = start;
                TrueTypeFontProgram trueTypeFont = new TrueTypeFontProgram();
                byte[] cff = trueTypeFont.Load(data, index);
                program.Program = cff != null ? LoadCff(new MemoryStream(cff), isCidFont) : trueTypeFont;
            }
            return program;
        }

        private static FontProgram LoadCff(Stream data, bool isCidFont)
        {
            CffFontProgram cffFont = new CffFontProgram();
            cffFont.Load(data, isCidFont);
            return cffFont;
        }
    }
}
