/*
 * Loads a Type 1 font program from a stream and keeps its glyph programs for rendering. Parse
 * reads the cleartext header up to "eexec", unpacks hex input if present and decrypts the rest. It
 * then takes the font matrix, bounding box and encoding from the header, and lenIV, Subrs and
 * CharStrings from the decrypted part, storing each decrypted charstring by glyph name and each
 * subroutine by number. All token readers write into the one scratch buffer _Token, so a token
 * must be used before the next read. RenderGlyph, TryGetGlyph and TryGetSubr serve the parsed data
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
	// https://www.adobe.com/content/dam/acom/en/devnet/font/pdfs/5040.Type1_Supp.pdf
	internal class DatabaseConverter : FontConvertorBase
	{
		internal DatabaseConverter() :
			base()
		{
			// Replaced in ParseHeader only when the header has a /FontMatrix array of at least six
			// numbers.
			_FontMatrix = new Graphics.PdfMatrix();

			// Shared scratch buffer for every token read; a token longer than 1024 bytes is cut,
			// and the rest is returned as the next token.
			_Token = new byte[1024];
			_Ptr = new int[256];
			// Default count of leading bytes dropped from each decrypted charstring and
			// subroutine, until ParseLenIV finds a /lenIV entry.
			_MatchLen = 4;

			_Subrs = new Dictionary<int, byte[]>();
			_GlyphProcedures = new Dictionary<string, byte[]>();

			_AssistantInterfaceInstance = FontsManager.Instance;
			// Must run before Parse, so that a custom /Encoding array in the header overwrites
			// only the codes it lists and every other code keeps its default name.
			InitializeStandardEncoding();
		}

		internal bool IsPostScriptEncoding
		{
			get
			{
				return _IsPostScriptEncoding;
			}
		}

		internal string[] GlyphValues
		{
			get
			{
				return _GlyphValues;
			}
		}

		internal override EncodingRecord[] EncodingRecords
		{
			get
			{
				return _EncodingRecords;
			}
		}

		/// <summary>
		/// Reads up to 24 bytes, decodes them as UTF-8 and looks for either header marker anywhere
		/// in them. The stream is not moved back, so a stream reused for Parse starts up to 24
		/// bytes later. A short read leaves the unread bytes zero, which cannot match a marker.
		/// </summary>
		internal static bool IsType1FontFile(Stream valueFontStream)
		{
			bool returnResult;

			byte[] fileMagicHeader = new byte[24];

			valueFontStream.Read(fileMagicHeader, 0, fileMagicHeader.Length);

			string fileMagicHeaderStr = Encoding.UTF8.GetString(fileMagicHeader, 0, fileMagicHeader.Length);

			returnResult =
				fileMagicHeaderStr.IndexOf("%!FontType") != -1
				|| (fileMagicHeaderStr.IndexOf("%!PS-AdobeFont") != -1);

			return returnResult;
		}

		/// <summary>
		/// Builds the 256-entry table from character code to glyph name. Codes not set here stay
		/// ".notdef". ParseHeader leaves this table unchanged when the header names
		/// StandardEncoding, and otherwise overwrites single entries from "dup code /name put"
		/// lines.
		/// </summary>
		private void InitializeStandardEncoding()
		{
			_GlyphValues = new string[256];
			for (int i = 0; i < _GlyphValues.Length; i++)
			{
				_GlyphValues[i] = ".notdef";
			}

			_GlyphValues[32] = "space";
			_GlyphValues[33] = "exclam";
			_GlyphValues[34] = "quotedbl";
			_GlyphValues[35] = "numbersign";
			_GlyphValues[36] = "dollar";
			_GlyphValues[37] = "percent";
			_GlyphValues[38] = "ampersand";
			_GlyphValues[39] = "quoteright";
			_GlyphValues[40] = "parenleft";
			_GlyphValues[41] = "parenright";
			_GlyphValues[42] = "asterisk";
			_GlyphValues[43] = "plus";
			_GlyphValues[44] = "comma";
			_GlyphValues[45] = "hyphen";
			_GlyphValues[46] = "period";
			_GlyphValues[47] = "slash";
			_GlyphValues[48] = "zero";
			_GlyphValues[49] = "one";
			_GlyphValues[50] = "two";
			_GlyphValues[51] = "three";
			_GlyphValues[52] = "four";
			_GlyphValues[53] = "five";
			_GlyphValues[54] = "six";
			_GlyphValues[55] = "seven";
			_GlyphValues[56] = "eight";
			_GlyphValues[57] = "nine";
			_GlyphValues[58] = "colon";
			_GlyphValues[59] = "semicolon";
			_GlyphValues[60] = "less";
			_GlyphValues[61] = "equal";
			_GlyphValues[62] = "greater";
			_GlyphValues[63] = "question";
			_GlyphValues[64] = "at";
			_GlyphValues[65] = "A";
			_GlyphValues[66] = "B";
			_GlyphValues[67] = "C";
			_GlyphValues[68] = "D";
			_GlyphValues[69] = "E";
			_GlyphValues[70] = "F";
			_GlyphValues[71] = "G";
			_GlyphValues[72] = "H";
			_GlyphValues[73] = "I";
			_GlyphValues[74] = "J";
			_GlyphValues[75] = "K";
			_GlyphValues[76] = "L";
			_GlyphValues[77] = "M";
			_GlyphValues[78] = "N";
			_GlyphValues[79] = "O";
			_GlyphValues[80] = "P";
			_GlyphValues[81] = "Q";
			_GlyphValues[82] = "R";
			_GlyphValues[83] = "S";
			_GlyphValues[84] = "T";
			_GlyphValues[85] = "U";
			_GlyphValues[86] = "V";
			_GlyphValues[87] = "W";
			_GlyphValues[88] = "X";
			_GlyphValues[89] = "Y";
			_GlyphValues[90] = "Z";
			_GlyphValues[91] = "bracketleft";
			_GlyphValues[92] = "backslash";
			_GlyphValues[93] = "bracketright";
			_GlyphValues[94] = "asciicircum";
			_GlyphValues[95] = "underscore";
			_GlyphValues[96] = "quoteleft";
			_GlyphValues[97] = "a";
			_GlyphValues[98] = "b";
			_GlyphValues[99] = "c";
			_GlyphValues[100] = "d";
			_GlyphValues[101] = "e";
			_GlyphValues[102] = "f";
			_GlyphValues[103] = "g";
			_GlyphValues[104] = "h";
			_GlyphValues[105] = "i";
			_GlyphValues[106] = "j";
			_GlyphValues[107] = "k";
			_GlyphValues[108] = "l";
			_GlyphValues[109] = "m";
			_GlyphValues[110] = "n";
			_GlyphValues[111] = "o";
			_GlyphValues[112] = "p";
			_GlyphValues[113] = "q";
			_GlyphValues[114] = "r";
			_GlyphValues[115] = "s";
			_GlyphValues[116] = "t";
			_GlyphValues[117] = "u";
			_GlyphValues[118] = "v";
			_GlyphValues[119] = "w";
			_GlyphValues[120] = "x";
			_GlyphValues[121] = "y";
			_GlyphValues[122] = "z";
			_GlyphValues[123] = "braceleft";
			_GlyphValues[124] = "bar";
			_GlyphValues[125] = "braceright";
			_GlyphValues[126] = "asciitilde";
			_GlyphValues[161] = "exclamdown";
			_GlyphValues[162] = "cent";
			_GlyphValues[163] = "sterling";
			_GlyphValues[164] = "fraction";
			_GlyphValues[165] = "yen";
			_GlyphValues[166] = "florin";
			_GlyphValues[167] = "section";
			_GlyphValues[168] = "currency1";
			_GlyphValues[169] = "quotesingle";
			_GlyphValues[170] = "quotedblleft";
			_GlyphValues[171] = "guillemotleft";
			_GlyphValues[172] = "guilsinglleft";
			_GlyphValues[173] = "guilsinglright";
			_GlyphValues[174] = "fi";
			_GlyphValues[175] = "fl";
			_GlyphValues[177] = "endash";
			_GlyphValues[178] = "dagger";
			_GlyphValues[179] = "daggerdbl";
			_GlyphValues[180] = "periodcentered";
			_GlyphValues[182] = "paragraph";
			_GlyphValues[183] = "bullet";
			_GlyphValues[184] = "quotesinglbase";
			_GlyphValues[185] = "quotedblbase";
			_GlyphValues[186] = "quotedblright";
			_GlyphValues[187] = "guillemotright";
			_GlyphValues[188] = "ellipsis";
			_GlyphValues[189] = "perthousand";
			_GlyphValues[191] = "questiondown";
			_GlyphValues[193] = "grave";
			_GlyphValues[194] = "acute";
			_GlyphValues[195] = "circumflex";
			_GlyphValues[196] = "tilde";
			_GlyphValues[197] = "macron";
			_GlyphValues[198] = "breve";
			_GlyphValues[199] = "dotaccent";
			_GlyphValues[200] = "dieresis";
			_GlyphValues[202] = "ring";
			_GlyphValues[203] = "cedilla";
			_GlyphValues[205] = "hungarumlaut";
			_GlyphValues[206] = "ogonek";
			_GlyphValues[207] = "caron";
			_GlyphValues[208] = "emdash";
			_GlyphValues[225] = "AE";
			_GlyphValues[227] = "ordfeminine";
			_GlyphValues[232] = "Lslash";
			_GlyphValues[233] = "Oslash";
			_GlyphValues[234] = "OE";
			_GlyphValues[235] = "ordmasculine";
			_GlyphValues[241] = "ae";
			_GlyphValues[245] = "dotlessi";
			_GlyphValues[248] = "lslash";
			_GlyphValues[249] = "oslash";
			_GlyphValues[250] = "oe";
			_GlyphValues[251] = "germandbls";
		}

		internal override int ConvertUnicodeToChar(int unicodeChar)
		{
			return unicodeChar;
		}

		/// <summary>
		/// Builds a new FontType1GlyphRenderer over this converter for each call, so no renderer
		/// state carries from one glyph to the next.
		/// </summary>
		protected override GlyphDefinition RenderGlyph(int glyphIndex)
		{
			FontType1GlyphRenderer generator = new FontType1GlyphRenderer(this);
			return generator.RenderGlyph(glyphIndex);
		}

		/// <summary>
		/// Linear search by name. A name that is not found returns 0, the same result as a match at
		/// index 0.
		/// </summary>
		internal override int TryGetGlyphIndex(string glyphName)
		{
			int returnResult = 0;
			for (int i = 0; i < _GlyphNames.Length; i++)
			{
				if (_GlyphNames[i] == glyphName)
				{
					returnResult = i;
					break;
				}
			}
			return returnResult;
		}

		/// <summary>
		/// Turns a glyph index into a name and then into its decrypted charstring. Returns null
		/// when the index is negative, 256 or above, past the name array, when the name is null, or
		/// when no charstring was stored under that name.
		/// </summary>
		internal byte[] TryGetGlyph(int glyphIndex)
		{
			byte[] returnResult = null;
			if (glyphIndex >= 0 && glyphIndex < 256 && glyphIndex < _GlyphNames.Length)
			{
				string glyphName = _GlyphNames[glyphIndex];
				if (glyphName != null)
				{
					bool parseSuccessed = _GlyphProcedures.TryGetValue(glyphName, out returnResult);
				}
			}
			return returnResult;
		}

		/// <summary>
		/// Returns null when no subroutine with that number was parsed.
		/// </summary>
		internal byte[] TryGetSubr(int subrsIndex)
		{
			byte[] returnResult = null;
			bool parseSuccessed = _Subrs.TryGetValue(subrsIndex, out returnResult);
			return returnResult;
		}

		/// <summary>
		/// The steps must run in this order: the header is read to "eexec", then the encrypted
		/// section. ParseLenIV must run before ParseSubrs and ParseCharStrings, because both use
		/// _MatchLen to drop leading bytes and to check lengths.
		/// </summary>
		internal void Parse(Stream fileStream)
		{
			byte[] tokenCollection = new byte[0x4000];
			int tokenCollectionLength = ReadUntilEexec(fileStream, tokenCollection);

			byte[] decryptedData = new byte[256000];
			int decryptedDataLen = ReadEncryptedData(fileStream, decryptedData);

			int index = 0;
			// A leading 0x80 followed by type byte 1 or 2 marks a six-byte segment header before
			// the encrypted bytes, so decryption starts after it.
			if (decryptedData[0] == 0x80)
			{
				if (decryptedData[1] == 0x01 || decryptedData[1] == 0x02)
				{
					index = 6;
				}
			}
			int encryptedDataLen = Math.Min(decryptedDataLen, decryptedData.Length - index);
			// Decryption of the whole section starts from key 55665 and drops the first four
			// plaintext bytes, which is why four is subtracted from the length below.
			decryptedData = Decrypt(decryptedData, index, encryptedDataLen, 55665, 4);
			decryptedDataLen = encryptedDataLen - 4;

			ParseHeader(tokenCollection, tokenCollectionLength);
			ParseLenIV(decryptedData, decryptedDataLen);
			ParseSubrs(decryptedData, decryptedDataLen);
			ParseCharStrings(decryptedData, decryptedDataLen);

			_GlyphCount = _GlyphProcedures.Count;

			_UnitsPerEm = 1000;
			// A single record with platform 3 and encoding 1, the TrueType cmap pair for Windows
			// Unicode, is used both as the only record and as the default. This fits
			// ConvertUnicodeToChar, which passes codes through unchanged.
			_EncodingRecords = new EncodingRecord[1];
			EncodingRecord encodingRecord = new EncodingRecord();
			encodingRecord.PlatformID = 3;
			encodingRecord.EncodingID = 1;
			encodingRecord.Encoding = Mivoza.Pdf.Core.Encodings.PdfFontEncoding.Unicode;
			_EncodingRecords[0] = encodingRecord;
			_DefaultEncodingRecord = encodingRecord;
		}

		/// <summary>
		/// Copies bytes into tokenCollection until it is full, the stream ends, or the last five
		/// bytes read spell "eexec". The returned length stops at that final 'c'. The stream is
		/// left just after "eexec", where ReadEncryptedData continues.
		/// </summary>
		private int ReadUntilEexec(Stream fileStream, byte[] tokenCollection)
		{
			//read til eexec is reached and collect the bytes in the tokenCollection
			int tokenCollectionPos = 0;
			while (tokenCollectionPos < tokenCollection.Length)
			{
				int readByte = fileStream.ReadByte();
				if (readByte == -1)
				{
					break;
				}
				tokenCollection[tokenCollectionPos] = (byte)readByte;
				// The comparison runs only on a 'c' and walks backwards through "eexec". If j runs
				// below 0 before all five letters are checked, i is still positive and the match
				// is rejected. A full match ends with i at -1.
				if (tokenCollection[tokenCollectionPos] == 'c')
				{
					string eexecStr = "eexec";
					int i = 4;
					int j = tokenCollectionPos;
					bool boolFoundEexec = true;
					while (j >= 0 && i >= 0)
					{
						if (tokenCollection[j] != eexecStr[i])
						{
							boolFoundEexec = false;
							break;
						}
						j--;
						i--;
					}
					if (i > 0)
					{
						boolFoundEexec = false;
					}
					if (boolFoundEexec)
					{
						break;
					}
				}
				tokenCollectionPos++;
			}
			return tokenCollectionPos;
		}

		private int ReadEncryptedData(Stream fileStream, byte[] decryptedData)
		{
			// skip some whitespace character
			int encryptedByte;
			do
			{
				encryptedByte = fileStream.ReadByte();
			}
			while (encryptedByte == ' ' || encryptedByte == '\n' || encryptedByte == '\r');
			// Steps back over the first byte that is not whitespace, so the stream must be
			// seekable. At most the buffer's 256000 bytes are read.
			fileStream.Position = fileStream.Position - 1;
			int fileStreamRemainLen = (int)(fileStream.Length - fileStream.Position);
			int decryptedDataLen = fileStream.Read(decryptedData, 0, Math.Min(fileStreamRemainLen, decryptedData.Length));
			// A section whose first four bytes are hex digits is in ASCII hex form (binary eexec
			// never starts so): each pair of digits is packed into one byte in place, and the line
			// breaks between them are skipped.
			if (decryptedDataLen < 4 || !Uri.IsHexDigit((char)decryptedData[0]) || !Uri.IsHexDigit((char)decryptedData[1]) || !Uri.IsHexDigit((char)decryptedData[2]) || !Uri.IsHexDigit((char)decryptedData[3]))
			{
				return decryptedDataLen;
			}
			int digits = 0;
			for (int i = 0; i < decryptedDataLen; i++)
			{
				if (Uri.IsHexDigit((char)decryptedData[i]))
				{
					int value = Uri.FromHex((char)decryptedData[i]);
					// An even digit count writes the high nibble, and an odd one ORs in the low
					// nibble. For example, "3A" gives 0x30 and then 0x30|0x0A = 0x3A at index 0.
					// Any character that is not a hex digit is skipped, and the result is half the
					// digit count.
					decryptedData[digits / 2] = (byte)(digits % 2 == 0 ? value << 4 : decryptedData[digits / 2] | value);
					digits++;
				}
			}
			return digits / 2;
		}

		/// <summary>
		/// Each plaintext byte is the cipher byte XOR bits 8 to 15 of the running key r. Then r
		/// becomes (cipher + r) * 52845 + 22719. r is never cut to 16 bits, but addition and
		/// multiplication only carry upwards, so its low 16 bits follow the 16-bit recurrence. The
		/// first offsetLength plaintext bytes are decrypted for the key update but are not kept.
		/// </summary>
		private byte[] Decrypt(byte[] buffer, int start, int count, int key, int offsetLength)
		{
			const int c1 = 52845;
			const int c2 = 22719;
			byte[] newBuffer = new byte[count - offsetLength];
			long encryptPos = key;
			for (int i = start; i < start + count; i++)
			{
				if (i - start >= offsetLength)
				{
					newBuffer[i - start - offsetLength] = (byte)((buffer[i] ^ (encryptPos >> 8)));
				}
				encryptPos = (buffer[i] + encryptPos) * c1 + c2;
			}
			return newBuffer;
		}

		private int SearchToken(byte[] data, int start, int count, string searchToken)
		{
			int buffPos;

			// Builds the skip table: every byte value gets the token length, then each byte in the
			// token gets its distance from its last occurrence to the token's end. For "/Subrs"
			// that gives '/'=5, 'S'=4, 'u'=3, 'b'=2, 'r'=1, 's'=0.
			for (int i = 0; i < 256; ++i)
				_Ptr[i] = searchToken.Length;

			for (int i = 1; i <= searchToken.Length; i++)
				_Ptr[searchToken[i - 1]] = searchToken.Length - i;

			int endIndex = searchToken.Length;
			int dataLength = data.Length;
			buffPos = endIndex;
			int searchPos = buffPos;
			// Compares backwards from the end of the current window. On a full match searchPos
			// reaches 0 and buffPos is the index of the token's first byte. For example, data
			// starting with "/Subrs" returns 0, and the caller adds the token length to step past
			// it.
			do
			{
				if (data[buffPos - 1] == searchToken[searchPos - 1])
				{
					buffPos--;
					searchPos--;
				}
				else
				{
					// On a mismatch, the window moves by the larger of the shift given by the
					// bytes already matched and the table shift for the mismatched byte. The token
					// is then compared again from its last byte.
					if (endIndex - searchPos + 1 > _Ptr[data[buffPos - 1]])
					{
						buffPos += endIndex - searchPos + 1;
					}
					else
					{
						buffPos += _Ptr[data[buffPos - 1]];
					}
					searchPos = endIndex;
				}
			}
			while (searchPos >= 1 && buffPos <= dataLength);

			if (buffPos >= dataLength)
			{
				return -1;
			}
			else
			{
				return buffPos;
			}
		}

		/// <summary>
		/// Skips spaces, LF and CR (tabs are not whitespace here), then copies bytes up to the next
		/// such byte, the end of the data or the buffer limit. Returns the position just after the
		/// token; on empty input the length is 0.
		/// </summary>
		private int ReadToken(byte[] inputData, int start, int count, byte[] tokenIdBytes, out int tokenIdBytesLen)
		{
			count = Math.Min(count, inputData.Length);

			//skip whitespace
			while (start < count
					&& (inputData[start] == ' '
					|| inputData[start] == '\n'
					|| inputData[start] == '\r')
					)
			{
				start++;
			}

			int readCount = 0;
			while (
				start < count
				&& readCount < tokenIdBytes.Length
				&& inputData[start] != ' '
				&& inputData[start] != '\n'
				&& inputData[start] != '\r')
			{
				tokenIdBytes[readCount] = inputData[start];
				start++;
				readCount++;
			}

			tokenIdBytesLen = readCount;

			return start;
		}

		private int ReadTokenAsInt(byte[] inputData, int start, int count, byte[] tokenIdBytes, out int result)
		{
			count = Math.Min(count, inputData.Length);

			//skip whitespace
			while (start < count
					&& (inputData[start] == ' '
					|| inputData[start] == '\n'
					|| inputData[start] == '\r')
					)
			{
				start++;
			}

			int readCount = 0;
			while (
				start < count
				&& readCount < tokenIdBytes.Length
				&& inputData[start] != ' '
				&& inputData[start] != '\n'
				&& inputData[start] != '\r')
			{
				tokenIdBytes[readCount] = inputData[start];
				start++;
				readCount++;
			}
			result = 0;
			int multiplier = 1;
			// Builds the value from the rightmost digit leftwards, assuming every byte is an ASCII
			// digit with no sign. "123" gives 3*1 + 2*10 + 1*100 = 123, and an empty token gives
			// 0.
			for (int i = readCount - 1; i >= 0; --i)
			{
				result = result + (tokenIdBytes[i] - ((byte)('0'))) * multiplier;
				multiplier *= 10;
			}

			return start;
		}

		/// <summary>
		/// Reads numbers after an optional opening bracket until a token ends with the closing
		/// bracket. "[0.001 0 0 0.001 0 0]" gives six values, the last token "0]" being cut to "0".
		/// A bracket that stands alone ends the list without adding a value. A token that does not
		/// parse is added as 0, because TryParse sets its output to 0.
		/// </summary>
		private double[] ReadArray(byte[] inputData, int start, int count, char boundStart, char boundEnd)
		{
			List<double> result = new List<double>();
			int tokenIdBytesLen = 0;
			double dTmp = 0;
			bool boolEnd = false;

			count = Math.Min(count, inputData.Length);

			// skip whitespace
			while (start < count
					&& (inputData[start] == ' '
					|| inputData[start] == '\n'
					|| inputData[start] == '\r')
					)
			{
				start++;
			}

			if (start < count)
			{
				if (inputData[start] == boundStart)
				{
					start++;
				}

				do
				{
					start = ReadToken(inputData, start, count, _Token, out tokenIdBytesLen);
					// A token that ends exactly at the end of the data is dropped, not parsed.
					if (tokenIdBytesLen == 0 || start >= count)
					{
						break;
					}
					if (_Token[tokenIdBytesLen - 1] == ((byte)boundEnd))
					{
						--tokenIdBytesLen;
						if (tokenIdBytesLen == 0)
						{
							break;
						}
						boolEnd = true;
					}
					double.TryParse(Encoding.UTF8.GetString(_Token, 0, tokenIdBytesLen), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dTmp);
					result.Add(dTmp);
				}
				while (!boolEnd);
			}

			return result.ToArray();
		}

		private bool TokenEquals(byte[] a, int aCount, string b)
		{
			if (aCount != b.Length)
				return false;
			for (int i = 0; i < aCount; i++)
			{
				if (a[i] != b[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// Scans every cleartext token to the end of the header. It acts only on /FontMatrix,
		/// /FontBBox and /Encoding, and the scan goes on after each one.
		/// </summary>
		private void ParseHeader(byte[] decryptedData, int decryptedDataLen)
		{
			int tokenIdBytesLen = 0;
			int pos = 0;

			while (true)
			{
				pos = ReadToken(decryptedData, pos, decryptedDataLen, _Token, out tokenIdBytesLen);
				if (tokenIdBytesLen == 0 || pos >= decryptedDataLen)
				{
					break;
				}
				if (TokenEquals(_Token, tokenIdBytesLen, "/FontMatrix"))
				{
					double[] arr = ReadArray(decryptedData, pos, decryptedDataLen, '[', ']');
					if (arr.Length >= 6)
					{
						_FontMatrix = new Graphics.PdfMatrix(arr[0], arr[1], arr[2], arr[3], arr[4], arr[5]);
					}
				}
				else if (TokenEquals(_Token, tokenIdBytesLen, "/FontBBox"))
				{
					double[] arr = ReadArray(decryptedData, pos, decryptedDataLen, '{', '}');
					if (arr.Length >= 4)
					{
						_FontBoundingBox = new BoundingBox(arr[0], arr[1], arr[2], arr[3]);
					}
				}
				else if (TokenEquals(_Token, tokenIdBytesLen, "/Encoding"))
				{
					pos = ReadToken(decryptedData, pos, decryptedDataLen, _Token, out tokenIdBytesLen);   // "StandardEncoding def" or  "256 array"
					int state = -1;
					int lastCode = 0;

					_IsPostScriptEncoding = TokenEquals(_Token, tokenIdBytesLen, "StandardEncoding");
					if (!_IsPostScriptEncoding)
					{
						int arraySize = 0;
						bool boolSuccess = int.TryParse(Encoding.UTF8.GetString(_Token, 0, tokenIdBytesLen), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out arraySize);
						if (arraySize > 0)
						{
							// A small state machine over "dup code /name put" entries: "dup" sets
							// state 1, an integer code sets state 2, and the next token gives the
							// name without its leading '/'. For example, "dup 65 /A put" sets
							// entry 65 to "A", and "put" is ignored. Codes outside 0 to 255 are
							// skipped, and "readonly" ends the array.
							while (true)
							{
								pos = ReadToken(decryptedData, pos, decryptedDataLen, _Token, out tokenIdBytesLen);
								if (tokenIdBytesLen == 0 || pos >= decryptedDataLen)
								{
									break;
								}

								if (TokenEquals(_Token, tokenIdBytesLen, "dup"))
								{
									state = 1;
								}
								else if (state == 1)
								{
									if (int.TryParse(Encoding.UTF8.GetString(_Token, 0, tokenIdBytesLen), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out lastCode))
									{
										state = 2;
									}
								}
								else if (state == 2)
								{
									string postscriptStr = Encoding.UTF8.GetString(_Token, 0, tokenIdBytesLen);
									// the name is preceded by '/'
									if (lastCode >= 0 && lastCode < _GlyphValues.Length)
									{
										_GlyphValues[lastCode] = postscriptStr.Substring(1);
									}
									state = -1;
								}
								else if (TokenEquals(_Token, tokenIdBytesLen, "readonly"))
								{
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets _MatchLen from the number after "/lenIV". If the token is not an integer, TryParse
		/// writes 0 into _MatchLen, so no leading bytes are dropped afterwards.
		/// </summary>
		private void ParseLenIV(byte[] decryptedData, int decryptedDataLen)
		{
			// index of "/lenIV"
			int index = SearchToken(decryptedData, 0, decryptedDataLen, "/lenIV");
			if (index == -1)
			{
				// not found
				return;
			}
			index += 6;

			int tokenIdBytesLen = 0;
			int indexEnd = ReadToken(decryptedData, index, decryptedDataLen, _Token, out tokenIdBytesLen);
			if (tokenIdBytesLen > 0)
			{
				bool boolSuccess = int.TryParse(Encoding.UTF8.GetString(_Token, 0, tokenIdBytesLen), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _MatchLen);
			}
		}

		private void ParseSubrs(byte[] decryptedData, int decryptedDataLen)
		{
			// index of "/Subrs"
			int index = SearchToken(decryptedData, 0, decryptedDataLen, "/Subrs");
			if (index == -1)
			{
				// no Subrs
				return;
			}
			// Skips the six bytes of "/Subrs" and then reads the entry count. Tokens after it,
			// such as "array", are passed over until the first "dup".
			index += 6;

			// number of entries in the Subrs array
			int arrayLen = 0;
			index = ReadTokenAsInt(decryptedData, index, decryptedDataLen, _Token, out arrayLen);

			int tokenIdBytesLen = 0;
			bool boolFoundDup = false;
			// jump to the first correct "dup"
			do
			{
				index = ReadToken(decryptedData, index, decryptedDataLen, _Token, out tokenIdBytesLen);
				if (tokenIdBytesLen == 0 || index >= decryptedDataLen)
				{
					break;
				}

				boolFoundDup = TokenEquals(_Token, tokenIdBytesLen, "dup");
			}
			while (!boolFoundDup);

			if (boolFoundDup)
			{
				// ReadToken stops just after "dup", so stepping back three bytes lets ParseSubr
				// read that same "dup" again as the start of its first entry.
				index = index - 3;
				for (int i = 0; i < arrayLen && index < decryptedDataLen; i++)
				{
					ParseSubr(decryptedData, decryptedDataLen, ref index);
				}
			}
		}

		/// <summary>
		/// Parses one "dup index length RD &lt;binary&gt; NP" entry and moves index past it. It
		/// returns early, without storing anything, when the next token is not "dup". A length that
		/// is negative, shorter than _MatchLen, or past the data sets index to the end, which stops
		/// the caller's loop. A repeated index overwrites the earlier subroutine.
		/// </summary>
		private void ParseSubr(byte[] decryptedData, int dataLen, ref int index)
		{
			int tokenIdBytesLen = 0;
			index = ReadToken(decryptedData, index, dataLen, _Token, out tokenIdBytesLen);
			if (tokenIdBytesLen == 0 || index >= dataLen)
			{
				return;
			}
			if (!TokenEquals(_Token, tokenIdBytesLen, "dup"))
			{
				return;
			}

			// subr index
			int subrsIndex = 0;
			index = ReadTokenAsInt(decryptedData, index, dataLen, _Token, out subrsIndex);

			// c2, the bytes that follow
			int c2 = 0;
			index = ReadTokenAsInt(decryptedData, index, dataLen, _Token, out c2);

			// 'RD' or '-|'
			index = ReadToken(decryptedData, index, dataLen, _Token, out tokenIdBytesLen);   // 'RD' or '-|'

			// skip whitespace
			++index;

			if (c2 < 0 || c2 < _MatchLen || c2 > Math.Min(dataLen, decryptedData.Length) - index)
			{
				index = dataLen;
				return;
			}

			byte[] subrProgramData = Decrypt(decryptedData, index, c2, 4330, _MatchLen);

			_Subrs[subrsIndex] = subrProgramData;

			// skip the binary bytes
			index = index + c2;

			// skip to the end of the line
			while (
				index < dataLen
				&& index < decryptedData.Length
				&& decryptedData[index] != '\n'
				&& decryptedData[index] != '\r'
				)
			{
				index++;
			}
		}

		private void ParseCharStrings(byte[] decryptedData, int dataLen)
		{
			int charstringIndex = SearchToken(decryptedData, 0, dataLen, "/CharStrings");
			if (charstringIndex == -1)
			{
				// cannot find the charstring
				return;
			}
			// Skips the twelve bytes of "/CharStrings", reads the glyph count, then moves to the
			// first '/', past tokens such as "dict dup begin".
			charstringIndex += 12; // skip the "/CharStrings"

			// c1 is used to denote how many glyphs are in this font file
			int glyphsNum = 0;
			charstringIndex = ReadTokenAsInt(decryptedData, charstringIndex, dataLen, _Token, out glyphsNum);

			// index to the first glyph name
			while (charstringIndex < dataLen && charstringIndex < decryptedData.Length && decryptedData[charstringIndex] != '/')
			{
				charstringIndex++;
			}

			for (int counter = 0; counter < glyphsNum && charstringIndex < dataLen; counter++)
			{
				int previousIndex = charstringIndex;
				ParseCharString(decryptedData, dataLen, ref charstringIndex);
				// ParseCharString leaves index unchanged when it is not at a '/', for example at
				// "end". That stops the loop even when the stated count is larger.
				if (charstringIndex == previousIndex)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Parses one "/name length RD &lt;binary&gt; ND" entry and stores the charstring under the
		/// name without its '/'. The length checks match ParseSubr, and a repeated name overwrites
		/// the earlier entry. The whitespace after the closing token is skipped so that index lands
		/// on the next '/'.
		/// </summary>
		private void ParseCharString(byte[] decryptedData, int dataLen, ref int index)
		{
			if (index >= decryptedData.Length || index >= dataLen || decryptedData[index] != '/')
			{
				return;
			}

			// find the glyph's name first
			int tokenIdBytesLen = 0;
			index = ReadToken(decryptedData, index, dataLen, _Token, out tokenIdBytesLen);
			string glyphNameStr = Encoding.UTF8.GetString(_Token, 0, tokenIdBytesLen);

			// skip the "/" in the name
			glyphNameStr = glyphNameStr.Substring(1);

			// the number of binary bytes that follow
			int c1 = 0;
			index = ReadTokenAsInt(decryptedData, index, dataLen, _Token, out c1);

			// 'RD' or '-|'
			index = ReadToken(decryptedData, index, dataLen, _Token, out tokenIdBytesLen);   // 'RD' or '-|'

			// skip whitespace
			++index;

			if (c1 < 0 || c1 < _MatchLen || c1 > Math.Min(dataLen, decryptedData.Length) - index)
			{
				index = dataLen;
				return;
			}

			byte[] glyphProgramData = Decrypt(decryptedData, index, c1, 4330, _MatchLen);

			_GlyphProcedures[glyphNameStr] = glyphProgramData;

			// skip the binary bytes
			index = index + c1;

			index = ReadToken(decryptedData, index, dataLen, _Token, out tokenIdBytesLen);   // 'ND' or '|-'

			// skip whitespace
			while (index < dataLen
					&& index < decryptedData.Length
					&& (decryptedData[index] == ' '
					|| decryptedData[index] == '\n'
					|| decryptedData[index] == '\r'
					)
				)
			{
				index++;
			}
		}

		// private fields-------------------------------------------------------
		private bool _IsPostScriptEncoding;
		/// <summary>
		/// Glyph name for each character code 0 to 255, filled by InitializeStandardEncoding and
		/// changed by a custom /Encoding array.
		/// </summary>
		private string[] _GlyphValues;
		private Graphics.PdfMatrix _FontMatrix;
		private byte[] _Token;
		/// <summary>
		/// Skip table for SearchToken, indexed by byte value and rebuilt on every search.
		/// </summary>
		private int[] _Ptr;
		/// <summary>
		/// Number of leading bytes dropped from each decrypted charstring and subroutine, and the
		/// minimum length each must have to be stored.
		/// </summary>
		private int _MatchLen;

		/// <summary>
		/// Decrypted subroutine programs, keyed by the index read after each "dup".
		/// </summary>
		private Dictionary<int, byte[]> _Subrs;
		/// <summary>
		/// Decrypted glyph programs, keyed by glyph name without its '/'. Their count becomes
		/// _GlyphCount after Parse.
		/// </summary>
		private Dictionary<string, byte[]> _GlyphProcedures;
		private EncodingRecord[] _EncodingRecords;
	}
}
