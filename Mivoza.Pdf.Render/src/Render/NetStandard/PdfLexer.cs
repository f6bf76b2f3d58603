/*
 * Splits a PDF byte stream into tokens. ReadToken is the entry point: it skips whitespace and
 * comments, then dispatches on the first byte to ReadName, ReadString, ReadHexString or
 * ReadNumber. Each of these fills a caller-supplied buffer and returns how many bytes it holds.
 * All readers share the stream position. Whenever a reader reads one byte past its token, it steps
 * back with Seek(-1) so the next read sees that byte again. The buffer length caps every token:
 * depending on the reader, bytes beyond it stay in the stream or are dropped.
 */
using Mivoza.Pdf.Core;
using System.IO;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class PdfLexer
	{
		/// <summary>
		/// The stream must support seeking relative to the current position, because every reader
		/// pushes back single bytes this way.
		/// </summary>
		private PdfStream stream;

		internal PdfLexer(PdfStream stream)
		{
			this.stream = stream;
		}

		/// <summary>
		/// Tests the ASCII ranges '0'-'9', 'A'-'F' and 'a'-'f'.
		/// </summary>
		internal static bool IsHexDigit(int c)
		{
			return (c >= 48 && c <= 57) || 
				(c >= 65 && c <= 70) || 
					(c >= 97 && c <= 102);
		}

		/// <summary>
		/// Converts one hex digit to 0..15. Example: 'c' (99) gives 99 - 97 + 10 = 12. Any other
		/// value gives 0, which cannot be told apart from the result for '0'.
		/// </summary>
		internal static int HexValue(int c)
		{
			if (c >= 48 && c <= 57)
			{
				return c - 48;
			}
			else if (c >= 65 && c <= 70)
			{
				return c - 65 + 10;
			}
			if ((c >= 97 && c <= 102))
			{
				return c - 97 + 10;
			}
			return 0x00;
		}

		/// <summary>
		/// Maps the keyword bytes read by ReadName to a token kind; anything unrecognised,
		/// including an empty buffer, returns Keyword.
		/// </summary>
		internal static PdfTokenKind GetKeyword(byte[] buffer, int length)
		{
			if (length > 0)
			{
				// The first byte narrows the candidates. Each case then requires an exact length
				// and every byte to match, so a prefix or a longer word falls through to Keyword.
				switch (buffer[0])
				{
					case 82:
						if (length == 1 && buffer[0] == 82)
						{
							return PdfTokenKind.Reference;
						}
						break;
					case 116:
						if (length == 4 &&
							buffer[0] == 116 && buffer[1] == 114 && buffer[2] == 117 && buffer[3] == 101)
						{
							return PdfTokenKind.True;
						}
						else if (length == 7 &&
							buffer[0] == 116 && buffer[1] == 114 && buffer[2] == 97 &&
							buffer[3] == 105 && buffer[4] == 108 &&
							buffer[5] == 101 && buffer[6] == 114)
						{
							return PdfTokenKind.Trailer;
						}
						break;
					case 102:
						if (length == 5 &&
							buffer[0] == 102 && buffer[1] == 97 && buffer[2] == 108 && buffer[3] == 115 &&
							buffer[4] == 101)
						{
							return PdfTokenKind.False;
						}
						break;
					case 110:
						if (length == 4 &&
							buffer[0] == 110 && buffer[1] == 117 && buffer[2] == 108 && buffer[3] == 108)
						{
							return PdfTokenKind.Null;
						}
						break;
					case 111:
						if (length == 3 &&
							buffer[0] == 111 && buffer[1] == 98 && buffer[2] == 106)
						{
							return PdfTokenKind.Obj;
						}
						break;
					case 101:
						if (length == 6 &&
							buffer[0] == 101 && buffer[1] == 110 && buffer[2] == 100 &&
							buffer[3] == 111 && buffer[4] == 98 && buffer[5] == 106)
						{
							return PdfTokenKind.EndObj;
						}
						else if (length == 9 &&
							buffer[0] == 101 && buffer[1] == 110 && buffer[2] == 100 &&
							buffer[3] == 115 && buffer[4] == 116 && buffer[5] == 114 &&
							buffer[6] == 101 && buffer[7] == 97 && buffer[8] == 109)
						{
							return PdfTokenKind.EndStream;
						}
						break;
					case 115:
						if (length == 6 &&
							buffer[0] == 115 && buffer[1] == 116 && buffer[2] == 114 &&
							buffer[3] == 101 && buffer[4] == 97 && buffer[5] == 109)
						{
							return PdfTokenKind.Stream;
						}
						else if (length == 9 &&
							buffer[0] == 115 && buffer[1] == 116 && buffer[2] == 97 &&
							buffer[3] == 114 && buffer[4] == 116 && buffer[5] == 120 &&
							buffer[6] == 114 && buffer[7] == 101 && buffer[8] == 102)
						{
							return PdfTokenKind.StartXref;
						}
						break;
					case 120:
						if (length == 4 &&
							buffer[0] == 120 && buffer[1] == 114 && buffer[2] == 101 &&
							buffer[3] == 102)
						{
							return PdfTokenKind.Xref;
						}
						break;
				}
			}
			return PdfTokenKind.Keyword;
		}

		internal void SkipWhitespace()
		{
			int b;
			bool condition;
			do
			{
				// Reads until the first non-whitespace byte, which has been consumed by the time
				// the loop ends.
				b = stream.ReadByte();
				condition = PdfUtils.IsWhitespace(b);
			}
            while (condition);

            // At end of stream nothing was consumed, so stepping back would land on the last real
            // byte again; the -1 check prevents that.
            if (b != -1)
                stream.Seek(-1, SeekOrigin.Current);
        }

		internal void SkipComment()
		{
			int c;
			do
			{
				c = stream.ReadByte();
				// A line feed ends the comment at once, and the loop condition ends it on a
				// carriage return. In a CR LF pair the LF therefore remains and is later skipped
				// as whitespace.
				if (c == 0x0a)
				{
					break;
				}
			}
			while (c != 0x0d && c != -1);
		}

		/// <summary>
		/// Copies the textual form of a number into buffer and returns its length. Starts as
		/// Integer and switches to Real once a '.' is seen; a byte that cannot start
		/// a number is pushed back and 0 is returned.
		/// </summary>
		internal int ReadNumber(byte[] buffer, out PdfTokenKind token)
		{
			int bufferIndex = 0;
			token = PdfTokenKind.Integer;

			bool isReal = false;
			bool isNumber = false;

			// The first byte decides the path: '.' goes straight to the fraction loop, a sign or
			// digit goes to the integer loop, and anything else is pushed back.
			int charIndex = this.stream.ReadByte();
			if (charIndex != -1)
			{
				switch (charIndex)
				{
					case '.':
						buffer[bufferIndex++] = (byte)charIndex;
						token = PdfTokenKind.Real;
						isReal = true;
						break;
					case '+':
					case '-':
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
						buffer[bufferIndex++] = (byte)charIndex;
						isNumber = true;
						break;
					default:
						this.stream.Seek(-1, SeekOrigin.Current);
						break;
				}
			}

			if (isNumber)
			{
				var done = false;
				// Integer part: digits and sign bytes are collected wherever they appear. A '.'
				// hands over to the fraction loop, and any other byte is pushed back.
				while (bufferIndex < buffer.Length)
				{
					charIndex = this.stream.ReadByte();
					if (charIndex != -1)
					{
						switch (charIndex)
						{
							case '.':
								buffer[bufferIndex++] = (byte)charIndex;
								token = PdfTokenKind.Real;
								isReal = true;
								done = true;
								break;
							case '+':
							case '-':
								buffer[bufferIndex++] = (byte)charIndex;
								break;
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
								buffer[bufferIndex++] = (byte)charIndex;
								break;
							default:
								this.stream.Seek(-1, SeekOrigin.Current);
								done = true;
								break;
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

			// Fraction part: digits are appended, a '-' is consumed but not stored, and the first
			// other byte is pushed back. Example: "-3.25 " gives the five bytes "-3.25" with token
			// Real and leaves the space unread.
			if (isReal)
			{
				var done = false;
				while (bufferIndex < buffer.Length)
				{
					charIndex = this.stream.ReadByte();
					if (charIndex != -1)
					{
						if (charIndex != '-')
                        {
                            if (charIndex < '0' || charIndex > '9')
                            {
                                this.stream.Seek(-1, SeekOrigin.Current);
                                done = true;
                            }
                            else
                                buffer[bufferIndex++] = (byte)charIndex;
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

			// When the buffer fills, both loops stop without reading further, so the rest of a
			// long number stays in the stream.
			return bufferIndex;
		}

		/// <summary>
		/// Collects name or keyword bytes, after the caller has consumed any leading '/'. It stops
		/// at end of stream, or at whitespace, a delimiter or '%', which is pushed back.
		/// </summary>
		internal int ReadName(byte[] buffer)
		{
			int bufferIndex = 0;
			var done = false;
			while (bufferIndex < buffer.Length)
			{
				var c = this.stream.ReadByte();
                switch (c)
                {
                    case -1:
                        done = true;
                        break;
                    case 0x00:
                    case 0x09:
                    case 0x0a:
                    case 0x0c:
                    case 0x0d:
                    case 0x20:
                    case '%':
                    case '(':
                    case ')':
                    case '/':
                    case '<':
                    case '>':
                    case '[':
                    case ']':
                    case '{':
                    case '}':
                        this.stream.Seek(-1, SeekOrigin.Current);
                        done = true;
                        break;
                    // A '#' followed by two hex digits decodes to one byte. Example: "#41" gives
                    // high = 4 << 4 = 64 and low = 1, so byte 65 is stored.
                    case '#':
                        {
                            var valid = true;
                            int high = -1;
                            int low = -1;
                            c = this.stream.ReadByte();
                            switch (c)
                            {
                                case -1:
                                    PutByte(buffer, ref bufferIndex, (byte)'#');
                                    PutByte(buffer, ref bufferIndex, (byte)c);
                                    done = true;
                                    break;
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
                                    high = (c - '0') << 4;
                                    break;
                                case 'a':
                                case 'b':
                                case 'c':
                                case 'd':
                                case 'e':
                                case 'f':
                                    high = (c - 'a' + 0xa) << 4;
                                    break;
                                case 'A':
                                case 'B':
                                case 'C':
                                case 'D':
                                case 'E':
                                case 'F':
                                    high = (c - 'A' + 0xa) << 4;
                                    break;
                                // If the byte after '#' is not a hex digit, '#' and that byte are
                                // stored as they are and no second digit is read.
                                default:
                                    PutByte(buffer, ref bufferIndex, (byte)'#');
                                    PutByte(buffer, ref bufferIndex, (byte)c);
                                    valid = false;
                                    break;
                            }
                            if (done)
                            {
                                break;
                            }
                            if (valid)
                            {
                                var d1 = this.stream.ReadByte();
                                switch (d1)
                                {
                                    case -1:
                                        PutByte(buffer, ref bufferIndex, (byte)'#');
                                        PutByte(buffer, ref bufferIndex, (byte)c);
                                        done = true;
                                        break;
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
                                        low = d1 - '0';
                                        break;
                                    case 'a':
                                    case 'b':
                                    case 'c':
                                    case 'd':
                                    case 'e':
                                    case 'f':
                                        low = d1 - 'a' + 0xa;
                                        break;
                                    case 'A':
                                    case 'B':
                                    case 'C':
                                    case 'D':
                                    case 'E':
                                    case 'F':
                                        low = d1 - 'A' + 0xa;
                                        break;
                                    // If only the second byte is not a hex digit, all three bytes
                                    // read are stored literally.
                                    default:
                                        PutByte(buffer, ref bufferIndex, (byte)'#');
                                        PutByte(buffer, ref bufferIndex, (byte)c);
                                        PutByte(buffer, ref bufferIndex, (byte)d1);
                                        break;
                                }
                            }
                            // The decoded byte is written only when both digits parsed and the
                            // stream did not end inside the escape.
                            if (!done && high != -1 && low != -1)
                            {
                                PutByte(buffer, ref bufferIndex, (byte)(high + low));
                            }
                        }
                        break;
                    default:
                        // The loop condition guarantees room for this one byte. Escape output goes
                        // through PutByte instead, because one pass can add up to three bytes.
                        buffer[bufferIndex++] = (byte)c;
                        break;
                }
				if (done)
				{
					break;
				}
			}

			return bufferIndex;
		}

		/// <summary>
		/// Writes only while there is room. Bytes that do not fit are dropped silently, and the
		/// index stays at the buffer length.
		/// </summary>
		private static void PutByte(byte[] buffer, ref int index, byte value)
		{
			if (index < buffer.Length)
			{
				buffer[index++] = value;
			}
		}

		/// <summary>
		/// Reads a literal string body after the caller has consumed the opening '('. nesting
		/// starts at 1 for that parenthesis, so balanced inner pairs are kept as text and only the
		/// ')' that brings it to 0 ends the string. The result is set only at that ')' or at end of
		/// stream, so if the buffer fills first the method returns 0.
		/// </summary>
		internal int ReadString(byte[] buffer)
		{
			int i = 0;
			int foundIndex = 0;
			var nesting = 1;
			var code = 0;
			var charIndex = 0;
			while (i < buffer.Length)
			{
				charIndex = this.stream.ReadByte();
				switch (charIndex)
				{
					case -1:
						foundIndex = i;
						// Setting i to the buffer length ends the while loop; continue jumps to
						// the loop check.
						i = buffer.Length;
						continue;
					case '(':
						nesting++;
						buffer[i++] = (byte)charIndex;
						continue;
					case ')':
						nesting--;
						if (nesting == 0)
						{
							foundIndex = i;
							i = buffer.Length;
							continue;
						}
						buffer[i++] = (byte)charIndex;
						continue;
					// Backslash escapes: a known letter maps to its control byte, an escaped
					// parenthesis or backslash is kept, and any other byte is kept without the
					// backslash.
					case '\\':
						charIndex = this.stream.ReadByte();
						switch (charIndex)
						{
							case -1:
                                foundIndex = i;
								i = buffer.Length;
                                continue;
                            // A backslash before an end of line joins the lines, so CR, LF or CR
                            // LF after it produce no byte. A byte that follows a lone CR is pushed
                            // back.
                            case '\r':
                                charIndex = this.stream.ReadByte();
                                if (charIndex != '\n' && charIndex != -1)
                                    this.stream.Seek(-1, SeekOrigin.Current);
                                continue;
                            case '\n':
								continue;
							case 'n':
								buffer[i++] = (byte)'\n';
								continue;
							case 'r':
								buffer[i++] = (byte)'\r';
								continue;
							case 't':
								buffer[i++] = (byte)'\t';
								continue;
							case 'b':
								buffer[i++] = (byte)'\b';
								continue;
							case 'f':
								buffer[i++] = (byte)'\f';
								continue;
							case '(':
								buffer[i++] = (byte)'(';
								continue;
							case ')':
								buffer[i++] = (byte)')';
								continue;
							case '\\':
								buffer[i++] = (byte)'\\';
								continue;
							// Up to three digit bytes form one code, each adding three bits.
							// Example: "\101" gives 1, then 1*8 + 0 = 8, then 8*8 + 1 = 65. A byte
							// that ends the run early is pushed back unless the stream ended.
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
								code = charIndex - '0';
								charIndex = this.stream.ReadByte();
								if (charIndex >= '0' && charIndex <= '9')
								{
									code = (code << 3) + (charIndex - '0');
									charIndex = this.stream.ReadByte();
									if (charIndex >= '0' && charIndex <= '9')
									{
										code = (code << 3) + (charIndex - '0');
									}
									else if (charIndex != -1)
                                        this.stream.Seek(-1, SeekOrigin.Current);
                                }
								else if (charIndex != -1)
                                    this.stream.Seek(-1, SeekOrigin.Current);
                                // The cast keeps only the low eight bits of code.
                                buffer[i++] = (byte)code;
								continue;
							default:
								buffer[i++] = (byte)charIndex;
								continue;
						}
					default:
						buffer[i++] = (byte)charIndex;
						continue;
				}
			}
			return foundIndex;
		}

		/// <summary>
		/// Reads a hex string body after '&lt;'. Whitespace and any byte that is not a hex digit
		/// are skipped. '&gt;' or end of stream sets the result; if the buffer fills first, the
		/// method returns 0.
		/// </summary>
		internal int ReadHexString(byte[] buffer)
		{
			int bufferIndex = 0;
			var foundIndex = 0;
			var valuePosition = false;
			int currentValue = 0;
			while (bufferIndex < buffer.Length)
			{
				var charIndex = this.stream.ReadByte();
				switch (charIndex)
				{
					case 0x00:
					case 0x09:
					case 0x0a:
					case 0x0c:
					case 0x0d:
					case 0x20:
						continue;
					case -1:
					case '>':
						foundIndex = bufferIndex;
						bufferIndex = buffer.Length;
						continue;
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
						// valuePosition flips on every digit: the first digit of a pair waits in
						// currentValue and the second completes the byte, so "<4 1>" yields 0x41.
						// A trailing unpaired digit is held but never written, so "<414>" yields
						// one byte.
						if (valuePosition)
						{
                            buffer[bufferIndex] = (byte)(currentValue * 16 + HexValue(charIndex));
							bufferIndex++;
						}
						else
						{
							currentValue = HexValue(charIndex);
						}
						valuePosition = !valuePosition;
						continue;
					default:
						continue;
				}
			}
			return foundIndex;
		}

		/// <summary>
		/// Returns the token length in buffer and its kind in token. Delimiter tokens leave the
		/// buffer untouched and return 0, end of stream returns 0 with EndOfFile, and a stray
		/// closing delimiter returns -1 with Error.
		/// </summary>
		internal int ReadToken(byte[] buffer, out PdfTokenKind token)
		{
			int foundIndex = 0;
			int charIndex = 0;
			var condition = true;
			while (condition)
			{
				charIndex = this.stream.ReadByte();
				switch (charIndex)
				{
					case  -1:
						token = PdfTokenKind.EndOfFile;
						return foundIndex;
					case 0x00:
					case 0x09:
					case 0x0c:
					case 0x0a:
					case 0x0d:
					case 0x20:
						// The first whitespace byte is already consumed; SkipWhitespace eats the
						// rest and the loop reads again.
						SkipWhitespace();
						continue;
					case '%':
						// Comments produce no token, so the token after a comment is returned by
						// this same call.
						SkipComment();
						continue;
					case '/':
						foundIndex = ReadName(buffer);
						token = PdfTokenKind.Name;
						return foundIndex;
					case '(':
						foundIndex = ReadString(buffer);
						token = PdfTokenKind.String;
						return foundIndex;
					// A ')' outside a string stops the loop and falls through to the Error result
					// at the end.
					case ')':
						token = PdfTokenKind.Error;
						condition = false;
						continue;
					case '<':
						charIndex = this.stream.ReadByte();
						switch (charIndex)
						{
							case '<':
								token = PdfTokenKind.DictionaryStart;
								return foundIndex;
							default:
								// The byte after a single '<' belongs to the hex string, so it is
								// pushed back. For "<>" the reader then meets '>' at once and
								// returns an empty string.
								this.stream.Seek(-1, SeekOrigin.Current);
								foundIndex = ReadHexString(buffer);
								token = PdfTokenKind.String;
								return foundIndex;
						}
					case '>':
						charIndex = this
							.stream.ReadByte();
						switch (charIndex)
						{
							case '>':
								token = PdfTokenKind.DictionaryEnd;
								return foundIndex;
							// A single '>' outside a hex string, like a stray ')', ends the loop
							// with Error and -1.
							default:
								token = PdfTokenKind.Error;
								condition = false;
								continue;
						}
                    case '[':
                        token = PdfTokenKind.ArrayStart;
                        return foundIndex;
                    case ']':
                        token = PdfTokenKind.ArrayEnd;
                        return foundIndex;
                    case '{':
                        token = PdfTokenKind.ProcedureStart;
                        return foundIndex;
                    case '}':
                        token = PdfTokenKind.ProcedureEnd;
                        return foundIndex;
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
						// The first byte is pushed back because ReadNumber decides between Integer
						// and Real from it.
						this.stream.Seek(-1, SeekOrigin.Current);
						foundIndex = ReadNumber(buffer, out token);
						return foundIndex;
					default:
						// Any other byte starts a bare word. It is read like a name and then
						// classified, so unknown words come back as Keyword.
						this.stream.Seek(-1, SeekOrigin.Current);
						foundIndex = ReadName(buffer);
						token = GetKeyword(buffer, foundIndex);
						return foundIndex;
				}
			}
			token = PdfTokenKind.Error;
			return -1;
		}
	}
}
