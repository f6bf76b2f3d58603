namespace Mivoza.Pdf.Core
{
    using Mivoza.Pdf.NetStandard;

    /// <summary>
    /// Splits the content of a block stream into PDF tokens: array brackets, strings (literal and
    /// hexadecimal, returned decoded) and keywords, which here are every other token (names,
    /// numbers, operators, dictionary brackets). Comments and white space are skipped.
    /// </summary>
    internal class PdfBlockStreamScanner
    {
        private PdfBlockStreamLexer lexer;

        internal PdfBlockStreamScanner(PdfBlockStream stream)
        {
            this.lexer = new PdfBlockStreamLexer(stream);
        }

        internal PdfBlockStreamLexer Lexer
        {
            get { return this.lexer; }
        }
    }

    /// <summary>
    /// Reads one token at a time from the current position of the stream.
    /// </summary>
    internal class PdfBlockStreamLexer
    {
        private PdfBlockStream stream;

        internal PdfBlockStreamLexer(PdfBlockStream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Copies the next token into buffer and returns its length; -1 with EndOfStream at the
        /// end of the data. A token longer than the buffer, or a string that is not closed, gives
        /// Error.
        /// </summary>
        internal int ReadToken(byte[] buffer, out PdfTokenType tokenType)
        {
            // The first byte of the token is already consumed here, so every branch below starts
            // after it; -1 means only white space or comments were left.
            int c = this.SkipWhiteSpaceAndComments();
            if (c < 0)
            {
                tokenType = PdfTokenType.EndOfStream;
                return -1;
            }

            switch (c)
            {
                case '[':
                    buffer[0] = (byte)c;
                    tokenType = PdfTokenType.ArrayStart;
                    return 1;
                case ']':
                    buffer[0] = (byte)c;
                    tokenType = PdfTokenType.ArrayEnd;
                    return 1;
                case '(':
                    return this.ReadLiteralString(buffer, out tokenType);
                // '<<' opens a dictionary and comes back as a keyword, while a single '<' opens a
                // hex string. Both bracket pairs are written without a length check, so the buffer
                // must hold at least two bytes.
                case '<':
                    if (this.stream.Peek() == '<')
                    {
                        this.stream.ReadByte();
                        buffer[0] = (byte)'<';
                        buffer[1] = (byte)'<';
                        tokenType = PdfTokenType.Keyword;
                        return 2;
                    }
                    return this.ReadHexString(buffer, out tokenType);
                // A '>' outside a hex string is only valid doubled; alone it comes back as a
                // consumed one-byte Error token.
                case '>':
                    buffer[0] = (byte)'>';
                    if (this.stream.Peek() == '>')
                    {
                        this.stream.ReadByte();
                        buffer[1] = (byte)'>';
                        tokenType = PdfTokenType.Keyword;
                        return 2;
                    }
                    tokenType = PdfTokenType.Error;
                    return 1;
                // Braces come back as one-byte keywords; a ')' reaching this point has no open
                // literal string and is an Error.
                case '{':
                case '}':
                case ')':
                    buffer[0] = (byte)c;
                    tokenType = (c == ')') ? PdfTokenType.Error : PdfTokenType.Keyword;
                    return 1;
            }

            // A name keeps its leading slash; the token runs to the next white space or
            // delimiter.
            int length = 0;
            buffer[length++] = (byte)c;
            while (true)
            {
                // Peek, not read, so the byte that ends the token stays in the stream for the next
                // call. '%' ends a token too, since a comment may follow it directly: "12%x" gives
                // 12.
                int next = this.stream.Peek();
                if (next < 0 || PdfLexer.IsWhitespace(next) || PdfLexer.IsDelimiter(next) || next == '%')
                {
                    break;
                }
                // The check comes before each further byte is stored. With a 64-byte buffer, a
                // 70-byte name returns 64 bytes as Error, and its last 6 bytes stay unread and
                // start the next token.
                if (length >= buffer.Length)
                {
                    tokenType = PdfTokenType.Error;
                    return length;
                }
                buffer[length++] = (byte)this.stream.ReadByte();
            }
            tokenType = PdfTokenType.Keyword;
            return length;
        }

        private int SkipWhiteSpaceAndComments()
        {
            while (true)
            {
                int c = this.stream.ReadByte();
                if (c < 0)
                {
                    return -1;
                }
                // A comment runs to CR or LF and takes that line end with it; at the end of the
                // data the next read returns -1.
                if (c == '%')
                {
                    do
                    {
                        c = this.stream.ReadByte();
                    }
                    while (c >= 0 && c != '\r' && c != '\n');
                    continue;
                }
                if (!PdfLexer.IsWhitespace(c))
                {
                    return c;
                }
            }
        }

        /// <summary>
        /// Reads up to the matching closing parenthesis; balanced inner parentheses are kept and
        /// the backslash escapes of the PDF syntax are resolved.
        /// </summary>
        private int ReadLiteralString(byte[] buffer, out PdfTokenType tokenType)
        {
            int length = 0;
            // Depth starts at 1 for the '(' already consumed by ReadToken. Unescaped inner
            // parentheses are stored and counted, so (a(b)c) gives a(b)c.
            int depth = 1;
            while (true)
            {
                int c = this.stream.ReadByte();
                if (c < 0)
                {
                    tokenType = PdfTokenType.Error;
                    return length;
                }
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                    if (depth == 0)
                    {
                        break;
                    }
                }
                else if (c == '\\')
                {
                    // An escaped parenthesis reaches the default case and is stored without
                    // changing depth. Any other unknown escape drops the backslash and keeps the
                    // character, so \q gives q.
                    c = this.stream.ReadByte();
                    switch (c)
                    {
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 't': c = '\t'; break;
                        case 'b': c = '\b'; break;
                        case 'f': c = '\f'; break;
                        // A backslash before a line end joins the lines: the line end is dropped,
                        // and CR LF counts as one line end.
                        case '\r':
                            if (this.stream.Peek() == '\n')
                            {
                                this.stream.ReadByte();
                            }
                            continue;
                        case '\n':
                            continue;
                        default:
                            // At most three octal digits are read, so \0053 gives byte 5 followed
                            // by '3'. The mask keeps a three-digit value in one byte: \777 is 511
                            // and gives 255.
                            if (c >= '0' && c <= '7')
                            {
                                int value = c - '0';
                                for (int i = 0; i < 2; i++)
                                {
                                    int digit = this.stream.Peek();
                                    if (digit < '0' || digit > '7')
                                    {
                                        break;
                                    }
                                    this.stream.ReadByte();
                                    value = value * 8 + (digit - '0');
                                }
                                c = value & 0xFF;
                            }
                            break;
                    }
                    // A backslash as the last byte of the data leaves the string unclosed.
                    if (c < 0)
                    {
                        tokenType = PdfTokenType.Error;
                        return length;
                    }
                }
                if (length >= buffer.Length)
                {
                    tokenType = PdfTokenType.Error;
                    return length;
                }
                buffer[length++] = (byte)c;
            }
            tokenType = PdfTokenType.String;
            return length;
        }

        /// <summary>
        /// Reads hex digit pairs up to the closing bracket, skipping white space; an odd last digit
        /// counts as if followed by 0.
        /// </summary>
        private int ReadHexString(byte[] buffer, out PdfTokenType tokenType)
        {
            int length = 0;
            // Holds a first digit waiting for its pair, or -1 when none is waiting.
            int high = -1;
            while (true)
            {
                int c = this.stream.ReadByte();
                if (c < 0)
                {
                    tokenType = PdfTokenType.Error;
                    return length;
                }
                if (c == '>')
                {
                    break;
                }
                int digit = HexValue(c);
                if (digit < 0)
                {
                    // White space may sit anywhere, even inside a pair, so <4 1> gives the single
                    // byte 0x41. Any other non-hex byte is an Error.
                    if (PdfLexer.IsWhitespace(c))
                    {
                        continue;
                    }
                    tokenType = PdfTokenType.Error;
                    return length;
                }
                if (high < 0)
                {
                    high = digit;
                    continue;
                }
                if (length >= buffer.Length)
                {
                    tokenType = PdfTokenType.Error;
                    return length;
                }
                buffer[length++] = (byte)(high * 16 + digit);
                high = -1;
            }
            // An odd digit count is completed with 0: <414> gives 0x41 0x40.
            if (high >= 0)
            {
                if (length >= buffer.Length)
                {
                    tokenType = PdfTokenType.Error;
                    return length;
                }
                buffer[length++] = (byte)(high * 16);
            }
            tokenType = PdfTokenType.String;
            return length;
        }

        private static int HexValue(int c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            return -1;
        }
    }
}
