using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
	internal class PdfTokenizer
	{
		private PdfStream stream;

		internal PdfTokenizer(PdfStream stream)
		{
			this.stream = stream;
		}

		/// <summary>
		/// True for the ASCII hex digits 0-9, A-F and a-f. The unsigned subtraction turns each
		/// range test into one comparison.
		/// </summary>
		internal static bool IsHexDigit(int value)
		{
			if ((uint)(value - 48) <= 9u || (uint)(value - 65) <= 5u)
			{
				return true;
			}
			return (uint)(value - 97) <= 5u;
		}

		/// <summary>
		/// Converts a hex digit to its value, for example 'B' (66) gives 66 - 65 + 10 = 11. A
		/// non-hex input gives 0.
		/// </summary>
		internal static int HexDigitValue(int value)
		{
			if ((uint)(value - 48) <= 9u)
			{
				return value - 48;
			}
			if ((uint)(value - 65) <= 5u)
			{
				return value - 65 + 10;
			}
			if ((uint)(value - 97) <= 5u)
			{
				return value - 97 + 10;
			}
			return 0;
		}

		/// <summary>
		/// Compares the token bytes exactly, including length, against fixed ASCII keywords. An
		/// empty or unmatched token gives OtherKeyword.
		/// </summary>
		internal static PdfObjectTokenType GetKeywordType(byte[] buffer, int length)
		{
			if (length > 0)
			{
				int first = buffer[0];
				switch (first)
				{
				case 82:
					if (length == 1 && buffer[0] == 82)
					{
						return PdfObjectTokenType.Reference;
					}
					break;
				case 116:
					if (length == 4 && buffer[0] == 116 && buffer[1] == 114 && buffer[2] == 117 && buffer[3] == 101)
					{
						return PdfObjectTokenType.True;
					}
					if (length == 7 && buffer[0] == 116 && buffer[1] == 114 && buffer[2] == 97 && buffer[3] == 105 && buffer[4] == 108 && buffer[5] == 101 && buffer[6] == 114)
					{
						return PdfObjectTokenType.Trailer;
					}
					break;
				case 102:
					if (length == 5 && buffer[0] == 102 && buffer[1] == 97 && buffer[2] == 108 && buffer[3] == 115 && buffer[4] == 101)
					{
						return PdfObjectTokenType.False;
					}
					break;
				case 110:
					if (length == 4 && buffer[0] == 110 && buffer[1] == 117 && buffer[2] == 108 && buffer[3] == 108)
					{
						return PdfObjectTokenType.Null;
					}
					break;
				case 111:
					if (length == 3 && buffer[0] == 111 && buffer[1] == 98 && buffer[2] == 106)
					{
						return PdfObjectTokenType.Obj;
					}
					break;
				case 101:
					if (length == 6 && buffer[0] == 101 && buffer[1] == 110 && buffer[2] == 100 && buffer[3] == 111 && buffer[4] == 98 && buffer[5] == 106)
					{
						return PdfObjectTokenType.EndObj;
					}
					if (length == 9 && buffer[0] == 101 && buffer[1] == 110 && buffer[2] == 100 && buffer[3] == 115 && buffer[4] == 116 && buffer[5] == 114 && buffer[6] == 101 && buffer[7] == 97 && buffer[8] == 109)
					{
						return PdfObjectTokenType.EndStream;
					}
					break;
				case 115:
					if (length == 6 && buffer[0] == 115 && buffer[1] == 116 && buffer[2] == 114 && buffer[3] == 101 && buffer[4] == 97 && buffer[5] == 109)
					{
						return PdfObjectTokenType.Stream;
					}
					if (length == 9 && buffer[0] == 115 && buffer[1] == 116 && buffer[2] == 97 && buffer[3] == 114 && buffer[4] == 116 && buffer[5] == 120 && buffer[6] == 114 && buffer[7] == 101 && buffer[8] == 102)
					{
						return PdfObjectTokenType.StartXref;
					}
					break;
				case 120:
					if (length == 4 && buffer[0] == 120 && buffer[1] == 114 && buffer[2] == 101 && buffer[3] == 102)
					{
						return PdfObjectTokenType.Xref;
					}
					break;
				}
			}
			return PdfObjectTokenType.OtherKeyword;
		}

		/// <summary>
		/// Skips bytes while PdfSyntaxHelper.IsWhitespace accepts them, then steps back one byte
		/// so the next read sees the first rejected byte. At end of stream nothing is stepped back.
		/// </summary>
		internal void SkipWhitespace()
		{
			int current;
			do
			{
				current = this.stream.ReadByte();
			}
			while (PdfSyntaxHelper.IsWhitespace(current));
			if (current != -1)
			{
				this.stream.Seek(-1L, SeekOrigin.Current);
			}
		}

		/// <summary>
		/// Skips to the end of the line. It stops after LF, CR or end of stream, so for CRLF the LF
		/// is left in the stream.
		/// </summary>
		internal void SkipToEndOfLine()
		{
			int current;
			do
			{
				current = this.stream.ReadByte();
				if (current == 10)
				{
					break;
				}
			}
			while (current != 13 && current != -1);
		}

		/// <summary>
		/// Reads a numeric token. It returns the number of bytes written; the token type becomes
		/// Real once a '.' is seen. If the first byte is not numeric, it is pushed back
		/// and 0 is returned.
		/// </summary>
		internal int ReadNumber(byte[] buffer, out PdfObjectTokenType tokenType)
		{
			int count = 0;
			tokenType = PdfObjectTokenType.Integer;
			bool isReal = false;
			bool isInteger = false;
			int current = this.stream.ReadByte();
			if (current != -1)
			{
				switch (current)
				{
				case 46:
					buffer[count++] = (byte)current;
					tokenType = PdfObjectTokenType.Real;
					isReal = true;
					break;
				case 43:
				case 45:
				case 48:
				case 49:
				case 50:
				case 51:
				case 52:
				case 53:
				case 54:
				case 55:
				case 56:
				case 57:
					buffer[count++] = (byte)current;
					isInteger = true;
					break;
				default:
					this.stream.Seek(-1L, SeekOrigin.Current);
					break;
				}
			}
			if (isInteger)
			{
				bool done = false;
				while (count < buffer.Length)
				{
					current = this.stream.ReadByte();
					if (current != -1)
					{
						switch (current)
						{
						case 46:
							buffer[count++] = (byte)current;
							tokenType = PdfObjectTokenType.Real;
							done = (isReal = true);
							break;
						// A sign is accepted anywhere within the integer part, not only at the
						// start.
						case 43:
						case 45:
							buffer[count++] = (byte)current;
							break;
						case 48:
						case 49:
						case 50:
						case 51:
						case 52:
						case 53:
						case 54:
						case 55:
						case 56:
						case 57:
							buffer[count++] = (byte)current;
							break;
						default:
							this.stream.Seek(-1L, SeekOrigin.Current);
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
			if (isReal)
			{
				bool done = false;
				while (count < buffer.Length)
				{
					current = this.stream.ReadByte();
					if (current != -1)
					{
						// A '-' in the fractional part is read and dropped: it is neither stored
						// nor treated as the end of the token.
						if (current != 45)
						{
							if ((uint)(current - 48) <= 9u)
							{
								buffer[count++] = (byte)current;
							}
							else
							{
								this.stream.Seek(-1L, SeekOrigin.Current);
								done = true;
							}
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
			return count;
		}

		/// <summary>
		/// Reads name bytes up to whitespace, a delimiter or end of stream. The delimiter is pushed
		/// back. #xx is decoded to one byte, for example "#2F" gives 2*16 + 15 = 47.
		/// </summary>
		internal int ReadName(byte[] buffer)
		{
			int count = 0;
			bool done = false;
			while (count < buffer.Length)
			{
				int current = this.stream.ReadByte();
				switch (current)
				{
				case -1:
					done = true;
					break;
				case 0:
				case 9:
				case 10:
				case 12:
				case 13:
				case 32:
				case 37:
				case 40:
				case 41:
				case 47:
				case 60:
				case 62:
				case 91:
				case 93:
				case 123:
				case 125:
					this.stream.Seek(-1L, SeekOrigin.Current);
					done = true;
					break;
				case 35:
					{
						bool readSecond = true;
						int high = -1;
						int low = -1;
						int first = this.stream.ReadByte();
						if (first == -1)
						{
							// This branch also appends (byte)-1, which is 255. AppendByte drops
							// any byte that would not fit in the buffer.
							AppendByte(buffer, ref count, 35);
							AppendByte(buffer, ref count, (byte)first);
							done = true;
						}
						else if (IsHexDigit(first))
						{
							high = HexDigitValue(first) << 4;
						}
						else
						{
							// When the byte after '#' is not hex, the '#' and that byte are kept
							// as they are and no second byte is read.
							AppendByte(buffer, ref count, 35);
							AppendByte(buffer, ref count, (byte)first);
							readSecond = false;
						}
						if (done)
						{
							break;
						}
						if (readSecond)
						{
							int second = this.stream.ReadByte();
							if (second == -1)
							{
								AppendByte(buffer, ref count, 35);
								AppendByte(buffer, ref count, (byte)first);
								done = true;
							}
							else if (IsHexDigit(second))
							{
								low = HexDigitValue(second);
							}
							else
							{
								AppendByte(buffer, ref count, 35);
								AppendByte(buffer, ref count, (byte)first);
								AppendByte(buffer, ref count, (byte)second);
							}
						}
						if (!done && high != -1 && low != -1)
						{
							AppendByte(buffer, ref count, (byte)(high + low));
						}
					}
					break;
				default:
					buffer[count++] = (byte)current;
					break;
				}
				if (done)
				{
					break;
				}
			}
			return count;
		}

		/// <summary>
		/// Writes a byte only if there is room; once the buffer is full, further bytes are dropped
		/// without error.
		/// </summary>
		private static void AppendByte(byte[] buffer, ref int count, byte value)
		{
			if (count < buffer.Length)
			{
				buffer[count++] = value;
			}
		}

		/// <summary>
		/// Reads a literal string after its opening '('. Nested parentheses are kept, and the
		/// closing ')' at depth 0 ends the string. If the buffer fills first, the rest of the
		/// string is skipped and the bytes that fit are returned.
		/// </summary>
		internal int ReadLiteralString(byte[] buffer)
		{
			int count = 0;
			int length = -1;
			int depth = 1;
			while (count < buffer.Length)
			{
				int current = this.stream.ReadByte();
				switch (current)
				{
				case -1:
					length = count;
					// Setting count to the buffer length is what ends the loop; the real length is
					// kept in length.
					count = buffer.Length;
					break;
				case 40:
					depth++;
					buffer[count++] = (byte)current;
					break;
				case 41:
					depth--;
					if (depth == 0)
					{
						length = count;
						count = buffer.Length;
					}
					else
					{
						buffer[count++] = (byte)current;
					}
					break;
				case 92:
					current = this.stream.ReadByte();
					switch (current)
					{
					case -1:
						length = count;
						count = buffer.Length;
						break;
					case 10:
						break;
					// A backslash followed by CR, CRLF or LF is a line continuation and adds
					// nothing to the buffer.
					case 13:
						current = this.stream.ReadByte();
						if (current != 10 && current != -1)
						{
							this.stream.Seek(-1L, SeekOrigin.Current);
						}
						break;
					case 110:
						buffer[count++] = 10;
						break;
					case 114:
						buffer[count++] = 13;
						break;
					case 116:
						buffer[count++] = 9;
						break;
					case 98:
						buffer[count++] = 8;
						break;
					case 102:
						buffer[count++] = 12;
						break;
					case 48:
					case 49:
					case 50:
					case 51:
					case 52:
					case 53:
					case 54:
					case 55:
					case 56:
					case 57:
						{
							// Reads up to three octal digits, but the test accepts 8 and 9 as
							// well. The value is truncated to a byte, for example "\101" gives 65.
							int code = current - 48;
							current = this.stream.ReadByte();
							if (current >= 48 && current <= 57)
							{
								code = code * 8 + (current - 48);
								current = this.stream.ReadByte();
								if (current >= 48 && current <= 57)
								{
									code = code * 8 + (current - 48);
								}
								else if (current != -1)
								{
									this.stream.Seek(-1L, SeekOrigin.Current);
								}
							}
							else if (current != -1)
							{
								this.stream.Seek(-1L, SeekOrigin.Current);
							}
							buffer[count++] = (byte)code;
						}
						break;
					default:
						buffer[count++] = (byte)current;
						break;
					}
					break;
				default:
					buffer[count++] = (byte)current;
					break;
				}
			}
			if (length < 0)
			{
				length = count;
				int next;
				while (depth > 0 && (next = this.stream.ReadByte()) != -1)
				{
					if (next == 92)
					{
						this.stream.ReadByte();
					}
					else if (next == 40)
					{
						depth++;
					}
					else if (next == 41)
					{
						depth--;
					}
				}
			}
			return length;
		}

		/// <summary>
		/// Reads a hex string after its opening '&lt;' until '&gt;' or end of stream. Non-hex bytes
		/// are skipped. A trailing odd digit is dropped, for example "4" followed by '&gt;' gives
		/// length 0.
		/// </summary>
		internal int ReadHexString(byte[] buffer)
		{
			int count = 0;
			int length = -1;
			bool highPending = false;
			int high = 0;
			while (count < buffer.Length)
			{
				int current = this.stream.ReadByte();
				if (current == -1 || current == 62)
				{
					length = count;
					count = buffer.Length;
				}
				else if (IsHexDigit(current))
				{
					if (highPending)
					{
						buffer[count] = (byte)(high * 16 + HexDigitValue(current));
						count++;
					}
					else
					{
						high = HexDigitValue(current);
					}
					highPending = !highPending;
				}
			}
			if (length < 0)
			{
				length = count;
				int next;
				do
				{
					next = this.stream.ReadByte();
				}
				while (next != -1 && next != 62);
			}
			return length;
		}

		/// <summary>
		/// Returns the next token and its type, skipping whitespace and comments first. Number and
		/// keyword bytes are pushed back so the sub-readers see them from their first byte. An
		/// unmatched ')' or a single '&gt;' returns -1.
		/// </summary>
		internal int ReadToken(byte[] buffer, out PdfObjectTokenType tokenType)
		{
			int count = 0;
			int current = 0;
			bool scanning = true;
			while (scanning)
			{
				current = this.stream.ReadByte();
				switch (current)
				{
				case -1:
					tokenType = PdfObjectTokenType.EndOfFile;
					return count;
				case 0:
				case 9:
				case 10:
				case 12:
				case 13:
				case 32:
					SkipWhitespace();
					break;
				case 37:
					SkipToEndOfLine();
					break;
				case 47:
					count = ReadName(buffer);
					tokenType = PdfObjectTokenType.Name;
					return count;
				case 40:
					count = ReadLiteralString(buffer);
					tokenType = PdfObjectTokenType.String;
					return count;
				case 41:
					tokenType = PdfObjectTokenType.Invalid;
					scanning = false;
					break;
				case 60:
					// A second '<' makes this a dictionary start; otherwise the byte is pushed
					// back and a hex string is read.
					current = this.stream.ReadByte();
					if (current == 60)
					{
						tokenType = PdfObjectTokenType.DictionaryStart;
					}
					else
					{
						this.stream.Seek(-1L, SeekOrigin.Current);
						count = ReadHexString(buffer);
						tokenType = PdfObjectTokenType.String;
					}
					return count;
				case 62:
					current = this.stream.ReadByte();
					if (current == 62)
					{
						tokenType = PdfObjectTokenType.DictionaryEnd;
						return count;
					}
					tokenType = PdfObjectTokenType.Invalid;
					scanning = false;
					break;
				case 91:
					tokenType = PdfObjectTokenType.ArrayStart;
					return count;
				case 93:
					tokenType = PdfObjectTokenType.ArrayEnd;
					return count;
				case 123:
					tokenType = PdfObjectTokenType.ProcedureStart;
					return count;
				case 125:
					tokenType = PdfObjectTokenType.ProcedureEnd;
					return count;
				case 43:
				case 45:
				case 46:
				case 48:
				case 49:
				case 50:
				case 51:
				case 52:
				case 53:
				case 54:
				case 55:
				case 56:
				case 57:
					this.stream.Seek(-1L, SeekOrigin.Current);
					count = ReadNumber(buffer, out tokenType);
					return count;
				default:
					this.stream.Seek(-1L, SeekOrigin.Current);
					count = ReadName(buffer);
					tokenType = GetKeywordType(buffer, count);
					return count;
				}
			}
			tokenType = PdfObjectTokenType.Invalid;
			return -1;
		}
	}
}
