using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal partial class StandardFont : FontProgram
    {
        /// <summary>
        /// Units per em of the built-in outlines; every StandardFont reports it as its ExitPciture.
        /// </summary>
        private const int OutlineUnits = 2048;

        /// <summary>
        /// Fills the built-in tables when the standard-font class is first used: the name maps from
        /// their initializers, the alias groups, and the widths and outlines of each of the 14 fonts
        /// from its metric-compatible URW font served on this machine (see LoadServed).
        /// </summary>
        static StandardFont()
        {
            FillCourierGlyphNames();
            FillCourierBoldGlyphNames();
            FillCourierBoldObliqueGlyphNames();
            FillCourierObliqueGlyphNames();
            FillHelveticaGlyphNames();
            FillHelveticaBoldGlyphNames();
            FillHelveticaBoldObliqueGlyphNames();
            FillHelveticaObliqueGlyphNames();
            FillSymbolGlyphNames();
            FillTimesRomanGlyphNames();
            FillZapfDingbatsGlyphNames();
            // Times-Bold, -BoldItalic and -Italic have no initializer of their own; their glyphs sit
            // at the places Times-Roman's map gives.
            timesBoldNames = timesBoldItalicNames = timesItalicNames = timesRomanNames;

            // The first name of a group is the standard font; the others are the names PDF viewers
            // accept for it (PDF Reference 1.7, H.3, note on 5.5.1).
            aliasGroups = new string[][]
            {
                new string[] { "Helvetica", "Arial" },
                new string[] { "Helvetica-Bold", "Arial,Bold" },
                new string[] { "Helvetica-BoldOblique", "Arial,BoldItalic" },
                new string[] { "Helvetica-Oblique", "Arial,Italic" },
                new string[] { "Courier", "CourierNew" },
                new string[] { "Courier-Bold", "CourierNew,Bold" },
                new string[] { "Courier-BoldOblique", "CourierNew,BoldItalic" },
                new string[] { "Courier-Oblique", "CourierNew,Italic" },
                new string[] { "Times-Roman", "TimesNewRoman" },
                new string[] { "Times-Bold", "TimesNewRoman,Bold" },
                new string[] { "Times-BoldItalic", "TimesNewRoman,BoldItalic" },
                new string[] { "Times-Italic", "TimesNewRoman,Italic" },
                new string[] { "Symbol" },
                new string[] { "ZapfDingbats" },
            };

            FillTables("NimbusSans-Regular", helveticaNames, out helveticaWidths, out helveticaOutlines);
            FillTables("NimbusSans-Bold", helveticaBoldNames, out helveticaBoldWidths, out helveticaBoldOutlines);
            FillTables("NimbusSans-BoldItalic", helveticaBoldObliqueNames, out helveticaBoldObliqueWidths, out helveticaBoldObliqueOutlines);
            FillTables("NimbusSans-Italic", helveticaObliqueNames, out helveticaObliqueWidths, out helveticaObliqueOutlines);
            FillTables("NimbusMonoPS-Regular", courierNames, out courierWidths, out courierOutlines);
            FillTables("NimbusMonoPS-Bold", courierBoldNames, out courierBoldWidths, out courierBoldOutlines);
            FillTables("NimbusMonoPS-BoldItalic", courierBoldObliqueNames, out courierBoldObliqueWidths, out courierBoldObliqueOutlines);
            FillTables("NimbusMonoPS-Italic", courierObliqueNames, out courierObliqueWidths, out courierObliqueOutlines);
            FillTables("NimbusRoman-Regular", timesRomanNames, out timesRomanWidths, out timesRomanOutlines);
            FillTables("NimbusRoman-Bold", timesBoldNames, out timesBoldWidths, out timesBoldOutlines);
            FillTables("NimbusRoman-BoldItalic", timesBoldItalicNames, out timesBoldItalicWidths, out timesBoldItalicOutlines);
            FillTables("NimbusRoman-Italic", timesItalicNames, out timesItalicWidths, out timesItalicOutlines);
            FillTables("StandardSymbolsPS", symbolNames, out symbolWidths, out symbolOutlines);
            FillTables("D050000L", zapfDingbatsNames, out zapfDingbatsWidths, out zapfDingbatsOutlines);
        }

        /// <summary>
        /// Path of a font of the URW base-35 set served on this machine: the folder named by
        /// MIVOZA_PDF_FONT_DIR, by default Debian fonts-urw-base35's /usr/share/fonts/type1/urw-base35,
        /// holds each as a Type 1 program (.t1) with its metrics (.afm).
        /// </summary>
        private static string ServedFile(string fontName, string extension)
        {
            string folder = Environment.GetEnvironmentVariable("MIVOZA_PDF_FONT_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = "/usr/share/fonts/type1/urw-base35";
            return Path.Combine(folder, fontName + extension);
        }

        /// <summary>
        /// The Type 1 program of a served font; its GlyphNames is the font's own encoding.
        /// </summary>
        internal static Type1FontProgram LoadServed(string fontName)
        {
            Type1FontProgram program = new Type1FontProgram();
            using (FileStream file = File.OpenRead(ServedFile(fontName, ".t1")))
                program.ParsePrivateDictionary(file);
            return program;
        }

        /// <summary>
        /// Widths (from the font's metrics, in thousandths of an em) and outlines (m/l/c/h records in
        /// OutlineUnits, as BuiltInGlyphDecoder reads them) at the places the name map gives. Where
        /// several names share a place, the first the font has draws it.
        /// </summary>
        private static void FillTables(string fontName, Dictionary<string, int> names, out int[] widths, out byte[][] outlines)
        {
            Dictionary<string, int> metrics = new Dictionary<string, int>();
            foreach (string line in File.ReadLines(ServedFile(fontName, ".afm")))
            {
                // C 65 ; WX 667 ; N A ; B 14 0 654 718 ;
                if (!line.StartsWith("C "))
                    continue;
                string[] parts = line.Split(';');
                metrics[parts[2].Trim().Substring(2)] = int.Parse(parts[1].Trim().Substring(3), CultureInfo.InvariantCulture);
            }

            int count = 0;
            foreach (int index in names.Values)
                count = Math.Max(count, index + 1);
            widths = new int[count];
            outlines = new byte[count][];
            string[] glyphNames = new string[count];
            foreach (KeyValuePair<string, int> name in names)
            {
                if (glyphNames[name.Value] == null && metrics.ContainsKey(name.Key))
                {
                    glyphNames[name.Value] = name.Key;
                    widths[name.Value] = metrics[name.Key];
                }
            }

            // The program draws the glyph of each place when its codes are the places.
            Type1FontProgram program = LoadServed(fontName);
            program.GlyphNames = glyphNames;
            for (int i = 0; i < count; i++)
            {
                if (glyphNames[i] != null)
                    outlines[i] = EncodeOutline(program.GetGlyph(i, null).UpdateRegistry[0]);
            }
        }

        private static byte[] EncodeOutline(GraphicPath path)
        {
            MemoryStream outline = new MemoryStream();
            for (GraphicPathItem item = path.Start; item != null; item = item.Next)
            {
                switch (item.ItemCommand)
                {
                    case GraphicPathItemCommand.MoveTo: outline.WriteByte(109); break;
                    case GraphicPathItemCommand.LineTo: outline.WriteByte(108); break;
                    case GraphicPathItemCommand.CCurve: outline.WriteByte(99); break;
                    case GraphicPathItemCommand.Close: outline.WriteByte(104); break;
                    default: continue;
                }
                // The program's path is in ems; each coordinate is stored as a big-endian short.
                foreach (double point in item.Points)
                {
                    short value = (short)Math.Round(point * OutlineUnits);
                    outline.WriteByte((byte)(value >> 8));
                    outline.WriteByte((byte)value);
                }
            }
            return outline.ToArray();
        }
    }
}
