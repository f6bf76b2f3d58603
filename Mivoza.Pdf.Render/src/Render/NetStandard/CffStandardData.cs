using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Predefined data of the CFF format: StandardStrings holds the 391 standard strings (string
    /// id to glyph name); IsoAdobeCharset, ExpertCharset and ExpertSubsetCharset are the ISOAdobe, Expert
    /// and ExpertSubset charsets (glyph index to string id); StandardEncodingSids and ExpertEncodingSids are the
    /// Standard and Expert encodings (code to string id).
    /// </summary>
    internal static class CffStandardData
    {
        /// <summary>
        /// The position of each name is its string id, so ".notdef" is 0 and "space" is 1. Names
        /// are split on single spaces: a doubled or trailing space would add an empty entry and
        /// shift every later id by one.
        /// </summary>
        internal static readonly string[] StandardStrings = (
            ".notdef space exclam quotedbl numbersign dollar percent ampersand quoteright parenleft parenright asterisk plus comma hyphen period slash " +
            "zero one two three four five six seven eight nine colon semicolon less equal greater question at " +
            "A B C D E F G H I J K L M N O P Q R S T U V W X Y Z bracketleft backslash bracketright asciicircum underscore quoteleft " +
            "a b c d e f g h i j k l m n o p q r s t u v w x y z braceleft bar braceright asciitilde " +
            "exclamdown cent sterling fraction yen florin section currency quotesingle quotedblleft guillemotleft guilsinglleft guilsinglright fi fl " +
            "endash dagger daggerdbl periodcentered paragraph bullet quotesinglbase quotedblbase quotedblright guillemotright ellipsis perthousand questiondown " +
            "grave acute circumflex tilde macron breve dotaccent dieresis ring cedilla hungarumlaut ogonek caron emdash AE ordfeminine Lslash Oslash OE " +
            "ordmasculine ae dotlessi lslash oslash oe germandbls onesuperior logicalnot mu trademark Eth onehalf plusminus Thorn onequarter divide " +
            "brokenbar degree thorn threequarters twosuperior registered minus eth multiply threesuperior copyright " +
            "Aacute Acircumflex Adieresis Agrave Aring Atilde Ccedilla Eacute Ecircumflex Edieresis Egrave Iacute Icircumflex Idieresis Igrave Ntilde " +
            "Oacute Ocircumflex Odieresis Ograve Otilde Scaron Uacute Ucircumflex Udieresis Ugrave Yacute Ydieresis Zcaron " +
            "aacute acircumflex adieresis agrave aring atilde ccedilla eacute ecircumflex edieresis egrave iacute icircumflex idieresis igrave ntilde " +
            "oacute ocircumflex odieresis ograve otilde scaron uacute ucircumflex udieresis ugrave yacute ydieresis zcaron " +
            "exclamsmall Hungarumlautsmall dollaroldstyle dollarsuperior ampersandsmall Acutesmall parenleftsuperior parenrightsuperior twodotenleader onedotenleader " +
            "zerooldstyle oneoldstyle twooldstyle threeoldstyle fouroldstyle fiveoldstyle sixoldstyle sevenoldstyle eightoldstyle nineoldstyle " +
            "commasuperior threequartersemdash periodsuperior questionsmall asuperior bsuperior centsuperior dsuperior esuperior isuperior lsuperior " +
            "msuperior nsuperior osuperior rsuperior ssuperior tsuperior ff ffi ffl parenleftinferior parenrightinferior Circumflexsmall hyphensuperior Gravesmall " +
            "Asmall Bsmall Csmall Dsmall Esmall Fsmall Gsmall Hsmall Ismall Jsmall Ksmall Lsmall Msmall Nsmall Osmall Psmall Qsmall Rsmall Ssmall Tsmall " +
            "Usmall Vsmall Wsmall Xsmall Ysmall Zsmall colonmonetary onefitted rupiah Tildesmall exclamdownsmall centoldstyle Lslashsmall Scaronsmall Zcaronsmall " +
            "Dieresissmall Brevesmall Caronsmall Dotaccentsmall Macronsmall figuredash hypheninferior Ogoneksmall Ringsmall Cedillasmall questiondownsmall " +
            "oneeighth threeeighths fiveeighths seveneighths onethird twothirds zerosuperior foursuperior fivesuperior sixsuperior sevensuperior eightsuperior " +
            "ninesuperior zeroinferior oneinferior twoinferior threeinferior fourinferior fiveinferior sixinferior seveninferior eightinferior nineinferior " +
            "centinferior dollarinferior periodinferior commainferior Agravesmall Aacutesmall Acircumflexsmall Atildesmall Adieresissmall Aringsmall AEsmall " +
            "Ccedillasmall Egravesmall Eacutesmall Ecircumflexsmall Edieresissmall Igravesmall Iacutesmall Icircumflexsmall Idieresissmall Ethsmall Ntildesmall " +
            "Ogravesmall Oacutesmall Ocircumflexsmall Otildesmall Odieresissmall OEsmall Oslashsmall Ugravesmall Uacutesmall Ucircumflexsmall Udieresissmall " +
            "Yacutesmall Thornsmall Ydieresissmall 001.000 001.001 001.002 001.003 Black Bold Book Light Medium Regular Roman Semibold").Split(' ');

        /// <summary>
        /// Position is the glyph index and each name is looked up in StandardStrings, so every name
        /// must occur there. Glyph 0 is ".notdef", as in every charset here.
        /// </summary>
        private const string ExpertNames =
            ".notdef space exclamsmall Hungarumlautsmall dollaroldstyle dollarsuperior ampersandsmall Acutesmall parenleftsuperior parenrightsuperior " +
            "twodotenleader onedotenleader comma hyphen period fraction zerooldstyle oneoldstyle twooldstyle threeoldstyle fouroldstyle fiveoldstyle " +
            "sixoldstyle sevenoldstyle eightoldstyle nineoldstyle colon semicolon commasuperior threequartersemdash periodsuperior questionsmall " +
            "asuperior bsuperior centsuperior dsuperior esuperior isuperior lsuperior msuperior nsuperior osuperior rsuperior ssuperior tsuperior " +
            "ff fi fl ffi ffl parenleftinferior parenrightinferior Circumflexsmall hyphensuperior Gravesmall Asmall Bsmall Csmall Dsmall Esmall Fsmall " +
            "Gsmall Hsmall Ismall Jsmall Ksmall Lsmall Msmall Nsmall Osmall Psmall Qsmall Rsmall Ssmall Tsmall Usmall Vsmall Wsmall Xsmall Ysmall Zsmall " +
            "colonmonetary onefitted rupiah Tildesmall exclamdownsmall centoldstyle Lslashsmall Scaronsmall Zcaronsmall Dieresissmall Brevesmall Caronsmall " +
            "Dotaccentsmall Macronsmall figuredash hypheninferior Ogoneksmall Ringsmall Cedillasmall onequarter onehalf threequarters questiondownsmall " +
            "oneeighth threeeighths fiveeighths seveneighths onethird twothirds zerosuperior onesuperior twosuperior threesuperior foursuperior fivesuperior " +
            "sixsuperior sevensuperior eightsuperior ninesuperior zeroinferior oneinferior twoinferior threeinferior fourinferior fiveinferior sixinferior " +
            "seveninferior eightinferior nineinferior centinferior dollarinferior periodinferior commainferior Agravesmall Aacutesmall Acircumflexsmall " +
            "Atildesmall Adieresissmall Aringsmall AEsmall Ccedillasmall Egravesmall Eacutesmall Ecircumflexsmall Edieresissmall Igravesmall Iacutesmall " +
            "Icircumflexsmall Idieresissmall Ethsmall Ntildesmall Ogravesmall Oacutesmall Ocircumflexsmall Otildesmall Odieresissmall OEsmall Oslashsmall " +
            "Ugravesmall Uacutesmall Ucircumflexsmall Udieresissmall Yacutesmall Thornsmall Ydieresissmall";

        /// <summary>
        /// Same rules as ExpertNames: position is the glyph index, names are single-space
        /// separated, and each must be a standard string.
        /// </summary>
        private const string ExpertSubsetNames =
            ".notdef space dollaroldstyle dollarsuperior parenleftsuperior parenrightsuperior twodotenleader onedotenleader comma hyphen period fraction " +
            "zerooldstyle oneoldstyle twooldstyle threeoldstyle fouroldstyle fiveoldstyle sixoldstyle sevenoldstyle eightoldstyle nineoldstyle colon semicolon " +
            "commasuperior threequartersemdash periodsuperior asuperior bsuperior centsuperior dsuperior esuperior isuperior lsuperior msuperior nsuperior " +
            "osuperior rsuperior ssuperior tsuperior ff fi fl ffi ffl parenleftinferior parenrightinferior hyphensuperior colonmonetary onefitted rupiah " +
            "centoldstyle figuredash hypheninferior onequarter onehalf threequarters oneeighth threeeighths fiveeighths seveneighths onethird twothirds " +
            "zerosuperior onesuperior twosuperior threesuperior foursuperior fivesuperior sixsuperior sevensuperior eightsuperior ninesuperior zeroinferior " +
            "oneinferior twoinferior threeinferior fourinferior fiveinferior sixinferior seveninferior eightinferior nineinferior centinferior dollarinferior " +
            "periodinferior commainferior";

        /// <summary>
        /// Expert encoding as code:name pairs; a run of names continues at the following codes.
        /// </summary>
        private const string ExpertEncoding =
            "32:space exclamsmall Hungarumlautsmall 36:dollaroldstyle dollarsuperior ampersandsmall Acutesmall parenleftsuperior parenrightsuperior " +
            "twodotenleader onedotenleader comma hyphen period fraction zerooldstyle oneoldstyle twooldstyle threeoldstyle fouroldstyle fiveoldstyle " +
            "sixoldstyle sevenoldstyle eightoldstyle nineoldstyle colon semicolon commasuperior threequartersemdash periodsuperior questionsmall " +
            "65:asuperior bsuperior centsuperior dsuperior esuperior 73:isuperior 76:lsuperior msuperior nsuperior osuperior 82:rsuperior ssuperior tsuperior " +
            "86:ff fi fl ffi ffl parenleftinferior 93:parenrightinferior Circumflexsmall hyphensuperior Gravesmall Asmall Bsmall Csmall Dsmall Esmall Fsmall " +
            "Gsmall Hsmall Ismall Jsmall Ksmall Lsmall Msmall Nsmall Osmall Psmall Qsmall Rsmall Ssmall Tsmall Usmall Vsmall Wsmall Xsmall Ysmall Zsmall " +
            "colonmonetary onefitted rupiah Tildesmall 161:exclamdownsmall centoldstyle Lslashsmall 166:Scaronsmall Zcaronsmall Dieresissmall Brevesmall " +
            "Caronsmall 172:Dotaccentsmall 175:Macronsmall 178:figuredash hypheninferior 182:Ogoneksmall Ringsmall Cedillasmall 188:onequarter onehalf " +
            "threequarters questiondownsmall oneeighth threeeighths fiveeighths seveneighths onethird twothirds 200:zerosuperior onesuperior twosuperior " +
            "threesuperior foursuperior fivesuperior sixsuperior sevensuperior eightsuperior ninesuperior zeroinferior oneinferior twoinferior threeinferior " +
            "fourinferior fiveinferior sixinferior seveninferior eightinferior nineinferior centinferior dollarinferior periodinferior commainferior " +
            "Agravesmall Aacutesmall Acircumflexsmall Atildesmall Adieresissmall Aringsmall AEsmall Ccedillasmall Egravesmall Eacutesmall Ecircumflexsmall " +
            "Edieresissmall Igravesmall Iacutesmall Icircumflexsmall Idieresissmall Ethsmall Ntildesmall Ogravesmall Oacutesmall Ocircumflexsmall Otildesmall " +
            "Odieresissmall OEsmall Oslashsmall Ugravesmall Uacutesmall Ucircumflexsmall Udieresissmall Yacutesmall Thornsmall Ydieresissmall";

        /// <summary>
        /// Static initializers run in textual order. This must follow StandardStrings and precede
        /// the charset and encoding fields below, or Charset and Encoding would see a null
        /// dictionary and the type initializer would fail.
        /// </summary>
        private static readonly Dictionary<string, ushort> ids = Ids();

        /// <summary>
        /// ISOAdobe is the identity mapping: glyph index i has string id i, for glyphs 0 to 228.
        /// </summary>
        internal static readonly ushort[] IsoAdobeCharset = Range(229);
        internal static readonly ushort[] ExpertCharset = Charset(ExpertNames);
        internal static readonly ushort[] ExpertSubsetCharset = Charset(ExpertSubsetNames);
        /// <summary>
        /// Encoding reads indices 0 to 255 of the array it is given, so GlyphNames must have at
        /// least 256 entries.
        /// </summary>
        internal static readonly ushort[] StandardEncodingSids = Encoding(new Type1FontProgram().GlyphNames);
        internal static readonly ushort[] ExpertEncodingSids = Encoding(Codes(ExpertEncoding));

        private static Dictionary<string, ushort> Ids()
        {
            Dictionary<string, ushort> result = new Dictionary<string, ushort>();
            for (int i = 0; i < StandardStrings.Length; i++)
            {
                // If a name occurred twice, its later index would overwrite the earlier one.
                result[StandardStrings[i]] = (ushort)i;
            }
            return result;
        }

        private static ushort[] Range(int length)
        {
            ushort[] result = new ushort[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = (ushort)i;
            }
            return result;
        }

        /// <summary>
        /// The result has one string id per name, in list order.
        /// </summary>
        private static ushort[] Charset(string names)
        {
            string[] list = names.Split(' ');
            ushort[] result = new ushort[list.Length];
            for (int i = 0; i < list.Length; i++)
            {
                // A name missing from StandardStrings throws KeyNotFoundException here, which
                // surfaces as a failure of the whole type initializer.
                result[i] = ids[list[i]];
            }
            return result;
        }

        /// <summary>
        /// Builds a 256-slot code-to-name table. Codes that no entry reaches stay null.
        /// </summary>
        private static string[] Codes(string pairs)
        {
            string[] names = new string[256];
            int code = 0;
            foreach (string entry in pairs.Split(' '))
            {
                // An entry without a colon gets -1, so Substring(0) keeps the whole entry as the
                // name and it goes to the next code. For example, "65:asuperior bsuperior" puts
                // asuperior at 65 and bsuperior at 66.
                int colon = entry.IndexOf(':');
                // A colon at position 0 sets no code. The name after it still goes to the next
                // code.
                if (colon > 0)
                {
                    code = int.Parse(entry.Substring(0, colon));
                }
                // A run that reaches code 256 throws IndexOutOfRangeException. A code given twice
                // keeps the name written last.
                names[code++] = entry.Substring(colon + 1);
            }
            return names;
        }

        private static ushort[] Encoding(string[] names)
        {
            // Slots left unset stay 0, the string id of ".notdef". This covers unused codes and
            // names that are not standard strings.
            ushort[] result = new ushort[256];
            for (int i = 0; i < 256; i++)
            {
                ushort id;
                // The null check comes first because Dictionary.TryGetValue throws
                // ArgumentNullException on a null key.
                if (names[i] != null && ids.TryGetValue(names[i], out id))
                {
                    result[i] = id;
                }
            }
            return result;
        }
    }
}
