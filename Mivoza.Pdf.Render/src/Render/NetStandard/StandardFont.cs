namespace Mivoza.Pdf.Render.NetStandard
{
    using System;
    using System.Collections.Generic;
    using Mivoza.Pdf;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Encodings;
    using Mivoza.Pdf.Graphics;
    using Mivoza.Pdf.Graphics.Fonts.Otf;
    using Mivoza.Pdf.Rendering;
    using Mivoza.Pdf.Rendering.Core;
    using Mivoza.Pdf.Rendering.Core.Fonts;

    internal partial class StandardFont : FontProgram
    {
        /// <summary>
        /// Results 145 to 150 are below 256, so GetOutline can look them up. A code left unchanged
        /// at 256 or more, such as 8212 for U+2014, makes GetOutline return null.
        /// </summary>
        internal override int MapCharacterCode(int lastVariable)
        {
            // Maps the Unicode en dash (U+2013) and the curly single and double quotes (U+2018,
            // U+2019, U+201C, U+201D) to single-byte codes 150 and 145 to 148. Every other value,
            // including U+2014, is returned unchanged.
            switch (lastVariable)
            {
                // The cases are decimal. 8211 is 0x2013, 8216 is 0x2018 and 8221 is 0x201D.
                case 8211: // endash
                    {
                        lastVariable = 150;
                        break;
                    }
                case 8216: // quoteleft
                    {
                        lastVariable = 145;
                        break;
                    }
                case 8217: // quoteright
                    {
                        lastVariable = 146;
                        break;
                    }
                case 8220: // quotedblleft
                    {
                        lastVariable = 147;
                        break;
                    }
                case 8221: // quotedblright
                    {
                        lastVariable = 148;
                        break;
                    }
            }
            return lastVariable;
        }

        /// <summary>
        /// A new BuiltInGlyphDecoder wrapping this context is created on every call. Nothing is cached
        /// between glyph requests.
        /// </summary>
        protected override GlyphDefinition BuildGlyph(int lastVariable)
        {
            BuiltInGlyphDecoder runner = new BuiltInGlyphDecoder(this);
            return runner.GetGlyph(lastVariable);
        }

        /// <summary>
        /// Returns the outline bytes for a single-byte code by mapping code to glyph name, name to
        /// index, then index to table entry. It returns null for codes of 256 or more, for codes
        /// with no name, and for names not in the current font's map.
        /// </summary>
        internal byte[] GetOutline(int lastVariable)
        {
            byte[] ret = null;
            if (lastVariable < 256)
            {
                // glyphNames must hold at least 256 entries, because any code below 256 indexes it
                // directly.
                string name = glyphNames[lastVariable];
                if (name != null)
                {
                    int index = 0;
                    // currentNames and currentOutlines are set together in SelectFont, so this index
                    // is only meaningful for the outline table chosen alongside the map.
                    if (currentNames.TryGetValue(name, out index))
                    {
                        // Names that were overwritten in their map resolve to their last index. In
                        // the Helvetica and Courier-Oblique maps, "bullet" reads outline entry 125
                        // and "hyphen" reads entry 140.
                        ret = currentOutlines[index];
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Linear search that returns the first code whose name matches exactly, using ordinal,
        /// case-sensitive equality. A name that is not found also yields 0, the same as a name
        /// found at code 0.
        /// </summary>
        internal override int GetGlyphIndexByName(string lastVariable)
        {
            int ret = 0;
            for (int i = 0; i < glyphNames.Length; i++)
            {
                // glyphNames may hold nulls. The == operator on strings handles them without
                // throwing.
                if (glyphNames[i] == lastVariable)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        internal override OtfEncodingRecordTable[] EncodingRecords
        {
            get
            {
                // The stored array itself is returned. Writing an element through it replaces the
                // record that SelectFont installed but leaves activeEncodingRecord pointing at the
                // old instance.
                return this.encodingRecords;
            }
        }

        /// <summary>
        /// Selects the built-in name map and outline table for a base font name, then installs a
        /// unit bounding box and a single Unicode encoding record.
        /// </summary>
        internal void SelectFont(string lastVariable)
        {
            // Same normalisation as GetWidths: drop the leading "/", then map aliases to the
            // first name of their group, or to "Helvetica" when no group contains the name.
            lastVariable = GetStandardName(lastVariable.Substring(1));

            // A normalised name that matches none of these branches leaves currentNames and
            // currentOutlines as they were. The bounding box and encoding record below are still
            // replaced.
            if (lastVariable == "Helvetica")
            {
                // Only references are stored. The name maps and outline tables are static and
                // shared by every instance, so a change made through currentNames or
                // currentOutlines is seen by every instance that selected the same font.
                this.currentNames = helveticaNames;
                this.currentOutlines = helveticaOutlines;
            }
            else if (lastVariable == "Helvetica-Bold")
            {
                this.currentNames = helveticaBoldNames;
                this.currentOutlines = helveticaBoldOutlines;
            }
            else if (lastVariable == "Helvetica-BoldOblique")
            {
                this.currentNames = helveticaBoldObliqueNames;
                this.currentOutlines = helveticaBoldObliqueOutlines;
            }
            else if (lastVariable == "Helvetica-Oblique")
            {
                this.currentNames = helveticaObliqueNames;
                this.currentOutlines = helveticaObliqueOutlines;
            }
            else if (lastVariable == "Courier")
            {
                this.currentNames = courierNames;
                this.currentOutlines = courierOutlines;
            }
            else if (lastVariable == "Courier-Bold")
            {
                this.currentNames = courierBoldNames;
                this.currentOutlines = courierBoldOutlines;
            }
            else if (lastVariable == "Courier-BoldOblique")
            {
                this.currentNames = courierBoldObliqueNames;
                this.currentOutlines = courierBoldObliqueOutlines;
            }
            else if (lastVariable == "Courier-Oblique")
            {
                this.currentNames = courierObliqueNames;
                this.currentOutlines = courierObliqueOutlines;
            }
            else if (lastVariable == "Times-Roman")
            {
                this.currentNames = timesRomanNames;
                this.currentOutlines = timesRomanOutlines;
            }
            else if (lastVariable == "Times-Bold")
            {
                this.currentNames = timesBoldNames;
                this.currentOutlines = timesBoldOutlines;
            }
            else if (lastVariable == "Times-BoldItalic")
            {
                this.currentNames = timesBoldItalicNames;
                this.currentOutlines = timesBoldItalicOutlines;
            }
            else if (lastVariable == "Times-Italic")
            {
                this.currentNames = timesItalicNames;
                this.currentOutlines = timesItalicOutlines;
            }
            else if (lastVariable == "Symbol")
            {
                this.currentNames = symbolNames;
                this.currentOutlines = symbolOutlines;
                // Only Symbol and ZapfDingbats set these two members. The other fonts keep
                // whatever values the members already had.
                this.StandardFontFlags = 4;
                this.SymbolicFamily = "Symbol";
            }
            else if (lastVariable == "ZapfDingbats")
            {
                this.currentNames = zapfDingbatsNames;
                this.currentOutlines = zapfDingbatsOutlines;
                this.StandardFontFlags = 4;
                this.SymbolicFamily = "ZapfDingbats";
            }

            // Every font gets this same unit box, including Symbol and ZapfDingbats. It does not
            // depend on the selected outlines.
            this.fontBBox = new BoundingBox(0, 0, 1, 1);

            // One encoding record only: platform 3, encoding 1, the Windows Unicode BMP cmap pair
            // in the OpenType standard.
            this.encodingRecords = new OtfEncodingRecordTable[1];
            // Each call allocates a new array and record. An array obtained earlier from
            // EncodingRecords keeps the previous record and does not see this one.
            OtfEncodingRecordTable ret = new OtfEncodingRecordTable();
            ret.PlatformID = 3;
            ret.EncodingID = 1;
            ret.Encoding = PdfFontEncoding.UnicodeUCS2;
            this.encodingRecords[0] = ret;
            // The same instance is stored here and in the array, so a change made through one is
            // seen through the other.
            this.activeEncodingRecord = ret;
        }

        /// <summary>
        /// Builds the name-to-index map that SelectFont and GetWidths use for Courier-Oblique.
        /// </summary>
        private static void FillCourierObliqueGlyphNames()
        {
            // The 223 assignments for indices 0 to 222 leave 216 distinct keys, because "bullet"
            // is written seven times and "hyphen" twice. Indices 13, 95, 97, 109, 111, 112 and 117
            // end up as the value of no key, so no name lookup through this map ever reaches those
            // width or outline entries.
            courierObliqueNames = new Dictionary<string, int>();
            courierObliqueNames["space"] = 0;
            courierObliqueNames["exclam"] = 1;
            courierObliqueNames["quotedbl"] = 2;
            courierObliqueNames["numbersign"] = 3;
            courierObliqueNames["dollar"] = 4;
            courierObliqueNames["percent"] = 5;
            courierObliqueNames["ampersand"] = 6;
            courierObliqueNames["quotesingle"] = 7;
            courierObliqueNames["parenleft"] = 8;
            courierObliqueNames["parenright"] = 9;
            courierObliqueNames["asterisk"] = 10;
            courierObliqueNames["plus"] = 11;
            courierObliqueNames["comma"] = 12;
            courierObliqueNames["hyphen"] = 13;
            courierObliqueNames["period"] = 14;
            courierObliqueNames["slash"] = 15;
            courierObliqueNames["zero"] = 16;
            courierObliqueNames["one"] = 17;
            courierObliqueNames["two"] = 18;
            courierObliqueNames["three"] = 19;
            courierObliqueNames["four"] = 20;
            courierObliqueNames["five"] = 21;
            courierObliqueNames["six"] = 22;
            courierObliqueNames["seven"] = 23;
            courierObliqueNames["eight"] = 24;
            courierObliqueNames["nine"] = 25;
            courierObliqueNames["colon"] = 26;
            courierObliqueNames["semicolon"] = 27;
            courierObliqueNames["less"] = 28;
            courierObliqueNames["equal"] = 29;
            courierObliqueNames["greater"] = 30;
            courierObliqueNames["question"] = 31;
            courierObliqueNames["at"] = 32;
            courierObliqueNames["A"] = 33;
            courierObliqueNames["B"] = 34;
            courierObliqueNames["C"] = 35;
            courierObliqueNames["D"] = 36;
            courierObliqueNames["E"] = 37;
            courierObliqueNames["F"] = 38;
            courierObliqueNames["G"] = 39;
            courierObliqueNames["H"] = 40;
            courierObliqueNames["I"] = 41;
            courierObliqueNames["J"] = 42;
            courierObliqueNames["K"] = 43;
            courierObliqueNames["L"] = 44;
            courierObliqueNames["M"] = 45;
            courierObliqueNames["N"] = 46;
            courierObliqueNames["O"] = 47;
            courierObliqueNames["P"] = 48;
            courierObliqueNames["Q"] = 49;
            courierObliqueNames["R"] = 50;
            courierObliqueNames["S"] = 51;
            courierObliqueNames["T"] = 52;
            courierObliqueNames["U"] = 53;
            courierObliqueNames["V"] = 54;
            courierObliqueNames["W"] = 55;
            courierObliqueNames["X"] = 56;
            courierObliqueNames["Y"] = 57;
            courierObliqueNames["Z"] = 58;
            courierObliqueNames["bracketleft"] = 59;
            courierObliqueNames["backslash"] = 60;
            courierObliqueNames["bracketright"] = 61;
            courierObliqueNames["asciicircum"] = 62;
            courierObliqueNames["underscore"] = 63;
            courierObliqueNames["grave"] = 64;
            courierObliqueNames["a"] = 65;
            courierObliqueNames["b"] = 66;
            courierObliqueNames["c"] = 67;
            courierObliqueNames["d"] = 68;
            courierObliqueNames["e"] = 69;
            courierObliqueNames["f"] = 70;
            courierObliqueNames["g"] = 71;
            courierObliqueNames["h"] = 72;
            courierObliqueNames["i"] = 73;
            courierObliqueNames["j"] = 74;
            courierObliqueNames["k"] = 75;
            courierObliqueNames["l"] = 76;
            courierObliqueNames["m"] = 77;
            courierObliqueNames["n"] = 78;
            courierObliqueNames["o"] = 79;
            courierObliqueNames["p"] = 80;
            courierObliqueNames["q"] = 81;
            courierObliqueNames["r"] = 82;
            courierObliqueNames["s"] = 83;
            courierObliqueNames["t"] = 84;
            courierObliqueNames["u"] = 85;
            courierObliqueNames["v"] = 86;
            courierObliqueNames["w"] = 87;
            courierObliqueNames["x"] = 88;
            courierObliqueNames["y"] = 89;
            courierObliqueNames["z"] = 90;
            courierObliqueNames["braceleft"] = 91;
            courierObliqueNames["bar"] = 92;
            courierObliqueNames["braceright"] = 93;
            courierObliqueNames["asciitilde"] = 94;
            courierObliqueNames["bullet"] = 95;
            courierObliqueNames["Euro"] = 96;
            // Indexer assignment overwrites instead of throwing, so the repeated "bullet" keys
            // leave only the last index, 125. Lookups of "bullet" therefore resolve to 125, never
            // to 95, 97, 109, 111, 112 or 117.
            courierObliqueNames["bullet"] = 97;
            courierObliqueNames["quotesinglbase"] = 98;
            courierObliqueNames["florin"] = 99;
            courierObliqueNames["quotedblbase"] = 100;
            courierObliqueNames["ellipsis"] = 101;
            courierObliqueNames["dagger"] = 102;
            courierObliqueNames["daggerdbl"] = 103;
            courierObliqueNames["circumflex"] = 104;
            courierObliqueNames["perthousand"] = 105;
            courierObliqueNames["Scaron"] = 106;
            courierObliqueNames["guilsinglleft"] = 107;
            courierObliqueNames["OE"] = 108;
            courierObliqueNames["bullet"] = 109;
            courierObliqueNames["Zcaron"] = 110;
            courierObliqueNames["bullet"] = 111;
            courierObliqueNames["bullet"] = 112;
            courierObliqueNames["quoteleft"] = 113;
            courierObliqueNames["quoteright"] = 114;
            courierObliqueNames["quotedblleft"] = 115;
            courierObliqueNames["quotedblright"] = 116;
            courierObliqueNames["bullet"] = 117;
            courierObliqueNames["endash"] = 118;
            courierObliqueNames["emdash"] = 119;
            courierObliqueNames["tilde"] = 120;
            courierObliqueNames["trademark"] = 121;
            courierObliqueNames["scaron"] = 122;
            courierObliqueNames["guilsinglright"] = 123;
            courierObliqueNames["oe"] = 124;
            courierObliqueNames["bullet"] = 125;
            courierObliqueNames["zcaron"] = 126;
            // Keys are compared ordinally, so "Ydieresis" at 127 and "ydieresis" at 222 are
            // separate entries. The same holds for "Scaron" and "scaron", and for "OE" and "oe".
            courierObliqueNames["Ydieresis"] = 127;
            courierObliqueNames["exclamdown"] = 128;
            courierObliqueNames["cent"] = 129;
            courierObliqueNames["sterling"] = 130;
            courierObliqueNames["currency"] = 131;
            courierObliqueNames["yen"] = 132;
            courierObliqueNames["brokenbar"] = 133;
            courierObliqueNames["section"] = 134;
            courierObliqueNames["dieresis"] = 135;
            courierObliqueNames["copyright"] = 136;
            courierObliqueNames["ordfeminine"] = 137;
            courierObliqueNames["guillemotleft"] = 138;
            courierObliqueNames["logicalnot"] = 139;
            // This reassignment replaces the earlier "hyphen" entry at 13, so "hyphen" resolves to
            // 140.
            courierObliqueNames["hyphen"] = 140;
            courierObliqueNames["registered"] = 141;
            courierObliqueNames["macron"] = 142;
            courierObliqueNames["degree"] = 143;
            courierObliqueNames["plusminus"] = 144;
            courierObliqueNames["twosuperior"] = 145;
            courierObliqueNames["threesuperior"] = 146;
            courierObliqueNames["acute"] = 147;
            courierObliqueNames["mu"] = 148;
            courierObliqueNames["paragraph"] = 149;
            courierObliqueNames["periodcentered"] = 150;
            courierObliqueNames["cedilla"] = 151;
            courierObliqueNames["onesuperior"] = 152;
            courierObliqueNames["ordmasculine"] = 153;
            courierObliqueNames["guillemotright"] = 154;
            courierObliqueNames["onequarter"] = 155;
            courierObliqueNames["onehalf"] = 156;
            courierObliqueNames["threequarters"] = 157;
            courierObliqueNames["questiondown"] = 158;
            courierObliqueNames["Agrave"] = 159;
            courierObliqueNames["Aacute"] = 160;
            courierObliqueNames["Acircumflex"] = 161;
            courierObliqueNames["Atilde"] = 162;
            courierObliqueNames["Adieresis"] = 163;
            courierObliqueNames["Aring"] = 164;
            courierObliqueNames["AE"] = 165;
            courierObliqueNames["Ccedilla"] = 166;
            courierObliqueNames["Egrave"] = 167;
            courierObliqueNames["Eacute"] = 168;
            courierObliqueNames["Ecircumflex"] = 169;
            courierObliqueNames["Edieresis"] = 170;
            courierObliqueNames["Igrave"] = 171;
            courierObliqueNames["Iacute"] = 172;
            courierObliqueNames["Icircumflex"] = 173;
            courierObliqueNames["Idieresis"] = 174;
            courierObliqueNames["Eth"] = 175;
            courierObliqueNames["Ntilde"] = 176;
            courierObliqueNames["Ograve"] = 177;
            courierObliqueNames["Oacute"] = 178;
            courierObliqueNames["Ocircumflex"] = 179;
            courierObliqueNames["Otilde"] = 180;
            courierObliqueNames["Odieresis"] = 181;
            courierObliqueNames["multiply"] = 182;
            courierObliqueNames["Oslash"] = 183;
            courierObliqueNames["Ugrave"] = 184;
            courierObliqueNames["Uacute"] = 185;
            courierObliqueNames["Ucircumflex"] = 186;
            courierObliqueNames["Udieresis"] = 187;
            courierObliqueNames["Yacute"] = 188;
            courierObliqueNames["Thorn"] = 189;
            courierObliqueNames["germandbls"] = 190;
            courierObliqueNames["agrave"] = 191;
            courierObliqueNames["aacute"] = 192;
            courierObliqueNames["acircumflex"] = 193;
            courierObliqueNames["atilde"] = 194;
            courierObliqueNames["adieresis"] = 195;
            courierObliqueNames["aring"] = 196;
            courierObliqueNames["ae"] = 197;
            courierObliqueNames["ccedilla"] = 198;
            courierObliqueNames["egrave"] = 199;
            courierObliqueNames["eacute"] = 200;
            courierObliqueNames["ecircumflex"] = 201;
            courierObliqueNames["edieresis"] = 202;
            courierObliqueNames["igrave"] = 203;
            courierObliqueNames["iacute"] = 204;
            courierObliqueNames["icircumflex"] = 205;
            courierObliqueNames["idieresis"] = 206;
            courierObliqueNames["eth"] = 207;
            courierObliqueNames["ntilde"] = 208;
            courierObliqueNames["ograve"] = 209;
            courierObliqueNames["oacute"] = 210;
            courierObliqueNames["ocircumflex"] = 211;
            courierObliqueNames["otilde"] = 212;
            courierObliqueNames["odieresis"] = 213;
            courierObliqueNames["divide"] = 214;
            courierObliqueNames["oslash"] = 215;
            courierObliqueNames["ugrave"] = 216;
            courierObliqueNames["uacute"] = 217;
            courierObliqueNames["ucircumflex"] = 218;
            courierObliqueNames["udieresis"] = 219;
            courierObliqueNames["yacute"] = 220;
            courierObliqueNames["thorn"] = 221;
            courierObliqueNames["ydieresis"] = 222;
        }

        /// <summary>
        /// Builds the per-code width array for a base font name and a 256-entry code-to-glyph-name
        /// table.
        /// </summary>
        internal static int[] GetWidths(string lastVariable, string[] valuesPosition)
        {
            // Helvetica's width table and name map are the defaults, and GetStandardName maps
            // unknown names to "Helvetica". An unrecognised font name therefore gets Helvetica
            // widths.
            int[] properties = helveticaWidths;
            int[] ret = null;
            Dictionary<string, int> assetBundleWindow = helveticaNames;

            // The first character is dropped unconditionally, so the name must carry its leading
            // "/". An empty string makes Substring throw.
            lastVariable = GetStandardName(lastVariable.Substring(1));

            // Each font must pair its width table with the same name map that SelectFont pairs
            // with its outline table. Otherwise widths and outlines for a glyph name come from
            // different indices.
            if (lastVariable == "Helvetica")
            {
                properties = helveticaWidths;
                assetBundleWindow = helveticaNames;
            }
            else if (lastVariable == "Helvetica-Bold")
            {
                properties = helveticaBoldWidths;
                assetBundleWindow = helveticaBoldNames;
            }
            else if (lastVariable == "Helvetica-BoldOblique")
            {
                properties = helveticaBoldObliqueWidths;
                assetBundleWindow = helveticaBoldObliqueNames;
            }
            else if (lastVariable == "Helvetica-Oblique")
            {
                properties = helveticaObliqueWidths;
                assetBundleWindow = helveticaObliqueNames;
            }
            else if (lastVariable == "Courier")
            {
                properties = courierWidths;
                assetBundleWindow = courierNames;
            }
            else if (lastVariable == "Courier-Bold")
            {
                properties = courierBoldWidths;
                assetBundleWindow = courierBoldNames;
            }
            else if (lastVariable == "Courier-BoldOblique")
            {
                properties = courierBoldObliqueWidths;
                assetBundleWindow = courierBoldObliqueNames;
            }
            else if (lastVariable == "Courier-Oblique")
            {
                properties = courierObliqueWidths;
                assetBundleWindow = courierObliqueNames;
            }
            else if (lastVariable == "Times-Roman")
            {
                properties = timesRomanWidths;
                assetBundleWindow = timesRomanNames;
            }
            else if (lastVariable == "Times-Bold")
            {
                properties = timesBoldWidths;
                assetBundleWindow = timesBoldNames;
            }
            else if (lastVariable == "Times-BoldItalic")
            {
                properties = timesBoldItalicWidths;
                assetBundleWindow = timesBoldItalicNames;
            }
            else if (lastVariable == "Times-Italic")
            {
                properties = timesItalicWidths;
                assetBundleWindow = timesItalicNames;
            }
            else if (lastVariable == "Symbol")
            {
                properties = symbolWidths;
                assetBundleWindow = symbolNames;
            }
            else if (lastVariable == "ZapfDingbats")
            {
                properties = zapfDingbatsWidths;
                assetBundleWindow = zapfDingbatsNames;
            }

            double v;

            // The result is null only when the selected width table itself is null. Otherwise
            // every one of the 256 codes gets an entry.
            if (properties != null)
            {
                // Three ints per code for all 256 single-byte codes: 3 * 256 = 768.
                ret = new int[768];

                for (int i = 0; i < 256; i++)
                {
                    v = 0;
                    // valuesPosition must hold at least 256 entries. A null entry, or a name
                    // missing from the selected map, gives width 0.
                    string cid = valuesPosition[i];
                    if (cid != null)
                    {
                        int ind = 0;
                        if (assetBundleWindow.TryGetValue(cid, out ind))
                        {
                            // Every code whose name is "bullet" reads width entry 125, and every
                            // code named "hyphen" reads entry 140, whichever code the name sits
                            // at.
                            v = properties[ind];
                        }
                    }

                    // Each triple is (cid, code, width) with cid and code both equal to i. For i =
                    // 65 the slots are 195, 196 and 197.
                    ret[3 * i] = i;         // cid
                    ret[3 * i + 1] = i;     // code
                    // The cast truncates toward zero. Because properties holds ints, the value
                    // passes through the double unchanged.
                    ret[3 * i + 2] = (int)v; // width
                }
            }


            return ret;
        }

        /// <summary>
        /// Reports whether a name, with an optional leading "/" and with spaces removed, appears in
        /// any alias group. The match is case-sensitive.
        /// </summary>
        internal static bool IsStandardFontName(string lastVariable)
        {
            // Here the leading "/" is optional, but SelectFont and GetWidths always drop the first
            // character. A name such as "Courier" without the slash can pass this check, while
            // GetWidths would look up "ourier" instead.
            if (lastVariable.StartsWith("/"))
            {
                lastVariable = lastVariable.Substring(1);
            }
            // Only the space character is removed. Tabs and other whitespace stay in the name and
            // stop it from matching.
            lastVariable = lastVariable.Replace(" ", "");
            for (int i = 0; i < aliasGroups.Length; i++)
            {
                if (Array.IndexOf<string>(aliasGroups[i], lastVariable) != -1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first entry of the alias group that contains the name, or "Helvetica" when
        /// no group does. It never returns the input itself.
        /// </summary>
        internal static string GetStandardName(string lastVariable)
        {
            string ret = lastVariable;

            // Spaces are removed only for the match; the returned value is always taken from the
            // groups or the fallback. No "/" is stripped here, so callers must remove it first.
            lastVariable = lastVariable.Replace(" ", "");
            bool found = false;
            for (int i = 0; i < aliasGroups.Length; i++)
            {
                if (Array.IndexOf<string>(aliasGroups[i], lastVariable) != -1)
                {
                    // Groups are scanned in order and the first one that contains the name wins. A
                    // name listed in two groups therefore resolves to the first entry of the
                    // earlier group.
                    ret = aliasGroups[i][0];
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                ret = "Helvetica";
            }

            return ret;
        }

        // Shared cid maps
        private static void FillHelveticaGlyphNames()
        {
            // Here the 224 assignments for indices 0 to 223 leave 217 distinct keys, and the same
            // seven indices (13, 95, 97, 109, 111, 112, 117) are reachable by no name. GetWidths
            // starts from this map, so it is also the map used when no font branch matches there.
            helveticaNames = new Dictionary<string, int>();
            helveticaNames["space"] = 0;
            helveticaNames["exclam"] = 1;
            helveticaNames["quotedbl"] = 2;
            helveticaNames["numbersign"] = 3;
            helveticaNames["dollar"] = 4;
            helveticaNames["percent"] = 5;
            helveticaNames["ampersand"] = 6;
            helveticaNames["quotesingle"] = 7;
            helveticaNames["parenleft"] = 8;
            helveticaNames["parenright"] = 9;
            helveticaNames["asterisk"] = 10;
            helveticaNames["plus"] = 11;
            helveticaNames["comma"] = 12;
            helveticaNames["hyphen"] = 13;
            helveticaNames["period"] = 14;
            helveticaNames["slash"] = 15;
            helveticaNames["zero"] = 16;
            helveticaNames["one"] = 17;
            helveticaNames["two"] = 18;
            helveticaNames["three"] = 19;
            helveticaNames["four"] = 20;
            helveticaNames["five"] = 21;
            helveticaNames["six"] = 22;
            helveticaNames["seven"] = 23;
            helveticaNames["eight"] = 24;
            helveticaNames["nine"] = 25;
            helveticaNames["colon"] = 26;
            helveticaNames["semicolon"] = 27;
            helveticaNames["less"] = 28;
            helveticaNames["equal"] = 29;
            helveticaNames["greater"] = 30;
            helveticaNames["question"] = 31;
            helveticaNames["at"] = 32;
            helveticaNames["A"] = 33;
            helveticaNames["B"] = 34;
            helveticaNames["C"] = 35;
            helveticaNames["D"] = 36;
            helveticaNames["E"] = 37;
            helveticaNames["F"] = 38;
            helveticaNames["G"] = 39;
            helveticaNames["H"] = 40;
            helveticaNames["I"] = 41;
            helveticaNames["J"] = 42;
            helveticaNames["K"] = 43;
            helveticaNames["L"] = 44;
            helveticaNames["M"] = 45;
            helveticaNames["N"] = 46;
            helveticaNames["O"] = 47;
            helveticaNames["P"] = 48;
            helveticaNames["Q"] = 49;
            helveticaNames["R"] = 50;
            helveticaNames["S"] = 51;
            helveticaNames["T"] = 52;
            helveticaNames["U"] = 53;
            helveticaNames["V"] = 54;
            helveticaNames["W"] = 55;
            helveticaNames["X"] = 56;
            helveticaNames["Y"] = 57;
            helveticaNames["Z"] = 58;
            helveticaNames["bracketleft"] = 59;
            helveticaNames["backslash"] = 60;
            helveticaNames["bracketright"] = 61;
            helveticaNames["asciicircum"] = 62;
            helveticaNames["underscore"] = 63;
            helveticaNames["grave"] = 64;
            helveticaNames["a"] = 65;
            helveticaNames["b"] = 66;
            helveticaNames["c"] = 67;
            helveticaNames["d"] = 68;
            helveticaNames["e"] = 69;
            helveticaNames["f"] = 70;
            helveticaNames["g"] = 71;
            helveticaNames["h"] = 72;
            helveticaNames["i"] = 73;
            helveticaNames["j"] = 74;
            helveticaNames["k"] = 75;
            helveticaNames["l"] = 76;
            helveticaNames["m"] = 77;
            helveticaNames["n"] = 78;
            helveticaNames["o"] = 79;
            helveticaNames["p"] = 80;
            helveticaNames["q"] = 81;
            helveticaNames["r"] = 82;
            helveticaNames["s"] = 83;
            helveticaNames["t"] = 84;
            helveticaNames["u"] = 85;
            helveticaNames["v"] = 86;
            helveticaNames["w"] = 87;
            helveticaNames["x"] = 88;
            helveticaNames["y"] = 89;
            helveticaNames["z"] = 90;
            helveticaNames["braceleft"] = 91;
            helveticaNames["bar"] = 92;
            helveticaNames["braceright"] = 93;
            helveticaNames["asciitilde"] = 94;
            helveticaNames["bullet"] = 95;
            helveticaNames["Euro"] = 96;
            helveticaNames["bullet"] = 97;
            helveticaNames["quotesinglbase"] = 98;
            helveticaNames["florin"] = 99;
            helveticaNames["quotedblbase"] = 100;
            helveticaNames["ellipsis"] = 101;
            helveticaNames["dagger"] = 102;
            helveticaNames["daggerdbl"] = 103;
            helveticaNames["circumflex"] = 104;
            helveticaNames["perthousand"] = 105;
            helveticaNames["Scaron"] = 106;
            helveticaNames["guilsinglleft"] = 107;
            helveticaNames["OE"] = 108;
            helveticaNames["bullet"] = 109;
            helveticaNames["Zcaron"] = 110;
            helveticaNames["bullet"] = 111;
            helveticaNames["bullet"] = 112;
            helveticaNames["quoteleft"] = 113;
            helveticaNames["quoteright"] = 114;
            helveticaNames["quotedblleft"] = 115;
            helveticaNames["quotedblright"] = 116;
            helveticaNames["bullet"] = 117;
            helveticaNames["endash"] = 118;
            helveticaNames["emdash"] = 119;
            helveticaNames["tilde"] = 120;
            helveticaNames["trademark"] = 121;
            helveticaNames["scaron"] = 122;
            helveticaNames["guilsinglright"] = 123;
            helveticaNames["oe"] = 124;
            helveticaNames["bullet"] = 125;
            helveticaNames["zcaron"] = 126;
            helveticaNames["Ydieresis"] = 127;
            helveticaNames["exclamdown"] = 128;
            helveticaNames["cent"] = 129;
            helveticaNames["sterling"] = 130;
            helveticaNames["currency"] = 131;
            helveticaNames["yen"] = 132;
            helveticaNames["brokenbar"] = 133;
            helveticaNames["section"] = 134;
            helveticaNames["dieresis"] = 135;
            helveticaNames["copyright"] = 136;
            helveticaNames["ordfeminine"] = 137;
            helveticaNames["guillemotleft"] = 138;
            helveticaNames["logicalnot"] = 139;
            // As in the other map, this overwrites the earlier "hyphen" at 13, and the repeated
            // "bullet" keys end at 125.
            helveticaNames["hyphen"] = 140;
            helveticaNames["registered"] = 141;
            helveticaNames["macron"] = 142;
            helveticaNames["degree"] = 143;
            helveticaNames["plusminus"] = 144;
            helveticaNames["twosuperior"] = 145;
            helveticaNames["threesuperior"] = 146;
            helveticaNames["acute"] = 147;
            helveticaNames["mu"] = 148;
            helveticaNames["paragraph"] = 149;
            helveticaNames["periodcentered"] = 150;
            helveticaNames["cedilla"] = 151;
            helveticaNames["onesuperior"] = 152;
            helveticaNames["ordmasculine"] = 153;
            helveticaNames["guillemotright"] = 154;
            helveticaNames["onequarter"] = 155;
            helveticaNames["onehalf"] = 156;
            helveticaNames["threequarters"] = 157;
            helveticaNames["questiondown"] = 158;
            helveticaNames["Agrave"] = 159;
            helveticaNames["Aacute"] = 160;
            helveticaNames["Acircumflex"] = 161;
            helveticaNames["Atilde"] = 162;
            helveticaNames["Adieresis"] = 163;
            helveticaNames["Aring"] = 164;
            helveticaNames["AE"] = 165;
            helveticaNames["Ccedilla"] = 166;
            helveticaNames["Egrave"] = 167;
            helveticaNames["Eacute"] = 168;
            helveticaNames["Ecircumflex"] = 169;
            helveticaNames["Edieresis"] = 170;
            helveticaNames["Igrave"] = 171;
            helveticaNames["Iacute"] = 172;
            helveticaNames["Icircumflex"] = 173;
            helveticaNames["Idieresis"] = 174;
            helveticaNames["Eth"] = 175;
            helveticaNames["Ntilde"] = 176;
            helveticaNames["Ograve"] = 177;
            helveticaNames["Oacute"] = 178;
            helveticaNames["Ocircumflex"] = 179;
            helveticaNames["Otilde"] = 180;
            helveticaNames["Odieresis"] = 181;
            helveticaNames["multiply"] = 182;
            helveticaNames["Oslash"] = 183;
            helveticaNames["Ugrave"] = 184;
            helveticaNames["Uacute"] = 185;
            helveticaNames["Ucircumflex"] = 186;
            helveticaNames["Udieresis"] = 187;
            helveticaNames["Yacute"] = 188;
            helveticaNames["Thorn"] = 189;
            helveticaNames["germandbls"] = 190;
            helveticaNames["agrave"] = 191;
            helveticaNames["aacute"] = 192;
            helveticaNames["acircumflex"] = 193;
            helveticaNames["atilde"] = 194;
            helveticaNames["adieresis"] = 195;
            helveticaNames["aring"] = 196;
            helveticaNames["ae"] = 197;
            helveticaNames["ccedilla"] = 198;
            helveticaNames["egrave"] = 199;
            helveticaNames["eacute"] = 200;
            helveticaNames["ecircumflex"] = 201;
            helveticaNames["edieresis"] = 202;
            helveticaNames["igrave"] = 203;
            helveticaNames["iacute"] = 204;
            helveticaNames["icircumflex"] = 205;
            helveticaNames["idieresis"] = 206;
            helveticaNames["eth"] = 207;
            helveticaNames["ntilde"] = 208;
            helveticaNames["ograve"] = 209;
            helveticaNames["oacute"] = 210;
            helveticaNames["ocircumflex"] = 211;
            helveticaNames["otilde"] = 212;
            helveticaNames["odieresis"] = 213;
            helveticaNames["divide"] = 214;
            helveticaNames["oslash"] = 215;
            helveticaNames["ugrave"] = 216;
            helveticaNames["uacute"] = 217;
            helveticaNames["ucircumflex"] = 218;
            helveticaNames["udieresis"] = 219;
            helveticaNames["yacute"] = 220;
            helveticaNames["thorn"] = 221;
            helveticaNames["ydieresis"] = 222;
            // This map alone adds "minus", so its indices run 0 to 223. Width and outline tables
            // paired with it need at least 224 entries; those paired with the map ending at 222
            // need at least 223.
            helveticaNames["minus"] = 223;
        }
    }
}
