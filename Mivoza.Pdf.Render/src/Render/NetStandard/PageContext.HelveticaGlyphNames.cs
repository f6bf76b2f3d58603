using System.Collections.Generic;

namespace Mivoza.Pdf.Render.NetStandard {
    /// <summary>
    /// Class PageContext.
    /// Implements the <see cref="Mivoza.Pdf.Render.NetStandard.ToolboxEventArgs" />
    /// </summary>
    /// <seealso cref="Mivoza.Pdf.Render.NetStandard.ToolboxEventArgs" />
    
    internal partial class PageContext : ToolboxEventArgs {
        /// <summary>
        /// Fills lineCache with glyph names keyed to slot numbers 0 to 222, one assignment per
        /// slot. The indexer replaces an existing key instead of throwing, so a name written more
        /// than once keeps only its last value. The 223 assignments leave 216 distinct keys:
        /// "bullet" is written seven times and "hyphen" twice. Slots 13, 95, 97, 109, 111, 112 and
        /// 117 can never come back from a name lookup.
        /// </summary>
        private static void ChangeCondition() {
            // A fresh dictionary replaces the static field on every call, so nothing from an
            // earlier fill survives. Code that kept a reference to the previous instance goes on
            // seeing that instance.
            lineCache = new Dictionary<string, int>();
            // Numbering starts at 0 and rises by one per line. The line order is the slot order,
            // so inserting or deleting a line shifts every later slot unless the literals are
            // renumbered too.
            lineCache ["space"] = 0;
            lineCache ["exclam"] = 1;
            lineCache ["quotedbl"] = 2;
            lineCache ["numbersign"] = 3;
            lineCache ["dollar"] = 4;
            lineCache ["percent"] = 5;
            lineCache ["ampersand"] = 6;
            lineCache ["quotesingle"] = 7;
            lineCache ["parenleft"] = 8;
            lineCache ["parenright"] = 9;
            lineCache ["asterisk"] = 10;
            lineCache ["plus"] = 11;
            lineCache ["comma"] = 12;
            // This value does not last: "hyphen" is written again further down, and that later
            // write replaces 13.
            lineCache ["hyphen"] = 13;
            lineCache ["period"] = 14;
            lineCache ["slash"] = 15;
            lineCache ["zero"] = 16;
            lineCache ["one"] = 17;
            lineCache ["two"] = 18;
            lineCache ["three"] = 19;
            lineCache ["four"] = 20;
            lineCache ["five"] = 21;
            lineCache ["six"] = 22;
            lineCache ["seven"] = 23;
            lineCache ["eight"] = 24;
            lineCache ["nine"] = 25;
            lineCache ["colon"] = 26;
            lineCache ["semicolon"] = 27;
            lineCache ["less"] = 28;
            lineCache ["equal"] = 29;
            lineCache ["greater"] = 30;
            lineCache ["question"] = 31;
            lineCache ["at"] = 32;
            // The default string comparer is ordinal and case-sensitive, so "A" and "a" are
            // separate keys, as are "Scaron" and "scaron" or "AE" and "ae".
            lineCache ["A"] = 33;
            lineCache ["B"] = 34;
            lineCache ["C"] = 35;
            lineCache ["D"] = 36;
            lineCache ["E"] = 37;
            lineCache ["F"] = 38;
            lineCache ["G"] = 39;
            lineCache ["H"] = 40;
            lineCache ["I"] = 41;
            lineCache ["J"] = 42;
            lineCache ["K"] = 43;
            lineCache ["L"] = 44;
            lineCache ["M"] = 45;
            lineCache ["N"] = 46;
            lineCache ["O"] = 47;
            lineCache ["P"] = 48;
            lineCache ["Q"] = 49;
            lineCache ["R"] = 50;
            lineCache ["S"] = 51;
            lineCache ["T"] = 52;
            lineCache ["U"] = 53;
            lineCache ["V"] = 54;
            lineCache ["W"] = 55;
            lineCache ["X"] = 56;
            lineCache ["Y"] = 57;
            lineCache ["Z"] = 58;
            lineCache ["bracketleft"] = 59;
            lineCache ["backslash"] = 60;
            lineCache ["bracketright"] = 61;
            lineCache ["asciicircum"] = 62;
            lineCache ["underscore"] = 63;
            lineCache ["grave"] = 64;
            lineCache ["a"] = 65;
            lineCache ["b"] = 66;
            lineCache ["c"] = 67;
            lineCache ["d"] = 68;
            lineCache ["e"] = 69;
            lineCache ["f"] = 70;
            lineCache ["g"] = 71;
            lineCache ["h"] = 72;
            lineCache ["i"] = 73;
            lineCache ["j"] = 74;
            lineCache ["k"] = 75;
            lineCache ["l"] = 76;
            lineCache ["m"] = 77;
            lineCache ["n"] = 78;
            lineCache ["o"] = 79;
            lineCache ["p"] = 80;
            lineCache ["q"] = 81;
            lineCache ["r"] = 82;
            lineCache ["s"] = 83;
            lineCache ["t"] = 84;
            lineCache ["u"] = 85;
            lineCache ["v"] = 86;
            lineCache ["w"] = 87;
            lineCache ["x"] = 88;
            lineCache ["y"] = 89;
            lineCache ["z"] = 90;
            lineCache ["braceleft"] = 91;
            lineCache ["bar"] = 92;
            lineCache ["braceright"] = 93;
            lineCache ["asciitilde"] = 94;
            // Several slots in this range share the name "bullet". Each write replaces the one
            // before, so only the last "bullet" line in the method decides the stored value.
            lineCache ["bullet"] = 95;
            lineCache ["Euro"] = 96;
            // Overwrites the 95 set just above. The value keeps changing until the final "bullet"
            // write at 125.
            lineCache ["bullet"] = 97;
            lineCache ["quotesinglbase"] = 98;
            lineCache ["florin"] = 99;
            lineCache ["quotedblbase"] = 100;
            lineCache ["ellipsis"] = 101;
            lineCache ["dagger"] = 102;
            lineCache ["daggerdbl"] = 103;
            lineCache ["circumflex"] = 104;
            lineCache ["perthousand"] = 105;
            lineCache ["Scaron"] = 106;
            lineCache ["guilsinglleft"] = 107;
            lineCache ["OE"] = 108;
            lineCache ["bullet"] = 109;
            lineCache ["Zcaron"] = 110;
            lineCache ["bullet"] = 111;
            lineCache ["bullet"] = 112;
            lineCache ["quoteleft"] = 113;
            lineCache ["quoteright"] = 114;
            lineCache ["quotedblleft"] = 115;
            lineCache ["quotedblright"] = 116;
            lineCache ["bullet"] = 117;
            lineCache ["endash"] = 118;
            lineCache ["emdash"] = 119;
            lineCache ["tilde"] = 120;
            lineCache ["trademark"] = 121;
            lineCache ["scaron"] = 122;
            lineCache ["guilsinglright"] = 123;
            lineCache ["oe"] = 124;
            // Last "bullet" write, so lookups of "bullet" return 125. Removing this line would
            // leave 117, from the previous "bullet" write.
            lineCache ["bullet"] = 125;
            lineCache ["zcaron"] = 126;
            lineCache ["Ydieresis"] = 127;
            lineCache ["exclamdown"] = 128;
            lineCache ["cent"] = 129;
            lineCache ["sterling"] = 130;
            lineCache ["currency"] = 131;
            lineCache ["yen"] = 132;
            lineCache ["brokenbar"] = 133;
            lineCache ["section"] = 134;
            lineCache ["dieresis"] = 135;
            lineCache ["copyright"] = 136;
            lineCache ["ordfeminine"] = 137;
            lineCache ["guillemotleft"] = 138;
            lineCache ["logicalnot"] = 139;
            // Second write of "hyphen", so lookups of "hyphen" return 140, not 13. Because this
            // comes after the first write, swapping the two lines would flip the result.
            lineCache ["hyphen"] = 140;
            lineCache ["registered"] = 141;
            lineCache ["macron"] = 142;
            lineCache ["degree"] = 143;
            lineCache ["plusminus"] = 144;
            lineCache ["twosuperior"] = 145;
            lineCache ["threesuperior"] = 146;
            lineCache ["acute"] = 147;
            lineCache ["mu"] = 148;
            lineCache ["paragraph"] = 149;
            lineCache ["periodcentered"] = 150;
            lineCache ["cedilla"] = 151;
            lineCache ["onesuperior"] = 152;
            lineCache ["ordmasculine"] = 153;
            lineCache ["guillemotright"] = 154;
            lineCache ["onequarter"] = 155;
            lineCache ["onehalf"] = 156;
            lineCache ["threequarters"] = 157;
            lineCache ["questiondown"] = 158;
            lineCache ["Agrave"] = 159;
            lineCache ["Aacute"] = 160;
            lineCache ["Acircumflex"] = 161;
            lineCache ["Atilde"] = 162;
            lineCache ["Adieresis"] = 163;
            lineCache ["Aring"] = 164;
            lineCache ["AE"] = 165;
            lineCache ["Ccedilla"] = 166;
            lineCache ["Egrave"] = 167;
            lineCache ["Eacute"] = 168;
            lineCache ["Ecircumflex"] = 169;
            lineCache ["Edieresis"] = 170;
            lineCache ["Igrave"] = 171;
            lineCache ["Iacute"] = 172;
            lineCache ["Icircumflex"] = 173;
            lineCache ["Idieresis"] = 174;
            lineCache ["Eth"] = 175;
            lineCache ["Ntilde"] = 176;
            lineCache ["Ograve"] = 177;
            lineCache ["Oacute"] = 178;
            lineCache ["Ocircumflex"] = 179;
            lineCache ["Otilde"] = 180;
            lineCache ["Odieresis"] = 181;
            lineCache ["multiply"] = 182;
            lineCache ["Oslash"] = 183;
            lineCache ["Ugrave"] = 184;
            lineCache ["Uacute"] = 185;
            lineCache ["Ucircumflex"] = 186;
            lineCache ["Udieresis"] = 187;
            lineCache ["Yacute"] = 188;
            lineCache ["Thorn"] = 189;
            lineCache ["germandbls"] = 190;
            lineCache ["agrave"] = 191;
            lineCache ["aacute"] = 192;
            lineCache ["acircumflex"] = 193;
            lineCache ["atilde"] = 194;
            lineCache ["adieresis"] = 195;
            lineCache ["aring"] = 196;
            lineCache ["ae"] = 197;
            lineCache ["ccedilla"] = 198;
            lineCache ["egrave"] = 199;
            lineCache ["eacute"] = 200;
            lineCache ["ecircumflex"] = 201;
            lineCache ["edieresis"] = 202;
            lineCache ["igrave"] = 203;
            lineCache ["iacute"] = 204;
            lineCache ["icircumflex"] = 205;
            lineCache ["idieresis"] = 206;
            lineCache ["eth"] = 207;
            lineCache ["ntilde"] = 208;
            lineCache ["ograve"] = 209;
            lineCache ["oacute"] = 210;
            lineCache ["ocircumflex"] = 211;
            lineCache ["otilde"] = 212;
            lineCache ["odieresis"] = 213;
            lineCache ["divide"] = 214;
            lineCache ["oslash"] = 215;
            lineCache ["ugrave"] = 216;
            lineCache ["uacute"] = 217;
            lineCache ["ucircumflex"] = 218;
            lineCache ["udieresis"] = 219;
            lineCache ["yacute"] = 220;
            lineCache ["thorn"] = 221;
            // Highest slot: the values run 0 to 222, so no lookup returns more than 222. A name
            // missing from the table gets no entry. The Dictionary indexer throws
            // KeyNotFoundException for it, while TryGetValue returns false.
            lineCache ["ydieresis"] = 222;
        }
        /// <summary>
        /// Fills dataDisposed with the same names and the same values, in the same order, as the
        /// lineCache fill. The overwrite rules are the same: 216 keys, "bullet" ends at 125 and
        /// "hyphen" at 140. An edit here does not reach the other two tables, so any matching
        /// between them holds only if all three get the same edit.
        /// </summary>
        private static void DeleteOutline() {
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
        /// Fills activeManager with the same names and values as the other two fills, line for
        /// line. After it runs the table holds 216 keys, "bullet" = 125 and "hyphen" = 140, because
        /// later indexer writes replace earlier ones. A change to one of the three lists alone
        /// makes the tables differ for that name.
        /// </summary>
        private static void CopyEmulator() {
            // Replacing the field, not clearing it, means a second call starts from an empty
            // dictionary. Earlier entries are not carried over.
            activeManager = new Dictionary<string, int>();
            // Values count up from 0 in line order, so the position of a line in this list fixes
            // the number it receives.
            activeManager ["space"] = 0;
            activeManager ["exclam"] = 1;
            activeManager ["quotedbl"] = 2;
            activeManager ["numbersign"] = 3;
            activeManager ["dollar"] = 4;
            activeManager ["percent"] = 5;
            activeManager ["ampersand"] = 6;
            activeManager ["quotesingle"] = 7;
            activeManager ["parenleft"] = 8;
            activeManager ["parenright"] = 9;
            activeManager ["asterisk"] = 10;
            activeManager ["plus"] = 11;
            activeManager ["comma"] = 12;
            // Overwritten further down by the second "hyphen" write, which stores 140.
            activeManager ["hyphen"] = 13;
            activeManager ["period"] = 14;
            activeManager ["slash"] = 15;
            activeManager ["zero"] = 16;
            activeManager ["one"] = 17;
            activeManager ["two"] = 18;
            activeManager ["three"] = 19;
            activeManager ["four"] = 20;
            activeManager ["five"] = 21;
            activeManager ["six"] = 22;
            activeManager ["seven"] = 23;
            activeManager ["eight"] = 24;
            activeManager ["nine"] = 25;
            activeManager ["colon"] = 26;
            activeManager ["semicolon"] = 27;
            activeManager ["less"] = 28;
            activeManager ["equal"] = 29;
            activeManager ["greater"] = 30;
            activeManager ["question"] = 31;
            activeManager ["at"] = 32;
            activeManager ["A"] = 33;
            activeManager ["B"] = 34;
            activeManager ["C"] = 35;
            activeManager ["D"] = 36;
            activeManager ["E"] = 37;
            activeManager ["F"] = 38;
            activeManager ["G"] = 39;
            activeManager ["H"] = 40;
            activeManager ["I"] = 41;
            activeManager ["J"] = 42;
            activeManager ["K"] = 43;
            activeManager ["L"] = 44;
            activeManager ["M"] = 45;
            activeManager ["N"] = 46;
            activeManager ["O"] = 47;
            activeManager ["P"] = 48;
            activeManager ["Q"] = 49;
            activeManager ["R"] = 50;
            activeManager ["S"] = 51;
            activeManager ["T"] = 52;
            activeManager ["U"] = 53;
            activeManager ["V"] = 54;
            activeManager ["W"] = 55;
            activeManager ["X"] = 56;
            activeManager ["Y"] = 57;
            activeManager ["Z"] = 58;
            activeManager ["bracketleft"] = 59;
            activeManager ["backslash"] = 60;
            activeManager ["bracketright"] = 61;
            activeManager ["asciicircum"] = 62;
            activeManager ["underscore"] = 63;
            activeManager ["grave"] = 64;
            activeManager ["a"] = 65;
            activeManager ["b"] = 66;
            activeManager ["c"] = 67;
            activeManager ["d"] = 68;
            activeManager ["e"] = 69;
            activeManager ["f"] = 70;
            activeManager ["g"] = 71;
            activeManager ["h"] = 72;
            activeManager ["i"] = 73;
            activeManager ["j"] = 74;
            activeManager ["k"] = 75;
            activeManager ["l"] = 76;
            activeManager ["m"] = 77;
            activeManager ["n"] = 78;
            activeManager ["o"] = 79;
            activeManager ["p"] = 80;
            activeManager ["q"] = 81;
            activeManager ["r"] = 82;
            activeManager ["s"] = 83;
            activeManager ["t"] = 84;
            activeManager ["u"] = 85;
            activeManager ["v"] = 86;
            activeManager ["w"] = 87;
            activeManager ["x"] = 88;
            activeManager ["y"] = 89;
            activeManager ["z"] = 90;
            activeManager ["braceleft"] = 91;
            activeManager ["bar"] = 92;
            activeManager ["braceright"] = 93;
            activeManager ["asciitilde"] = 94;
            // Every later "bullet" write replaces this one. The value left in the table is 125,
            // from the last of them.
            activeManager ["bullet"] = 95;
            activeManager ["Euro"] = 96;
            activeManager ["bullet"] = 97;
            activeManager ["quotesinglbase"] = 98;
            activeManager ["florin"] = 99;
            activeManager ["quotedblbase"] = 100;
            activeManager ["ellipsis"] = 101;
            activeManager ["dagger"] = 102;
            activeManager ["daggerdbl"] = 103;
            activeManager ["circumflex"] = 104;
            activeManager ["perthousand"] = 105;
            activeManager ["Scaron"] = 106;
            activeManager ["guilsinglleft"] = 107;
            activeManager ["OE"] = 108;
            activeManager ["bullet"] = 109;
            activeManager ["Zcaron"] = 110;
            activeManager ["bullet"] = 111;
            activeManager ["bullet"] = 112;
            activeManager ["quoteleft"] = 113;
            activeManager ["quoteright"] = 114;
            activeManager ["quotedblleft"] = 115;
            activeManager ["quotedblright"] = 116;
            activeManager ["bullet"] = 117;
            activeManager ["endash"] = 118;
            activeManager ["emdash"] = 119;
            activeManager ["tilde"] = 120;
            activeManager ["trademark"] = 121;
            activeManager ["scaron"] = 122;
            activeManager ["guilsinglright"] = 123;
            activeManager ["oe"] = 124;
            activeManager ["bullet"] = 125;
            activeManager ["zcaron"] = 126;
            activeManager ["Ydieresis"] = 127;
            activeManager ["exclamdown"] = 128;
            activeManager ["cent"] = 129;
            activeManager ["sterling"] = 130;
            activeManager ["currency"] = 131;
            activeManager ["yen"] = 132;
            activeManager ["brokenbar"] = 133;
            activeManager ["section"] = 134;
            activeManager ["dieresis"] = 135;
            activeManager ["copyright"] = 136;
            activeManager ["ordfeminine"] = 137;
            activeManager ["guillemotleft"] = 138;
            activeManager ["logicalnot"] = 139;
            // Second "hyphen" write; it wins over the earlier 13 because it runs later.
            activeManager ["hyphen"] = 140;
            activeManager ["registered"] = 141;
            activeManager ["macron"] = 142;
            activeManager ["degree"] = 143;
            activeManager ["plusminus"] = 144;
            activeManager ["twosuperior"] = 145;
            activeManager ["threesuperior"] = 146;
            activeManager ["acute"] = 147;
            activeManager ["mu"] = 148;
            activeManager ["paragraph"] = 149;
            activeManager ["periodcentered"] = 150;
            activeManager ["cedilla"] = 151;
            activeManager ["onesuperior"] = 152;
            activeManager ["ordmasculine"] = 153;
            activeManager ["guillemotright"] = 154;
            activeManager ["onequarter"] = 155;
            activeManager ["onehalf"] = 156;
            activeManager ["threequarters"] = 157;
            activeManager ["questiondown"] = 158;
            activeManager ["Agrave"] = 159;
            activeManager ["Aacute"] = 160;
            activeManager ["Acircumflex"] = 161;
            activeManager ["Atilde"] = 162;
            activeManager ["Adieresis"] = 163;
            activeManager ["Aring"] = 164;
            activeManager ["AE"] = 165;
            activeManager ["Ccedilla"] = 166;
            activeManager ["Egrave"] = 167;
            activeManager ["Eacute"] = 168;
            activeManager ["Ecircumflex"] = 169;
            activeManager ["Edieresis"] = 170;
            activeManager ["Igrave"] = 171;
            activeManager ["Iacute"] = 172;
            activeManager ["Icircumflex"] = 173;
            activeManager ["Idieresis"] = 174;
            activeManager ["Eth"] = 175;
            activeManager ["Ntilde"] = 176;
            activeManager ["Ograve"] = 177;
            activeManager ["Oacute"] = 178;
            activeManager ["Ocircumflex"] = 179;
            activeManager ["Otilde"] = 180;
            activeManager ["Odieresis"] = 181;
            activeManager ["multiply"] = 182;
            activeManager ["Oslash"] = 183;
            activeManager ["Ugrave"] = 184;
            activeManager ["Uacute"] = 185;
            activeManager ["Ucircumflex"] = 186;
            activeManager ["Udieresis"] = 187;
            activeManager ["Yacute"] = 188;
            activeManager ["Thorn"] = 189;
            activeManager ["germandbls"] = 190;
            activeManager ["agrave"] = 191;
            activeManager ["aacute"] = 192;
            activeManager ["acircumflex"] = 193;
            activeManager ["atilde"] = 194;
            activeManager ["adieresis"] = 195;
            activeManager ["aring"] = 196;
            activeManager ["ae"] = 197;
            activeManager ["ccedilla"] = 198;
            activeManager ["egrave"] = 199;
            activeManager ["eacute"] = 200;
            activeManager ["ecircumflex"] = 201;
            activeManager ["edieresis"] = 202;
            activeManager ["igrave"] = 203;
            activeManager ["iacute"] = 204;
            activeManager ["icircumflex"] = 205;
            activeManager ["idieresis"] = 206;
            activeManager ["eth"] = 207;
            activeManager ["ntilde"] = 208;
            activeManager ["ograve"] = 209;
            activeManager ["oacute"] = 210;
            activeManager ["ocircumflex"] = 211;
            activeManager ["otilde"] = 212;
            activeManager ["odieresis"] = 213;
            activeManager ["divide"] = 214;
            activeManager ["oslash"] = 215;
            activeManager ["ugrave"] = 216;
            activeManager ["uacute"] = 217;
            activeManager ["ucircumflex"] = 218;
            activeManager ["udieresis"] = 219;
            activeManager ["yacute"] = 220;
            activeManager ["thorn"] = 221;
            // Final and highest slot, 222. Names that are not listed here have no entry at all, so
            // lookups need TryGetValue or ContainsKey to avoid KeyNotFoundException.
            activeManager ["ydieresis"] = 222;
        }
    }
}
