namespace Mivoza.Pdf.NetStandard
{
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Content;


internal class FontGlyphDecoder
{
    private PdfEncoding? encodingD;

    internal FontGlyphDecoder(PdfCosDictionary font, PdfEncodingCollection predefinedEncodings)
    {
        this.encodingD = GetEncoding(font, predefinedEncodings);
    }

    internal PdfEncoding? Encoding
    {
        get
        {
            return this.encodingD;
        }
    }




    internal List<PdfTextGlyph> DecodeToGlyphs(byte[] textBytes)
    {
        List<PdfTextGlyph> glyphs = new List<PdfTextGlyph>();

        if (this.encodingD is SingleByteEncoding)
        {
            for (int i = 0; i < textBytes.Length; i++)
            {
                PdfTextGlyph item = new PdfTextGlyph();
                item.UpdateAspect = (int)textBytes[i];
                item.Text = new string(this.encodingD!.JoinSymbol(textBytes[i]));
                glyphs.Add(item);
            }
        }
        else if (this.encodingD is ShiftJisEncoding)
        {
            for (int i = 0; i < textBytes.Length; i++)
            {
                PdfTextGlyph item = new PdfTextGlyph();
                // Bytes of 0x80 and above start a two-byte code together with the next byte. A
                // high byte in the last position stays a single-byte code. For example, 0x81 0x40
                // gives the code 0x8140, which is 33088.
                if (textBytes[i] < 0x80 || i + 1 >= textBytes.Length)
                {
                    item.UpdateAspect = (int)textBytes[i];
                    item.Text = new string(this.encodingD!.JoinSymbol(textBytes[i]));
                }
                else
                {
                    item.UpdateAspect = (int)textBytes[i] * 256 + (int)textBytes[i + 1];
                    item.CopyStream = 2;
                    item.Text = new string(this.encodingD!.JoinSymbol(item.UpdateAspect));

                    i++;
                }

                glyphs.Add(item);
            }
        }
        else if (this.encodingD is ToUnicodeEncoding)
        {
            ToUnicodeEncoding toUnicodeEncoding = (this.encodingD as ToUnicodeEncoding)!;

            for (int i = 0; i < textBytes.Length; i++)
            {
                PdfTextGlyph item = new PdfTextGlyph();
                // The single-byte code is set first. The two-byte check below can override it when
                // the table knows the pair, and in that case the second byte is consumed.
                if (toUnicodeEncoding.SelectAssembly(textBytes[i]))
                {
                    item.UpdateAspect = (int)textBytes[i];
                }

                if (i + 1 < textBytes.Length)
                {
                    int code2Bytes = (int)textBytes[i] * 256 + (int)textBytes[i + 1];
                    if (toUnicodeEncoding.UnregisterPartition(code2Bytes))
                    {
                        i++;

                        item.UpdateAspect = code2Bytes;
                        item.CopyStream = 2;
                    }
                }

                // When the table has no entry, Text is left unset rather than filled with a
                // placeholder.
                char[]? chars = this.encodingD.JoinSymbol(item.UpdateAspect);
                if (chars != null)
                {
                    item.Text = new string(chars);
                }

                glyphs.Add(item);
            }
        }
        else if (this.encodingD is CMapTableEncoding || this.encodingD is IdentityEncoding)
        {
            // Codes are read as big-endian byte pairs. An odd trailing byte is dropped, so 5 bytes
            // give 2 glyphs.
            for (int i = 0; i < textBytes.Length / 2; i++)
            {
                PdfTextGlyph item = new PdfTextGlyph();
                item.CopyStream = 2;
                item.UpdateAspect = (int)textBytes[2 * i] * 256 + (int)textBytes[2 * i + 1];

                item.Text = new string(this.encodingD.JoinSymbol(item.UpdateAspect));
                glyphs.Add(item);
            }
        }
        else
        {
            // With no known encoding, each byte is cast to the char with the same numeric value.
            for (int i = 0; i < textBytes.Length; i++)
            {
                PdfTextGlyph item = new PdfTextGlyph();
                item.UpdateAspect = (int)textBytes[i];
                item.Text = ((char)textBytes[i]).ToString();
                glyphs.Add(item);
            }
        }

        return glyphs;
    }

    private PdfEncoding? GetEncoding(PdfCosDictionary font, PdfEncodingCollection predefinedEncodings)
    {

        // The helpers below write straight into this field rather than returning a value, so it
        // must start as null. The null check after the name lookup depends on that.
        this.encodingD = null;
        if (font[PdfNames.Encoding] != null)
        {
            PdfCosName? encodingName = font[PdfNames.Encoding] as PdfCosName;
            if (encodingName != null)
            {
                DetermineUnknownEncodingTypeFromName(encodingName, false);

                if (this.encodingD == null)
                {
                    if (predefinedEncodings != null)
                    {
                        for (int i = 0; i < predefinedEncodings.Count; i++)
                        {
                            if (encodingName.Value == predefinedEncodings[i].DeployClient)
                            {
                                this.encodingD = predefinedEncodings[i];
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                PdfCosDictionary? encodingDictionary = font[PdfNames.Encoding] as PdfCosDictionary;
                if (encodingDictionary != null)
                {
                    PdfCosName? baseEncodingName = encodingDictionary[PdfNames.BaseEncoding] as PdfCosName;

                    if (baseEncodingName == null)
                    {
                        // A Differences dictionary without BaseEncoding is layered on WinAnsi.
                        baseEncodingName = PdfNames.WinAnsiEncoding;
                    }

                    // Passing true makes the helper create a fresh instance instead of using the
                    // shared Instance. ApplyDifferences then calls AddMapping on it, and doing
                    // that on the shared object would change every font that uses the plain name.
                    DetermineUnknownEncodingTypeFromName(baseEncodingName, true);
                    if (this.encodingD == null)
                    {
                        DetermineUnknownEncodingTypeFromName(PdfNames.WinAnsiEncoding, true);
                    }

                    ApplyDifferences(encodingDictionary);
                }
            }
        }
        else
        {
            DetermineUnknownEncodingTypeFromName(PdfNames.WinAnsiEncoding, false);
        }

        PdfCosStream? toUnicode = font[PdfNames.ToUnicode] as PdfCosStream;
        if (toUnicode != null)
        {
            // A ToUnicode stream replaces whatever encoding was chosen above, including any
            // Differences already applied. The embedded table always takes priority over names and
            // difference arrays.
            this.encodingD = new ToUnicodeEncoding(null);
            ParsingCMap(toUnicode);
        }

        return this.encodingD;
    }

    private void DetermineUnknownEncodingTypeFromName(PdfCosName encodingName, bool isCompositeEncoding)
    {
        if (encodingName.Value == "/StandardEncoding" || encodingName.Value == "/AdobeStandardEncoding" || encodingName.Value == "/WinAnsiEncoding")
        {
            if (isCompositeEncoding)
            {
                this.encodingD = new MultiCharWinAnsiEncoding();
            }
            else
            {
                this.encodingD = WinAnsiEncoding.DeployMenuItem;
            }
        }
        else if (encodingName.Value == "/PdfDocEncoding")
        {
            if (isCompositeEncoding)
            {
                this.encodingD = new PdfDocEncoding();
            }
            else
            {
                this.encodingD = PdfDocEncoding.DeployMenuItem;
            }
        }
        else if (encodingName.Value == "/MacRomanEncoding")
        {
            if (isCompositeEncoding)
            {
                this.encodingD = new MacRomanEncoding();
            }
            else
            {
                this.encodingD = MacRomanEncoding.DeployMenuItem;
            }
        }
        else if (encodingName.Value == "/UniGB-UCS2-H" ||
            encodingName.Value == "/UniGB-UCS2-V" ||
            encodingName.Value == "/UniGB-UTF16-H" ||
            encodingName.Value == "/UniGB-UTF16-V" ||
            encodingName.Value == "/UniCNS-UCS2-H" ||
            encodingName.Value == "/UniCNS-UCS2-V" ||
            encodingName.Value == "/UniCNS-UTF16-H" ||
            encodingName.Value == "/UniCNS-UTF16-V" ||
            encodingName.Value == "/UniJIS-UCS2-H" ||
            encodingName.Value == "/UniJIS-UCS2-V" ||
            encodingName.Value == "/UniJIS-UTF16-H" ||
            encodingName.Value == "/UniJIS-UTF16-V" ||
            encodingName.Value == "/UniKS-UCS2-H" ||
            encodingName.Value == "/UniKS-UCS2-V" ||
            encodingName.Value == "/UniKS-UTF16-H" ||
            encodingName.Value == "/UniKS-UTF16-V" ||
            encodingName.Value == "/Identity-H" ||
            encodingName.Value == "/Identity-V")
        {
            // All of these CMap names, in both horizontal and vertical forms, share the one
            // identity instance, which decodes fixed two-byte codes.
            this.encodingD = IdentityEncoding.CopyCondition;
        }
    }

    private void ApplyDifferences(PdfCosDictionary encodingDictionary)
    {
        PdfCosArray? differences = encodingDictionary[PdfNames.Differences] as PdfCosArray;
        if (differences != null)
        {
            // In a Differences array, a number sets the code for the next name, and each name then
            // takes the following code. A name still uses up its code even when no mapping is
            // found. For example, [32 /space /xyz /A] maps 32 to space, skips 33 and maps 34 to A.
            int code = 0;

            for (int i = 0; i < differences.Length; i++)
            {
                PdfCosName? name = differences[i] as PdfCosName;

                if (name != null)
                {
                    char unicode;
                    string unicodeName = name.Value.Substring(1);

                    if (PdfAdobeGlyphList.UpdateRegistry.TryGetValue(unicodeName, out unicode))
                    {
                        this.encodingD!.AllocateAspect(code, unicode.ToString());
                    }
                    else if (unicodeName.StartsWith("uni"))
                    {
                        unicodeName = unicodeName.Substring(3);
                        // Only names with exactly four hex digits after the "uni" prefix are
                        // accepted. For example, uni00E9 maps to U+00E9, while longer forms are
                        // ignored.
                        if (unicodeName.Length == 4)
                        {
                            int unicodeValue = 0;
                            if (int.TryParse(unicodeName, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out unicodeValue))
                            {
                                this.encodingD!.AllocateAspect(code, ((char)unicodeValue).ToString());
                            }
                        }
                    }

                    code++;
                }
                else
                {
                    PdfCosNumber? number = differences[i] as PdfCosNumber;
                    if (number != null)
                    {
                        code = (int)number.Value;
                    }
                }
            }
        }
    }

    private void ReadEncoding(PdfCosStream toUnicode)
    {
        byte[] buffer = new byte[0x10000];
        byte[] beginbfrange = { 0x62, 0x65, 0x67, 0x69, 0x6e, 0x62, 0x66, 0x72, 0x61, 0x6e, 0x67, 0x65 };
        bool bfrange = false;
        byte[] endbfrange = { 0x65, 0x6e, 0x64, 0x62, 0x66, 0x72, 0x61, 0x6e, 0x67, 0x65 };
        byte[] beginbfchar = { 0x62, 0x65, 0x67, 0x69, 0x6e, 0x62, 0x66, 0x63, 0x68, 0x61, 0x72 };
        bool bfchar = false;
        byte[] endbfchar = { 0x65, 0x6e, 0x64, 0x62, 0x66, 0x63, 0x68, 0x61, 0x72 };
        PdfBlockStream stream = (toUnicode.DecodedStream as PdfBlockStream)!;
        int bytes = 0;
        while (true)
        {
            bytes = stream.Read(buffer);
            if (bytes <= 0)
            {
                break;
            }

            if (PdfLexer.IndexOf(buffer, 0, beginbfrange) >= 0)
            {
                bfrange = true;
                continue;
            }

            if (bfrange)
            {
                if (PdfLexer.IndexOf(buffer, 0, endbfrange) >= 0)
                {
                    bfrange = false;
                    continue;
                }

                ParsingArrayMapping(buffer, bytes);
            }

            if (PdfLexer.IndexOf(buffer, 0, beginbfchar) >= 0)
            {
                bfchar = true;
            }
            else
            {
                if (bfchar)
                {
                    if (PdfLexer.IndexOf(buffer, 0, endbfchar) >= 0)
                    {
                        bfchar = false;
                    }
                    else
                    {
                        ParsingStringMapping(buffer, bytes);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks the CMap as tokens and collects each bfchar or bfrange entry in holder. String tokens
    /// are rewritten there as hex text between delimiters, so the mapping parsers can read every
    /// entry in a single form.
    /// </summary>
    private void ParsingCMap(PdfCosStream toUnicode)
    {
        byte[] buffer = new byte[0x4000];
        byte[] holder = new byte[0x4000];

        int holderPosition = 0;
        byte[] hexString = { 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46 };
        bool bfrange = false;
        bool bfchar = false;
        PdfBlockStream stream = (toUnicode.DecodedStream as PdfBlockStream)!;

        bool eof = false;
        int bytes = 0;
        int tokenCounter = 0;
        PdfTokenType tokenType;

        PdfBlockStreamScanner scanner = new PdfBlockStreamScanner(stream);

        while (!eof)
        {
            bytes = scanner.Lexer.ReadToken(buffer, out tokenType);
            if (bytes < 0)
            {
                eof = true;
                break;
            }

            switch (tokenType)
            {
                case PdfTokenType.EndOfStream:
                case PdfTokenType.Error:
                    eof = true;
                    break;
                case PdfTokenType.ArrayStart:
                    do
                    {
                        if (tokenType == PdfTokenType.ArrayStart)
                        {
                            // The holder grows on demand because an array can hold many
                            // destination strings.
                            EnsureHolderCapacity(ref holder, holderPosition + bytes);
                            Array.Copy(buffer, 0, holder, holderPosition, bytes);
                            holderPosition += bytes;
                        }
                        else if (tokenType == PdfTokenType.String)
                        {
                            EnsureHolderCapacity(ref holder, holderPosition + (2 * bytes) + 2);
                            holder[holderPosition++] = 0x3c;
                            for (int i = 0; i < bytes; i++)
                            {
                                holder[holderPosition++] = hexString[buffer[i] / 16];
                                holder[holderPosition++] = hexString[buffer[i] % 16];
                            }

                            holder[holderPosition++] = 0x3e;
                        }

                        bytes = scanner.Lexer.ReadToken(buffer, out tokenType);
                    }
                    while (tokenType != PdfTokenType.ArrayEnd && tokenType != PdfTokenType.EndOfStream && tokenType != PdfTokenType.Error);

                    if (tokenType == PdfTokenType.ArrayEnd)
                    {
                        EnsureHolderCapacity(ref holder, holderPosition + bytes);
                        Array.Copy(buffer, 0, holder, holderPosition, bytes);
                        holderPosition += bytes;

                        if (bfrange)
                        {
                            // An array that appears outside a bfrange block is collected but never
                            // mapped.
                            ParsingArrayMapping(holder, holderPosition);
                        }

                        tokenCounter = 0;
                        holderPosition = 0;
                    }
                    else
                    {
                        // If the stream ends or errors inside an array, parsing stops and the
                        // partial entry is dropped.
                        eof = true;
                    }

                    break;
                case PdfTokenType.String:
                    EnsureHolderCapacity(ref holder, holderPosition + (2 * bytes) + 2);
                    holder[holderPosition++] = 0x3c;
                    for (int i = 0; i < bytes; i++)
                    {
                        holder[holderPosition++] = hexString[buffer[i] / 16];
                        holder[holderPosition++] = hexString[buffer[i] % 16];
                    }

                    holder[holderPosition++] = 0x3e;

                    // A bfchar entry has two strings (source and destination). A bfrange entry has
                    // three (low, high and destination), or two followed by an array.
                    tokenCounter++;

                    if (tokenCounter == 2)
                    {
                        if (bfchar)
                        {
                            ParsingStringMapping(holder, holderPosition);
                            tokenCounter = 0;
                            holderPosition = 0;
                        }
                        else if (!bfrange)
                        {
                            tokenCounter = 0;
                            holderPosition = 0;
                        }
                    }

                    // Control only reaches the range parser once the third string of a bfrange
                    // entry has been read.
                    if (tokenCounter != 3)
                    {
                        break;
                    }

                    if (bfrange)
                    {
                        ParsingArrayMapping(holder, holderPosition);
                    }

                    tokenCounter = 0;
                    holderPosition = 0;
                    break;
                case PdfTokenType.Keyword:
                    // Keywords are compared as text, with the bytes read through WinAnsi.
                    string token = WinAnsiEncoding.DeployMenuItem.DisconnectServer(buffer, 0, bytes);
                    if (token == "beginbfchar")
                    {
                        bfchar = true;
                        tokenCounter = 0;
                        holderPosition = 0;
                    }

                    if (token == "beginbfrange")
                    {
                        bfrange = true;
                        tokenCounter = 0;
                        holderPosition = 0;
                    }

                    if (token == "endbfchar")
                    {
                        bfchar = false;
                    }

                    if (token == "endbfrange")
                    {
                        bfrange = false;
                    }

                    break;
            }
        }
    }

    private static void EnsureHolderCapacity(ref byte[] holder, int required)
    {
        if (required > holder.Length)
        {
            // Doubling the buffer keeps repeated growth linear. The new size is never less than
            // required.
            Array.Resize(ref holder, Math.Max(required, holder.Length * 2));
        }
    }

    /// <summary>
    /// The first two hex strings are the low and high source codes, and everything after them is
    /// destination text. Destination hex digits are grouped four at a time into UTF-16 units.
    /// </summary>
    private void ParsingArrayMapping(byte[] mapping, int length)
    {
        int[] firstCodedValue = new int[2];
        int[] codeBytesLength = new int[2];
        int lastHexIndex = 0;

        List<List<char>> charList = new List<List<char>>();
        List<char> charValues = new List<char>();

        int hexValue = 0;
        int hexCount = 0;
        bool hexString = false;
        bool arrayString = false;
        for (int i = 0; i < length; i++)
        {
            if (mapping[i] == 0x3c)
            {
                hexString = true;
            }
            else if (mapping[i] == 0x3e)
            {
                hexString = false;
                if (arrayString)
                {
                    // Inside an array, leftover digits (fewer than four) are flushed as a final
                    // unit when the string closes.
                    if (hexCount > 0)
                    {
                        charValues.Add((char)hexValue);
                        hexValue = 0;
                        hexCount = 0;
                    }

                    charList.Add(charValues);
                    charValues = new List<char>();
                }
                else if (lastHexIndex < 2)
                {
                    // The code's byte length is half its hex digit count, so <0041> is a 2-byte
                    // code.
                    codeBytesLength[lastHexIndex] = hexCount / 2;
                    firstCodedValue[lastHexIndex++] = hexValue;

                    if (lastHexIndex >= 2)
                    {
                        arrayString = true;
                    }
                }

                hexValue = 0;
                hexCount = 0;
            }
            else if (mapping[i] == 0x5b)
            {
                arrayString = true;
            }
            else if (mapping[i] == 0x5d)
            {
                arrayString = false;
            }
            else if (hexString)
            {
                hexValue = (hexValue << 4) + HexConverter.FromHex(mapping[i]);
                hexCount++;
                if (hexCount == 4)
                {
                    if (arrayString)
                    {
                        charValues.Add((char)hexValue);
                        hexValue = 0;
                        hexCount = 0;
                    }
                }
            }
        }

        // The high code is capped at 0xFFFF so the loop below stays bounded.
        int lastCode = Math.Min(firstCodedValue[1], 0xFFFF);

        // A single destination is a base string. Its last char is incremented for each code in the
        // range. For example, <0041><0043><0061> maps 0x41 to a, 0x42 to b and 0x43 to c.
        if (charList.Count == 1)
        {
            List<char> chars = charList[0];

            if (chars.Count > 0 && firstCodedValue[0] >= 0)
            {
                int lastValue = chars[chars.Count - 1];
                for (int codeValue = firstCodedValue[0]; codeValue <= lastCode; codeValue++)
                {
                    string unicodeCharacters = new string(chars.ToArray());

                    this.encodingD!.AllocateAspect(codeValue, unicodeCharacters);
                    (this.encodingD as ToUnicodeEncoding)!.SetCodeLength(codeValue, codeBytesLength[0]);

                    lastValue++;

                    chars[chars.Count - 1] = (char)lastValue;
                }
            }
        }
        else
        {
            for (int index = 0; index < charList.Count; index++)
            {
                int codeValue = firstCodedValue[0] + index;
                if (codeValue > lastCode)
                {
                    break;
                }

                string unicodeCharacters = new string(charList[index].ToArray());

                this.encodingD!.AllocateAspect(codeValue, unicodeCharacters);
                (this.encodingD as ToUnicodeEncoding)!.SetCodeLength(codeValue, codeBytesLength[0]);
            }
        }
    }

    /// <summary>
    /// A bfchar entry has one source code followed by destination strings. A mapping is added only
    /// when exactly one destination string was read.
    /// </summary>
    private void ParsingStringMapping(byte[] mapping, int length)
    {
        int[] codedValue = new int[1];
        int[] codeBytesLength = new int[1];
        int lastHexIndex = 0;

        List<List<char>> charList = new List<List<char>>();
        List<char> charValues = new List<char>();

        int hexValue = 0;
        int hexCount = 0;
        bool hexString = false;
        bool arrayString = false;

        for (int i = 0; i < length; i++)
        {
            if (mapping[i] == 0x3c)
            {
                hexString = true;
            }
            else if (mapping[i] == 0x3e)
            {
                hexString = false;
                if (arrayString)
                {
                    charList.Add(charValues);
                    charValues = new List<char>();
                }
                else
                {
                    // As with ranges, the byte length is half the number of hex digits in the
                    // source string.
                    codeBytesLength[lastHexIndex] = hexCount / 2;
                    codedValue[lastHexIndex++] = hexValue;

                    if (lastHexIndex >= 1)
                    {
                        arrayString = true;
                    }
                }

                hexValue = 0;
                hexCount = 0;
            }
            else if (hexString)
            {
                hexValue = (hexValue << 4) + HexConverter.FromHex(mapping[i]);
                hexCount++;
                if (hexCount == 4)
                {
                    if (arrayString)
                    {
                        charValues.Add((char)hexValue);
                        hexValue = 0;
                        hexCount = 0;
                    }
                }
            }
        }

        if (charList.Count == 1)
        {
            string unicodeCharacters = new string(charList[0].ToArray());
            this.encodingD!.AllocateAspect(codedValue[0], unicodeCharacters);
            (this.encodingD as ToUnicodeEncoding)!.SetCodeLength(codedValue[0], codeBytesLength[0]);
        }
    }

}
}
