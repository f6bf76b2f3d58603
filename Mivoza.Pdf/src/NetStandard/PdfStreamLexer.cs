using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
  internal class PdfStreamLexer
  {
    private PdfStream stream;

    internal PdfStreamLexer(PdfStream stream)
    {
      this.stream = stream;
    }

    /// <summary>
    /// True for ASCII hex digits 0-9, A-F and a-f.
    /// </summary>
    internal static bool IsHexDigit(int value)
    {
      if (((value >= 0x30) && (value <= 0x39)) || ((value >= 0x41) && (value <= 0x46)) || ((value >= 0x61) && (value <= 0x66)))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Converts one hex digit to its value; any other byte gives 0, so callers must check with
    /// IsHexDigit first.
    /// </summary>
    internal static int HexDigitValue(int value)
    {
      if (value >= 0x30 && value <= 0x39)
      {
        return value - 0x30;
      }

      if (value >= 0x41 && value <= 0x46)
      {
        return value - 0x41 + 10;
      }

      if (value >= 0x61 && value <= 0x66)
      {
        return value - 0x61 + 10;
      }
      return 0;
    }

    /// <summary>
    /// Maps a bare keyword in buffer[0..length) to its token type by exact byte match; any
    /// unmatched word, including an empty one, gives OtherKeyword.
    /// </summary>
    internal static PdfStreamTokenKind GetKeywordType(byte[] buffer, int length)
    {
      if (length > 0)
      {
        switch (buffer[0])
        {
          case 0x52: // R
            if ((length == 1) && (buffer[0] == 0x52))
            {
              return PdfStreamTokenKind.Reference;
            }
            break;
          case 0x74: // t
            if ((length == 4) && (buffer[0] == 0x74) && (buffer[1] == 0x72) && (buffer[2] == 0x75) && (buffer[3] == 0x65))
            {
              return PdfStreamTokenKind.True;
            }
            if ((length == 7) && (buffer[0] == 0x74) && (buffer[1] == 0x72) && (buffer[2] == 0x61) && (buffer[3] == 0x69) && (buffer[4] == 0x6c) && (buffer[5] == 0x65) && (buffer[6] == 0x72))
            {
              return PdfStreamTokenKind.Trailer;
            }
            break;
          case 0x66: // f
            if ((length == 5) && (buffer[0] == 0x66) && (buffer[1] == 0x61) && (buffer[2] == 0x6c) && (buffer[3] == 0x73) && (buffer[4] == 0x65))
            {
              return PdfStreamTokenKind.False;
            }
            break;
          case 0x6e: // n
            if ((length == 4) && (buffer[0] == 0x6e) && (buffer[1] == 0x75) && (buffer[2] == 0x6c) && (buffer[3] == 0x6c))
            {
              return PdfStreamTokenKind.Null;
            }
            break;
          case 0x6F: // o
            if ((length == 3) && (buffer[0] == 0x6F) && (buffer[1] == 0x62) && (buffer[2] == 0x6A))
            {
              return PdfStreamTokenKind.Obj;
            }
            break;
          case 0x65: // e
            if ((length == 6) && (buffer[0] == 0x65) && (buffer[1] == 0x6E) && (buffer[2] == 0x64) && (buffer[3] == 0x6F) && (buffer[4] == 0x62) && (buffer[5] == 0x6A))
            {
              return PdfStreamTokenKind.EndObj;
            }
            if ((length == 9) && (buffer[0] == 0x65) && (buffer[1] == 0x6E) && (buffer[2] == 0x64) && (buffer[3] == 0x73) && (buffer[4] == 0x74) && (buffer[5] == 0x72) && (buffer[6] == 0x65) && (buffer[7] == 0x61) && (buffer[8] == 0x6D))
            {
              return PdfStreamTokenKind.EndStream;
            }
            break;
          case 0x73: // s
            if ((length == 6) && (buffer[0] == 0x73) && (buffer[1] == 0x74) && (buffer[2] == 0x72) && (buffer[3] == 0x65) && (buffer[4] == 0x61) && (buffer[5] == 0x6D))
            {
              return PdfStreamTokenKind.Stream;
            }
            if ((length == 9) && (buffer[0] == 0x73) && (buffer[1] == 0x74) && (buffer[2] == 0x61) && (buffer[3] == 0x72) && (buffer[4] == 0x74) && (buffer[5] == 0x78) && (buffer[6] == 0x72) && (buffer[7] == 0x65) && (buffer[8] == 0x66))
            {
              return PdfStreamTokenKind.StartXref;
            }
            break;
          case 0x78: // x
            if ((length == 4) && (buffer[0] == 0x78) && (buffer[1] == 0x72) && (buffer[2] == 0x65) && (buffer[3] == 0x66))
            {
              return PdfStreamTokenKind.Xref;
            }
            break;
        }
      }
      return PdfStreamTokenKind.OtherKeyword;
    }

    /// <summary>
    /// Skips whitespace and leaves the stream at the first non-whitespace byte, or at end of
    /// stream.
    /// </summary>
    internal void SkipWhitespace()
    {
      int value;
      bool isWhiteSpace;
      do
      {
        value = stream.ReadByte();
        isWhiteSpace = PdfSyntax.IsWhitespace(value);
      } while (isWhiteSpace);
      if (value != -1)
      {
        stream.Seek(-1L, SeekOrigin.Current);
      }
    }

    /// <summary>
    /// Skips a comment up to and including the first CR or LF, or to end of stream.
    /// </summary>
    internal void SkipComment()
    {
      int value;
      do
      {
        value = stream.ReadByte();
        switch (value)
        {
          case 0x0A:
          case 0x0D:
            return;
        }
      } while (value != -1);
    }

    /// <summary>
    /// Reads an optional sign or digit, then digits, then an optional '.' and fraction digits. The
    /// first non-number byte is pushed back. A leading '.' or any '.' turns the type into
    /// Real. If the first byte is not part of a number, it is pushed back and 0 is returned.
    /// </summary>
    internal int ReadNumber(byte[] buffer, out PdfStreamTokenKind tokenType)
    {
      int length = 0;
      tokenType = PdfStreamTokenKind.Integer;
      bool hasFraction = false;
      bool hasInteger = false;
      int value = this.stream.ReadByte();
      if (value != -1)
      {
        switch (value)
        {
          case 0x2E:
            buffer[length++] = (byte)value;
            tokenType = PdfStreamTokenKind.Real;
            hasFraction = true;
            break;
          case 0x2D:
          case 0x2B:
          case 0x30:
          case 0x31:
          case 0x32:
          case 0x33:
          case 0x34:
          case 0x35:
          case 0x36:
          case 0x37:
          case 0x38:
          case 0x39:
            buffer[length++] = (byte)value;
            hasInteger = true;
            break;
          default:
            this.stream.Seek(-1L, SeekOrigin.Current);
            break;
        }
      }

      if (hasInteger)
      {
        bool done = false;
        // Reading stops when the buffer is full, so a longer number is cut off and its remaining
        // digits stay in the stream.
        while (length < buffer.Length)
        {
          value = this.stream.ReadByte();
          if (value != -1)
          {
            if (value == 0x2E)
            {
              buffer[length++] = (byte)value;
              tokenType = PdfStreamTokenKind.Real;
              hasFraction = true;
              done = true;
            }
            else if (value >= 0x30 && value <= 0x39)
            {
              buffer[length++] = (byte)value;
            }
            else
            {
              this.stream.Seek(-1L, SeekOrigin.Current);
              done = true;
            }
          }
          else
          {
            done = true;
          }
          if (done)
          {
            break;
          }
        }
      }

      if (hasFraction)
      {
        bool done = false;
        while (length < buffer.Length)
        {
          value = this.stream.ReadByte();
          if (value != -1)
          {
            if (value >= 0x30 && value <= 0x39)
            {
              buffer[length++] = (byte)value;
            }
            else
            {
              this.stream.Seek(-1L, SeekOrigin.Current);
              done = true;
            }
          }
          else
          {
            done = true;
          }
          if (done)
          {
            break;
          }
        }
      }
      return length;
    }

    /// <summary>
    /// Reads a name after '/' up to whitespace or a delimiter, which is left in the stream. #XX
    /// decodes to one byte, for example "#41" gives 0x41.
    /// </summary>
    internal int ReadName(byte[] buffer)
    {
      int length = 0;
      bool done = false;
      while (length < buffer.Length)
      {
        int value = this.stream.ReadByte();
        switch (value)
        {
          case -1:
            done = true;
            break;
          case 0:
          case 0x09:
          case 0x0A:
          case 0x20:
          case 0x0C:
          case 0x0D:
            this.stream.Seek(-1L, SeekOrigin.Current);
            done = true;
            break;
          case 0x25:
          case 0x28:
          case 0x29:
          case 0x2F:
          case 0x3C:
          case 0x3E:
          case 0x5B:
          case 0x5D:
          case 0x7B:
          case 0x7D:
            this.stream.Seek(-1L, SeekOrigin.Current);
            done = true;
            break;
          case 0x23:
            int high = 0;
            value = this.stream.ReadByte();
            switch (value)
            {
              case -1:
                done = true;
                break;
              case 0x30:
              case 0x31:
              case 0x32:
              case 0x33:
              case 0x34:
              case 0x35:
              case 0x36:
              case 0x37:
              case 0x38:
              case 0x39:
                high = (value - 0x30) << 4;
                break;
              case 0x41:
              case 0x42:
              case 0x43:
              case 0x44:
              case 0x45:
              case 0x46:
                high = ((value - 0x41) + 10) << 4;
                break;
              case 0x61:
              case 0x62:
              case 0x63:
              case 0x64:
              case 0x65:
              case 0x66:
                high = ((value - 0x61) + 10) << 4;
                break;
              default:
                // A '#' not followed by a hex digit is dropped and the name ends there.
                this.stream.Seek(-1L, SeekOrigin.Current);
                done = true;
                break;
            }

            if (!done)
            {
              value = this.stream.ReadByte();
              switch (value)
              {
                case -1:
                  // If the stream ends after one hex digit, the byte keeps the high nibble only;
                  // for example "#4" gives 0x40.
                  buffer[length++] = (byte)high;
                  done = true;
                  break;
                case 0x30:
                case 0x31:
                case 0x32:
                case 0x33:
                case 0x34:
                case 0x35:
                case 0x36:
                case 0x37:
                case 0x38:
                case 0x39:
                  value = value - 0x30;
                  break;
                case 0x41:
                case 0x42:
                case 0x43:
                case 0x44:
                case 0x45:
                case 0x46:
                  value = value - 0x41 + 10;
                  break;
                case 0x61:
                case 0x62:
                case 0x63:
                case 0x64:
                case 0x65:
                case 0x66:
                  value = value - 0x61 + 10;
                  break;
                default:
                  this.stream.Seek(-1L, SeekOrigin.Current);
                  done = true;
                  break;
              }
              if (!done)
              {
                buffer[length++] = (byte)(high + value);
              }
            }
            break;
          default:
            buffer[length++] = (byte)value;
            break;
        }
        if (done)
        {
          break;
        }
      }

      return length;
    }

    /// <summary>
    /// Reads a literal string after '('. Balanced inner parentheses are kept, and the closing ')'
    /// at depth 0 ends the string. Returns the byte count.
    /// </summary>
    internal int ReadLiteralString(byte[] buffer)
    {
      int position = 0;
      int length = 0;
      int depth = 1;
      int octal = 0;
      int value = 0;
      // When the buffer fills first, length stays 0 even though bytes were written.
      while (position < buffer.Length)
      {
        value = this.stream.ReadByte();
        switch (value)
        {
          case -1:
            length = position;
            position = buffer.Length;
            break;
          case 0x28: /* ( */
            depth++;
            buffer[position++] = (byte)value;
            break;
          case 0x29: /* ) */
            depth--;
            if (depth == 0)
            {
              length = position;
              position = buffer.Length;
            }
            else
            {
              buffer[position++] = (byte)value;
            }
            break;
          case 0x5C: /* \ */
            value = this.stream.ReadByte();
            switch (value)
            {
              case -1:
                length = position;
                position = buffer.Length;
                break;
              // A backslash before an end of line continues the line: LF, CR or CRLF is dropped.
              case 0x0A:
                break;
              case 0x0D:
                value = this.stream.ReadByte();
                if (value != 0x0A && value != -1)
                {
                  this.stream.Seek(-1L, SeekOrigin.Current);
                }
                break;
              case 0x6E: /* n */
                buffer[position++] = 0x0A;
                break;
              case 0x72: /* r */
                buffer[position++] = 0x0D;
                break;
              case 0x74: /* t */
                buffer[position++] = 0x09;
                break;
              case 0x62: /* b */
                buffer[position++] = 0x08;
                break;
              case 0x66: /* f */
                buffer[position++] = 0x0C;
                break;
              case 0x5C: /* \ */
                buffer[position++] = 0x5C;
                break;
              case 0x28: /* ( */
                buffer[position++] = 0x28; // (
                break;
              case 0x29: /* ) */
                buffer[position++] = 0x29; // )
                break;
              case 0x30:
              case 0x31:
              case 0x32:
              case 0x33:
              case 0x34:
              case 0x35:
              case 0x36:
              case 0x37:
              case 0x38:
              case 0x39:
                // Octal escape of up to three digits. This also accepts '8' and '9', and values
                // over 255 are cut to a byte; for example "\101" gives 0x41.
                octal = value - 0x30;
                value = this.stream.ReadByte();
                if (value >= 0x30 && value <= 0x39)
                {
                  octal = (octal * 8) + (value - 0x30);
                  value = this.stream.ReadByte();
                  if (value >= 0x30 && value <= 0x39)
                  {
                    octal = (octal * 8) + (value - 0x30);
                  }
                  else
                  {
                    if (value != -1)
                      this.stream.Seek(-1L, SeekOrigin.Current);
                  }
                }
                else
                {
                  if (value != -1)
                    this.stream.Seek(-1L, SeekOrigin.Current);
                }
                buffer[position++] = (byte)octal;
                break;
              // An unknown escape keeps the following byte and drops the backslash.
              default:
                buffer[position++] = (byte)value;
                break;
            }
            break;
          default:
            buffer[position++] = (byte)value;
            break;
        }
      }
      return length;
    }

    /// <summary>
    /// Reads a hex string after '&lt;' until '&gt;'. Whitespace is skipped and other bytes are
    /// ignored. Each pair of digits forms a byte, and an odd final digit is dropped.
    /// </summary>
    internal int ReadHexString(byte[] buffer)
    {
      int position = 0;
      int length = 0;
      bool hasHighNibble = false;
      int high = 0;

      while (position < buffer.Length)
      {
        int value = this.stream.ReadByte();
        switch (value)
        {
          case 0:
          case 0x09:
          case 0x0A:
          case 0x0C:
          case 0x0D:
          case 0x20:
            break;
          case 0x3E:
            length = position;
            position = buffer.Length;
            break;
          case -1:
            length = position;
            position = buffer.Length;
            break;
          case 0x30:
          case 0x31:
          case 0x32:
          case 0x33:
          case 0x34:
          case 0x35:
          case 0x36:
          case 0x37:
          case 0x38:
          case 0x39:
          case 0x41:
          case 0x42:
          case 0x43:
          case 0x44:
          case 0x45:
          case 0x46:
          case 0x61:
          case 0x62:
          case 0x63:
          case 0x64:
          case 0x65:
          case 0x66:
            if (hasHighNibble)
            {
              buffer[position] = (byte)((high * 16) + HexDigitValue(value));
              position++;
            }
            else
            {
              high = HexDigitValue(value);
            }
            hasHighNibble = !hasHighNibble;
            break;
        }
      }
      return length;
    }

    /// <summary>
    /// Returns the next token: its bytes go into the buffer, the return value is the byte count and
    /// tokenType is the kind. Whitespace and comments are skipped before the token.
    /// </summary>
    internal int ReadToken(byte[] buffer, out PdfStreamTokenKind tokenType)
    {
      int length = 0;
      int value = 0;
      bool reading = true;

      while (reading)
      {
        value = this.stream.ReadByte();
        switch (value)
        {
          case -1: // eof
            tokenType = PdfStreamTokenKind.EndOfFile;
            return length;
          case 0:
          case 0x0D:
          case 0x0A:
          case 0x0C:
          case 0x09:
          case 0x20:
            SkipWhitespace();
            break;
          case 0x25: // %
            SkipComment();
            break;
          case 0x2F: // /
            length = ReadName(buffer);
            tokenType = PdfStreamTokenKind.Name;
            return length;
          case 0x28: // (
            length = ReadLiteralString(buffer);
            tokenType = PdfStreamTokenKind.String;
            return length;
          case 0x29: // )
            tokenType = PdfStreamTokenKind.Invalid;
            reading = false;
            break;
          case 0x3C: // <
            // "<<" is a dictionary start; a single '<' starts a hex string, so the byte that
            // followed is pushed back.
            value = this.stream.ReadByte();
            if (value == 0x3C)
            {
              tokenType = PdfStreamTokenKind.DictionaryStart;
            }
            else
            {
              this.stream.Seek(-1L, SeekOrigin.Current);
              length = ReadHexString(buffer);
              tokenType = PdfStreamTokenKind.String;
            }
            return length;
          case 0x3E: // >
            value = this.stream.ReadByte();
            // ">>" is a dictionary end. A single '>' gives Invalid with -1 and consumes the
            // following byte without pushing it back.
            if (value == 0x3E)
            {
              tokenType = PdfStreamTokenKind.DictionaryEnd;
              return length;
            }
            else
            {
              tokenType = PdfStreamTokenKind.Invalid;
              reading = false;
            }
            break;
          case 0x5B: // [
            tokenType = PdfStreamTokenKind.ArrayStart;
            return length;
          case 0x5D: // ]
            tokenType = PdfStreamTokenKind.ArrayEnd;
            return length;
          case 0x7B: // {
            tokenType = PdfStreamTokenKind.ProcedureStart;
            return length;
          case 0x7D: // }
            tokenType = PdfStreamTokenKind.ProcedureEnd;
            return length;
          case 0x2B:
          case 0x2D:
          case 0x2E:
          case 0x30:
          case 0x31:
          case 0x32:
          case 0x33:
          case 0x34:
          case 0x35:
          case 0x36:
          case 0x37:
          case 0x38:
          case 0x39:
            // The first byte is pushed back so ReadNumber can read the sign, dot or digit itself.
            this.stream.Seek(-1L, SeekOrigin.Current);
            length = ReadNumber(buffer, out tokenType);
            return length;
          default:
            this.stream.Seek(-1L, SeekOrigin.Current);
            length = ReadName(buffer);
            tokenType = GetKeywordType(buffer, length);
            return length;
        }
      }

      // A stray ')' or single '>' yields Invalid with a length of -1.
      tokenType = PdfStreamTokenKind.Invalid;
      return -1;
    }
  }
}
