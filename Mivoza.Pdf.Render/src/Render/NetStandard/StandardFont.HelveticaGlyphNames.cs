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
            // Each digit sits at its own value plus 16: "zero" 16, "seven" 23, "nine" 25. A line
            // inserted anywhere above changes that offset for all ten.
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
            // Six names, "bracketleft" through "grave" (59 to 64), sit between "Z" 58 and "a" 65.
            // That is what puts "a" exactly 32 above "A": 33 + 26 letters + 6 symbols = 65. Adding
            // or removing a line here breaks that spacing.
            helveticaBoldNames ["bracketleft"] = 59;
            helveticaBoldNames ["backslash"] = 60;
            helveticaBoldNames ["bracketright"] = 61;
            helveticaBoldNames ["asciicircum"] = 62;
            helveticaBoldNames ["underscore"] = 63;
            helveticaBoldNames ["grave"] = 64;
            // "a" 65 is "A" 33 plus 32. The lowercase run "a" to "z" (65 to 90) follows "A" to "Z"
            // (33 to 58) letter for letter.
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
            // Slots 91 to 94 end the unbroken run that starts at "space" 0. The next line begins
            // the stretch where "bullet" takes several slots and only some slots keep a name.
            helveticaBoldNames ["braceleft"] = 91;
            helveticaBoldNames ["bar"] = 92;
            helveticaBoldNames ["braceright"] = 93;
            helveticaBoldNames ["asciitilde"] = 94;
            // Several slots in this range share the name "bullet". Each write replaces the one
            // before, so only the last "bullet" line in the method decides the stored value.
            helveticaBoldNames ["bullet"] = 95;
            // "Euro" is written only once, so its 96 stays even though it sits between two
            // "bullet" writes that are both replaced later.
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
            // "circumflex" 104 and "asciicircum" 62 are separate keys with separate slots, and so
            // are "tilde" 120 and "asciitilde" 94. A lookup of one of these names never returns
            // the other's slot.
            helveticaBoldNames ["circumflex"] = 104;
            helveticaBoldNames ["perthousand"] = 105;
            helveticaBoldNames ["Scaron"] = 106;
            helveticaBoldNames ["guilsinglleft"] = 107;
            helveticaBoldNames ["OE"] = 108;
            // Slot 109 goes to "bullet" and is lost again at the next "bullet" write, so no name
            // leads to 109. The numbering still moves on, so "Zcaron" below keeps 110.
            helveticaBoldNames ["bullet"] = 109;
            helveticaBoldNames ["Zcaron"] = 110;
            // Two "bullet" writes in a row. 111 is replaced by 112 one line later, and 112 is
            // replaced in turn at 117. Neither slot can be found by name afterwards, yet both
            // still count in the 0 to 222 numbering.
            helveticaBoldNames ["bullet"] = 111;
            helveticaBoldNames ["bullet"] = 112;
            helveticaBoldNames ["quoteleft"] = 113;
            helveticaBoldNames ["quoteright"] = 114;
            helveticaBoldNames ["quotedblleft"] = 115;
            helveticaBoldNames ["quotedblright"] = 116;
            // This write stores 117, and the next "bullet" write replaces it with 125. Slot 117 is
            // therefore left with no name that finds it. In this table the slots that no lookup
            // can return are 13, 95, 97, 109, 111, 112 and 117.
            helveticaBoldNames ["bullet"] = 117;
            // From here to the end, every slot from 118 through 222 keeps a name. The only
            // repeated key in this stretch is "bullet" at 125, and that is its last write, so it
            // is the value that stays.
            helveticaBoldNames ["endash"] = 118;
            helveticaBoldNames ["emdash"] = 119;
            helveticaBoldNames ["tilde"] = 120;
            helveticaBoldNames ["trademark"] = 121;
            // "scaron" 122 is "Scaron" 106 plus 16, not plus 32. "oe"/"OE" (124/108) and
            // "zcaron"/"Zcaron" (126/110) have the same gap of 16. A lowercase slot worked out by
            // a fixed offset from the capital would be wrong for these three pairs.
            helveticaBoldNames ["scaron"] = 122;
            helveticaBoldNames ["guilsinglright"] = 123;
            helveticaBoldNames ["oe"] = 124;
            // Last "bullet" write, so lookups of "bullet" return 125. Removing this line would
            // leave 117, from the previous "bullet" write.
            helveticaBoldNames ["bullet"] = 125;
            helveticaBoldNames ["zcaron"] = 126;
            // Capital "Ydieresis" gets 127, while lowercase "ydieresis" is the last entry at 222,
            // a gap of 95. No single offset turns a capital slot into its lowercase slot across
            // the whole table.
            helveticaBoldNames ["Ydieresis"] = 127;
            helveticaBoldNames ["exclamdown"] = 128;
            helveticaBoldNames ["cent"] = 129;
            helveticaBoldNames ["sterling"] = 130;
            helveticaBoldNames ["currency"] = 131;
            helveticaBoldNames ["yen"] = 132;
            helveticaBoldNames ["brokenbar"] = 133;
            helveticaBoldNames ["section"] = 134;
            // "dieresis" 135 is a key of its own. Lookups compare whole strings, so it does not
            // match the composite names such as "Adieresis" or "udieresis", and those do not fall
            // back to it.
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
            // In the accented block, the lowercase slot is the capital slot plus 32: "Agrave" 159
            // gives "agrave" 191, "Eth" 175 gives "eth" 207, and "Thorn" 189 gives "thorn" 221.
            // "multiply" 182 and "divide" 214 are spaced the same way. No capital form of
            // "germandbls" (190) appears in the list.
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
        /// Fills helveticaBoldObliqueNames with the same names and the same values, in the same order, as the
        /// helveticaBoldNames fill. The overwrite rules are the same: 216 keys, "bullet" ends at 125 and
        /// "hyphen" at 140. An edit here does not reach the other two tables, so any matching
        /// between them holds only if all three get the same edit.
        /// </summary>
        private static void FillHelveticaBoldObliqueGlyphNames() {
            // A new instance every call, so calling again rebuilds from empty rather than merging
            // into the old contents.
            helveticaBoldObliqueNames = new Dictionary<string, int>();
            // Slot numbers follow the line order from 0 upward, so the values stay tied to their
            // position in this list.
            helveticaBoldObliqueNames ["space"] = 0;
            helveticaBoldObliqueNames ["exclam"] = 1;
            helveticaBoldObliqueNames ["quotedbl"] = 2;
            helveticaBoldObliqueNames ["numbersign"] = 3;
            helveticaBoldObliqueNames ["dollar"] = 4;
            helveticaBoldObliqueNames ["percent"] = 5;
            helveticaBoldObliqueNames ["ampersand"] = 6;
            helveticaBoldObliqueNames ["quotesingle"] = 7;
            helveticaBoldObliqueNames ["parenleft"] = 8;
            helveticaBoldObliqueNames ["parenright"] = 9;
            helveticaBoldObliqueNames ["asterisk"] = 10;
            helveticaBoldObliqueNames ["plus"] = 11;
            helveticaBoldObliqueNames ["comma"] = 12;
            // Replaced later by the second "hyphen" write (140), so 13 is not what a lookup
            // returns.
            helveticaBoldObliqueNames ["hyphen"] = 13;
            helveticaBoldObliqueNames ["period"] = 14;
            helveticaBoldObliqueNames ["slash"] = 15;
            // Digits sit at their value plus 16, as in the other two tables. For example, "four"
            // is 20 here and in both other tables.
            helveticaBoldObliqueNames ["zero"] = 16;
            helveticaBoldObliqueNames ["one"] = 17;
            helveticaBoldObliqueNames ["two"] = 18;
            helveticaBoldObliqueNames ["three"] = 19;
            helveticaBoldObliqueNames ["four"] = 20;
            helveticaBoldObliqueNames ["five"] = 21;
            helveticaBoldObliqueNames ["six"] = 22;
            helveticaBoldObliqueNames ["seven"] = 23;
            helveticaBoldObliqueNames ["eight"] = 24;
            helveticaBoldObliqueNames ["nine"] = 25;
            helveticaBoldObliqueNames ["colon"] = 26;
            helveticaBoldObliqueNames ["semicolon"] = 27;
            helveticaBoldObliqueNames ["less"] = 28;
            helveticaBoldObliqueNames ["equal"] = 29;
            helveticaBoldObliqueNames ["greater"] = 30;
            helveticaBoldObliqueNames ["question"] = 31;
            helveticaBoldObliqueNames ["at"] = 32;
            helveticaBoldObliqueNames ["A"] = 33;
            helveticaBoldObliqueNames ["B"] = 34;
            helveticaBoldObliqueNames ["C"] = 35;
            helveticaBoldObliqueNames ["D"] = 36;
            helveticaBoldObliqueNames ["E"] = 37;
            helveticaBoldObliqueNames ["F"] = 38;
            helveticaBoldObliqueNames ["G"] = 39;
            helveticaBoldObliqueNames ["H"] = 40;
            helveticaBoldObliqueNames ["I"] = 41;
            helveticaBoldObliqueNames ["J"] = 42;
            helveticaBoldObliqueNames ["K"] = 43;
            helveticaBoldObliqueNames ["L"] = 44;
            helveticaBoldObliqueNames ["M"] = 45;
            helveticaBoldObliqueNames ["N"] = 46;
            helveticaBoldObliqueNames ["O"] = 47;
            helveticaBoldObliqueNames ["P"] = 48;
            helveticaBoldObliqueNames ["Q"] = 49;
            helveticaBoldObliqueNames ["R"] = 50;
            helveticaBoldObliqueNames ["S"] = 51;
            helveticaBoldObliqueNames ["T"] = 52;
            helveticaBoldObliqueNames ["U"] = 53;
            helveticaBoldObliqueNames ["V"] = 54;
            helveticaBoldObliqueNames ["W"] = 55;
            helveticaBoldObliqueNames ["X"] = 56;
            helveticaBoldObliqueNames ["Y"] = 57;
            helveticaBoldObliqueNames ["Z"] = 58;
            helveticaBoldObliqueNames ["bracketleft"] = 59;
            helveticaBoldObliqueNames ["backslash"] = 60;
            helveticaBoldObliqueNames ["bracketright"] = 61;
            helveticaBoldObliqueNames ["asciicircum"] = 62;
            helveticaBoldObliqueNames ["underscore"] = 63;
            helveticaBoldObliqueNames ["grave"] = 64;
            helveticaBoldObliqueNames ["a"] = 65;
            helveticaBoldObliqueNames ["b"] = 66;
            helveticaBoldObliqueNames ["c"] = 67;
            helveticaBoldObliqueNames ["d"] = 68;
            helveticaBoldObliqueNames ["e"] = 69;
            helveticaBoldObliqueNames ["f"] = 70;
            helveticaBoldObliqueNames ["g"] = 71;
            helveticaBoldObliqueNames ["h"] = 72;
            helveticaBoldObliqueNames ["i"] = 73;
            helveticaBoldObliqueNames ["j"] = 74;
            helveticaBoldObliqueNames ["k"] = 75;
            helveticaBoldObliqueNames ["l"] = 76;
            helveticaBoldObliqueNames ["m"] = 77;
            helveticaBoldObliqueNames ["n"] = 78;
            helveticaBoldObliqueNames ["o"] = 79;
            helveticaBoldObliqueNames ["p"] = 80;
            helveticaBoldObliqueNames ["q"] = 81;
            helveticaBoldObliqueNames ["r"] = 82;
            helveticaBoldObliqueNames ["s"] = 83;
            helveticaBoldObliqueNames ["t"] = 84;
            helveticaBoldObliqueNames ["u"] = 85;
            helveticaBoldObliqueNames ["v"] = 86;
            helveticaBoldObliqueNames ["w"] = 87;
            helveticaBoldObliqueNames ["x"] = 88;
            helveticaBoldObliqueNames ["y"] = 89;
            helveticaBoldObliqueNames ["z"] = 90;
            helveticaBoldObliqueNames ["braceleft"] = 91;
            helveticaBoldObliqueNames ["bar"] = 92;
            helveticaBoldObliqueNames ["braceright"] = 93;
            helveticaBoldObliqueNames ["asciitilde"] = 94;
            // First of seven "bullet" writes. Only the last one, 125, remains in the dictionary.
            helveticaBoldObliqueNames ["bullet"] = 95;
            helveticaBoldObliqueNames ["Euro"] = 96;
            // Second "bullet" write in this table. 97 replaces 95 and is itself replaced at 109,
            // so a lookup here returns neither 95 nor 97.
            helveticaBoldObliqueNames ["bullet"] = 97;
            helveticaBoldObliqueNames ["quotesinglbase"] = 98;
            helveticaBoldObliqueNames ["florin"] = 99;
            helveticaBoldObliqueNames ["quotedblbase"] = 100;
            helveticaBoldObliqueNames ["ellipsis"] = 101;
            helveticaBoldObliqueNames ["dagger"] = 102;
            helveticaBoldObliqueNames ["daggerdbl"] = 103;
            helveticaBoldObliqueNames ["circumflex"] = 104;
            helveticaBoldObliqueNames ["perthousand"] = 105;
            // "Scaron" 106 and "scaron" 122 differ by 16. The plus-32 spacing of the letter and
            // accented blocks does not hold in the 96 to 127 range.
            helveticaBoldObliqueNames ["Scaron"] = 106;
            helveticaBoldObliqueNames ["guilsinglleft"] = 107;
            helveticaBoldObliqueNames ["OE"] = 108;
            helveticaBoldObliqueNames ["bullet"] = 109;
            helveticaBoldObliqueNames ["Zcaron"] = 110;
            // 111 and 112 go to "bullet" on consecutive lines. Both are overwritten, first by 112
            // and then by 117, and neither slot can be reached by name.
            helveticaBoldObliqueNames ["bullet"] = 111;
            helveticaBoldObliqueNames ["bullet"] = 112;
            helveticaBoldObliqueNames ["quoteleft"] = 113;
            helveticaBoldObliqueNames ["quoteright"] = 114;
            helveticaBoldObliqueNames ["quotedblleft"] = 115;
            helveticaBoldObliqueNames ["quotedblright"] = 116;
            helveticaBoldObliqueNames ["bullet"] = 117;
            // From "endash" 118 to the end, every slot keeps its name. Below 118 the slots with no
            // name are 13, 95, 97, 109, 111, 112 and 117, the same as in helveticaBoldNames.
            helveticaBoldObliqueNames ["endash"] = 118;
            helveticaBoldObliqueNames ["emdash"] = 119;
            helveticaBoldObliqueNames ["tilde"] = 120;
            helveticaBoldObliqueNames ["trademark"] = 121;
            helveticaBoldObliqueNames ["scaron"] = 122;
            helveticaBoldObliqueNames ["guilsinglright"] = 123;
            helveticaBoldObliqueNames ["oe"] = 124;
            // Seventh and final "bullet" write in this table. Nothing after it writes that key, so
            // "bullet" returns 125 here.
            helveticaBoldObliqueNames ["bullet"] = 125;
            helveticaBoldObliqueNames ["zcaron"] = 126;
            helveticaBoldObliqueNames ["Ydieresis"] = 127;
            helveticaBoldObliqueNames ["exclamdown"] = 128;
            helveticaBoldObliqueNames ["cent"] = 129;
            helveticaBoldObliqueNames ["sterling"] = 130;
            helveticaBoldObliqueNames ["currency"] = 131;
            helveticaBoldObliqueNames ["yen"] = 132;
            helveticaBoldObliqueNames ["brokenbar"] = 133;
            helveticaBoldObliqueNames ["section"] = 134;
            helveticaBoldObliqueNames ["dieresis"] = 135;
            helveticaBoldObliqueNames ["copyright"] = 136;
            helveticaBoldObliqueNames ["ordfeminine"] = 137;
            helveticaBoldObliqueNames ["guillemotleft"] = 138;
            helveticaBoldObliqueNames ["logicalnot"] = 139;
            // Overwrites the earlier 13, so "hyphen" maps to 140 in this table as well.
            helveticaBoldObliqueNames ["hyphen"] = 140;
            helveticaBoldObliqueNames ["registered"] = 141;
            helveticaBoldObliqueNames ["macron"] = 142;
            helveticaBoldObliqueNames ["degree"] = 143;
            helveticaBoldObliqueNames ["plusminus"] = 144;
            helveticaBoldObliqueNames ["twosuperior"] = 145;
            helveticaBoldObliqueNames ["threesuperior"] = 146;
            helveticaBoldObliqueNames ["acute"] = 147;
            helveticaBoldObliqueNames ["mu"] = 148;
            helveticaBoldObliqueNames ["paragraph"] = 149;
            helveticaBoldObliqueNames ["periodcentered"] = 150;
            helveticaBoldObliqueNames ["cedilla"] = 151;
            helveticaBoldObliqueNames ["onesuperior"] = 152;
            helveticaBoldObliqueNames ["ordmasculine"] = 153;
            helveticaBoldObliqueNames ["guillemotright"] = 154;
            helveticaBoldObliqueNames ["onequarter"] = 155;
            helveticaBoldObliqueNames ["onehalf"] = 156;
            helveticaBoldObliqueNames ["threequarters"] = 157;
            helveticaBoldObliqueNames ["questiondown"] = 158;
            helveticaBoldObliqueNames ["Agrave"] = 159;
            helveticaBoldObliqueNames ["Aacute"] = 160;
            helveticaBoldObliqueNames ["Acircumflex"] = 161;
            helveticaBoldObliqueNames ["Atilde"] = 162;
            helveticaBoldObliqueNames ["Adieresis"] = 163;
            helveticaBoldObliqueNames ["Aring"] = 164;
            helveticaBoldObliqueNames ["AE"] = 165;
            helveticaBoldObliqueNames ["Ccedilla"] = 166;
            helveticaBoldObliqueNames ["Egrave"] = 167;
            helveticaBoldObliqueNames ["Eacute"] = 168;
            helveticaBoldObliqueNames ["Ecircumflex"] = 169;
            helveticaBoldObliqueNames ["Edieresis"] = 170;
            helveticaBoldObliqueNames ["Igrave"] = 171;
            helveticaBoldObliqueNames ["Iacute"] = 172;
            helveticaBoldObliqueNames ["Icircumflex"] = 173;
            helveticaBoldObliqueNames ["Idieresis"] = 174;
            helveticaBoldObliqueNames ["Eth"] = 175;
            helveticaBoldObliqueNames ["Ntilde"] = 176;
            helveticaBoldObliqueNames ["Ograve"] = 177;
            helveticaBoldObliqueNames ["Oacute"] = 178;
            helveticaBoldObliqueNames ["Ocircumflex"] = 179;
            helveticaBoldObliqueNames ["Otilde"] = 180;
            helveticaBoldObliqueNames ["Odieresis"] = 181;
            helveticaBoldObliqueNames ["multiply"] = 182;
            helveticaBoldObliqueNames ["Oslash"] = 183;
            helveticaBoldObliqueNames ["Ugrave"] = 184;
            helveticaBoldObliqueNames ["Uacute"] = 185;
            helveticaBoldObliqueNames ["Ucircumflex"] = 186;
            helveticaBoldObliqueNames ["Udieresis"] = 187;
            helveticaBoldObliqueNames ["Yacute"] = 188;
            helveticaBoldObliqueNames ["Thorn"] = 189;
            helveticaBoldObliqueNames ["germandbls"] = 190;
            // "agrave" 191 is "Agrave" 159 plus 32, the same spacing as in helveticaBoldNames.
            // While the two lists stay line-for-line equal, a slot number gives the same name in
            // either table.
            helveticaBoldObliqueNames ["agrave"] = 191;
            helveticaBoldObliqueNames ["aacute"] = 192;
            helveticaBoldObliqueNames ["acircumflex"] = 193;
            helveticaBoldObliqueNames ["atilde"] = 194;
            helveticaBoldObliqueNames ["adieresis"] = 195;
            helveticaBoldObliqueNames ["aring"] = 196;
            helveticaBoldObliqueNames ["ae"] = 197;
            helveticaBoldObliqueNames ["ccedilla"] = 198;
            helveticaBoldObliqueNames ["egrave"] = 199;
            helveticaBoldObliqueNames ["eacute"] = 200;
            helveticaBoldObliqueNames ["ecircumflex"] = 201;
            helveticaBoldObliqueNames ["edieresis"] = 202;
            helveticaBoldObliqueNames ["igrave"] = 203;
            helveticaBoldObliqueNames ["iacute"] = 204;
            helveticaBoldObliqueNames ["icircumflex"] = 205;
            helveticaBoldObliqueNames ["idieresis"] = 206;
            helveticaBoldObliqueNames ["eth"] = 207;
            helveticaBoldObliqueNames ["ntilde"] = 208;
            helveticaBoldObliqueNames ["ograve"] = 209;
            helveticaBoldObliqueNames ["oacute"] = 210;
            helveticaBoldObliqueNames ["ocircumflex"] = 211;
            helveticaBoldObliqueNames ["otilde"] = 212;
            helveticaBoldObliqueNames ["odieresis"] = 213;
            helveticaBoldObliqueNames ["divide"] = 214;
            helveticaBoldObliqueNames ["oslash"] = 215;
            helveticaBoldObliqueNames ["ugrave"] = 216;
            helveticaBoldObliqueNames ["uacute"] = 217;
            helveticaBoldObliqueNames ["ucircumflex"] = 218;
            helveticaBoldObliqueNames ["udieresis"] = 219;
            helveticaBoldObliqueNames ["yacute"] = 220;
            helveticaBoldObliqueNames ["thorn"] = 221;
            // Largest value stored. Keys are case-sensitive, so "ydieresis" here and "Ydieresis"
            // at 127 are separate entries.
            helveticaBoldObliqueNames ["ydieresis"] = 222;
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
            // "zero" to "nine" take 16 to 25, one above the other. A digit's slot is its value
            // plus 16, as long as the 16 lines above are unchanged.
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
            // "L" is 44 here, as in the other two tables. Capitals run from 33 for "A" to 58 for
            // "Z", so a capital's slot is 33 plus its place in the alphabet, counting "A" as 0.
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
            // "a" at 65 is 32 above "A" 33. The six symbols at 59 to 64 supply the extra slots
            // between "Z" and "a".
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
            // Replaces the 95 written two lines up. This value is itself replaced by the "bullet"
            // write at 109, so slot 97 has no name in this table.
            helveticaObliqueNames ["bullet"] = 97;
            helveticaObliqueNames ["quotesinglbase"] = 98;
            helveticaObliqueNames ["florin"] = 99;
            helveticaObliqueNames ["quotedblbase"] = 100;
            helveticaObliqueNames ["ellipsis"] = 101;
            helveticaObliqueNames ["dagger"] = 102;
            helveticaObliqueNames ["daggerdbl"] = 103;
            helveticaObliqueNames ["circumflex"] = 104;
            helveticaObliqueNames ["perthousand"] = 105;
            // "Scaron" 106 pairs with "scaron" 122 at a distance of 16, as do "OE"/"oe" and
            // "Zcaron"/"zcaron".
            helveticaObliqueNames ["Scaron"] = 106;
            helveticaObliqueNames ["guilsinglleft"] = 107;
            helveticaObliqueNames ["OE"] = 108;
            // Another "bullet" write that does not last. Slot 109 ends up unreachable by name,
            // while "Zcaron" on the next line still gets 110.
            helveticaObliqueNames ["bullet"] = 109;
            helveticaObliqueNames ["Zcaron"] = 110;
            // First of two back-to-back "bullet" writes, 111 and then 112. Both are overwritten
            // before the method ends.
            helveticaObliqueNames ["bullet"] = 111;
            helveticaObliqueNames ["bullet"] = 112;
            helveticaObliqueNames ["quoteleft"] = 113;
            helveticaObliqueNames ["quoteright"] = 114;
            helveticaObliqueNames ["quotedblleft"] = 115;
            helveticaObliqueNames ["quotedblright"] = 116;
            // This 117 is the value "bullet" would keep if the write at 125 were taken out. As the
            // list stands, it is replaced.
            helveticaObliqueNames ["bullet"] = 117;
            // Every slot from 118 through 222 keeps a name. The "bullet" at 125 is that key's last
            // write, and the "hyphen" at 140 is that key's last write.
            helveticaObliqueNames ["endash"] = 118;
            helveticaObliqueNames ["emdash"] = 119;
            helveticaObliqueNames ["tilde"] = 120;
            helveticaObliqueNames ["trademark"] = 121;
            helveticaObliqueNames ["scaron"] = 122;
            helveticaObliqueNames ["guilsinglright"] = 123;
            helveticaObliqueNames ["oe"] = 124;
            // Final "bullet" write in helveticaObliqueNames, so 125 is what lookups of "bullet"
            // return here.
            helveticaObliqueNames ["bullet"] = 125;
            helveticaObliqueNames ["zcaron"] = 126;
            // "Ydieresis" 127 and "ydieresis" 222 are separate keys 95 apart. This is not the
            // plus-32 spacing used for the accented letters.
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
            // "agrave" 191 is "Agrave" 159 plus 32, matching the other two tables.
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
