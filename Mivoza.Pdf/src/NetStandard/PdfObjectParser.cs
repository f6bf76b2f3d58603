using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Parses PDF objects from tokens produced by the lexer over one stream. Every parse method
	/// returns null on malformed or truncated input instead of throwing. The buffer argument is
	/// shared scratch space that each token read overwrites.
	/// </summary>
	internal class PdfObjectParser
	{
		private PdfStream stream;
		private PdfTokenizer lexer;
		private PdfSecurityHandler securityHandler;
		internal PdfObjectParser(PdfStream stream)
		{
			this.stream = stream;
			lexer = new PdfTokenizer(stream);
			// A default handler is installed so strings and streams always have a handler.
			// SecurityHandler replaces it once the document's encryption is known.
			securityHandler = new PassThroughSecurityHandler();
		}
		internal PdfStream Stream
		{
			get
			{
				return stream;
			}
		}
		internal PdfTokenizer Tokenizer
		{
			get
			{
				return lexer;
			}
		}
		internal PdfSecurityHandler SecurityHandler
		{
			get
			{
				return securityHandler;
			}
			set
			{
				securityHandler = value;
			}
		}
		/// <summary>
		/// Reads array elements until the closing token. The opening token has already been
		/// consumed by the caller, and nested arrays and dictionaries recurse.
		/// </summary>
		internal PdfCosArray ReadArray(byte[] buffer, long objectNumber, int generationNumber)
		{
			int firstNumber = 0;
			int secondNumber = 0;
			int pendingNumbers = 0;
			PdfCosArray array = new PdfCosArray();
			while (true)
			{
				PdfObjectTokenType tokenType;
				int length = lexer.ReadToken(buffer, out tokenType);
				if (length < 0)
				{
					return null;
				}
				// Pending numbers are flushed as plain numbers before any token that cannot
				// continue an "n g R" reference.
				if (tokenType != PdfObjectTokenType.Integer && tokenType != PdfObjectTokenType.Reference)
				{
					if (pendingNumbers > 0)
					{
						array.Add(new PdfCosNumber((double)firstNumber));
					}
					if (pendingNumbers > 1)
					{
						array.Add(new PdfCosNumber((double)secondNumber));
					}
					pendingNumbers = 0;
				}
				// Three numbers in a row cannot all belong to one reference. The oldest is added
				// as a plain number and the pair slides down one place. For "1 2 3 R", 1 is added,
				// then 2 and 3 form the reference.
				if (tokenType == PdfObjectTokenType.Integer && pendingNumbers == 2)
				{
					array.Add(new PdfCosNumber((double)firstNumber));
					firstNumber = secondNumber;
					pendingNumbers--;
				}
				switch (tokenType)
				{
				case PdfObjectTokenType.ArrayEnd:
					array.HideActivator = false;
					return array;
				case PdfObjectTokenType.Integer:
					if (pendingNumbers == 0)
					{
						firstNumber = (int)PdfValueConverter.ParseNumber(buffer, 0, length);
					}
					if (pendingNumbers == 1)
					{
						secondNumber = (int)PdfValueConverter.ParseNumber(buffer, 0, length);
					}
					pendingNumbers++;
					continue;
				case PdfObjectTokenType.Reference:
					// A reference token is accepted only after exactly two pending integers.
					// Anything else makes the whole array fail.
					if (pendingNumbers != 2)
					{
						return null;
					}
					array.Add(new PdfCosIndirectReference(firstNumber, secondNumber));
					pendingNumbers = 0;
					continue;
				case PdfObjectTokenType.ArrayStart:
				{
					PdfCosArray nestedArray = ReadArray(buffer, objectNumber, generationNumber);
					if (nestedArray == null)
					{
						return null;
					}
					array.Add(nestedArray);
					continue;
				}
				case PdfObjectTokenType.DictionaryStart:
				{
					PdfCosDictionary pdfCosDictionary = ReadDictionary(buffer, objectNumber, generationNumber);
					if (pdfCosDictionary == null)
					{
						return null;
					}
					array.Add(pdfCosDictionary);
					continue;
				}
				case PdfObjectTokenType.Name:
					array.Add(PdfNames.GetMatchingName("/" + WinAnsiEncoding.DeployMenuItem.DisconnectServer(buffer, 0, length)));
					continue;
				case PdfObjectTokenType.Real:
					array.Add(new PdfCosNumber(PdfValueConverter.ParseNumber(buffer, 0, length)));
					continue;
				case PdfObjectTokenType.String:
				{
					byte[] data = new byte[length];
					Array.Copy(buffer, data, length);
					// Strings are decrypted with the enclosing object's number and generation. A
					// null result is kept as an empty string rather than dropped.
					data = securityHandler.SortPciture(data, (int)objectNumber, generationNumber);
					if (data == null)
					{
						data = new byte[0];
					}
					PdfCosString pdfCosString = new PdfCosString(PdfValueConverter.DecodeTextString(data, 0, data.Length));
					pdfCosString.BinaryValue = data;
					array.Add(pdfCosString);
					continue;
				}
				case PdfObjectTokenType.True:
					array.Add(new PdfCosBoolean(true));
					continue;
				case PdfObjectTokenType.False:
					array.Add(new PdfCosBoolean(false));
					continue;
				case PdfObjectTokenType.Null:
					array.Add(PdfCosNull.FormatNode);
					continue;
				default:
					return null;
				}
			}
		}
		internal PdfCosDictionary ReadDictionary(byte[] buffer, long objectNumber, int generationNumber)
		{
			Dictionary<PdfCosName, PdfCosObject> dictionary = ReadDictionaryEntries(buffer, objectNumber, generationNumber);
			if (dictionary == null)
			{
				return null;
			}
			return new PdfCosDictionary(dictionary);
		}
		/// <summary>
		/// Reads key/value pairs after the opening token. A later duplicate key overwrites the
		/// earlier one. A null return means the caller must discard the whole dictionary.
		/// </summary>
		internal Dictionary<PdfCosName, PdfCosObject> ReadDictionaryEntries(byte[] buffer, long objectNumber, int generationNumber)
		{
			string name = null;
			bool reprocessToken = true;
			Dictionary<PdfCosName, PdfCosObject> dictionary = new Dictionary<PdfCosName, PdfCosObject>();
			while (true)
			{
				PdfObjectTokenType tokenType;
				int length = lexer.ReadToken(buffer, out tokenType);
				if (length < 0)
				{
					return null;
				}
				reprocessToken = true;
				while (reprocessToken)
				{
					reprocessToken = false;
					if (tokenType == PdfObjectTokenType.DictionaryEnd)
					{
						return dictionary;
					}
					// The two-byte OtherKeyword token also ends a dictionary, returning what was
					// collected so far without an error.
					if (tokenType == PdfObjectTokenType.OtherKeyword && length == 2 && buffer[0] == 73 && buffer[1] == 68)
					{
						return dictionary;
					}
					if (tokenType != PdfObjectTokenType.Name)
					{
						return null;
					}
					name = WinAnsiEncoding.DeployMenuItem.DisconnectServer(buffer, 0, length);
					length = lexer.ReadToken(buffer, out tokenType);
					if (length < 0)
					{
						return null;
					}
					PdfCosObject pdfCosObject;
					switch (tokenType)
					{
					case PdfObjectTokenType.ArrayStart:
						pdfCosObject = ReadArray(buffer, objectNumber, generationNumber);
						if (pdfCosObject == null)
						{
							return null;
						}
						break;
					case PdfObjectTokenType.DictionaryStart:
						pdfCosObject = ReadDictionary(buffer, objectNumber, generationNumber);
						if (pdfCosObject == null)
						{
							return null;
						}
						break;
					case PdfObjectTokenType.Name:
						pdfCosObject = PdfNames.GetMatchingName("/" + WinAnsiEncoding.DeployMenuItem.DisconnectServer(buffer, 0, length));
						break;
					case PdfObjectTokenType.Real:
						pdfCosObject = new PdfCosNumber(PdfValueConverter.ParseNumber(buffer, 0, length));
						break;
					case PdfObjectTokenType.String:
					{
						byte[] data = new byte[length];
						Array.Copy(buffer, data, length);
						data = securityHandler.SortPciture(data, (int)objectNumber, generationNumber);
						if (data != null)
						{
							pdfCosObject = new PdfCosString(PdfValueConverter.DecodeTextString(data, 0, data.Length));
							(pdfCosObject as PdfCosString).BinaryValue = data;
						}
						else
						{
							pdfCosObject = new PdfCosString();
						}
						break;
					}
					case PdfObjectTokenType.True:
						pdfCosObject = new PdfCosBoolean(true);
						break;
					case PdfObjectTokenType.False:
						pdfCosObject = new PdfCosBoolean(false);
						break;
					case PdfObjectTokenType.Null:
						pdfCosObject = PdfCosNull.FormatNode;
						break;
					case PdfObjectTokenType.Integer:
					{
						long number = (long)PdfValueConverter.ParseNumber(buffer, 0, length);
						length = lexer.ReadToken(buffer, out tokenType);
						if (length < 0)
						{
							return null;
						}
						// A number followed by a key, the end token, or the two-byte OtherKeyword
						// token is a plain value. The lookahead token is processed again through
						// reprocessToken as the next key or terminator instead of being lost.
						if (tokenType == PdfObjectTokenType.DictionaryEnd || tokenType == PdfObjectTokenType.Name || (tokenType == PdfObjectTokenType.OtherKeyword && length == 2 && buffer[0] == 73 && buffer[1] == 68))
						{
							PdfCosName key = PdfNames.GetMatchingName("/" + name);
							dictionary[key] = new PdfCosNumber((double)number);
							// continue restarts the inner while loop, not the switch. The stored
							// number is never overwritten by the name handling below.
							reprocessToken = true;
							continue;
						}
						if (tokenType == PdfObjectTokenType.Integer)
						{
							long referenceGeneration = (long)PdfValueConverter.ParseNumber(buffer, 0, length);
							length = lexer.ReadToken(buffer, out tokenType);
							if (length < 0)
							{
								return null;
							}
							if (tokenType == PdfObjectTokenType.Reference)
							{
								pdfCosObject = new PdfCosIndirectReference((int)number, (int)referenceGeneration);
								break;
							}
						}
						return null;
					}
					default:
						return null;
					}
					if (name != null)
					{
						PdfCosName key2 = PdfNames.GetMatchingName("/" + name);
						dictionary[key2] = pdfCosObject;
					}
					name = null;
				}
			}
		}
		/// <summary>
		/// Reads a single object without an "n g obj" header. A dictionary result records
		/// objectNumber as both its clone and original number.
		/// </summary>
		internal PdfCosObject ReadObjectWithoutHeader(byte[] buffer, int objectNumber)
		{
			PdfCosObject pdfCosObject = null;
			PdfObjectTokenType tokenType;
			int length = lexer.ReadToken(buffer, out tokenType);
			if (length < 0)
			{
				return null;
			}
			switch (tokenType)
			{
			case PdfObjectTokenType.ArrayStart:
				// Objects read here are not passed through the security handler, so nested strings
				// are decrypted with object number 0. Top-level strings in this method are kept as
				// raw bytes.
				pdfCosObject = ReadArray(buffer, 0L, 0);
				if (pdfCosObject == null)
				{
					return null;
				}
				break;
			case PdfObjectTokenType.DictionaryStart:
			{
				Dictionary<PdfCosName, PdfCosObject> dictionary = ReadDictionaryEntries(buffer, 0L, 0);
				if (dictionary == null)
				{
					return null;
				}
				pdfCosObject = new PdfCosDictionaryContainer(dictionary);
				(pdfCosObject as PdfCosDictionaryContainer).ClonePackage = objectNumber;
				(pdfCosObject as PdfCosDictionaryContainer).OriginalObjectNumber = objectNumber;
				break;
			}
			case PdfObjectTokenType.Name:
				pdfCosObject = PdfNames.GetMatchingName("/" + WinAnsiEncoding.DeployMenuItem.DisconnectServer(buffer, 0, length));
				break;
			case PdfObjectTokenType.Integer:
			case PdfObjectTokenType.Real:
				pdfCosObject = new PdfCosNumber(PdfValueConverter.ParseNumber(buffer, 0, length));
				break;
			case PdfObjectTokenType.String:
				// A top-level string is converted without decryption and without setting
				// BinaryValue.
				pdfCosObject = new PdfCosString(PdfValueConverter.DecodeTextString(buffer, 0, length));
				break;
			case PdfObjectTokenType.True:
				pdfCosObject = new PdfCosBoolean(true);
				break;
			case PdfObjectTokenType.False:
				pdfCosObject = new PdfCosBoolean(false);
				break;
			case PdfObjectTokenType.Null:
				pdfCosObject = new PdfCosNull();
				break;
			default:
				return null;
			}
			return pdfCosObject;
		}
		/// <summary>
		/// Expects "n g obj" followed by a value and then either a stream or the next token.
		/// Setting expectedType to "number" rejects any value that is not numeric before parsing
		/// further.
		/// </summary>
		internal PdfCosObject ReadIndirectObject(byte[] buffer, bool readStreamData = true, string expectedType = "")
		{
			PdfCosObject pdfCosObject = null;
			long objectNumber = 0L;
			int generationNumber = 0;
			long dataOffset = 0L;
			PdfBlockStream streamData = null;
			PdfObjectTokenType tokenType;
			int length = lexer.ReadToken(buffer, out tokenType);
			if (length < 0)
			{
				return null;
			}
			if (tokenType != PdfObjectTokenType.Integer)
			{
				return null;
			}
			// Object and generation numbers are truncated to int, even though objectNumber is
			// declared long.
			objectNumber = (int)PdfValueConverter.ParseNumber(buffer, 0, length);
			length = lexer.ReadToken(buffer, out tokenType);
			if (length < 0)
			{
				return null;
			}
			if (tokenType != PdfObjectTokenType.Integer)
			{
				return null;
			}
			generationNumber = (int)PdfValueConverter.ParseNumber(buffer, 0, length);
			length = lexer.ReadToken(buffer, out tokenType);
			if (length < 0)
			{
				return null;
			}
			if (tokenType != PdfObjectTokenType.Obj)
			{
				return null;
			}
			length = lexer.ReadToken(buffer, out tokenType);
			if (length < 0)
			{
				return null;
			}
			bool tokenAlreadyRead = false;
			if (expectedType == "number" && tokenType != PdfObjectTokenType.Real && tokenType != PdfObjectTokenType.Integer)
			{
				return null;
			}
			switch (tokenType)
			{
			case PdfObjectTokenType.ArrayStart:
				pdfCosObject = ReadArray(buffer, objectNumber, generationNumber);
				if (pdfCosObject == null)
				{
					return null;
				}
				break;
			case PdfObjectTokenType.DictionaryStart:
				pdfCosObject = ReadDictionary(buffer, objectNumber, generationNumber);
				if (pdfCosObject == null)
				{
					return null;
				}
				break;
			case PdfObjectTokenType.Name:
				pdfCosObject = PdfNames.GetMatchingName("/" + WinAnsiEncoding.DeployMenuItem.DisconnectServer(buffer, 0, length));
				break;
			case PdfObjectTokenType.Real:
				pdfCosObject = new PdfCosNumber(PdfValueConverter.ParseNumber(buffer, 0, length));
				break;
			case PdfObjectTokenType.String:
			{
				byte[] data = new byte[length];
				Array.Copy(buffer, data, length);
				data = securityHandler.SortPciture(data, (int)objectNumber, generationNumber);
				if (data != null)
				{
					pdfCosObject = new PdfCosString(PdfValueConverter.DecodeTextString(data, 0, data.Length));
					(pdfCosObject as PdfCosString).BinaryValue = data;
				}
				else
				{
					pdfCosObject = PdfCosNull.FormatNode;
				}
				break;
			}
			case PdfObjectTokenType.True:
				pdfCosObject = new PdfCosBoolean(true);
				break;
			case PdfObjectTokenType.False:
				pdfCosObject = new PdfCosBoolean(false);
				break;
			case PdfObjectTokenType.Null:
				pdfCosObject = PdfCosNull.FormatNode;
				break;
			case PdfObjectTokenType.Integer:
			{
				int number = (int)PdfValueConverter.ParseNumber(buffer, 0, length);
				length = lexer.ReadToken(buffer, out tokenType);
				if (length < 0)
				{
					return null;
				}
				// A number followed by Stream or EndObj is a plain value. That token
				// has already been consumed, so tokenAlreadyRead stops a second read below.
				if (tokenType == PdfObjectTokenType.Stream || tokenType == PdfObjectTokenType.EndObj)
				{
					pdfCosObject = new PdfCosNumber((double)number);
					tokenAlreadyRead = true;
				}
				else
				{
					if (tokenType == PdfObjectTokenType.Integer)
					{
						int referenceGeneration = (int)PdfValueConverter.ParseNumber(buffer, 0, length);
						length = lexer.ReadToken(buffer, out tokenType);
						if (length < 0)
						{
							return null;
						}
						if (tokenType == PdfObjectTokenType.Reference)
						{
							pdfCosObject = new PdfCosIndirectReference(number, referenceGeneration);
							break;
						}
					}
					return null;
				}
				break;
			}
			case PdfObjectTokenType.EndObj:
				pdfCosObject = PdfCosNull.FormatNode;
				tokenAlreadyRead = true;
				break;
			default:
				return null;
			}
			// The token after the value must be read here, unless lookahead already consumed it,
			// because only that token shows whether stream data follows.
			if (!tokenAlreadyRead)
			{
				length = lexer.ReadToken(buffer, out tokenType);
				if (length < 0)
				{
					return null;
				}
			}
			// After the stream keyword, spaces are skipped, then a carriage return plus line feed
			// pair is consumed as one end-of-line, so the data offset starts at the first stream
			// byte. A lone line feed is read by the first ReadByte and is not skipped here.
			if (tokenType == PdfObjectTokenType.Stream)
			{
				int current = stream.ReadByte();
				while (current == 32)
				{
					current = stream.ReadByte();
				}
				if (current == 13)
				{
					current = stream.Peek();
					if (current == 10)
					{
						stream.ReadByte();
					}
				}
				dataOffset = stream.Position;
				// A missing /Length gives -1, so no data is read, but the offset is still
				// recorded. An object before the stream keyword that is not a dictionary makes the
				// parse fail.
				PdfCosDictionary streamDictionary = pdfCosObject as PdfCosDictionary;
				if (streamDictionary == null)
				{
					return null;
				}
				int streamLength = streamDictionary.InsertDrive("/Length", -1);
				if (streamLength >= 0 && readStreamData)
				{
					streamData = ReadStreamData(streamLength, (int)objectNumber, generationNumber, securityHandler, buffer);
				}
			}
			else
			{
				dataOffset = 0L;
			}
			if (pdfCosObject.Type == PdfCosObjectType.Dictionary)
			{
				PdfCosDictionaryContainer pdfCosDictionaryContainer = null;
				// A data offset above zero marks a stream object, because the non-stream branch
				// sets it to zero. The container then keeps the unread or decrypted data, its
				// offset, and whether the data was deferred.
				if (dataOffset > 0L)
				{
					pdfCosDictionaryContainer = (pdfCosObject as PdfCosDictionary).FreeResource();
					(pdfCosDictionaryContainer as PdfCosStream).InternalStream = streamData;
					(pdfCosDictionaryContainer as PdfCosStream).DisposeToolbar = dataOffset;
					(pdfCosDictionaryContainer as PdfCosStream).UpdateServer = !readStreamData;
				}
				else
				{
					pdfCosDictionaryContainer = (pdfCosObject as PdfCosDictionary).SaveComponent();
				}
				// Object number, original number and generation are copied onto every top-level
				// dictionary so later writes can keep the same identity.
				pdfCosDictionaryContainer.ClonePackage = objectNumber;
				pdfCosDictionaryContainer.OriginalObjectNumber = objectNumber;
				pdfCosDictionaryContainer.SequenceNumber = generationNumber;
				pdfCosObject = pdfCosDictionaryContainer;
			}
			return pdfCosObject;
		}
		/// <summary>
		/// Copies up to length bytes in chunks no larger than the buffer. It stops early when a
		/// read returns fewer bytes than requested, so truncated files give shorter data. For
		/// length 10000 and a 4096-byte buffer, the reads are 4096, 4096 and 1808 bytes.
		/// </summary>
		internal PdfBlockStream ReadStreamData(int length, int objectNumber, int generationNumber, PdfSecurityHandler handler, byte[] buffer)
		{
			int requested = 0;
			int bytesRead = 0;

			PdfBlockStream pdfBlockStream = new PdfBlockStream();
			do
			{
				if (buffer.Length < length)
				{
					requested = buffer.Length;
				}
				else
				{
					requested = length;
				}
				bytesRead = stream.Read(buffer, 0, requested);
				pdfBlockStream.Write(buffer, 0, bytesRead);
				length -= bytesRead;
			}
			while (length > 0 && requested == bytesRead);
			// The position is rewound so the handler decrypts from the first byte. The result is
			// cast back, so the handler must return a PdfBlockStream, otherwise this yields null.
			pdfBlockStream.Position = 0L;
			pdfBlockStream = (handler.SortPciture((Stream)pdfBlockStream, objectNumber, generationNumber) as PdfBlockStream);
			return pdfBlockStream;
		}
	}
}
