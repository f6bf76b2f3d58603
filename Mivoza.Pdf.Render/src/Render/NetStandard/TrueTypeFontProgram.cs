/*
 * Reads a TrueType or OpenType font from a stream and exposes it as a font program. Load parses
 * the listed tables. If a CFF table exists, its raw bytes are returned and no metrics are read;
 * otherwise LoadMetrics fills the inherited metric fields from head, hhea, OS/2 and post and then
 * calls SelectEncodingRecord. Glyph outlines come from TrueTypeGlyphReader, and glyph names
 * resolve through the post table and the glyph list.
 */
using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using Mivoza.Pdf.Rendering.Core;


namespace Mivoza.Pdf.Render.NetStandard
{
    class TrueTypeFontProgram : FontProgram
    {
        private OtfFont otfFont;

        internal TrueTypeFontProgram()
        {
            kind = FontProgramKind.TrueType;
        }

        internal OtfFont OtfFont
        {
            get { return otfFont; }
        }

        internal override OtfEncodingRecordTable[] EncodingRecords
        {
            get
            {
                // With no cmap table this returns null rather than an empty array.
                if (otfFont.CmapTable == null) return null;
                return otfFont.CmapTable.EncodingRecords;
            }
        }

        internal static bool HasSfntSignature(System.IO.Stream lastVariable)
        {
            // Only six header values return true: 65536, 131072 and the four tag constants;
            // anything else is false.
            long fontTag = Services.PdfNumberReader.ReadUInt(lastVariable, new byte[8]);
            if (fontTag == 65536 || fontTag == 0x74727565 || fontTag == 0x4F54544F || fontTag == 0x74746366 || fontTag == 0x74797031) return true;
            return (fontTag == 131072);
        }

        internal byte[] Load(Stream lastVariable, int valuesPosition)
        {
            int[] tableTags = new int[] { 0x636D6170, 0x68656164, 0x68686561, 0x68746D78, 0x6D617870, 0x4F532F32, 0x6C6F6361, 0x706F7374, 0x68746D78, 0x676C7966, 0x43464620 };
            OtfStreamParser parser = new OtfStreamParser(lastVariable, valuesPosition, tableTags);
            otfFont = parser.LoadFont();
            OtfCffTable cffTable = otfFont.GetFontTable(0x43464620) as OtfCffTable;
            // A non-null return means the caller receives CFF data; LoadMetrics and
            // SelectEncodingRecord are skipped in that case.
            if (cffTable != null)
            {
                return cffTable.TableData;
            }
            LoadMetrics();
            return null;
        }

        private void LoadMetrics()
        {
            glyphCount = otfFont.MaxpTable.NumGlyphs;
            OtfHeadTable head = otfFont.HeadTable;
            fontBBox = new BoundingBox((int)head.XMin, (int)head.YMin, (int)head.XMax, (int)head.YMax);
            unitsPerEm = head.UnitsPerEm;
            OtfHheaTable hhea = otfFont.HheaTable;
            ascender = hhea.Ascender;
            descender = hhea.Descender;
            // Example: ascender 800, descender -200 and line gap 90 give 800 + 200 + 90 = 1090.
            // hheaLineHeight keeps this value even if the fallback below changes lineHeight.
            hheaLineHeight = (short)(ascender - descender + hhea.LineGap);
            lineHeight = hheaLineHeight;
            OtfOS2Table os2 = otfFont.Os2Table;
            // The OS/2 fallback runs only when hhea gives 0 for both ascender and descender and an
            // OS/2 table exists. Typo metrics win if either is nonzero. Otherwise win metrics are
            // used with the descent negated, so UsWinAscent 900 and UsWinDescent 300 give 900,
            // -300 and line height 1200.
            if (ascender == 0)
            {
                if (descender == 0 && os2 != null)
                {
                    if (os2.STypoAscender != 0 || os2.STypoDescender != 0)
                    {
                        ascender = os2.STypoAscender;
                        descender = os2.STypoDescender;
                        lineHeight = (short)(ascender - descender + os2.STypoLineGap);
                    }
                    else
                    {
                        ascender = (short)os2.UsWinAscent;
                        descender = (short)(-os2.UsWinDescent);
                        lineHeight = (short)(ascender - descender);
                    }
                }
            }
            maxAdvance = (short)hhea.AdvanceWidthMax;
            // lineHeight holds the hhea line height unless the fallback branch above
            // replaced it with the OS/2 line height.
            resolvedLineHeight = lineHeight;
            OtfPostTable post = otfFont.PostTable;
            if (post != null)
            {
                // The stored position is the post value moved down by half the thickness: position
                // -100 and thickness 50 give -125. Without a post table both underline fields stay
                // untouched.
                underlinePosition = (short)(post.UnderlinePosition - (post.UnderlineThickness / 2));
                underlineThickness = post.UnderlineThickness;
            }
            SelectEncodingRecord();
        }

        protected override Rendering.Core.Fonts.GlyphDefinition BuildGlyph(int lastVariable)
        {
            TrueTypeGlyphReader builder = new TrueTypeGlyphReader(this);
            // Glyph 0 is requested as -1 unless the 4 flag of Flags is set or
            // IsEmbedded is true. Every other index passes through unchanged.
            if (!((CurrentPageFont.Flags & 4) == 4) && lastVariable == 0)
            {
                if (!CurrentPageFont.IsEmbedded)
                {
                    lastVariable = -1;
                }
            }
            return builder.ReadGlyph(lastVariable);
        }

        /// <summary>
        /// Resolves a glyph name to an index: first by its position in the post table's name list,
        /// then through the glyph list's character code and GetGlyphIndex. A result of 0 means no
        /// match or no post table.
        /// </summary>
        internal override int GetGlyphIndexByName(string lastVariable)
        {
            int glyphIndex = 0;
            if (otfFont.PostTable != null)
            {
                glyphIndex = System.Array.IndexOf(otfFont.PostTable.GlyphNames, lastVariable);
                if (glyphIndex == -1)
                {
                    glyphIndex = 0;
                    int charCode = Mivoza.Pdf.Core.Encodings.PdfAdobeGlyphList.LookupGlyphCode(lastVariable);
                    if (charCode != 0)
                    {
                        // The cast to ushort keeps the returned index in 0 to 65535.
                        glyphIndex = (ushort)GetGlyphIndex(charCode);
                    }
                }
            }
            return glyphIndex;
        }
    }
}
