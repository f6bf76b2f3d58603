namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// A byte-level tokenizer over a PdfStream. Each reader leaves the stream positioned at the
    /// first byte it did not use, by stepping back one byte with Seek, so the next call starts at
    /// the correct place.
    /// </summary>
    internal class PdfFileLexer
    {
        private Mivoza.Pdf.Core.PdfStream stream;
        internal PdfFileLexer(Mivoza.Pdf.Core.PdfStream lastNames)
        {
            this.stream = lastNames;
        }
        /// <summary>
        /// True for an ASCII hexadecimal digit, either 0-9, A-F or a-f. It takes an int so that -1,
        /// the end-of-stream value, is simply false.
        /// </summary>
        internal static bool IsHexDigit(int lastNames)
        {
            if (lastNames >= 0x30 && lastNames <= 0x39)
                return true;
            if (lastNames >= 0x41 && lastNames <= 0x46)
                return true;
            if (lastNames >= 0x61 && lastNames <= 0x66)
                return true;
            return false;
        }
        /// <summary>
        /// The value of a hex digit, for example 'c' gives 12. A non-digit gives 0, so callers
        /// check with IsHexDigit first.
        /// </summary>
        internal static int HexDigitValue(int lastNames)
        {
            if (lastNames >= 0x30 && lastNames <= 0x39)
                return lastNames - 0x30;
            if (lastNames >= 0x41 && lastNames <= 0x46)
                return lastNames - 0x41 + 10;
            if (lastNames >= 0x61 && lastNames <= 0x66)
                return lastNames - 0x61 + 10;
            return 0;
        }
        /// <summary>
        /// Maps a bare word of length childUrl to a keyword kind by comparing it byte by byte,
        /// switching first on the leading byte. The comparison is exact and case-sensitive, and the
        /// length must match, so a longer word with the same prefix is not a keyword. Anything
        /// unmatched, including an empty word, gives OtherKeyword.
        /// </summary>
        internal static PdfFileTokenKind GetKeywordType(byte[] lastNames, int childUrl)
        {
            if (childUrl > 0)
            {
                switch (lastNames[0])
                {
                    case 0x52:
                        {
                            if (childUrl == 1 && lastNames[0] == 0x52)
                                return PdfFileTokenKind.Reference;
                        }
                        break;
                    case 0x74:
                        {
                            if (childUrl == 4 && lastNames[0] == 0x74 && lastNames[1] == 0x72 && lastNames[2] == 0x75 && lastNames[3] == 0x65)
                                return PdfFileTokenKind.True;
                            if (childUrl == 7 && lastNames[0] == 0x74 && lastNames[1] == 0x72 && lastNames[2] == 0x61 && lastNames[3] == 0x69 && lastNames[4] == 0x6c && lastNames[5] == 0x65 && lastNames[6] == 0x72)
                                return PdfFileTokenKind.Trailer;
                        }
                        break;
                    case 0x66:
                        {
                            if (childUrl == 5 && lastNames[0] == 0x66 && lastNames[1] == 0x61 && lastNames[2] == 0x6c && lastNames[3] == 0x73 && lastNames[4] == 0x65)
                                return PdfFileTokenKind.False;
                        }
                        break;
                    case 0x6e:
                        {
                            if (childUrl == 4 && lastNames[0] == 0x6e && lastNames[1] == 0x75 && lastNames[2] == 0x6c && lastNames[3] == 0x6c)
                                return PdfFileTokenKind.Null;
                        }
                        break;
                    case 0x6f:
                        {
                            if (childUrl == 3 && lastNames[0] == 0x6f && lastNames[1] == 0x62 && lastNames[2] == 0x6a)
                                return PdfFileTokenKind.Obj;
                        }
                        break;
                    case 0x65:
                        {
                            if (childUrl == 6 && lastNames[0] == 0x65 && lastNames[1] == 0x6e && lastNames[2] == 0x64 && lastNames[3] == 0x6f && lastNames[4] == 0x62 && lastNames[5] == 0x6a)
                                return PdfFileTokenKind.EndObj;
                            if (childUrl == 9 && lastNames[0] == 0x65 && lastNames[1] == 0x6e && lastNames[2] == 0x64 && lastNames[3] == 0x73 && lastNames[4] == 0x74 && lastNames[5] == 0x72 && lastNames[6] == 0x65 && lastNames[7] == 0x61 && lastNames[8] == 0x6d)
                                return PdfFileTokenKind.EndStream;
                        }
                        break;
                    case 0x73:
                        {
                            if (childUrl == 6 && lastNames[0] == 0x73 && lastNames[1] == 0x74 && lastNames[2] == 0x72 && lastNames[3] == 0x65 && lastNames[4] == 0x61 && lastNames[5] == 0x6d)
                                return PdfFileTokenKind.Stream;
                            if (childUrl == 9 && lastNames[0] == 0x73 && lastNames[1] == 0x74 && lastNames[2] == 0x61 && lastNames[3] == 0x72 && lastNames[4] == 0x74 && lastNames[5] == 0x78 && lastNames[6] == 0x72 && lastNames[7] == 0x65 && lastNames[8] == 0x66)
                                return PdfFileTokenKind.StartXref;
                        }
                        break;
                    case 0x78:
                        {
                            if (childUrl == 4 && lastNames[0] == 0x78 && lastNames[1] == 0x72 && lastNames[2] == 0x65 && lastNames[3] == 0x66)
                                return PdfFileTokenKind.Xref;
                        }
                        break;
                }
            }
            return PdfFileTokenKind.OtherKeyword;
        }
        /// <summary>
        /// Consumes a run of bytes for which the PdfUtils predicate holds. The loop reads
        /// one byte too far, so that byte is pushed back unless the stream ended.
        /// </summary>
        internal void SkipWhitespace()
        { 
            int childPages;
            while (PdfUtils.IsWhiteSpaceCharacter(childPages = stream.ReadByte()))
                ;
            if (childPages != -1)
                stream.Seek(-1, System.IO.SeekOrigin.Current);
        }
        /// <summary>
        /// Skips a comment up to the end of its line. A CR or end of stream also stops the skip,
        /// and the line break itself is consumed, not pushed back.
        /// </summary>
        internal void SkipComment()
        { 
            int childPages;
            while ((childPages = stream.ReadByte()) != 0x0a)
            { 
                if (childPages == 0x0d || childPages == -1)
                    break;
            }
        }
        /// <summary>
        /// Parses a number into lastNames, which serves as the output buffer. The kind starts as
        /// the lastNames member and changes to childUrl once a '.' is seen, so "12" and "12.5"
        /// report different kinds. A leading sign or digit moves on to the integer loop, and a '.'
        /// moves on to the fraction loop. Any other first byte is pushed back, and the method
        /// returns 0.
        /// </summary>
        internal int ReadNumber(byte[] lastNames, out PdfFileTokenKind childUrl)
        {
            int currentOutput = 0;
            childUrl = PdfFileTokenKind.Integer;
            bool divElements = false;
            bool divProperty = false;
            int childPages = this.stream.ReadByte();
            if (childPages != -1)
            { 
                switch (childPages)
                {
                    case '.':
                        {
                            lastNames[currentOutput++] = (byte)childPages;
                            childUrl = PdfFileTokenKind.Real;
                            divElements = true;
                            break;
                        }
                    case '-':
                    case '+':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        {
                            lastNames[currentOutput++] = (byte)childPages;
                            divProperty = true;
                            break;
                        }
                    default:
                        {
                            this.stream.Seek(-1, System.IO.SeekOrigin.Current);
                            break;
                        }
                }
            }
            if (divProperty)
            {
                bool childPass = false;
                // Both loops stop when the buffer is full. Any digits left after that stay in the
                // stream and are read as the next token.
                while (currentOutput < lastNames.Length)
                { 
                    childPages = this.stream.ReadByte();
                    if (childPages != -1)
                    { 
                        // A '.' inside the integer part passes control to the fraction loop below.
                        // That loop accepts only digits, so a second '.' ends the number.
                        if (childPages == '.')
                        {
                            lastNames[currentOutput++] = (byte)childPages;
                            childUrl = PdfFileTokenKind.Real;
                            divElements = true;
                            childPass = true;
                        }
                        else if (childPages >= '0' && childPages <= '9')
                        {
                            lastNames[currentOutput++] = (byte)childPages;
                        }
                        else
                        {
                            // The byte that ends the number is pushed back so the next token
                            // starts from it. At end of stream there is nothing to push back.
                            this.stream.Seek(-1, System.IO.SeekOrigin.Current); 
                            childPass = true;
                        }
                    }
                    else
                    {
                        childPass = true;
                    }
                    
                    if (childPass)
                        break;
                }
            }
            if (divElements)
            {
                bool divList = false;
                while (currentOutput < lastNames.Length)
                { 
                    childPages = this.stream.ReadByte();
                    if (childPages != -1)
                    {
                        if (childPages >= '0' && childPages <= '9')
                        {
                            lastNames[currentOutput++] = (byte)childPages;
                        }
                        else
                        {
                            this.stream.Seek(-1, System.IO.SeekOrigin.Current); 
                            divList = true;
                        }
                    }
                    else
                    { 
                        divList = true;
                    }
                    if (divList)
                        break;
                }
            }
            return currentOutput;
        }
        /// <summary>
        /// Copies a name or bare word into lastNames until it reaches whitespace, a delimiter or
        /// end of stream, and returns the number of bytes written. The terminating byte is pushed
        /// back, so delimiters such as '/' or '[' start the next token.
        /// </summary>
        internal int ReadRegularCharacters(byte[] lastNames)
        {
            int currentOutput = 0;
            bool divNodes = false;
            while (currentOutput < lastNames.Length)
            { 
                int childPages = this.stream.ReadByte();
                switch (childPages)
                {
                    case -1:
                        divNodes = true;
                        break;
                    case 0:
                    case ' ':
                    case '\t':
                    case '\r':
                    case '\n':
                    case '\f':
                    case '/':
                    case '%':
                    case '(':
                    case ')':
                    case '<':
                    case '>':
                    case '[':
                    case ']':
                    case '{':
                    case '}':
                        {
                            this.stream.Seek(-1, System.IO.SeekOrigin.Current);
                            divNodes = true;
                        }
                        break;
                    // Decodes the '#' hex escape. For example, "#41" becomes the single byte 0x41:
                    // 4 << 4 = 64, plus 1, gives 65. With no valid hex digit after '#', the '#'
                    // itself is dropped and the name ends. If a valid first digit is followed by
                    // end of stream, that digit alone, shifted up by 4, is written.
                    case '#':
                        {
                            int hexValue = 0;
                            childPages = this.stream.ReadByte();
                            if (childPages == -1)
                            {
                                divNodes = true;
                            }
                            else if (PdfFileLexer.IsHexDigit(childPages))
                            {
                                hexValue = PdfFileLexer.HexDigitValue(childPages) << 4;
                            }
                            else
                            {
                                this.stream.Seek(-1, System.IO.SeekOrigin.Current);
                                divNodes = true;
                            }
                            if (!divNodes)
                            {
                                childPages = this.stream.ReadByte();
                                if (childPages == -1)
                                {
                                    lastNames[currentOutput++] = (byte)hexValue;
                                    divNodes = true;
                                }
                                else if (PdfFileLexer.IsHexDigit(childPages))
                                {
                                    lastNames[currentOutput++] = (byte)(hexValue + PdfFileLexer.HexDigitValue(childPages));
                                }
                                else
                                {
                                    // A non-hex second digit ends the name, and the first digit,
                                    // already consumed, is not written.
                                    this.stream.Seek(-1, System.IO.SeekOrigin.Current);
                                    divNodes = true;
                                }
                            }
                        }
                        break;
                    default:
                        {
                            lastNames[currentOutput++] = (byte)childPages;
                        }
                        break;
                }
                if (divNodes)
                    break;
            }
            return currentOutput;
        }
        /// <summary>
        /// Reads a literal string body after the opening '(' and returns its length.
        /// divLogicalOperation starts at 1 for that opening parenthesis, so balanced inner
        /// parentheses are kept as data. Only the ')' that brings the count to 0 ends the string.
        /// </summary>
        internal int ReadLiteralString(byte[] lastNames)
        {
            int currentOutput = 0;
            int divControls = 0;
            int divLogicalOperation = 1;
            int componentexends8 = 0;
            int childPages;
            while (currentOutput < lastNames.Length)
            { 
                childPages = this.stream.ReadByte();
                switch (childPages)
                {
                    case -1:
                        divControls = currentOutput;
                        // Setting currentOutput to the buffer length leaves the loop while
                        // divControls keeps the real length. If the buffer fills before the string
                        // closes, divControls is never set and 0 is returned.
                        currentOutput = lastNames.Length;
                        continue;
                    case '(':
                        { 
                            divLogicalOperation++;
                            lastNames[currentOutput++] = (byte)childPages;
                            continue;
                        }
                    case ')':
                        { 
                            divLogicalOperation--;
                            if (divLogicalOperation == 0)
                            {
                                divControls = currentOutput;
                                currentOutput = lastNames.Length;
                            }
                            else
                            {
                                lastNames[currentOutput++] = (byte)childPages;
                            }
                            continue;
                        }
                    case '\\':
                        { 
                            childPages = this.stream.ReadByte();
                            switch (childPages)
                            {
                                case 'n':
                                    {
                                        lastNames[currentOutput++] = (byte)'\u000a';
                                        break;
                                    }
                                case 'r':
                                    {
                                        lastNames[currentOutput++] = (byte)'\u000d';
                                        break;
                                    }
                                case 't':
                                    {
                                        lastNames[currentOutput++] = (byte)'\u0009';
                                        break;
                                    }
                                case 'b':
                                    {
                                        lastNames[currentOutput++] = (byte)'\u0008';
                                        break;
                                    }
                                case 'f':
                                    {
                                        lastNames[currentOutput++] = (byte)'\u000c';
                                        break;
                                    }
                                // A backslash before a line break is a line continuation and
                                // writes nothing. The pair CR LF counts as one break, so the LF is
                                // consumed, while a lone CR leaves the next byte in place.
                                case '\r':
                                    {
                                        childPages = this.stream.ReadByte();
                                        if (childPages != '\n' && childPages != -1)
                                            this.stream.Seek(-1, System.IO.SeekOrigin.Current);
                                        break;
                                    }
                                case '\n':
                                    {
                                        break;
                                    }
                                case -1:
                                    {
                                        divControls = currentOutput;
                                        currentOutput = lastNames.Length;
                                        break;
                                    }
                                case '(':
                                    {
                                        lastNames[currentOutput++] = (byte)'(';
                                        break;
                                    }
                                case ')':
                                    {
                                        lastNames[currentOutput++] = (byte)')';
                                        break;
                                    }
                                case '\\':
                                    {
                                        lastNames[currentOutput++] = (byte)'\\';
                                        break;
                                    }
                                // Octal escapes use at most three digits. For example, "\101"
                                // gives (1*8+0)*8+1 = 65. The check accepts '8' and '9' as digits,
                                // and values above 255 wrap when cast to byte. An unknown escape
                                // keeps the character and drops the backslash.
                                default:
                                    {
                                        if (childPages >= '0' && childPages <= '9')
                                        {
                                            componentexends8 = childPages - '0';
                                            childPages = this.stream.ReadByte();
                                            if (childPages >= '0' && childPages <= '9')
                                            {
                                                componentexends8 = (componentexends8 * 8) + (childPages - '0');
                                                childPages = this.stream.ReadByte();
                                                if (childPages >= '0' && childPages <= '9')
                                                {
                                                    componentexends8 = (componentexends8 * 8) + (childPages - '0');
                                                }
                                                else if (childPages != -1)
                                                {
                                                    this.stream.Seek(-1, System.IO.SeekOrigin.Current);
                                                }
                                            }
                                            else if (childPages != -1)
                                            {
                                                this.stream.Seek(-1, System.IO.SeekOrigin.Current);
                                            }
                                            lastNames[currentOutput++] = (byte)componentexends8;
                                        }
                                        else
                                        {
                                            lastNames[currentOutput++] = (byte)childPages;
                                        }
                                        break;
                                    }
                            }
                        }
                        break;
                    default:
                        { 
                            lastNames[currentOutput++] = (byte)childPages;
                        }
                        break;
                }
            }
            return divControls;
        }
        /// <summary>
        /// Reads a hex string body up to '&gt;' or end of stream, and returns the number of bytes
        /// decoded. Bytes that are not hex digits, such as whitespace, are skipped. Digits are
        /// paired high then low, so "4 1" gives 0x41. An odd trailing digit is never written.
        /// </summary>
        internal int ReadHexString(byte[] lastNames)
        {
            int currentOutput = 0;
            int divControls = 0;
            bool activeWindowHandle = false;
            int resourceArray = 0;
            int childPages;
            while (currentOutput < lastNames.Length)
            { 
                childPages = this.stream.ReadByte();
                switch (childPages)
                {
                    case -1:
                    case '>':
                        { 
                            divControls = currentOutput;
                            // Here too, divControls holds the length and the loop is ended by
                            // filling currentOutput; a full buffer without a closing '>' returns
                            // 0.
                            currentOutput = lastNames.Length;
                            break;
                        }
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    case 'A':
                    case 'B':
                    case 'C':
                    case 'D':
                    case 'E':
                    case 'F':
                    case 'a':
                    case 'b':
                    case 'c':
                    case 'd':
                    case 'e':
                    case 'f':
                        { 
                            if (activeWindowHandle)
                            {
                                lastNames[currentOutput] = (byte)((resourceArray << 4) + PdfFileLexer.HexDigitValue(childPages));
                                currentOutput++;
                            }
                            else
                            {
                                resourceArray = PdfFileLexer.HexDigitValue(childPages);
                            }
                            activeWindowHandle = !activeWindowHandle;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            return divControls;
        }
        internal int ReadToken(byte[] lastNames, out PdfFileTokenKind childUrl)
        { 
            int childPages = 0;
            int currentOutput = 0;
            bool toggle = true;
            while (toggle)
            { 
                currentOutput = this.stream.ReadByte();
                switch (currentOutput)
                {
                    // At end of stream the count is still 0 unless a branch above has already set
                    // it.
                    case -1:
                        {
                            childUrl = PdfFileTokenKind.EndOfFile;
                            return childPages;
                        }
                    case 0x00:
                    case 0x20:
                    case 0x09:
                    case 0x0d:
                    case 0x0a:
                    case 0x0c:
                        {
                            SkipWhitespace(); 
                            break;
                        }
                    case '%':
                        {
                            SkipComment(); 
                            break;
                        }
                    case '/':
                        { 
                            childPages = this.ReadRegularCharacters(lastNames);
                            childUrl = PdfFileTokenKind.Name;
                            return childPages;
                        }
                    case '(':
                        { 
                            childPages = this.ReadLiteralString(lastNames);
                            childUrl = PdfFileTokenKind.String;
                            return childPages;
                        }
                    // A stray ')' outside a literal string also ends the loop, so it reaches the
                    // -1 return.
                    case ')':
                        { 
                            toggle = false;
                            childUrl = PdfFileTokenKind.Invalid;
                            break;
                        }
                    case '<':
                        {
                            // One byte of lookahead tells a double '<' apart from a single one.
                            // For a single '<' the byte is pushed back, because it is already the
                            // first digit of the hex string body.
                            currentOutput = this.stream.ReadByte();
                            if (currentOutput == '<' )
                            { 
                                childUrl = PdfFileTokenKind.DictionaryStart;
                            }
                            else
                            { 
                                this.stream.Seek(-1, System.IO.SeekOrigin.Current);
                                childPages = this.ReadHexString(lastNames); 
                                childUrl = PdfFileTokenKind.String;
                            }
                            return childPages;
                        }
                    case '>':
                        {
                            // A single '>' is not a token here: it sets currentOutput as the kind
                            // and leaves the loop, and the method then returns -1 instead of a
                            // byte count.
                            currentOutput = this.stream.ReadByte();
                            if (currentOutput == '>')
                            { 
                                childUrl = PdfFileTokenKind.DictionaryEnd;
                                return childPages;
                            }
                            childUrl = PdfFileTokenKind.Invalid;
                            toggle = false; 
                        }
                        break;
                    case '[':
                        {
                            childUrl = PdfFileTokenKind.ArrayStart;
                            return childPages;
                        }
                    case ']':
                        {
                            childUrl = PdfFileTokenKind.ArrayEnd;
                            return childPages;
                        }
                    case '{':
                        {
                            childUrl = PdfFileTokenKind.ProcedureStart;
                            return childPages;
                        }
                    case '}':
                        {
                            childUrl = PdfFileTokenKind.ProcedureEnd;
                            return childPages;
                        }
                    case '+':
                    case '-':
                    case '.':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        {
                            // The sign, point or digit is pushed back so that ReadNumber
                            // sees the whole number from its first byte.
                            this.stream.Seek(-1, System.IO.SeekOrigin.Current); 
                            childPages = this.ReadNumber(lastNames, out childUrl);
                            return childPages;
                        }
                    default:
                        {
                            // The first byte of a bare word is pushed back, so ReadRegularCharacters
                            // copies it too and GetKeywordType can match the full byte run against
                            // the keyword table.
                            this.stream.Seek(-1, System.IO.SeekOrigin.Current);
                            childPages = ReadRegularCharacters(lastNames);
                            childUrl = PdfFileLexer.GetKeywordType(lastNames, childPages);
                            return childPages;
                        }
                }
            }
            childUrl = PdfFileTokenKind.Invalid;
            return -1;
        }
    }
}
