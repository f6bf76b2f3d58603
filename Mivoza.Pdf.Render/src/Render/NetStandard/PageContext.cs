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

    internal partial class PageContext : ToolboxEventArgs
    {
        internal override int DeleteAssembly(int lastVariable)
        {
            // Maps the Unicode en dash (U+2013) and the curly single and double quotes (U+2018,
            // U+2019, U+201C, U+201D) to single-byte codes 150 and 145 to 148. Every other value,
            // including U+2014, is returned unchanged.
            switch (lastVariable)
            {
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
        /// A new AssemblyInvoker wrapping this context is created on every call. Nothing is cached
        /// between glyph requests.
        /// </summary>
        protected override GlyphDefinition CleanDrive(int lastVariable)
        {
            AssemblyInvoker runner = new AssemblyInvoker(this);
            return runner.UpdateRegistry(lastVariable);
        }

        /// <summary>
        /// Returns the outline bytes for a single-byte code by mapping code to glyph name, name to
        /// index, then index to table entry. It returns null for codes of 256 or more, for codes
        /// with no name, and for names not in the current font's map.
        /// </summary>
        internal byte[] InsertDatabase(int lastVariable)
        {
            byte[] ret = null;
            if (lastVariable < 256)
            {
                string name = nameAvailable[lastVariable];
                if (name != null)
                {
                    int index = 0;
                    // idHandle and previousFilter are set together in TestActivity, so this index
                    // is only meaningful for the outline table chosen alongside the map.
                    if (idHandle.TryGetValue(name, out index))
                    {
                        ret = previousFilter[index];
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
        internal override int ProcessDrive(string lastVariable)
        {
            int ret = 0;
            for (int i = 0; i < nameAvailable.Length; i++)
            {
                // nameAvailable may hold nulls. The == operator on strings handles them without
                // throwing.
                if (nameAvailable[i] == lastVariable)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        internal override OtfEncodingRecordTable[] AttachDrive
        {
            get
            {
                return this.currentId;
            }
        }

        /// <summary>
        /// Selects the built-in name map and outline table for a base font name, then installs a
        /// unit bounding box and a single Unicode encoding record.
        /// </summary>
        internal void TestActivity(string lastVariable)
        {
            // Same normalisation as QuoteDrive: drop the leading "/", then map aliases to the
            // first name of their group, or to "Helvetica" when no group contains the name.
            lastVariable = DetachTreeNode(lastVariable.Substring(1));

            if (lastVariable == "Helvetica")
            {
                this.idHandle = lastContainer;
                this.previousFilter = propStoreInstance;
            }
            else if (lastVariable == "Helvetica-Bold")
            {
                this.idHandle = lineCache;
                this.previousFilter = firstUri;
            }
            else if (lastVariable == "Helvetica-BoldOblique")
            {
                this.idHandle = dataDisposed;
                this.previousFilter = managerID;
            }
            else if (lastVariable == "Helvetica-Oblique")
            {
                this.idHandle = activeManager;
                this.previousFilter = rootLock;
            }
            else if (lastVariable == "Courier")
            {
                this.idHandle = managerCount;
                this.previousFilter = variableEnabled;
            }
            else if (lastVariable == "Courier-Bold")
            {
                this.idHandle = lineMap;
                this.previousFilter = activeName;
            }
            else if (lastVariable == "Courier-BoldOblique")
            {
                this.idHandle = previousColor;
                this.previousFilter = nameLength;
            }
            else if (lastVariable == "Courier-Oblique")
            {
                this.idHandle = dataInstance;
                this.previousFilter = currentOptions;
            }
            else if (lastVariable == "Times-Roman")
            {
                this.idHandle = lineEnabled;
                this.previousFilter = uriInitialized;
            }
            else if (lastVariable == "Times-Bold")
            {
                this.idHandle = parentUrl;
                this.previousFilter = logDisposed;
            }
            else if (lastVariable == "Times-BoldItalic")
            {
                this.idHandle = logPosition;
                this.previousFilter = syncObjectCache;
            }
            else if (lastVariable == "Times-Italic")
            {
                this.idHandle = urlList;
                this.previousFilter = currentReason;
            }
            else if (lastVariable == "Symbol")
            {
                this.idHandle = parentTimer;
                this.previousFilter = optionsSet;
                // Only Symbol and ZapfDingbats set these two members. The other fonts keep
                // whatever values the members already had.
                this.AddToolbox = 4;
                this.JoinServer = "Symbol";
            }
            else if (lastVariable == "ZapfDingbats")
            {
                this.idHandle = lineCollection;
                this.previousFilter = lineHandle;
                this.AddToolbox = 4;
                this.JoinServer = "ZapfDingbats";
            }

            this.managerSet = new BoundingBox(0, 0, 1, 1);

            // One encoding record only: platform 3, encoding 1, the Windows Unicode BMP cmap pair
            // in the OpenType standard.
            this.currentId = new OtfEncodingRecordTable[1];
            OtfEncodingRecordTable ret = new OtfEncodingRecordTable();
            ret.PlatformID = 3;
            ret.EncodingID = 1;
            ret.Encoding = PdfFontEncoding.UnicodeUCS2;
            this.currentId[0] = ret;
            // The same instance is stored here and in the array, so a change made through one is
            // seen through the other.
            this.wrapperInitialized = ret;
        }

        /// <summary>
        /// Builds the name-to-index map that TestActivity and QuoteDrive use for Courier-Oblique.
        /// </summary>
        private static void DeleteDialog()
        {
            dataInstance = new Dictionary<string, int>();
            dataInstance["space"] = 0;
            dataInstance["exclam"] = 1;
            dataInstance["quotedbl"] = 2;
            dataInstance["numbersign"] = 3;
            dataInstance["dollar"] = 4;
            dataInstance["percent"] = 5;
            dataInstance["ampersand"] = 6;
            dataInstance["quotesingle"] = 7;
            dataInstance["parenleft"] = 8;
            dataInstance["parenright"] = 9;
            dataInstance["asterisk"] = 10;
            dataInstance["plus"] = 11;
            dataInstance["comma"] = 12;
            dataInstance["hyphen"] = 13;
            dataInstance["period"] = 14;
            dataInstance["slash"] = 15;
            dataInstance["zero"] = 16;
            dataInstance["one"] = 17;
            dataInstance["two"] = 18;
            dataInstance["three"] = 19;
            dataInstance["four"] = 20;
            dataInstance["five"] = 21;
            dataInstance["six"] = 22;
            dataInstance["seven"] = 23;
            dataInstance["eight"] = 24;
            dataInstance["nine"] = 25;
            dataInstance["colon"] = 26;
            dataInstance["semicolon"] = 27;
            dataInstance["less"] = 28;
            dataInstance["equal"] = 29;
            dataInstance["greater"] = 30;
            dataInstance["question"] = 31;
            dataInstance["at"] = 32;
            dataInstance["A"] = 33;
            dataInstance["B"] = 34;
            dataInstance["C"] = 35;
            dataInstance["D"] = 36;
            dataInstance["E"] = 37;
            dataInstance["F"] = 38;
            dataInstance["G"] = 39;
            dataInstance["H"] = 40;
            dataInstance["I"] = 41;
            dataInstance["J"] = 42;
            dataInstance["K"] = 43;
            dataInstance["L"] = 44;
            dataInstance["M"] = 45;
            dataInstance["N"] = 46;
            dataInstance["O"] = 47;
            dataInstance["P"] = 48;
            dataInstance["Q"] = 49;
            dataInstance["R"] = 50;
            dataInstance["S"] = 51;
            dataInstance["T"] = 52;
            dataInstance["U"] = 53;
            dataInstance["V"] = 54;
            dataInstance["W"] = 55;
            dataInstance["X"] = 56;
            dataInstance["Y"] = 57;
            dataInstance["Z"] = 58;
            dataInstance["bracketleft"] = 59;
            dataInstance["backslash"] = 60;
            dataInstance["bracketright"] = 61;
            dataInstance["asciicircum"] = 62;
            dataInstance["underscore"] = 63;
            dataInstance["grave"] = 64;
            dataInstance["a"] = 65;
            dataInstance["b"] = 66;
            dataInstance["c"] = 67;
            dataInstance["d"] = 68;
            dataInstance["e"] = 69;
            dataInstance["f"] = 70;
            dataInstance["g"] = 71;
            dataInstance["h"] = 72;
            dataInstance["i"] = 73;
            dataInstance["j"] = 74;
            dataInstance["k"] = 75;
            dataInstance["l"] = 76;
            dataInstance["m"] = 77;
            dataInstance["n"] = 78;
            dataInstance["o"] = 79;
            dataInstance["p"] = 80;
            dataInstance["q"] = 81;
            dataInstance["r"] = 82;
            dataInstance["s"] = 83;
            dataInstance["t"] = 84;
            dataInstance["u"] = 85;
            dataInstance["v"] = 86;
            dataInstance["w"] = 87;
            dataInstance["x"] = 88;
            dataInstance["y"] = 89;
            dataInstance["z"] = 90;
            dataInstance["braceleft"] = 91;
            dataInstance["bar"] = 92;
            dataInstance["braceright"] = 93;
            dataInstance["asciitilde"] = 94;
            dataInstance["bullet"] = 95;
            dataInstance["Euro"] = 96;
            // Indexer assignment overwrites instead of throwing, so the repeated "bullet" keys
            // leave only the last index, 125. Lookups of "bullet" therefore resolve to 125, never
            // to 95, 97, 109, 111, 112 or 117.
            dataInstance["bullet"] = 97;
            dataInstance["quotesinglbase"] = 98;
            dataInstance["florin"] = 99;
            dataInstance["quotedblbase"] = 100;
            dataInstance["ellipsis"] = 101;
            dataInstance["dagger"] = 102;
            dataInstance["daggerdbl"] = 103;
            dataInstance["circumflex"] = 104;
            dataInstance["perthousand"] = 105;
            dataInstance["Scaron"] = 106;
            dataInstance["guilsinglleft"] = 107;
            dataInstance["OE"] = 108;
            dataInstance["bullet"] = 109;
            dataInstance["Zcaron"] = 110;
            dataInstance["bullet"] = 111;
            dataInstance["bullet"] = 112;
            dataInstance["quoteleft"] = 113;
            dataInstance["quoteright"] = 114;
            dataInstance["quotedblleft"] = 115;
            dataInstance["quotedblright"] = 116;
            dataInstance["bullet"] = 117;
            dataInstance["endash"] = 118;
            dataInstance["emdash"] = 119;
            dataInstance["tilde"] = 120;
            dataInstance["trademark"] = 121;
            dataInstance["scaron"] = 122;
            dataInstance["guilsinglright"] = 123;
            dataInstance["oe"] = 124;
            dataInstance["bullet"] = 125;
            dataInstance["zcaron"] = 126;
            dataInstance["Ydieresis"] = 127;
            dataInstance["exclamdown"] = 128;
            dataInstance["cent"] = 129;
            dataInstance["sterling"] = 130;
            dataInstance["currency"] = 131;
            dataInstance["yen"] = 132;
            dataInstance["brokenbar"] = 133;
            dataInstance["section"] = 134;
            dataInstance["dieresis"] = 135;
            dataInstance["copyright"] = 136;
            dataInstance["ordfeminine"] = 137;
            dataInstance["guillemotleft"] = 138;
            dataInstance["logicalnot"] = 139;
            // This reassignment replaces the earlier "hyphen" entry at 13, so "hyphen" resolves to
            // 140.
            dataInstance["hyphen"] = 140;
            dataInstance["registered"] = 141;
            dataInstance["macron"] = 142;
            dataInstance["degree"] = 143;
            dataInstance["plusminus"] = 144;
            dataInstance["twosuperior"] = 145;
            dataInstance["threesuperior"] = 146;
            dataInstance["acute"] = 147;
            dataInstance["mu"] = 148;
            dataInstance["paragraph"] = 149;
            dataInstance["periodcentered"] = 150;
            dataInstance["cedilla"] = 151;
            dataInstance["onesuperior"] = 152;
            dataInstance["ordmasculine"] = 153;
            dataInstance["guillemotright"] = 154;
            dataInstance["onequarter"] = 155;
            dataInstance["onehalf"] = 156;
            dataInstance["threequarters"] = 157;
            dataInstance["questiondown"] = 158;
            dataInstance["Agrave"] = 159;
            dataInstance["Aacute"] = 160;
            dataInstance["Acircumflex"] = 161;
            dataInstance["Atilde"] = 162;
            dataInstance["Adieresis"] = 163;
            dataInstance["Aring"] = 164;
            dataInstance["AE"] = 165;
            dataInstance["Ccedilla"] = 166;
            dataInstance["Egrave"] = 167;
            dataInstance["Eacute"] = 168;
            dataInstance["Ecircumflex"] = 169;
            dataInstance["Edieresis"] = 170;
            dataInstance["Igrave"] = 171;
            dataInstance["Iacute"] = 172;
            dataInstance["Icircumflex"] = 173;
            dataInstance["Idieresis"] = 174;
            dataInstance["Eth"] = 175;
            dataInstance["Ntilde"] = 176;
            dataInstance["Ograve"] = 177;
            dataInstance["Oacute"] = 178;
            dataInstance["Ocircumflex"] = 179;
            dataInstance["Otilde"] = 180;
            dataInstance["Odieresis"] = 181;
            dataInstance["multiply"] = 182;
            dataInstance["Oslash"] = 183;
            dataInstance["Ugrave"] = 184;
            dataInstance["Uacute"] = 185;
            dataInstance["Ucircumflex"] = 186;
            dataInstance["Udieresis"] = 187;
            dataInstance["Yacute"] = 188;
            dataInstance["Thorn"] = 189;
            dataInstance["germandbls"] = 190;
            dataInstance["agrave"] = 191;
            dataInstance["aacute"] = 192;
            dataInstance["acircumflex"] = 193;
            dataInstance["atilde"] = 194;
            dataInstance["adieresis"] = 195;
            dataInstance["aring"] = 196;
            dataInstance["ae"] = 197;
            dataInstance["ccedilla"] = 198;
            dataInstance["egrave"] = 199;
            dataInstance["eacute"] = 200;
            dataInstance["ecircumflex"] = 201;
            dataInstance["edieresis"] = 202;
            dataInstance["igrave"] = 203;
            dataInstance["iacute"] = 204;
            dataInstance["icircumflex"] = 205;
            dataInstance["idieresis"] = 206;
            dataInstance["eth"] = 207;
            dataInstance["ntilde"] = 208;
            dataInstance["ograve"] = 209;
            dataInstance["oacute"] = 210;
            dataInstance["ocircumflex"] = 211;
            dataInstance["otilde"] = 212;
            dataInstance["odieresis"] = 213;
            dataInstance["divide"] = 214;
            dataInstance["oslash"] = 215;
            dataInstance["ugrave"] = 216;
            dataInstance["uacute"] = 217;
            dataInstance["ucircumflex"] = 218;
            dataInstance["udieresis"] = 219;
            dataInstance["yacute"] = 220;
            dataInstance["thorn"] = 221;
            dataInstance["ydieresis"] = 222;
        }

        /// <summary>
        /// Builds the per-code width array for a base font name and a 256-entry code-to-glyph-name
        /// table.
        /// </summary>
        internal static int[] QuoteDrive(string lastVariable, string[] valuesPosition)
        {
            // Helvetica's width table and name map are the defaults, and DetachTreeNode maps
            // unknown names to "Helvetica". An unrecognised font name therefore gets Helvetica
            // widths.
            int[] properties = rootFilter;
            int[] ret = null;
            Dictionary<string, int> assetBundleWindow = lastContainer;

            // The first character is dropped unconditionally, so the name must carry its leading
            // "/". An empty string makes Substring throw.
            lastVariable = DetachTreeNode(lastVariable.Substring(1));

            // Each font must pair its width table with the same name map that TestActivity pairs
            // with its outline table. Otherwise widths and outlines for a glyph name come from
            // different indices.
            if (lastVariable == "Helvetica")
            {
                properties = rootFilter;
                assetBundleWindow = lastContainer;
            }
            else if (lastVariable == "Helvetica-Bold")
            {
                properties = urlMap;
                assetBundleWindow = lineCache;
            }
            else if (lastVariable == "Helvetica-BoldOblique")
            {
                properties = dataHandle;
                assetBundleWindow = dataDisposed;
            }
            else if (lastVariable == "Helvetica-Oblique")
            {
                properties = lastManager;
                assetBundleWindow = activeManager;
            }
            else if (lastVariable == "Courier")
            {
                properties = childOptions;
                assetBundleWindow = managerCount;
            }
            else if (lastVariable == "Courier-Bold")
            {
                properties = rootCategory;
                assetBundleWindow = lineMap;
            }
            else if (lastVariable == "Courier-BoldOblique")
            {
                properties = previousWindow;
                assetBundleWindow = previousColor;
            }
            else if (lastVariable == "Courier-Oblique")
            {
                properties = colorDisposed;
                assetBundleWindow = dataInstance;
            }
            else if (lastVariable == "Times-Roman")
            {
                properties = windowPosition;
                assetBundleWindow = lineEnabled;
            }
            else if (lastVariable == "Times-Bold")
            {
                properties = captionCollection;
                assetBundleWindow = parentUrl;
            }
            else if (lastVariable == "Times-BoldItalic")
            {
                properties = nextLog;
                assetBundleWindow = logPosition;
            }
            else if (lastVariable == "Times-Italic")
            {
                properties = parentSession;
                assetBundleWindow = urlList;
            }
            else if (lastVariable == "Symbol")
            {
                properties = parentUri;
                assetBundleWindow = parentTimer;
            }
            else if (lastVariable == "ZapfDingbats")
            {
                properties = queryEnabled;
                assetBundleWindow = lineCollection;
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
        internal static bool EditView(string lastVariable)
        {
            if (lastVariable.StartsWith("/"))
            {
                lastVariable = lastVariable.Substring(1);
            }
            lastVariable = lastVariable.Replace(" ", "");
            for (int i = 0; i < generatorInstance.Length; i++)
            {
                if (Array.IndexOf<string>(generatorInstance[i], lastVariable) != -1)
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
        internal static string DetachTreeNode(string lastVariable)
        {
            string ret = lastVariable;

            // Spaces are removed only for the match; the returned value is always taken from the
            // groups or the fallback. No "/" is stripped here, so callers must remove it first.
            lastVariable = lastVariable.Replace(" ", "");
            bool found = false;
            for (int i = 0; i < generatorInstance.Length; i++)
            {
                if (Array.IndexOf<string>(generatorInstance[i], lastVariable) != -1)
                {
                    ret = generatorInstance[i][0];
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
        private static void ChangeDrive()
        {
            lastContainer = new Dictionary<string, int>();
            lastContainer["space"] = 0;
            lastContainer["exclam"] = 1;
            lastContainer["quotedbl"] = 2;
            lastContainer["numbersign"] = 3;
            lastContainer["dollar"] = 4;
            lastContainer["percent"] = 5;
            lastContainer["ampersand"] = 6;
            lastContainer["quotesingle"] = 7;
            lastContainer["parenleft"] = 8;
            lastContainer["parenright"] = 9;
            lastContainer["asterisk"] = 10;
            lastContainer["plus"] = 11;
            lastContainer["comma"] = 12;
            lastContainer["hyphen"] = 13;
            lastContainer["period"] = 14;
            lastContainer["slash"] = 15;
            lastContainer["zero"] = 16;
            lastContainer["one"] = 17;
            lastContainer["two"] = 18;
            lastContainer["three"] = 19;
            lastContainer["four"] = 20;
            lastContainer["five"] = 21;
            lastContainer["six"] = 22;
            lastContainer["seven"] = 23;
            lastContainer["eight"] = 24;
            lastContainer["nine"] = 25;
            lastContainer["colon"] = 26;
            lastContainer["semicolon"] = 27;
            lastContainer["less"] = 28;
            lastContainer["equal"] = 29;
            lastContainer["greater"] = 30;
            lastContainer["question"] = 31;
            lastContainer["at"] = 32;
            lastContainer["A"] = 33;
            lastContainer["B"] = 34;
            lastContainer["C"] = 35;
            lastContainer["D"] = 36;
            lastContainer["E"] = 37;
            lastContainer["F"] = 38;
            lastContainer["G"] = 39;
            lastContainer["H"] = 40;
            lastContainer["I"] = 41;
            lastContainer["J"] = 42;
            lastContainer["K"] = 43;
            lastContainer["L"] = 44;
            lastContainer["M"] = 45;
            lastContainer["N"] = 46;
            lastContainer["O"] = 47;
            lastContainer["P"] = 48;
            lastContainer["Q"] = 49;
            lastContainer["R"] = 50;
            lastContainer["S"] = 51;
            lastContainer["T"] = 52;
            lastContainer["U"] = 53;
            lastContainer["V"] = 54;
            lastContainer["W"] = 55;
            lastContainer["X"] = 56;
            lastContainer["Y"] = 57;
            lastContainer["Z"] = 58;
            lastContainer["bracketleft"] = 59;
            lastContainer["backslash"] = 60;
            lastContainer["bracketright"] = 61;
            lastContainer["asciicircum"] = 62;
            lastContainer["underscore"] = 63;
            lastContainer["grave"] = 64;
            lastContainer["a"] = 65;
            lastContainer["b"] = 66;
            lastContainer["c"] = 67;
            lastContainer["d"] = 68;
            lastContainer["e"] = 69;
            lastContainer["f"] = 70;
            lastContainer["g"] = 71;
            lastContainer["h"] = 72;
            lastContainer["i"] = 73;
            lastContainer["j"] = 74;
            lastContainer["k"] = 75;
            lastContainer["l"] = 76;
            lastContainer["m"] = 77;
            lastContainer["n"] = 78;
            lastContainer["o"] = 79;
            lastContainer["p"] = 80;
            lastContainer["q"] = 81;
            lastContainer["r"] = 82;
            lastContainer["s"] = 83;
            lastContainer["t"] = 84;
            lastContainer["u"] = 85;
            lastContainer["v"] = 86;
            lastContainer["w"] = 87;
            lastContainer["x"] = 88;
            lastContainer["y"] = 89;
            lastContainer["z"] = 90;
            lastContainer["braceleft"] = 91;
            lastContainer["bar"] = 92;
            lastContainer["braceright"] = 93;
            lastContainer["asciitilde"] = 94;
            lastContainer["bullet"] = 95;
            lastContainer["Euro"] = 96;
            lastContainer["bullet"] = 97;
            lastContainer["quotesinglbase"] = 98;
            lastContainer["florin"] = 99;
            lastContainer["quotedblbase"] = 100;
            lastContainer["ellipsis"] = 101;
            lastContainer["dagger"] = 102;
            lastContainer["daggerdbl"] = 103;
            lastContainer["circumflex"] = 104;
            lastContainer["perthousand"] = 105;
            lastContainer["Scaron"] = 106;
            lastContainer["guilsinglleft"] = 107;
            lastContainer["OE"] = 108;
            lastContainer["bullet"] = 109;
            lastContainer["Zcaron"] = 110;
            lastContainer["bullet"] = 111;
            lastContainer["bullet"] = 112;
            lastContainer["quoteleft"] = 113;
            lastContainer["quoteright"] = 114;
            lastContainer["quotedblleft"] = 115;
            lastContainer["quotedblright"] = 116;
            lastContainer["bullet"] = 117;
            lastContainer["endash"] = 118;
            lastContainer["emdash"] = 119;
            lastContainer["tilde"] = 120;
            lastContainer["trademark"] = 121;
            lastContainer["scaron"] = 122;
            lastContainer["guilsinglright"] = 123;
            lastContainer["oe"] = 124;
            lastContainer["bullet"] = 125;
            lastContainer["zcaron"] = 126;
            lastContainer["Ydieresis"] = 127;
            lastContainer["exclamdown"] = 128;
            lastContainer["cent"] = 129;
            lastContainer["sterling"] = 130;
            lastContainer["currency"] = 131;
            lastContainer["yen"] = 132;
            lastContainer["brokenbar"] = 133;
            lastContainer["section"] = 134;
            lastContainer["dieresis"] = 135;
            lastContainer["copyright"] = 136;
            lastContainer["ordfeminine"] = 137;
            lastContainer["guillemotleft"] = 138;
            lastContainer["logicalnot"] = 139;
            // As in the other map, this overwrites the earlier "hyphen" at 13, and the repeated
            // "bullet" keys end at 125.
            lastContainer["hyphen"] = 140;
            lastContainer["registered"] = 141;
            lastContainer["macron"] = 142;
            lastContainer["degree"] = 143;
            lastContainer["plusminus"] = 144;
            lastContainer["twosuperior"] = 145;
            lastContainer["threesuperior"] = 146;
            lastContainer["acute"] = 147;
            lastContainer["mu"] = 148;
            lastContainer["paragraph"] = 149;
            lastContainer["periodcentered"] = 150;
            lastContainer["cedilla"] = 151;
            lastContainer["onesuperior"] = 152;
            lastContainer["ordmasculine"] = 153;
            lastContainer["guillemotright"] = 154;
            lastContainer["onequarter"] = 155;
            lastContainer["onehalf"] = 156;
            lastContainer["threequarters"] = 157;
            lastContainer["questiondown"] = 158;
            lastContainer["Agrave"] = 159;
            lastContainer["Aacute"] = 160;
            lastContainer["Acircumflex"] = 161;
            lastContainer["Atilde"] = 162;
            lastContainer["Adieresis"] = 163;
            lastContainer["Aring"] = 164;
            lastContainer["AE"] = 165;
            lastContainer["Ccedilla"] = 166;
            lastContainer["Egrave"] = 167;
            lastContainer["Eacute"] = 168;
            lastContainer["Ecircumflex"] = 169;
            lastContainer["Edieresis"] = 170;
            lastContainer["Igrave"] = 171;
            lastContainer["Iacute"] = 172;
            lastContainer["Icircumflex"] = 173;
            lastContainer["Idieresis"] = 174;
            lastContainer["Eth"] = 175;
            lastContainer["Ntilde"] = 176;
            lastContainer["Ograve"] = 177;
            lastContainer["Oacute"] = 178;
            lastContainer["Ocircumflex"] = 179;
            lastContainer["Otilde"] = 180;
            lastContainer["Odieresis"] = 181;
            lastContainer["multiply"] = 182;
            lastContainer["Oslash"] = 183;
            lastContainer["Ugrave"] = 184;
            lastContainer["Uacute"] = 185;
            lastContainer["Ucircumflex"] = 186;
            lastContainer["Udieresis"] = 187;
            lastContainer["Yacute"] = 188;
            lastContainer["Thorn"] = 189;
            lastContainer["germandbls"] = 190;
            lastContainer["agrave"] = 191;
            lastContainer["aacute"] = 192;
            lastContainer["acircumflex"] = 193;
            lastContainer["atilde"] = 194;
            lastContainer["adieresis"] = 195;
            lastContainer["aring"] = 196;
            lastContainer["ae"] = 197;
            lastContainer["ccedilla"] = 198;
            lastContainer["egrave"] = 199;
            lastContainer["eacute"] = 200;
            lastContainer["ecircumflex"] = 201;
            lastContainer["edieresis"] = 202;
            lastContainer["igrave"] = 203;
            lastContainer["iacute"] = 204;
            lastContainer["icircumflex"] = 205;
            lastContainer["idieresis"] = 206;
            lastContainer["eth"] = 207;
            lastContainer["ntilde"] = 208;
            lastContainer["ograve"] = 209;
            lastContainer["oacute"] = 210;
            lastContainer["ocircumflex"] = 211;
            lastContainer["otilde"] = 212;
            lastContainer["odieresis"] = 213;
            lastContainer["divide"] = 214;
            lastContainer["oslash"] = 215;
            lastContainer["ugrave"] = 216;
            lastContainer["uacute"] = 217;
            lastContainer["ucircumflex"] = 218;
            lastContainer["udieresis"] = 219;
            lastContainer["yacute"] = 220;
            lastContainer["thorn"] = 221;
            lastContainer["ydieresis"] = 222;
            // This map alone adds "minus", so its indices run 0 to 223. Width and outline tables
            // paired with it need at least 224 entries; those paired with the map ending at 222
            // need at least 223.
            lastContainer["minus"] = 223;
        }
    }
}
