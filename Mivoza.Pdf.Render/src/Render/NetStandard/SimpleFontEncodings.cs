using System;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Glyph names of the simple-font encodings, by code: GetEncodingTable gives a fresh table for an
    /// encoding name, MacRomanNames is Mac OS Roman (the order of the (1,0) cmap subtable) and
    /// WinAnsiNames the names taken for codes a font leaves unnamed (WinAnsiEncoding). Encodings
    /// not known here give a table with no names, so codes are looked up as they are.
    /// </summary>
    internal static class SimpleFontEncodings
    {
        private const string Ascii =
            "space exclam quotedbl numbersign dollar percent ampersand quotesingle parenleft parenright asterisk plus comma hyphen period slash " +
            "zero one two three four five six seven eight nine colon semicolon less equal greater question " +
            "at A B C D E F G H I J K L M N O P Q R S T U V W X Y Z bracketleft backslash bracketright asciicircum underscore " +
            "grave a b c d e f g h i j k l m n o p q r s t u v w x y z braceleft bar braceright asciitilde";

        private const string WinAnsiHigh =
            "bullet Euro bullet quotesinglbase florin quotedblbase ellipsis dagger daggerdbl circumflex perthousand Scaron guilsinglleft OE bullet Zcaron bullet " +
            "bullet quoteleft quoteright quotedblleft quotedblright bullet endash emdash tilde trademark scaron guilsinglright oe bullet zcaron Ydieresis " +
            "space exclamdown cent sterling currency yen brokenbar section dieresis copyright ordfeminine guillemotleft logicalnot hyphen registered macron " +
            "degree plusminus twosuperior threesuperior acute mu paragraph periodcentered cedilla onesuperior ordmasculine guillemotright onequarter onehalf threequarters questiondown " +
            "Agrave Aacute Acircumflex Atilde Adieresis Aring AE Ccedilla Egrave Eacute Ecircumflex Edieresis Igrave Iacute Icircumflex Idieresis " +
            "Eth Ntilde Ograve Oacute Ocircumflex Otilde Odieresis multiply Oslash Ugrave Uacute Ucircumflex Udieresis Yacute Thorn germandbls " +
            "agrave aacute acircumflex atilde adieresis aring ae ccedilla egrave eacute ecircumflex edieresis igrave iacute icircumflex idieresis " +
            "eth ntilde ograve oacute ocircumflex otilde odieresis divide oslash ugrave uacute ucircumflex udieresis yacute thorn ydieresis";

        private const string MacRomanHigh =
            "- Adieresis Aring Ccedilla Eacute Ntilde Odieresis Udieresis aacute agrave acircumflex adieresis atilde aring ccedilla eacute egrave " +
            "ecircumflex edieresis iacute igrave icircumflex idieresis ntilde oacute ograve ocircumflex odieresis otilde uacute ugrave ucircumflex udieresis " +
            "dagger degree cent sterling section bullet paragraph germandbls registered copyright trademark acute dieresis notequal AE Oslash " +
            "infinity plusminus lessequal greaterequal yen mu partialdiff summation product pi integral ordfeminine ordmasculine Omega ae oslash " +
            "questiondown exclamdown logicalnot radical florin approxequal Delta guillemotleft guillemotright ellipsis space Agrave Atilde Otilde OE oe " +
            "endash emdash quotedblleft quotedblright quoteleft quoteright divide lozenge ydieresis Ydieresis fraction currency guilsinglleft guilsinglright fi fl " +
            "daggerdbl periodcentered quotesinglbase quotedblbase perthousand Acircumflex Ecircumflex Aacute Edieresis Egrave Iacute Icircumflex Idieresis Igrave Oacute Ocircumflex " +
            "apple Ograve Uacute Ucircumflex Ugrave dotlessi circumflex tilde macron breve dotaccent ring cedilla hungarumlaut ogonek caron";

        internal static readonly string[] MacRomanNames = Table(MacRomanHigh);
        internal static readonly string[] WinAnsiNames = Table(WinAnsiHigh);

        /// <summary>
        /// A new table of the encoding with the given name ("/WinAnsiEncoding", ...).
        /// </summary>
        internal static string[] GetEncodingTable(string encodingName)
        {
            switch (encodingName)
            {
                case "/WinAnsiEncoding":
                    return Table(WinAnsiHigh);
                case "/MacRomanEncoding":
                    return Table(MacRomanHigh);
                case "/StandardEncoding":
                    return (string[])new Type1FontProgram().GlyphNames.Clone();
                // The built-in encodings of the two symbolic standard fonts are those of the served
                // fonts that draw them.
                case "/Symbol":
                    return StandardFont.LoadServed("StandardSymbolsPS").GlyphNames;
                case "/ZapfDingbats":
                    return StandardFont.LoadServed("D050000L").GlyphNames;
                default:
                    return new string[256];
            }
        }

        /// <summary>
        /// Codes 32 to 126 are printable ASCII; high holds codes 127 to 255, "-" for none.
        /// </summary>
        private static string[] Table(string high)
        {
            string[] table = new string[256];
            string[] ascii = Ascii.Split(' ');
            Array.Copy(ascii, 0, table, 32, ascii.Length);
            string[] upper = high.Split(' ');
            for (int i = 0; i < upper.Length; i++)
            {
                table[127 + i] = upper[i] == "-" ? null : upper[i];
            }
            return table;
        }
    }
}
