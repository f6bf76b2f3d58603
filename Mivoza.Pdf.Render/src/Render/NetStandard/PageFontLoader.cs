/*
 * Builds PageFont objects for rendering from PDF font dictionaries: simple fonts (Type1, MMType1,
 * TrueType), composite Type0 fonts through their first descendant CID font, and Type3 fonts. Each
 * entry point gets a font program from an embedded FontFile stream, a substitution mapping, a
 * standard font or a system font. It then fills in the code-to-glyph table, the encoding CMap and
 * the width arrays. LoadDescriptor or LoadStandardFont must run before LoadEncoding and
 * LoadWidths, because those read the program, flags, embedded state and missing width it sets.
 * Programs loaded from substitution mappings are shared across fonts through the BuildBuilder
 * cache held by the PdfFontSubstitution passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Services;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Has no fields. State lives in the PageFont each call builds, in the substitution's
    /// BuildBuilder cache, and in the FontProgram objects whose GlyphNames and ActiveEncodingRecord
    /// LoadEncoding sets.
    /// </summary>
    internal class PageFontLoader
    {
        /// <summary>
        /// Loads a simple font and returns null when no font program could be obtained. The
        /// descriptor sets the program, or a standard font does when the dictionary has no
        /// FontDescriptor. Encoding and widths are then applied in that order, because LoadWidths
        /// reads the glyph names that LoadEncoding stores on the program when Widths is absent.
        /// </summary>
        internal static PageFont LoadSimpleFont(PdfCosDictionary fontDictionary, PdfFontSubstitution substitution)
        {
            string fontName = fontDictionary.GetKeyValueAsString(PdfNames.BaseFont, "");
            string subtype = fontDictionary.GetKeyValueAsString(PdfNames.Subtype, "");
            // True unless Encoding is a dictionary. It is used only as the useBuiltInEncoding
            // argument when a standard font is loaded without a descriptor.
            bool encoding = !(fontDictionary[PdfNames.Encoding] is PdfCosDictionary);
            PageFont fontInfo = new PageFont();

            var fontDescriptor = fontDictionary[PdfNames.FontDescriptor] as PdfCosDictionary;
            if (fontDescriptor != null)
            {
                LoadDescriptor(fontInfo, fontDescriptor, fontName, subtype, false, substitution);
            }
            else
            {
                // ZapfDingbats without a descriptor always gets the built-in encoding flag, even
                // when it has an Encoding dictionary.
                if (fontName == "/ZapfDingbats")
                    encoding = true;

                LoadStandardFont(fontInfo, fontName, false, encoding);
            }

            // A font with no usable program is not loaded at all, and the caller receives null.
            if (fontInfo.LoadedProgram.Program == null)
            {
                return null;
            }

            LoadEncoding(fontInfo, fontDictionary);
            LoadWidths(fontInfo, fontDictionary);

            return fontInfo;
        }

        /// <summary>
        /// Uses only the first DescendantFonts entry. Returns null for a missing or empty array, a
        /// non-dictionary entry, or a descendant whose Subtype is neither CIDFontType0 nor
        /// CIDFontType2. The Type0 dictionary's Encoding and ToUnicode are handed to LoadCidFont,
        /// since they sit on the parent and not on the descendant.
        /// </summary>
        internal static PageFont LoadType0Font(PdfCosDictionary fontDictionary, PdfFontSubstitution substitution)
        {
            var descendantFonts = fontDictionary[PdfNames.DescendantFonts] as PdfCosArray;
            if (descendantFonts == null || descendantFonts.Length == 0)
                return null;

            var descendantFont = descendantFonts[0] as PdfCosDictionary;
            if (descendantFont == null)
                return null;

            string subtype = descendantFont.GetKeyValueAsString(PdfNames.Subtype, "");

            if (subtype != "/CIDFontType0" && subtype != "/CIDFontType2")
                return null;

            PdfCosObject encoding = fontDictionary[PdfNames.Encoding];
            PdfCosStream toUnicode = fontDictionary[PdfNames.ToUnicode] as PdfCosStream;

            string fontName = fontDictionary.GetKeyValueAsString(PdfNames.BaseFont, "");
            string descendantFontName = descendantFont.GetKeyValueAsString(PdfNames.BaseFont, "");
            // The descendant dictionary is rewritten in place so it carries the parent's BaseFont.
            // LoadCidFont reads BaseFont from the descendant and uses it as the substitution key,
            // so a parent /ABCDEF+Foo with descendant /Foo makes the descendant /ABCDEF+Foo.
            if (fontName != descendantFontName)
            {
                descendantFont[PdfNames.BaseFont] = new PdfCosName(fontName);
            }

            return LoadCidFont(descendantFont, encoding, toUnicode, substitution);
        }

        /// <summary>
        /// Reads descriptor metrics and picks the font program in a fixed priority: forced default
        /// substitution, forced substitution for this BaseFont, the embedded file, a plain mapping
        /// for this BaseFont, the plain default mapping, a standard font (simple, non-TrueType
        /// only), and finally a system font. Substitution keys are built from baseFont, not from
        /// the FontName fallback. Simple fonts that still have no program fall back to Courier New,
        /// while CID fonts are left without one.
        /// </summary>
        private static void LoadDescriptor(PageFont fontInfo, PdfCosDictionary descriptor, string baseFont, string subtype, bool isCidFont, PdfFontSubstitution substitution)
        {
            string fontName = baseFont;
            // An empty BaseFont falls back to the descriptor's FontName, which is then used as the
            // name for loading.
            if (fontName == "")
            {
                fontName = descriptor.GetKeyValueAsString(PdfNames.FontName, "");
            }

            // Flags is truncated to int, and its symbolic bit (value 4) steers the encoding choice
            // in LoadEncoding. Metrics that are missing default to 0.
            fontInfo.Flags = (int)descriptor.GetKeyValueAsNumber(PdfNames.Flags, 0);
            fontInfo.ItalicAngle = descriptor.GetKeyValueAsNumber(PdfNames.ItalicAngle, 0);
            fontInfo.Ascent = descriptor.GetKeyValueAsNumber(PdfNames.Ascent, 0);
            fontInfo.Descent = descriptor.GetKeyValueAsNumber(PdfNames.Descent, 0);

            fontInfo.CapHeight = descriptor.GetKeyValueAsNumber(PdfNames.CapHeight, 0);
            fontInfo.XHeight = descriptor.GetKeyValueAsNumber(PdfNames.XHeight, 0);
            fontInfo.MissingWidth = descriptor.GetKeyValueAsNumber(PdfNames.MissingWidth, 0);

            PdfCosStream fontFile = descriptor[PdfNames.FontFile] as PdfCosStream;
            PdfCosStream fontFile2 = descriptor[PdfNames.FontFile2] as PdfCosStream;
            PdfCosStream fontFile3 = descriptor[PdfNames.FontFile3] as PdfCosStream;

            // FontFile wins over FontFile2, which wins over FontFile3, when more than one is
            // present.
            PdfCosStream fontFileStream = fontFile != null ? fontFile : fontFile2 != null ? fontFile2 : fontFile3;
            // Provisional value: every substitution branch below resets IsEmbedded to false, even
            // when a font file exists.
            fontInfo.IsEmbedded = fontFileStream != null;

            // Forced default substitution overrides everything, including an embedded program, for
            // every font loaded with this substitution.
            if (substitution != null && substitution.Mappings.ContainsKey("/Default;forcesubstitution"))
            {
                // BuildBuilder caches loaded programs by mapping key. The first font to use a key
                // loads into its own fontInfo and stores that fontInfo. Later fonts with the same
                // key share only its LoadedProgram and skip the reload.
                if (!substitution.BuildBuilder.ContainsKey("/Default;forcesubstitution"))
                {

                    bool embedded = LoadFontProgram(fontInfo, fontName, subtype, substitution.Mappings["/Default;forcesubstitution"], false, isCidFont);
                    substitution.BuildBuilder["/Default;forcesubstitution"] = fontInfo;
                }

                // Every font using this key, the first one included, receives the cached
                // LoadedProgram and is treated as not embedded. LoadEncoding then takes its
                // non-embedded paths for it.
                fontInfo.LoadedProgram = substitution.BuildBuilder["/Default;forcesubstitution"].LoadedProgram;
                fontInfo.IsEmbedded = false;
            }
            else if (substitution != null && substitution.Mappings.ContainsKey(baseFont + ";forcesubstitution"))
            {
                // Same caching as above, keyed per font, e.g. "/Arial;forcesubstitution" for
                // BaseFont /Arial. This tier also takes precedence over an embedded file.
                if (!substitution.BuildBuilder.ContainsKey(baseFont + ";forcesubstitution"))
                {
                    bool embedded = LoadFontProgram(fontInfo, fontName, subtype, substitution.Mappings[baseFont + ";forcesubstitution"], false, isCidFont);
                    substitution.BuildBuilder[baseFont + ";forcesubstitution"] = fontInfo;
                }

                fontInfo.LoadedProgram = substitution.BuildBuilder[baseFont + ";forcesubstitution"].LoadedProgram;
                fontInfo.IsEmbedded = false;
            }
            else if (fontFileStream != null)
                {
                    // Embedded files are not cached in BuildBuilder. Each load decodes this
                    // descriptor's own stream.
                    bool embedded = LoadFontProgram(fontInfo, fontName, subtype, fontFileStream, isCidFont);
                }
            else if (substitution != null && substitution.Mappings.ContainsKey(baseFont))
            {
                // Plain per-font mappings apply only when no file is embedded. The key is the bare
                // BaseFont, such as "/Arial".
                if (!substitution.BuildBuilder.ContainsKey(baseFont))
                {
                    bool embedded = LoadFontProgram(fontInfo, fontName, subtype, substitution.Mappings[baseFont], false, isCidFont);
                    substitution.BuildBuilder[baseFont] = fontInfo;
                }

                fontInfo.LoadedProgram = substitution.BuildBuilder[baseFont].LoadedProgram;
                fontInfo.IsEmbedded = false;
            }
            else if (substitution != null && substitution.Mappings.ContainsKey("/Default"))
            {
                // Last substitution tier: when present, the "/Default" mapping catches every
                // non-embedded font not matched above.
                if (!substitution.BuildBuilder.ContainsKey("/Default"))
                {
                    bool embedded = LoadFontProgram(fontInfo, fontName, subtype, substitution.Mappings["/Default"], false, isCidFont);
                    substitution.BuildBuilder["/Default"] = fontInfo;
                }

                fontInfo.LoadedProgram = substitution.BuildBuilder["/Default"].LoadedProgram;
                fontInfo.IsEmbedded = false;
            }
            else if (!isCidFont && StandardFont.IsStandardFontName(fontName) && subtype != "/TrueType")
            {
                // Reached only for non-CID, non-TrueType fonts whose name StandardFont recognises.
                // The standard font's flags replace the descriptor's Flags.
                LoadStandardFont(fontInfo, baseFont, true, false);
            }
            else
            {
                // Any remaining font, CID fonts included, is requested by BaseFont and subtype
                // with no data stream.
                LoadSystemFont(fontInfo, baseFont, subtype, true, isCidFont);
            }

            // Covers both a null LoadedProgram and one without a Program. The Courier New fallback
            // applies to simple fonts only, so a CID font can end up with no program.
            if (fontInfo.LoadedProgram == null || fontInfo.LoadedProgram.Program == null)
            {
                if (!isCidFont)
                {
                    LoadStandardFont(fontInfo, "/CourierNew", false, false);
                }
            }
        }

        /// <summary>
        /// Loads a built-in standard font by name with no data stream. When a program comes back,
        /// its StandardFontFlags replace Flags, so symbolic detection in LoadEncoding follows the
        /// standard font rather than the descriptor.
        /// </summary>
        private static void LoadStandardFont(PageFont fontInfo, string fontName, bool substituted, bool useBuiltInEncoding)
        {
            fontInfo.IsEmbedded = false;
            fontInfo.LoadedProgram = FontProgramLoader.Load(null, "", fontName, 0, true, false, useBuiltInEncoding);
            if (fontInfo.LoadedProgram.Program != null)
                fontInfo.Flags = fontInfo.LoadedProgram.Program.StandardFontFlags;
        }

        /// <summary>
        /// Asks FontProgramLoader for a font by name and subtype without data, and marks the result
        /// as not embedded.
        /// </summary>
        private static void LoadSystemFont(PageFont fontInfo, string fontName, string subtype, bool substituted, bool isCidFont)
        {
            fontInfo.IsEmbedded = false;
            fontInfo.LoadedProgram = FontProgramLoader.Load(null, subtype, fontName, 0, true, isCidFont, false);
        }

        /// <summary>
        /// Loads an embedded FontFile stream. A Subtype on the stream dictionary, as FontFile3
        /// streams carry, overrides the font dictionary's subtype. The decoded data is passed on
        /// with embedded set to true.
        /// </summary>
        private static bool LoadFontProgram(PageFont fontInfo, string fontName, string subtype, PdfCosStream fontFile, bool isCidFont)
        {
            subtype = fontFile.GetKeyValueAsString(PdfNames.Subtype, subtype);
            Stream font = fontFile.DecodedStream;
            return LoadFontProgram(fontInfo, fontName, subtype, font, true, isCidFont);
        }

        /// <summary>
        /// Shared loader for embedded and substitution streams. The stream position is saved and
        /// restored around the load, so a substitution stream reused through Mappings can be read
        /// again from the same point. The return value only says that a LoadedProgram object was
        /// produced, not that its Program is set.
        /// </summary>
        private static bool LoadFontProgram(PageFont fontInfo, string fontName, string subtype, Stream fontData, bool embedded, bool isCidFont)
        {
            long position = fontData.Position;
            fontInfo.IsEmbedded = embedded;

            fontInfo.LoadedProgram = FontProgramLoader.Load(fontData, subtype, fontName, 0, true, isCidFont, false);
            fontData.Position = position;
            return fontInfo.LoadedProgram != null;
        }

        /// <summary>
        /// Builds the 256-entry code-to-glyph table and glyph-name array for a simple or Type3
        /// font. It picks a cmap subtable and builds a name array from Encoding and Differences. It
        /// takes a direct per-code lookup as the baseline, then replaces entries by name or through
        /// Unicode or Mac Roman codes, depending on the subtype. Finally it fills in missing names
        /// and sets a one-byte horizontal identity CMap. LoadedProgram.Program must already be set.
        /// </summary>
        private static void LoadEncoding(PageFont fontInfo, PdfCosDictionary fontDictionary)
        {
            FontProgram font = fontInfo.LoadedProgram.Program;
            int i = 0;
            // The symbolic flag has value 4: Flags 32 gives false, while Flags 4 or 36 gives true.
            bool symbolic = (fontInfo.Flags & 4) == 4;
            OtfEncodingRecordTable cmap = null;
            // The first subtable is the default, and the loop below may replace it.
            if (font.EncodingRecords != null)
            {
                if (font.EncodingRecords.Length > 0)
                    cmap = font.EncodingRecords[0];
            }

            FontProgramKind fontCMapType = font.Kind;
            if (font.EncodingRecords != null)
            {
                // Later matches overwrite earlier ones, so the last matching record wins. Type1
                // programs accept platform 7 or (3,1). TrueType programs accept (1,0) and (3,1),
                // plus (3,0) for symbolic fonts. With records (3,1) then (1,0), a TrueType program
                // ends up with (1,0) active.
                for (i = 0; i < font.EncodingRecords.Length; i++)
                {
                    OtfEncodingRecordTable table = font.EncodingRecords[i];
                    if (fontCMapType == FontProgramKind.Type1)
                    {
                        if (table.PlatformID == 7)
                        {
                            cmap = table;
                        }
                        else if (table.PlatformID == 3)
                        {
                            if (table.EncodingID == 1)
                            {
                                cmap = table;
                            }
                        }
                    }
                    else if (fontCMapType == FontProgramKind.TrueType)
                    {
                        if (table.PlatformID == 1)
                        {
                            if (table.EncodingID == 0)
                            {
                                cmap = table;
                                continue;
                            }
                        }
                        if (table.PlatformID == 3)
                        {
                            if (table.EncodingID == 1)
                            {
                                cmap = table;
                                continue;
                            }
                        }
                        if (symbolic)
                        {
                            if (table.PlatformID == 3)
                            {
                                if (table.EncodingID == 0)
                                {
                                    cmap = table;
                                }
                            }
                        }
                    }
                }
            }
            // ActiveEncodingRecord is left unchanged when the program has no records.
            if (cmap != null)
            {
                font.ActiveEncodingRecord = cmap;
            }

            int diffValue = 0;

            ushort[] glyphs = new ushort[256];

            // Starts as 256 nulls and stays that way when no source below applies, e.g. an
            // embedded symbolic font whose Encoding dictionary has no BaseEncoding and no
            // Differences.
            string[] povEncoding = new string[256];

            PdfCosObject encodingObject = fontDictionary[PdfNames.Encoding];

            PdfCosName encodingName = encodingObject as PdfCosName;

            if (encodingName != null)
            {
                // A named Encoding such as /WinAnsiEncoding selects a whole predefined table.
                povEncoding = SimpleFontEncodings.GetEncodingTable(encodingName.Value);
            }
            else
            {
                PdfCosDictionary encodingDict = encodingObject as PdfCosDictionary;

                if (encodingDict != null)
                {
                    PdfCosName baseEncoding = encodingDict[PdfNames.BaseEncoding] as PdfCosName;
                    if (baseEncoding != null)
                    {
                        povEncoding = SimpleFontEncodings.GetEncodingTable(baseEncoding.Value);
                    }
                    else
                    {
                        // Without BaseEncoding, only non-embedded, non-symbolic fonts start from
                        // StandardEncoding. All others start from nulls and depend on Differences.
                        if (!fontInfo.IsEmbedded && !symbolic)
                            povEncoding = SimpleFontEncodings.GetEncodingTable("/StandardEncoding");
                    }

                    PdfCosArray differences = encodingDict[PdfNames.Differences] as PdfCosArray;

                    if (differences != null)
                    {
                        // Differences alternates a starting code with glyph names that fill
                        // consecutive codes. For [32 /space /exclam 65 /A], codes 32 and 33 get
                        // "space" and "exclam", and code 65 gets "A". Names are stored without the
                        // leading slash. A bare "/" is skipped without advancing the code, and
                        // codes outside 0 to 255 are ignored.
                        for (i = 0; i < differences.Length; i++)
                        {
                            PdfCosNumber n = differences[i] as PdfCosNumber;
                            if (n != null)
                            {
                                diffValue = (int)n.Value;
                            }

                            PdfCosName s = differences[i] as PdfCosName;
                            if (s != null && diffValue >= 0 && diffValue < povEncoding.Length)
                            {
                                if (s.Value.Length > 1)
                                {
                                    povEncoding[diffValue++] = s.Value.Substring(1);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // When Encoding is absent, or is neither a name nor a dictionary, the source
                    // is chosen in order. Embedded Type1 programs use their own built-in names.
                    // Otherwise non-embedded non-symbolic fonts use StandardEncoding. Otherwise a
                    // program of the Symbol or ZapfDingbats family uses that table. Any other case
                    // keeps the nulls.
                    if (fontInfo.IsEmbedded && fontInfo.LoadedProgram.Program.Kind == FontProgramKind.Type1)
                    {
                        povEncoding = (fontInfo.LoadedProgram.Program as Type1FontProgram).GlyphNames;
                    }
                    else if (!fontInfo.IsEmbedded && !symbolic)
                    {
                        povEncoding = SimpleFontEncodings.GetEncodingTable("/StandardEncoding");
                    }
                    else if (fontInfo.LoadedProgram.Program.SymbolicFamily == "Symbol")
                    {
                        povEncoding = SimpleFontEncodings.GetEncodingTable("/Symbol");
                    }
                    else if (fontInfo.LoadedProgram.Program.SymbolicFamily == "ZapfDingbats")
                    {
                        povEncoding = SimpleFontEncodings.GetEncodingTable("/ZapfDingbats");
                    }
                }
            }

            // The names are stored on the program before the baseline lookup, and stored again
            // after missing names are filled in.
            font.GlyphNames = povEncoding;

            // Baseline: each code is looked up directly as a character code through the program.
            // The subtype-specific passes below overwrite only entries that have a name.
            for (i = 0; i < 256; i++)
            {
                glyphs[i] = (ushort)font.GetGlyphIndex(i);
            }

            string subtype = fontDictionary.GetKeyValueAsString(PdfNames.Subtype, "");

            // Chooses the lookup strategy from the dictionary's Subtype and the actual program
            // class. These can differ from font.Kind when a font is substituted. Subtypes not
            // listed, such as /Type3, keep font.Kind.
            switch (subtype)
            {
                // A Type1 font backed by a TrueType program is looked up the TrueType way, and a
                // standard font program uses its CMapKind.
                case "/Type1":
                    {
                        fontCMapType = FontProgramKind.Type1;
                        if (font is StandardFontProgram)
                        {
                            fontCMapType = ((StandardFontProgram)font).CMapKind;
                        }
                        if (font is TrueTypeFontProgram)
                        {
                            fontCMapType = FontProgramKind.TrueType;
                        }
                    }
                    break;

                case "/MMType1":
                    {
                        fontCMapType = FontProgramKind.Type1;
                        if (font is StandardFontProgram)
                        {
                            fontCMapType = ((StandardFontProgram)font).CMapKind;
                        }
                        if (font is TrueTypeFontProgram)
                        {
                            fontCMapType = FontProgramKind.TrueType;
                        }
                    }
                    break;

                case "/TrueType":
                    {
                        // A TrueType font backed by a StandardFont or a CFF program is looked up
                        // by glyph name. A standard font program uses its CMapKind.
                        if (font is StandardFont || font is CffFontProgram)
                            fontCMapType = FontProgramKind.Type1;
                        else if (font is StandardFontProgram)
                            fontCMapType = ((StandardFontProgram)font).CMapKind;
                        else
                            fontCMapType = FontProgramKind.TrueType;
                    }
                    break;

                case "/CIDFontType0":
                    fontCMapType = FontProgramKind.Type1;
                    break;

                case "/CIDFontType2":
                    fontCMapType = FontProgramKind.TrueType;
                    break;
            }

            // Named codes use the program's name lookup, and unnamed codes keep their baseline
            // glyph.
            if (fontCMapType == FontProgramKind.Type1)
            {
                for (i = 0; i < 256; i++)
                {
                    if (povEncoding[i] != null)
                    {
                        glyphs[i] = (ushort)font.GetGlyphIndexByName(povEncoding[i]);
                    }
                }
            }
            else if (fontCMapType == FontProgramKind.TrueType)
            {
                // Non-symbolic fonts with a Windows (3,x) subtable map each name to a Unicode
                // value through the Adobe Glyph List and look that value up, so "A" gives U+0041.
                // A name with no list entry (code 0) gets glyph 0.
                if (!symbolic && font.ActiveEncodingRecord != null && font.ActiveEncodingRecord.PlatformID == 3)
                {
                    for (i = 0; i < 256; i++)
                    {
                        if (povEncoding[i] != null)
                        {
                            int code = PdfAdobeGlyphList.LookupGlyphCode(povEncoding[i]);

                            if (code == 0)
                            {
                                glyphs[i] = 0;
                            }
                            else
                            {
                                glyphs[i] = (ushort)font.GetGlyphIndex(code);
                            }
                        }
                    }
                }
                else if (!symbolic && font.ActiveEncodingRecord != null && font.ActiveEncodingRecord.PlatformID == 1)
                {
                    for (i = 0; i < 256; i++)
                    {
                        if (povEncoding[i] != null)
                        {
                            // With a (1,x) subtable, a name's position in MacRomanNames is used as
                            // the code. IndexOf gives -1 for an unknown name, and both -1 and
                            // index 0 fall back to lookup by name.
                            diffValue = Array.IndexOf(SimpleFontEncodings.MacRomanNames, povEncoding[i]);
                            if (diffValue <= 0)
                            {
                                glyphs[i] = (ushort)font.GetGlyphIndexByName(povEncoding[i]);
                            }
                            else
                            {
                                glyphs[i] = (ushort)font.GetGlyphIndex(diffValue);
                            }
                        }
                    }
                }
                else if (font.ActiveEncodingRecord == null || font.ActiveEncodingRecord.Encoding != PdfFontEncoding.Custom)
                {
                    // Symbolic fonts, and fonts whose active subtable is neither (3,x) nor (1,x),
                    // try the name first and fall back to the raw code when the name gives glyph
                    // 0. When the active record has a Custom encoding, entries keep their baseline
                    // values.
                    for (i = 0; i < 256; i++)
                    {
                        if (povEncoding[i] != null)
                        {
                            glyphs[i] = (ushort)font.GetGlyphIndexByName(povEncoding[i]);
                            if (glyphs[i] == 0)
                            {
                                glyphs[i] = (ushort)font.GetGlyphIndex(i);
                            }
                        }
                    }
                }
            }

            // Codes that resolved to a glyph but have no name take one from the font's own table,
            // or else from WinAnsiNames. This keeps names available for every drawable code.
            for (i = 0; i < 256; i++)
            {
                if (glyphs[i] != 0 && povEncoding[i] == null)
                {
                    if (font.GlyphNames != null && font.GlyphNames[i] != null)
                    {
                        povEncoding[i] = font.GlyphNames[i];
                    }
                    else
                    {
                       povEncoding[i] = SimpleFontEncodings.WinAnsiNames[i];
                    }
                }
            }

            font.GlyphNames = povEncoding;
            // CodeToGlyph is indexed by the one-byte character code, 0 to 255.
            fontInfo.CodeToGlyph = glyphs;

            // Simple and Type3 fonts read one byte per code and are laid out horizontally.
            fontInfo.EncodingCMap = CMap.CreateIdentity(true, 1);

            if (encodingName != null)
            {
                // The encoding name is recorded only when Encoding was a name. Dictionary
                // encodings leave Name unset.
                fontInfo.EncodingCMap.Name = encodingName.Value;
            }
        }

        /// <summary>
        /// Widths for simple fonts, taken in the dictionary's own units (scale 1).
        /// </summary>
        private static void LoadWidths(PageFont fontInfo, PdfCosDictionary fontDictionary)
        {
            LoadWidths(fontInfo, fontDictionary, 1);
        }

        /// <summary>
        /// Builds Widths as consecutive triples [first code, last code, width], with one triple per
        /// code for simple fonts. For FirstChar 32 and Widths [278 556], the result is {32, 32,
        /// 278, 33, 33, 556}. Scale multiplies each width before truncation to int, and Type3 fonts
        /// pass FontMatrix.M11 * 1000.
        /// </summary>
        private static void LoadWidths(PageFont fontInfo, PdfCosDictionary fontDictionary, double scale)
        {
            // Slot 2 is the width in the {first, last, width} layout also used below, here taken
            // from MissingWidth and truncated to ushort.
            fontInfo.DefaultWidth[2] = (ushort)fontInfo.MissingWidth;

            var widths = fontDictionary[PdfNames.Widths] as PdfCosArray;

            int leftVal;
            int rightVal;

            if (widths != null)
            {
                leftVal = (int)fontDictionary.GetKeyValueAsNumber(PdfNames.FirstChar, 0);
                rightVal = (int)fontDictionary.GetKeyValueAsNumber(PdfNames.LastChar, 0);

                // An invalid FirstChar/LastChar range collapses to the single code 0, so only
                // Widths[0] is used.
                if (leftVal < 0 || rightVal > 255 || leftVal > rightVal)
                {
                    leftVal = rightVal = 0;
                }

                int i = 0, tmp = 0;

                fontInfo.Widths = new int[(rightVal - leftVal + 1) * 3];

                int count = rightVal - leftVal + 1;

                // A short Widths array limits how many codes are filled, and the remaining triples
                // in the allocated array stay all zero.
                if (count > widths.Length)
                {
                    count = widths.Length;
                }

                for (i = 0; i < count; i++)
                {
                    tmp = (int)(widths.GetElementAsNumber(i) * scale);
                    fontInfo.Widths[3 * i] = i + leftVal;
                    fontInfo.Widths[3 * i + 1] = i + leftVal;
                    fontInfo.Widths[3 * i + 2] = tmp;
                }
            }
            else
            {
                // Without Widths, every code defaults to 1000, and the widths come from
                // StandardFont by base font name. Helvetica is used when BaseFont is missing.
                fontInfo.DefaultWidth = new int[] { 0, 0xffff, 1000 };
                string fontName = fontDictionary.GetKeyValueAsString(PdfNames.BaseFont, "");
                if (fontName == "")
                    fontName = "/Helvetica";
                // GetWidths receives the glyph names that LoadEncoding stored, so LoadEncoding
                // must have run first.
                fontInfo.Widths = StandardFont.GetWidths(fontName, fontInfo.LoadedProgram.Program.GlyphNames);
            }
        }

        /// <summary>
        /// Builds a PageFont for a CID font. Returns null without a FontDescriptor, when no program
        /// loads, or when no encoding CMap results. The encoding CMap comes from a predefined name,
        /// an identity CMap or a parsed embedded CMap stream. The glyph table comes from
        /// CIDToGIDMap, widths from DW and W, and vertical metrics from W2.
        /// </summary>
        private static PageFont LoadCidFont(PdfCosDictionary cidFont, PdfCosObject encoding, PdfCosStream toUnicode, PdfFontSubstitution substitution)
        {
            PageFont fontInfo = new PageFont();

            PdfCosDictionary fontDescriptor = cidFont[PdfNames.FontDescriptor] as PdfCosDictionary;

            if (fontDescriptor == null)
                return null;

            string registryOrdering = "";

            PdfCosDictionary cidSystemInfo = cidFont[PdfNames.CIDSystemInfo] as PdfCosDictionary;
            if (cidSystemInfo != null)
            {
                string registry = cidSystemInfo.GetKeyValueAsString(PdfNames.Registry, "");
                string ordering = cidSystemInfo.GetKeyValueAsString(PdfNames.Ordering, "");

                // Forms keys such as "Adobe-Japan1". The key stays empty without CIDSystemInfo, so
                // no ToUnicode CMap is chosen below.
                registryOrdering = registry + "-" + ordering;
            }

            PdfCosName encodingName = encoding as PdfCosName;
            if (encodingName != null)
            {
                // Identity CMaps read two-byte codes: -H is horizontal and -V is vertical.
                if (encodingName.Value == "/Identity-H")
                {
                    fontInfo.EncodingCMap = CMap.CreateIdentity(true, 2);
                }
                else if (encodingName.Value == "/Identity-V")
                {
                    fontInfo.EncodingCMap = CMap.CreateIdentity(false, 2);
                }
                else
                {
                    fontInfo.EncodingCMap = CMap.GetPredefined(encodingName.Value);
                }
            }
            else if (encoding is PdfCosStream)
            {
                // An embedded CMap stream is first checked by its CMapName. /GB-EUC-H is served by
                // the predefined /GBK-EUC-H, and /DLIdent-H by a two-byte horizontal identity. Any
                // other name, or none, parses the stream itself.
                PdfCosName encodingName2 = ((PdfCosDictionary)((PdfCosStream)encoding))[PdfNames.CMapName] as PdfCosName;
                if (encodingName2 != null)
                {
                    if (encodingName2.Value == "/GB-EUC-H")
                    {
                        fontInfo.EncodingCMap = CMap.GetPredefined("/GBK-EUC-H");
                    }
                    else if (encodingName2.Value == "/DLIdent-H")
                    {
                        fontInfo.EncodingCMap = CMap.CreateIdentity(true, 2);
                    }
                }

                if (fontInfo.EncodingCMap == null)
                {
                    fontInfo.EncodingCMap = CMap.Parse((PdfCosStream)encoding);
                }
            }

            string subtype = cidFont.GetKeyValueAsString(PdfNames.Subtype, "");

            // isCidFont is true, so LoadDescriptor skips both the standard-font tier and the
            // Courier New fallback, and a missing program leads to null here.
            LoadDescriptor(fontInfo, fontDescriptor, cidFont.GetKeyValueAsString(PdfNames.BaseFont, ""), subtype, true, substitution);
            FontProgram font = fontInfo.LoadedProgram != null ? fontInfo.LoadedProgram.Program : null;
            if (font == null)
                return null;

            // Taken from the program itself and used below to decide whether CIDToGIDMap is read
            // again.
            FontProgramKind fontCMapType = font.Kind;

            PdfCosStream cidToGidMap = cidFont[PdfNames.CIDToGIDMap] as PdfCosStream;
            // CIDToGIDMap holds one big-endian 16-bit glyph index per CID. Bytes 00 05 01 02 map
            // CID 0 to glyph 5 and CID 1 to glyph 258. An odd trailing byte is left out by the
            // Length / 2 count.
            if (cidToGidMap != null)
            {
                PdfStream ids = cidToGidMap.DecodedStream;
                fontInfo.CodeToGlyph = new ushort[ids.Length / 2];
                for (int i = 0; i < fontInfo.CodeToGlyph.Length; i++)
                {
                    fontInfo.CodeToGlyph[i] = (ushort)((ids.ReadByte() << 8) + ids.ReadByte());
                }
            }
            else
            {
                // A non-embedded font without a map lets the program select its own encoding
                // subtable. It takes a predefined UCS2 ToUnicode CMap for the five listed
                // orderings, and other orderings leave ToUnicodeCMap untouched.
                if (!fontInfo.IsEmbedded)
                {
                    font.SelectEncodingRecord();
                    switch (registryOrdering)
                    {
                        case "Adobe-CNS1": fontInfo.ToUnicodeCMap = CMap.GetPredefined("/Adobe-CNS1-UCS2");
                            break;
                        case "Adobe-GB1": fontInfo.ToUnicodeCMap = CMap.GetPredefined("/Adobe-GB1-UCS2");
                            break;
                        case "Adobe-Japan1": fontInfo.ToUnicodeCMap = CMap.GetPredefined("/Adobe-Japan1-UCS2");
                            break;
                        case "Adobe-Japan2": fontInfo.ToUnicodeCMap = CMap.GetPredefined("/Adobe-Japan2-UCS2");
                            break;
                        case "Adobe-Korea1": fontInfo.ToUnicodeCMap = CMap.GetPredefined("/Adobe-Korea1-UCS2");
                            break;
                    }
                }
            }

            // EncodingCMap comes from the Encoding entry. A CID font with no usable Encoding can't
            // read its codes and is not loaded.
            if (fontInfo.EncodingCMap == null)
                return null;

            // Writing direction follows the encoding CMap, e.g. vertical for /Identity-V.
            fontInfo.IsHorizontal = fontInfo.EncodingCMap.Horizontal;

            // For TrueType and CFF programs the map is read again with PdfNumberReader.ReadUShort
            // into a fresh array, replacing the table built above. The 64-byte buffer is scratch
            // space for that reader.
            if (fontCMapType == FontProgramKind.TrueType || fontCMapType == FontProgramKind.Cff)
            {
                var cidToGidMap2 = cidFont[PdfNames.CIDToGIDMap] as PdfCosStream;

                if (cidToGidMap2 != null)
                {
                    byte[] buffer = new byte[64];
                    PdfStream ids = cidToGidMap2.DecodedStream;

                    fontInfo.CodeToGlyph = new ushort[ids.Length / 2];

                    for (int i = 0; i < fontInfo.CodeToGlyph.Length; i++)
                    {
                        fontInfo.CodeToGlyph[i] = PdfNumberReader.ReadUShort(ids, buffer);
                    }
                }
            }

            // DW defaults to 1000 and is truncated to ushort. The triple {0, 0xffff, DW} covers
            // codes 0 to 65535.
            ushort defaultWidth = (ushort)cidFont.GetKeyValueAsNumber(PdfNames.DW, 1000);

            fontInfo.DefaultWidth = new int[] { 0, 0xffff, defaultWidth };

            // W is parsed into triples [first, last, width] kept sorted by first code. In the form
            // c [w1 w2 ...] each width gets a single-code triple starting at c, and in the form
            // c_first c_last w the whole range gets one triple. For W [1 [500 600] 10 20 700] the
            // list becomes 1,1,500, 2,2,600, 10,20,700, and 0,0,0 is then put in front.
            var widths = cidFont[PdfNames.W] as PdfCosArray;
            if (widths != null)
            {
                int startIndex;
                int codeRange;
                int diffCode;
                int stream;
                int expand;
                int expand2;

                PdfCosArray horzExpandScaleArr = null;

                List<int> list = new List<int>();

                int insertIndex = 0;

                stream = widths.Length;

                for (int i = 0; i < stream;)
                {
                    // A dangling final element ends the parse and is ignored.
                    if (i + 1 >= stream)
                        break;

                    // The start code is truncated to ushort, while the range end read below is
                    // not.
                    startIndex = (ushort)widths.GetElementAsNumber(i);

                    horzExpandScaleArr = widths[i + 1] as PdfCosArray;

                    // Scans triples from the end to find the slot after the last triple whose
                    // first code is at most startIndex. With list 10,10,500, 20,25,600 and
                    // startIndex 15, the scan stops at 10 and inserts at position 3, between the
                    // two triples.
                    insertIndex = list.Count;
                    for (expand = list.Count - 3; expand >= 0; expand -= 3)
                    {
                        if (startIndex >= list[expand])
                            break;
                        insertIndex = expand;
                    }

                    if (horzExpandScaleArr != null)
                    {
                        for (expand = horzExpandScaleArr.Length, expand2 = 0; expand2 < expand; expand2++)
                        {
                            diffCode = (int)horzExpandScaleArr.GetElementAsNumber(expand2);

                            // Each per-code width becomes a single-code triple, and codes past
                            // 65535 wrap because of the ushort cast.
                            list.Insert(insertIndex++, (ushort)(startIndex + expand2));
                            list.Insert(insertIndex++, (ushort)(startIndex + expand2));
                            list.Insert(insertIndex++, diffCode);
                        }

                        i += 2;
                    }
                    else
                    {
                        // The range form needs three elements, so an incomplete final range is
                        // dropped.
                        if (i + 2 >= stream)
                            break;

                        codeRange = (int)widths.GetElementAsNumber(i + 1);
                        diffCode = (int)widths.GetElementAsNumber(i + 2);

                        list.Insert(insertIndex++, startIndex);
                        list.Insert(insertIndex++, codeRange);
                        list.Insert(insertIndex++, diffCode);

                        i += 3;
                    }
                }

                if (list.Count > 0)
                {
                    if (list[0] != 0)
                    {
                        list.InsertRange(0, new int[] { 0, 0, 0 });
                    }
                }

                fontInfo.Widths = list.ToArray();
            }

            // W2 is parsed into groups of five kept sorted by first code: first, last, then three
            // numbers. In the form c [x y z ...] the array is taken three numbers at a time,
            // giving one single-code group each. In the form c_first c_last x y z one range group
            // results, with c_last in its second slot. W2 [5 [-900 500 880]] gives 0,0,0,0,0
            // followed by 5,5,-900,500,880.
            PdfCosArray w2 = cidFont[PdfNames.W2] as PdfCosArray;
            if (w2 != null)
            {
                int startIndex;
                int vertTransX;
                int vertTransY;
                int posVectorX;
                int posVectorY;
                int stream;
                int expand;
                int scaleFactor;
                int expand2;

                PdfCosArray vertMetrics = null;

                List<int> list = new List<int>();

                int insertIndex = 0;

                stream = w2.Length;

                for (int i = 0; i < stream;)
                {
                    if (i + 1 >= stream)
                        break;

                    startIndex = (ushort)w2.GetElementAsNumber(i);

                    vertMetrics = w2[i + 1] as PdfCosArray;

                    insertIndex = list.Count;
                    // Same backward scan as for W, stepping by five.
                    for (scaleFactor = list.Count - 5; scaleFactor >= 0; scaleFactor -= 5)
                    {
                        if (startIndex >= list[scaleFactor])
                            break;
                        insertIndex = scaleFactor;
                    }


                    if (vertMetrics != null)
                    {
                        // Integer division drops one or two trailing numbers that do not form a
                        // full group of three.
                        for (expand = vertMetrics.Length / 3, expand2 = 0; expand2 < expand; expand2++)
                        {
                            vertTransX = (int)vertMetrics.GetElementAsNumber(3 * expand2);
                            vertTransY = (int)vertMetrics.GetElementAsNumber(3 * expand2 + 1);
                            posVectorX = (int)vertMetrics.GetElementAsNumber(3 * expand2 + 2);

                            list.Insert(insertIndex++, (ushort)(startIndex + expand2));
                            list.Insert(insertIndex++, (ushort)(startIndex + expand2));
                            list.Insert(insertIndex++, vertTransX);
                            list.Insert(insertIndex++, vertTransY);
                            list.Insert(insertIndex++, posVectorX);
                        }

                        i += 2;
                    }
                    else
                    {
                        // The range form needs five elements in total, so an incomplete final
                        // range is dropped.
                        if (i + 4 >= stream)
                            break;

                        posVectorY = (int)w2.GetElementAsNumber(i + 1);
                        vertTransX = (int)w2.GetElementAsNumber(i + 2);
                        vertTransY = (int)w2.GetElementAsNumber(i + 3);
                        posVectorX = (int)w2.GetElementAsNumber(i + 4);

                        list.Insert(insertIndex++, startIndex);
                        list.Insert(insertIndex++, posVectorY);
                        list.Insert(insertIndex++, vertTransX);
                        list.Insert(insertIndex++, vertTransY);
                        list.Insert(insertIndex++, posVectorX);

                        i += 5;
                    }
                }
                if (list.Count > 0)
                {
                    if (list[0] != 0)
                    {
                        list.InsertRange(0, new int[] { 0, 0, 0, 0, 0 });
                    }
                }

                fontInfo.VerticalMetrics = list.ToArray();
            }

            return fontInfo;
        }

        /// <summary>
        /// Builds a Type3 font on an empty Type3 program. FontMatrix is copied only with exactly
        /// six numbers and FontBBox only with exactly four. The bounding box is then transformed by
        /// the font matrix, and encoding, widths and CharProcs are loaded in that order.
        /// </summary>
        internal static PageFont LoadType3Font(PdfCosDictionary fontDictionary)
        {
            string baseFont = fontDictionary.GetKeyValueAsString(PdfNames.BaseFont, "");

            PageFont fontInfo = new PageFont();
            fontInfo.LoadedProgram = FontProgramLoader.Load(null, "/Type3", "", 0, false, false, false);

            Type3FontProgram type3Font = fontInfo.LoadedProgram.Program as Type3FontProgram;

            PdfCosArray fontMatrix = fontDictionary[PdfNames.FontMatrix] as PdfCosArray;
            if (fontMatrix != null)
            {
                if (fontMatrix.Length == 6)
                {

                    double[] vals = CosArrayReader.ToDoubleArray(fontMatrix);

                    type3Font.FontMatrix = new PdfMatrix(vals[0], vals[1], vals[2], vals[3], vals[4], vals[5]);
                }
            }

            PdfCosArray fontBBox = fontDictionary[PdfNames.FontBBox] as PdfCosArray;
            if (fontBBox != null)
            {
                if (fontBBox.Length == 4)
                {
                    type3Font.Bounds = CosArrayReader.ToDoubleArray(fontBBox);
                }
            }

            // Bounds are mapped from glyph space through the font matrix. When FontMatrix or
            // FontBBox was missing or malformed, the values the program already holds are
            // transformed instead.
            type3Font.Bounds = type3Font.FontMatrix.TransformRectangle(type3Font.Bounds[0], type3Font.Bounds[1], type3Font.Bounds[2], type3Font.Bounds[3]);

            // /Type3 is not among LoadEncoding's subtype cases, so its lookup strategy follows the
            // program's Kind.
            LoadEncoding(fontInfo, fontDictionary);
            // Type3 widths are in glyph space, and scaling by M11 * 1000 brings them to the
            // thousandth-unit scale of other fonts. With M11 = 0.001 the scale is 1, and with M11
            // = 0.01 a width of 50 becomes 500.
            LoadWidths(fontInfo, fontDictionary, type3Font.FontMatrix.M11 * 1000);

            PdfCosDictionary procs = fontDictionary[PdfNames.CharProcs] as PdfCosDictionary;

            if (procs != null)
            {
                // Glyph procedures are loaded last, and a font without CharProcs is still
                // returned.
                type3Font.LoadCharProcs(procs);
            }

            return fontInfo;
        }
    }
}
