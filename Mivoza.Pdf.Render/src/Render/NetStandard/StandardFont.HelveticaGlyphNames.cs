using System.Collections.Generic;

namespace Mivoza.Pdf.Render.NetStandard {
    /// <summary>
    /// Class StandardFont.
    /// Implements the <see cref="Mivoza.Pdf.Render.NetStandard.FontProgram" />
    /// </summary>
    /// <seealso cref="Mivoza.Pdf.Render.NetStandard.FontProgram" />
    
    internal partial class StandardFont : FontProgram {
        /// <summary>
        /// Fills helveticaBoldNames with glyph names keyed to slot numbers 0 to 222, one assignment per
        /// slot. The indexer replaces an existing key instead of throwing, so a name written more
        /// than once keeps only its last value. The 223 assignments leave 216 distinct keys:
        /// "bullet" is written seven times and "hyphen" twice. Slots 13, 95, 97, 109, 111, 112 and
        /// 117 can never come back from a name lookup.
        /// </summary>
        private static void FillHelveticaBoldGlyphNames() {
            // A fresh dictionary replaces the static field on every call, so nothing from an
            // earlier fill survives. Code that kept a reference to the previous instance goes on
            // seeing that instance.
            helveticaBoldNames = new Dictionary<string, int>();
            // Numbering starts at 0 and rises by one per line. The line order is the slot order,
            // so inserting or deleting a line shifts every later slot unless the literals are
            // renumbered too.
            helveticaBoldNames ["space"] = 0;
            helveticaBoldNames ["exclam"] = 1;
            helveticaBoldNames ["quotedbl"] = 2;
            helveticaBoldNames ["numbersign"] = 3;
            helveticaBoldNames ["dollar"] = 4;
            helveticaBoldNames ["percent"] = 5;
            helveticaBoldNames ["ampersand"] = 6;
            helveticaBoldNames ["quotesingle"] = 7;
            helveticaBoldNames ["parenleft"] = 8;
            helveticaBoldNames ["parenright"] = 9;
            helveticaBoldNames ["asterisk"] = 10;
            helveticaBoldNames ["plus"] = 11;
            helveticaBoldNames ["comma"] = 12;
            // This value does not last: "hyphen" is written again further down, and that later
            // write replaces 13.
            helveticaBoldNames ["hyphen"] = 13;
            helveticaBoldNames ["period"] = 14;
            helveticaBoldNames ["slash"] = 15;
            helveticaBoldNames ["zero"] = 16;
            helveticaBoldNames ["one"] = 17;
            helveticaBoldNames ["two"] = 18;
            helveticaBoldNames ["three"] = 19;
            helveticaBoldNames ["four"] = 20;
            helveticaBoldNames ["five"] = 21;
            helveticaBoldNames ["six"] = 22;
            helveticaBoldNames ["seven"] = 23;
            helveticaBoldNames ["eight"] = 24;
            helveticaBoldNames ["nine"] = 25;
            helveticaBoldNames ["colon"] = 26;
            helveticaBoldNames ["semicolon"] = 27;
            helveticaBoldNames ["less"] = 28;
            helveticaBoldNames ["equal"] = 29;
            helveticaBoldNames ["greater"] = 30;
            helveticaBoldNames ["question"] = 31;
            helveticaBoldNames ["at"] = 32;
            // The default string comparer is ordinal and case-sensitive, so "A" and "a" are
            // separate keys, as are "Scaron" and "scaron" or "AE" and "ae".
            helveticaBoldNames ["A"] = 33;
            helveticaBoldNames ["B"] = 34;
            helveticaBoldNames ["C"] = 35;
            helveticaBoldNames ["D"] = 36;
            helveticaBoldNames ["E"] = 37;
            helveticaBoldNames ["F"] = 38;
            helveticaBoldNames ["G"] = 39;
            helveticaBoldNames ["H"] = 40;
            helveticaBoldNames ["I"] = 41;
            helveticaBoldNames ["J"] = 42;
            helveticaBoldNames ["K"] = 43;
            helveticaBoldNames ["L"] = 44;
            helveticaBoldNames ["M"] = 45;
            helveticaBoldNames ["N"] = 46;
            helveticaBoldNames ["O"] = 47;
            helveticaBoldNames ["P"] = 48;
            helveticaBoldNames ["Q"] = 49;
            helveticaBoldNames ["R"] = 50;
            helveticaBoldNames ["S"] = 51;
            helveticaBoldNames ["T"] = 52;
            helveticaBoldNames ["U"] = 53;
            helveticaBoldNames ["V"] = 54;
            helveticaBoldNames ["W"] = 55;
            helveticaBoldNames ["X"] = 56;
            helveticaBoldNames ["Y"] = 57;
            helveticaBoldNames ["Z"] = 58;
            helveticaBoldNames ["bracketleft"] = 59;
            helveticaBoldNames ["backslash"] = 60;
            helveticaBoldNames ["bracketright"] = 61;
            helveticaBoldNames ["asciicircum"] = 62;
            helveticaBoldNames ["underscore"] = 63;
            helveticaBoldNames ["grave"] = 64;
            helveticaBoldNames ["a"] = 65;
            helveticaBoldNames ["b"] = 66;
            helveticaBoldNames ["c"] = 67;
            helveticaBoldNames ["d"] = 68;
            helveticaBoldNames ["e"] = 69;
            helveticaBoldNames ["f"] = 70;
            helveticaBoldNames ["g"] = 71;
            helveticaBoldNames ["h"] = 72;
            helveticaBoldNames ["i"] = 73;
            helveticaBoldNames ["j"] = 74;
            helveticaBoldNames ["k"] = 75;
            helveticaBoldNames ["l"] = 76;
            helveticaBoldNames ["m"] = 77;
            helveticaBoldNames ["n"] = 78;
            helveticaBoldNames ["o"] = 79;
            helveticaBoldNames ["p"] = 80;
            helveticaBoldNames ["q"] = 81;
            helveticaBoldNames ["r"] = 82;
            helveticaBoldNames ["s"] = 83;
            helveticaBoldNames ["t"] = 84;
            helveticaBoldNames ["u"] = 85;
            helveticaBoldNames ["v"] = 86;
            helveticaBoldNames ["w"] = 87;
            helveticaBoldNames ["x"] = 88;
            helveticaBoldNames ["y"] = 89;
            helveticaBoldNames ["z"] = 90;
            helveticaBoldNames ["braceleft"] = 91;
            helveticaBoldNames ["bar"] = 92;
            helveticaBoldNames ["braceright"] = 93;
            helveticaBoldNames ["asciitilde"] = 94;
            // Several slots in this range share the name "bullet". Each write replaces the one
            // before, so only the last "bullet" line in the method decides the stored value.
            helveticaBoldNames ["bullet"] = 95;
            helveticaBoldNames ["Euro"] = 96;
            // Overwrites the 95 set just above. The value keeps changing until the final "bullet"
            // write at 125.
            helveticaBoldNames ["bullet"] = 97;
            helveticaBoldNames ["quotesinglbase"] = 98;
            helveticaBoldNames ["florin"] = 99;
            helveticaBoldNames ["quotedblbase"] = 100;
            helveticaBoldNames ["ellipsis"] = 101;
            helveticaBoldNames ["dagger"] = 102;
            helveticaBoldNames ["daggerdbl"] = 103;
            helveticaBoldNames ["circumflex"] = 104;
            helveticaBoldNames ["perthousand"] = 105;
            helveticaBoldNames ["Scaron"] = 106;
            helveticaBoldNames ["guilsinglleft"] = 107;
            helveticaBoldNames ["OE"] = 108;
            helveticaBoldNames ["bullet"] = 109;
            helveticaBoldNames ["Zcaron"] = 110;
            helveticaBoldNames ["bullet"] = 111;
            helveticaBoldNames ["bullet"] = 112;
            helveticaBoldNames ["quoteleft"] = 113;
            helveticaBoldNames ["quoteright"] = 114;
            helveticaBoldNames ["quotedblleft"] = 115;
            helveticaBoldNames ["quotedblright"] = 116;
            helveticaBoldNames ["bullet"] = 117;
            helveticaBoldNames ["endash"] = 118;
            helveticaBoldNames ["emdash"] = 119;
            helveticaBoldNames ["tilde"] = 120;
            helveticaBoldNames ["trademark"] = 121;
            helveticaBoldNames ["scaron"] = 122;
            helveticaBoldNames ["guilsinglright"] = 123;
            helveticaBoldNames ["oe"] = 124;
            // Last "bullet" write, so lookups of "bullet" return 125. Removing this line would
            // leave 117, from the previous "bullet" write.
            helveticaBoldNames ["bullet"] = 125;
            helveticaBoldNames ["zcaron"] = 126;
            helveticaBoldNames ["Ydieresis"] = 127;
            helveticaBoldNames ["exclamdown"] = 128;
            helveticaBoldNames ["cent"] = 129;
            helveticaBoldNames ["sterling"] = 130;
            helveticaBoldNames ["currency"] = 131;
            helveticaBoldNames ["yen"] = 132;
            helveticaBoldNames ["brokenbar"] = 133;
            helveticaBoldNames ["section"] = 134;
            helveticaBoldNames ["dieresis"] = 135;
            helveticaBoldNames ["copyright"] = 136;
            helveticaBoldNames ["ordfeminine"] = 137;
            helveticaBoldNames ["guillemotleft"] = 138;
            helveticaBoldNames ["logicalnot"] = 139;
            // Second write of "hyphen", so lookups of "hyphen" return 140, not 13. Because this
            // comes after the first write, swapping the two lines would flip the result.
            helveticaBoldNames ["hyphen"] = 140;
            helveticaBoldNames ["registered"] = 141;
            helveticaBoldNames ["macron"] = 142;
            helveticaBoldNames ["degree"] = 143;
            helveticaBoldNames ["plusminus"] = 144;
            helveticaBoldNames ["twosuperior"] = 145;
            helveticaBoldNames ["threesuperior"] = 146;
            helveticaBoldNames ["acute"] = 147;
            helveticaBoldNames ["mu"] = 148;
            helveticaBoldNames ["paragraph"] = 149;
            helveticaBoldNames ["periodcentered"] = 150;
            helveticaBoldNames ["cedilla"] = 151;
            helveticaBoldNames ["onesuperior"] = 152;
            helveticaBoldNames ["ordmasculine"] = 153;
            helveticaBoldNames ["guillemotright"] = 154;
            helveticaBoldNames ["onequarter"] = 155;
            helveticaBoldNames ["onehalf"] = 156;
            helveticaBoldNames ["threequarters"] = 157;
            helveticaBoldNames ["questiondown"] = 158;
            helveticaBoldNames ["Agrave"] = 159;
            helveticaBoldNames ["Aacute"] = 160;
            helveticaBoldNames ["Acircumflex"] = 161;
            helveticaBoldNames ["Atilde"] = 162;
            helveticaBoldNames ["Adieresis"] = 163;
            helveticaBoldNames ["Aring"] = 164;
            helveticaBoldNames ["AE"] = 165;
            helveticaBoldNames ["Ccedilla"] = 166;
            helveticaBoldNames ["Egrave"] = 167;
            helveticaBoldNames ["Eacute"] = 168;
            helveticaBoldNames ["Ecircumflex"] = 169;
            helveticaBoldNames ["Edieresis"] = 170;
            helveticaBoldNames ["Igrave"] = 171;
            helveticaBoldNames ["Iacute"] = 172;
            helveticaBoldNames ["Icircumflex"] = 173;
            helveticaBoldNames ["Idieresis"] = 174;
            helveticaBoldNames ["Eth"] = 175;
            helveticaBoldNames ["Ntilde"] = 176;
            helveticaBoldNames ["Ograve"] = 177;
            helveticaBoldNames ["Oacute"] = 178;
            helveticaBoldNames ["Ocircumflex"] = 179;
            helveticaBoldNames ["Otilde"] = 180;
            helveticaBoldNames ["Odieresis"] = 181;
            helveticaBoldNames ["multiply"] = 182;
            helveticaBoldNames ["Oslash"] = 183;
            helveticaBoldNames ["Ugrave"] = 184;
            helveticaBoldNames ["Uacute"] = 185;
            helveticaBoldNames ["Ucircumflex"] = 186;
            helveticaBoldNames ["Udieresis"] = 187;
            helveticaBoldNames ["Yacute"] = 188;
            helveticaBoldNames ["Thorn"] = 189;
            helveticaBoldNames ["germandbls"] = 190;
            helveticaBoldNames ["agrave"] = 191;
            helveticaBoldNames ["aacute"] = 192;
            helveticaBoldNames ["acircumflex"] = 193;
            helveticaBoldNames ["atilde"] = 194;
            helveticaBoldNames ["adieresis"] = 195;
            helveticaBoldNames ["aring"] = 196;
            helveticaBoldNames ["ae"] = 197;
            helveticaBoldNames ["ccedilla"] = 198;
            helveticaBoldNames ["egrave"] = 199;
            helveticaBoldNames ["eacute"] = 200;
            helveticaBoldNames ["ecircumflex"] = 201;
            helveticaBoldNames ["edieresis"] = 202;
            helveticaBoldNames ["igrave"] = 203;
            helveticaBoldNames ["iacute"] = 204;
            helveticaBoldNames ["icircumflex"] = 205;
            helveticaBoldNames ["idieresis"] = 206;
            helveticaBoldNames ["eth"] = 207;
            helveticaBoldNames ["ntilde"] = 208;
            helveticaBoldNames ["ograve"] = 209;
            helveticaBoldNames ["oacute"] = 210;
            helveticaBoldNames ["ocircumflex"] = 211;
            helveticaBoldNames ["otilde"] = 212;
            helveticaBoldNames ["odieresis"] = 213;
            helveticaBoldNames ["divide"] = 214;
            helveticaBoldNames ["oslash"] = 215;
            helveticaBoldNames ["ugrave"] = 216;
            helveticaBoldNames ["uacute"] = 217;
            helveticaBoldNames ["ucircumflex"] = 218;
            helveticaBoldNames ["udieresis"] = 219;
            helveticaBoldNames ["yacute"] = 220;
            helveticaBoldNames ["thorn"] = 221;
            // Highest slot: the values run 0 to 222, so no lookup returns more than 222. A name
            // missing from the table gets no entry. The Dictionary indexer throws
            // KeyNotFoundException for it, while TryGetValue returns false.
            helveticaBoldNames ["ydieresis"] = 222;
        }
        /// <summary>
        /// Fills dataDisposed with the same names and the same values, in the same order, as the
        /// helveticaBoldNames fill. The overwrite rules are the same: 216 keys, "bullet" ends at 125 and
        /// "hyphen" at 140. An edit here does not reach the other two tables, so any matching
        /// between them holds only if all three get the same edit.
        /// </summary>
        private static void FillHelveticaBoldObliqueGlyphNames() {
            // A new instance every call, so calling again rebuilds from empty rather than merging
            // into the old contents.
            dataDisposed = new Dictionary<string, int>();
            // Slot numbers follow the line order from 0 upward, so the values stay tied to their
            // position in this list.
            dataDisposed ["space"] = 0;
            dataDisposed ["exclam"] = 1;
            dataDisposed ["quotedbl"] = 2;
            dataDisposed ["numbersign"] = 3;
            dataDisposed ["dollar"] = 4;
            dataDisposed ["percent"] = 5;
            dataDisposed ["ampersand"] = 6;
            dataDisposed ["quotesingle"] = 7;
            dataDisposed ["parenleft"] = 8;
            dataDisposed ["parenright"] = 9;
            dataDisposed ["asterisk"] = 10;
            dataDisposed ["plus"] = 11;
            dataDisposed ["comma"] = 12;
            // Replaced later by the second "hyphen" write (140), so 13 is not what a lookup
            // returns.
            dataDisposed ["hyphen"] = 13;
            dataDisposed ["period"] = 14;
            dataDisposed ["slash"] = 15;
            dataDisposed ["zero"] = 16;
            dataDisposed ["one"] = 17;
            dataDisposed ["two"] = 18;
            dataDisposed ["three"] = 19;
            dataDisposed ["four"] = 20;
            dataDisposed ["five"] = 21;
            dataDisposed ["six"] = 22;
            dataDisposed ["seven"] = 23;
            dataDisposed ["eight"] = 24;
            dataDisposed ["nine"] = 25;
            dataDisposed ["colon"] = 26;
            dataDisposed ["semicolon"] = 27;
            dataDisposed ["less"] = 28;
            dataDisposed ["equal"] = 29;
            dataDisposed ["greater"] = 30;
            dataDisposed ["question"] = 31;
            dataDisposed ["at"] = 32;
            dataDisposed ["A"] = 33;
            dataDisposed ["B"] = 34;
            dataDisposed ["C"] = 35;
            dataDisposed ["D"] = 36;
            dataDisposed ["E"] = 37;
            dataDisposed ["F"] = 38;
            dataDisposed ["G"] = 39;
            dataDisposed ["H"] = 40;
            dataDisposed ["I"] = 41;
            dataDisposed ["J"] = 42;
            dataDisposed ["K"] = 43;
            dataDisposed ["L"] = 44;
            dataDisposed ["M"] = 45;
            dataDisposed ["N"] = 46;
            dataDisposed ["O"] = 47;
            dataDisposed ["P"] = 48;
            dataDisposed ["Q"] = 49;
            dataDisposed ["R"] = 50;
            dataDisposed ["S"] = 51;
            dataDisposed ["T"] = 52;
            dataDisposed ["U"] = 53;
            dataDisposed ["V"] = 54;
            dataDisposed ["W"] = 55;
            dataDisposed ["X"] = 56;
            dataDisposed ["Y"] = 57;
            dataDisposed ["Z"] = 58;
            dataDisposed ["bracketleft"] = 59;
            dataDisposed ["backslash"] = 60;
            dataDisposed ["bracketright"] = 61;
            dataDisposed ["asciicircum"] = 62;
            dataDisposed ["underscore"] = 63;
            dataDisposed ["grave"] = 64;
            dataDisposed ["a"] = 65;
            dataDisposed ["b"] = 66;
            dataDisposed ["c"] = 67;
            dataDisposed ["d"] = 68;
            dataDisposed ["e"] = 69;
            dataDisposed ["f"] = 70;
            dataDisposed ["g"] = 71;
            dataDisposed ["h"] = 72;
            dataDisposed ["i"] = 73;
            dataDisposed ["j"] = 74;
            dataDisposed ["k"] = 75;
            dataDisposed ["l"] = 76;
            dataDisposed ["m"] = 77;
            dataDisposed ["n"] = 78;
            dataDisposed ["o"] = 79;
            dataDisposed ["p"] = 80;
            dataDisposed ["q"] = 81;
            dataDisposed ["r"] = 82;
            dataDisposed ["s"] = 83;
            dataDisposed ["t"] = 84;
            dataDisposed ["u"] = 85;
            dataDisposed ["v"] = 86;
            dataDisposed ["w"] = 87;
            dataDisposed ["x"] = 88;
            dataDisposed ["y"] = 89;
            dataDisposed ["z"] = 90;
            dataDisposed ["braceleft"] = 91;
            dataDisposed ["bar"] = 92;
            dataDisposed ["braceright"] = 93;
            dataDisposed ["asciitilde"] = 94;
            // First of seven "bullet" writes. Only the last one, 125, remains in the dictionary.
            dataDisposed ["bullet"] = 95;
            dataDisposed ["Euro"] = 96;
            dataDisposed ["bullet"] = 97;
            dataDisposed ["quotesinglbase"] = 98;
            dataDisposed ["florin"] = 99;
            dataDisposed ["quotedblbase"] = 100;
            dataDisposed ["ellipsis"] = 101;
            dataDisposed ["dagger"] = 102;
            dataDisposed ["daggerdbl"] = 103;
            dataDisposed ["circumflex"] = 104;
            dataDisposed ["perthousand"] = 105;
            dataDisposed ["Scaron"] = 106;
            dataDisposed ["guilsinglleft"] = 107;
            dataDisposed ["OE"] = 108;
            dataDisposed ["bullet"] = 109;
            dataDisposed ["Zcaron"] = 110;
            dataDisposed ["bullet"] = 111;
            dataDisposed ["bullet"] = 112;
            dataDisposed ["quoteleft"] = 113;
            dataDisposed ["quoteright"] = 114;
            dataDisposed ["quotedblleft"] = 115;
            dataDisposed ["quotedblright"] = 116;
            dataDisposed ["bullet"] = 117;
            dataDisposed ["endash"] = 118;
            dataDisposed ["emdash"] = 119;
            dataDisposed ["tilde"] = 120;
            dataDisposed ["trademark"] = 121;
            dataDisposed ["scaron"] = 122;
            dataDisposed ["guilsinglright"] = 123;
            dataDisposed ["oe"] = 124;
            dataDisposed ["bullet"] = 125;
            dataDisposed ["zcaron"] = 126;
            dataDisposed ["Ydieresis"] = 127;
            dataDisposed ["exclamdown"] = 128;
            dataDisposed ["cent"] = 129;
            dataDisposed ["sterling"] = 130;
            dataDisposed ["currency"] = 131;
            dataDisposed ["yen"] = 132;
            dataDisposed ["brokenbar"] = 133;
            dataDisposed ["section"] = 134;
            dataDisposed ["dieresis"] = 135;
            dataDisposed ["copyright"] = 136;
            dataDisposed ["ordfeminine"] = 137;
            dataDisposed ["guillemotleft"] = 138;
            dataDisposed ["logicalnot"] = 139;
            // Overwrites the earlier 13, so "hyphen" maps to 140 in this table as well.
            dataDisposed ["hyphen"] = 140;
            dataDisposed ["registered"] = 141;
            dataDisposed ["macron"] = 142;
            dataDisposed ["degree"] = 143;
            dataDisposed ["plusminus"] = 144;
            dataDisposed ["twosuperior"] = 145;
            dataDisposed ["threesuperior"] = 146;
            dataDisposed ["acute"] = 147;
            dataDisposed ["mu"] = 148;
            dataDisposed ["paragraph"] = 149;
            dataDisposed ["periodcentered"] = 150;
            dataDisposed ["cedilla"] = 151;
            dataDisposed ["onesuperior"] = 152;
            dataDisposed ["ordmasculine"] = 153;
            dataDisposed ["guillemotright"] = 154;
            dataDisposed ["onequarter"] = 155;
            dataDisposed ["onehalf"] = 156;
            dataDisposed ["threequarters"] = 157;
            dataDisposed ["questiondown"] = 158;
            dataDisposed ["Agrave"] = 159;
            dataDisposed ["Aacute"] = 160;
            dataDisposed ["Acircumflex"] = 161;
            dataDisposed ["Atilde"] = 162;
            dataDisposed ["Adieresis"] = 163;
            dataDisposed ["Aring"] = 164;
            dataDisposed ["AE"] = 165;
            dataDisposed ["Ccedilla"] = 166;
            dataDisposed ["Egrave"] = 167;
            dataDisposed ["Eacute"] = 168;
            dataDisposed ["Ecircumflex"] = 169;
            dataDisposed ["Edieresis"] = 170;
            dataDisposed ["Igrave"] = 171;
            dataDisposed ["Iacute"] = 172;
            dataDisposed ["Icircumflex"] = 173;
            dataDisposed ["Idieresis"] = 174;
            dataDisposed ["Eth"] = 175;
            dataDisposed ["Ntilde"] = 176;
            dataDisposed ["Ograve"] = 177;
            dataDisposed ["Oacute"] = 178;
            dataDisposed ["Ocircumflex"] = 179;
            dataDisposed ["Otilde"] = 180;
            dataDisposed ["Odieresis"] = 181;
            dataDisposed ["multiply"] = 182;
            dataDisposed ["Oslash"] = 183;
            dataDisposed ["Ugrave"] = 184;
            dataDisposed ["Uacute"] = 185;
            dataDisposed ["Ucircumflex"] = 186;
            dataDisposed ["Udieresis"] = 187;
            dataDisposed ["Yacute"] = 188;
            dataDisposed ["Thorn"] = 189;
            dataDisposed ["germandbls"] = 190;
            dataDisposed ["agrave"] = 191;
            dataDisposed ["aacute"] = 192;
            dataDisposed ["acircumflex"] = 193;
            dataDisposed ["atilde"] = 194;
            dataDisposed ["adieresis"] = 195;
            dataDisposed ["aring"] = 196;
            dataDisposed ["ae"] = 197;
            dataDisposed ["ccedilla"] = 198;
            dataDisposed ["egrave"] = 199;
            dataDisposed ["eacute"] = 200;
            dataDisposed ["ecircumflex"] = 201;
            dataDisposed ["edieresis"] = 202;
            dataDisposed ["igrave"] = 203;
            dataDisposed ["iacute"] = 204;
            dataDisposed ["icircumflex"] = 205;
            dataDisposed ["idieresis"] = 206;
            dataDisposed ["eth"] = 207;
            dataDisposed ["ntilde"] = 208;
            dataDisposed ["ograve"] = 209;
            dataDisposed ["oacute"] = 210;
            dataDisposed ["ocircumflex"] = 211;
            dataDisposed ["otilde"] = 212;
            dataDisposed ["odieresis"] = 213;
            dataDisposed ["divide"] = 214;
            dataDisposed ["oslash"] = 215;
            dataDisposed ["ugrave"] = 216;
            dataDisposed ["uacute"] = 217;
            dataDisposed ["ucircumflex"] = 218;
            dataDisposed ["udieresis"] = 219;
            dataDisposed ["yacute"] = 220;
            dataDisposed ["thorn"] = 221;
            // Largest value stored. Keys are case-sensitive, so "ydieresis" here and "Ydieresis"
            // at 127 are separate entries.
            dataDisposed ["ydieresis"] = 222;
        }
        /// <summary>
        /// Fills helveticaObliqueNames with the same names and values as the other two fills, line for
        /// line. After it runs the table holds 216 keys, "bullet" = 125 and "hyphen" = 140, because
        /// later indexer writes replace earlier ones. A change to one of the three lists alone
        /// makes the tables differ for that name.
        /// </summary>
        private static void FillHelveticaObliqueGlyphNames() {
            // Replacing the field, not clearing it, means a second call starts from an empty
            // dictionary. Earlier entries are not carried over.
            helveticaObliqueNames = new Dictionary<string, int>();
            // Values count up from 0 in line order, so the position of a line in this list fixes
            // the number it receives.
            helveticaObliqueNames ["space"] = 0;
            helveticaObliqueNames ["exclam"] = 1;
            helveticaObliqueNames ["quotedbl"] = 2;
            helveticaObliqueNames ["numbersign"] = 3;
            helveticaObliqueNames ["dollar"] = 4;
            helveticaObliqueNames ["percent"] = 5;
            helveticaObliqueNames ["ampersand"] = 6;
            helveticaObliqueNames ["quotesingle"] = 7;
            helveticaObliqueNames ["parenleft"] = 8;
            helveticaObliqueNames ["parenright"] = 9;
            helveticaObliqueNames ["asterisk"] = 10;
            helveticaObliqueNames ["plus"] = 11;
            helveticaObliqueNames ["comma"] = 12;
            // Overwritten further down by the second "hyphen" write, which stores 140.
            helveticaObliqueNames ["hyphen"] = 13;
            helveticaObliqueNames ["period"] = 14;
            helveticaObliqueNames ["slash"] = 15;
            helveticaObliqueNames ["zero"] = 16;
            helveticaObliqueNames ["one"] = 17;
            helveticaObliqueNames ["two"] = 18;
            helveticaObliqueNames ["three"] = 19;
            helveticaObliqueNames ["four"] = 20;
            helveticaObliqueNames ["five"] = 21;
            helveticaObliqueNames ["six"] = 22;
            helveticaObliqueNames ["seven"] = 23;
            helveticaObliqueNames ["eight"] = 24;
            helveticaObliqueNames ["nine"] = 25;
            helveticaObliqueNames ["colon"] = 26;
            helveticaObliqueNames ["semicolon"] = 27;
            helveticaObliqueNames ["less"] = 28;
            helveticaObliqueNames ["equal"] = 29;
            helveticaObliqueNames ["greater"] = 30;
            helveticaObliqueNames ["question"] = 31;
            helveticaObliqueNames ["at"] = 32;
            helveticaObliqueNames ["A"] = 33;
            helveticaObliqueNames ["B"] = 34;
            helveticaObliqueNames ["C"] = 35;
            helveticaObliqueNames ["D"] = 36;
            helveticaObliqueNames ["E"] = 37;
            helveticaObliqueNames ["F"] = 38;
            helveticaObliqueNames ["G"] = 39;
            helveticaObliqueNames ["H"] = 40;
            helveticaObliqueNames ["I"] = 41;
            helveticaObliqueNames ["J"] = 42;
            helveticaObliqueNames ["K"] = 43;
            helveticaObliqueNames ["L"] = 44;
            helveticaObliqueNames ["M"] = 45;
            helveticaObliqueNames ["N"] = 46;
            helveticaObliqueNames ["O"] = 47;
            helveticaObliqueNames ["P"] = 48;
            helveticaObliqueNames ["Q"] = 49;
            helveticaObliqueNames ["R"] = 50;
            helveticaObliqueNames ["S"] = 51;
            helveticaObliqueNames ["T"] = 52;
            helveticaObliqueNames ["U"] = 53;
            helveticaObliqueNames ["V"] = 54;
            helveticaObliqueNames ["W"] = 55;
            helveticaObliqueNames ["X"] = 56;
            helveticaObliqueNames ["Y"] = 57;
            helveticaObliqueNames ["Z"] = 58;
            helveticaObliqueNames ["bracketleft"] = 59;
            helveticaObliqueNames ["backslash"] = 60;
            helveticaObliqueNames ["bracketright"] = 61;
            helveticaObliqueNames ["asciicircum"] = 62;
            helveticaObliqueNames ["underscore"] = 63;
            helveticaObliqueNames ["grave"] = 64;
            helveticaObliqueNames ["a"] = 65;
            helveticaObliqueNames ["b"] = 66;
            helveticaObliqueNames ["c"] = 67;
            helveticaObliqueNames ["d"] = 68;
            helveticaObliqueNames ["e"] = 69;
            helveticaObliqueNames ["f"] = 70;
            helveticaObliqueNames ["g"] = 71;
            helveticaObliqueNames ["h"] = 72;
            helveticaObliqueNames ["i"] = 73;
            helveticaObliqueNames ["j"] = 74;
            helveticaObliqueNames ["k"] = 75;
            helveticaObliqueNames ["l"] = 76;
            helveticaObliqueNames ["m"] = 77;
            helveticaObliqueNames ["n"] = 78;
            helveticaObliqueNames ["o"] = 79;
            helveticaObliqueNames ["p"] = 80;
            helveticaObliqueNames ["q"] = 81;
            helveticaObliqueNames ["r"] = 82;
            helveticaObliqueNames ["s"] = 83;
            helveticaObliqueNames ["t"] = 84;
            helveticaObliqueNames ["u"] = 85;
            helveticaObliqueNames ["v"] = 86;
            helveticaObliqueNames ["w"] = 87;
            helveticaObliqueNames ["x"] = 88;
            helveticaObliqueNames ["y"] = 89;
            helveticaObliqueNames ["z"] = 90;
            helveticaObliqueNames ["braceleft"] = 91;
            helveticaObliqueNames ["bar"] = 92;
            helveticaObliqueNames ["braceright"] = 93;
            helveticaObliqueNames ["asciitilde"] = 94;
            // Every later "bullet" write replaces this one. The value left in the table is 125,
            // from the last of them.
            helveticaObliqueNames ["bullet"] = 95;
            helveticaObliqueNames ["Euro"] = 96;
            helveticaObliqueNames ["bullet"] = 97;
            helveticaObliqueNames ["quotesinglbase"] = 98;
            helveticaObliqueNames ["florin"] = 99;
            helveticaObliqueNames ["quotedblbase"] = 100;
            helveticaObliqueNames ["ellipsis"] = 101;
            helveticaObliqueNames ["dagger"] = 102;
            helveticaObliqueNames ["daggerdbl"] = 103;
            helveticaObliqueNames ["circumflex"] = 104;
            helveticaObliqueNames ["perthousand"] = 105;
            helveticaObliqueNames ["Scaron"] = 106;
            helveticaObliqueNames ["guilsinglleft"] = 107;
            helveticaObliqueNames ["OE"] = 108;
            helveticaObliqueNames ["bullet"] = 109;
            helveticaObliqueNames ["Zcaron"] = 110;
            helveticaObliqueNames ["bullet"] = 111;
            helveticaObliqueNames ["bullet"] = 112;
            helveticaObliqueNames ["quoteleft"] = 113;
            helveticaObliqueNames ["quoteright"] = 114;
            helveticaObliqueNames ["quotedblleft"] = 115;
            helveticaObliqueNames ["quotedblright"] = 116;
            helveticaObliqueNames ["bullet"] = 117;
            helveticaObliqueNames ["endash"] = 118;
            helveticaObliqueNames ["emdash"] = 119;
            helveticaObliqueNames ["tilde"] = 120;
            helveticaObliqueNames ["trademark"] = 121;
            helveticaObliqueNames ["scaron"] = 122;
            helveticaObliqueNames ["guilsinglright"] = 123;
            helveticaObliqueNames ["oe"] = 124;
            helveticaObliqueNames ["bullet"] = 125;
            helveticaObliqueNames ["zcaron"] = 126;
            helveticaObliqueNames ["Ydieresis"] = 127;
            helveticaObliqueNames ["exclamdown"] = 128;
            helveticaObliqueNames ["cent"] = 129;
            helveticaObliqueNames ["sterling"] = 130;
            helveticaObliqueNames ["currency"] = 131;
            helveticaObliqueNames ["yen"] = 132;
            helveticaObliqueNames ["brokenbar"] = 133;
            helveticaObliqueNames ["section"] = 134;
            helveticaObliqueNames ["dieresis"] = 135;
            helveticaObliqueNames ["copyright"] = 136;
            helveticaObliqueNames ["ordfeminine"] = 137;
            helveticaObliqueNames ["guillemotleft"] = 138;
            helveticaObliqueNames ["logicalnot"] = 139;
            // Second "hyphen" write; it wins over the earlier 13 because it runs later.
            helveticaObliqueNames ["hyphen"] = 140;
            helveticaObliqueNames ["registered"] = 141;
            helveticaObliqueNames ["macron"] = 142;
            helveticaObliqueNames ["degree"] = 143;
            helveticaObliqueNames ["plusminus"] = 144;
            helveticaObliqueNames ["twosuperior"] = 145;
            helveticaObliqueNames ["threesuperior"] = 146;
            helveticaObliqueNames ["acute"] = 147;
            helveticaObliqueNames ["mu"] = 148;
            helveticaObliqueNames ["paragraph"] = 149;
            helveticaObliqueNames ["periodcentered"] = 150;
            helveticaObliqueNames ["cedilla"] = 151;
            helveticaObliqueNames ["onesuperior"] = 152;
            helveticaObliqueNames ["ordmasculine"] = 153;
            helveticaObliqueNames ["guillemotright"] = 154;
            helveticaObliqueNames ["onequarter"] = 155;
            helveticaObliqueNames ["onehalf"] = 156;
            helveticaObliqueNames ["threequarters"] = 157;
            helveticaObliqueNames ["questiondown"] = 158;
            helveticaObliqueNames ["Agrave"] = 159;
            helveticaObliqueNames ["Aacute"] = 160;
            helveticaObliqueNames ["Acircumflex"] = 161;
            helveticaObliqueNames ["Atilde"] = 162;
            helveticaObliqueNames ["Adieresis"] = 163;
            helveticaObliqueNames ["Aring"] = 164;
            helveticaObliqueNames ["AE"] = 165;
            helveticaObliqueNames ["Ccedilla"] = 166;
            helveticaObliqueNames ["Egrave"] = 167;
            helveticaObliqueNames ["Eacute"] = 168;
            helveticaObliqueNames ["Ecircumflex"] = 169;
            helveticaObliqueNames ["Edieresis"] = 170;
            helveticaObliqueNames ["Igrave"] = 171;
            helveticaObliqueNames ["Iacute"] = 172;
            helveticaObliqueNames ["Icircumflex"] = 173;
            helveticaObliqueNames ["Idieresis"] = 174;
            helveticaObliqueNames ["Eth"] = 175;
            helveticaObliqueNames ["Ntilde"] = 176;
            helveticaObliqueNames ["Ograve"] = 177;
            helveticaObliqueNames ["Oacute"] = 178;
            helveticaObliqueNames ["Ocircumflex"] = 179;
            helveticaObliqueNames ["Otilde"] = 180;
            helveticaObliqueNames ["Odieresis"] = 181;
            helveticaObliqueNames ["multiply"] = 182;
            helveticaObliqueNames ["Oslash"] = 183;
            helveticaObliqueNames ["Ugrave"] = 184;
            helveticaObliqueNames ["Uacute"] = 185;
            helveticaObliqueNames ["Ucircumflex"] = 186;
            helveticaObliqueNames ["Udieresis"] = 187;
            helveticaObliqueNames ["Yacute"] = 188;
            helveticaObliqueNames ["Thorn"] = 189;
            helveticaObliqueNames ["germandbls"] = 190;
            helveticaObliqueNames ["agrave"] = 191;
            helveticaObliqueNames ["aacute"] = 192;
            helveticaObliqueNames ["acircumflex"] = 193;
            helveticaObliqueNames ["atilde"] = 194;
            helveticaObliqueNames ["adieresis"] = 195;
            helveticaObliqueNames ["aring"] = 196;
            helveticaObliqueNames ["ae"] = 197;
            helveticaObliqueNames ["ccedilla"] = 198;
            helveticaObliqueNames ["egrave"] = 199;
            helveticaObliqueNames ["eacute"] = 200;
            helveticaObliqueNames ["ecircumflex"] = 201;
            helveticaObliqueNames ["edieresis"] = 202;
            helveticaObliqueNames ["igrave"] = 203;
            helveticaObliqueNames ["iacute"] = 204;
            helveticaObliqueNames ["icircumflex"] = 205;
            helveticaObliqueNames ["idieresis"] = 206;
            helveticaObliqueNames ["eth"] = 207;
            helveticaObliqueNames ["ntilde"] = 208;
            helveticaObliqueNames ["ograve"] = 209;
            helveticaObliqueNames ["oacute"] = 210;
            helveticaObliqueNames ["ocircumflex"] = 211;
            helveticaObliqueNames ["otilde"] = 212;
            helveticaObliqueNames ["odieresis"] = 213;
            helveticaObliqueNames ["divide"] = 214;
            helveticaObliqueNames ["oslash"] = 215;
            helveticaObliqueNames ["ugrave"] = 216;
            helveticaObliqueNames ["uacute"] = 217;
            helveticaObliqueNames ["ucircumflex"] = 218;
            helveticaObliqueNames ["udieresis"] = 219;
            helveticaObliqueNames ["yacute"] = 220;
            helveticaObliqueNames ["thorn"] = 221;
            // Final and highest slot, 222. Names that are not listed here have no entry at all, so
            // lookups need TryGetValue or ContainsKey to avoid KeyNotFoundException.
            helveticaObliqueNames ["ydieresis"] = 222;
        }
    }
}
