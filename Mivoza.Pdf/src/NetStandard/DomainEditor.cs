/*
 * Parses PDF object syntax into COS objects: arrays, dictionaries, numbers, names, strings,
 * booleans, nulls and AddinSite references. The tokens come from BookmarkToken, which reads the
 * shared PdfStream. ReadPdfObject reads a numbered object and, when its value is followed by
 * valuesDisposed, reads the raw stream bytes itself. ReadDirectObject reads one bare value.
 * ReadPdfFile, ReadPdfStream and ReadPdfDocument recurse into each other, all writing tokens into
 * the caller's stringBuffer, so each token's bytes must be used before the next OpenEmulator call
 * overwrites them.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Mivoza.Pdf.NetStandard
{
	internal class DomainEditor
	{
		private PdfStream _stream;
		/// <summary>
		/// Built over the same stream as _stream, so token reads and the direct byte reads in
		/// ReadPdfObject and ReadStreamData share one position; OpenEmulator writes the next token
		/// into the given buffer and returns its length, which the readers treat as failure when
		/// negative.
		/// </summary>
		private BookmarkToken _tokenGenerator;
		/// <summary>
		/// Starts as an OptionsTable and can be swapped through SecurityHandler; the handler set at
		/// the moment a string or stream is read is the one applied.
		/// </summary>
		private PdfSecurityHandler _securityHandler;

		internal DomainEditor(PdfStream stream)
		{
			_stream = stream;
			_tokenGenerator = new BookmarkToken(stream);
			_securityHandler = new OptionsTable();
		}

		internal PdfStream Stream
		{
			get { return _stream; }
		}

		internal BookmarkToken TokenGenerator
		{
			get { return _tokenGenerator; }
		}

		internal PdfSecurityHandler SecurityHandler
		{
			get
			{
				return _securityHandler;
			}
			set
			{
				_securityHandler = value;
			}
		}

		/// <summary>
		/// Reads array items until syncObjectToken. index and size are passed to the security
		/// handler as object number and generation for strings, and are handed down unchanged to
		/// nested arrays and dictionaries.
		/// </summary>
		internal PdfCosArray ReadPdfFile(byte[] stringBuffer, long index, int size)
		{
			// Nesting recurses through this method, so when the stack runs low it returns null,
			// making deep input an ordinary parse failure instead of a stack overflow.
			if (!HasSufficientStack()) return null;

			// r and g hold up to two pending integers and b counts them, because an integer may
			// turn out to be the object number or generation of a reference.
			int r = 0;
			int g = 0;
			int b = 0;
			DeploymentContext t;
			int til;
			PdfCosArray array = new PdfCosArray();

			while (true)
			{
				til = _tokenGenerator.OpenEmulator(stringBuffer, out t);

				if (til < 0) return null;

				// Any other token rules out a reference, so the pending integers are flushed as
				// plain numbers, in order, before the token is handled; this also flushes them
				// before syncObjectToken returns the array.
				if (t != DeploymentContext.idLength && t != DeploymentContext.previousKeywords)
				{
					if (b > 0)
					{
						array.Add(new PdfCosNumber(r));
					}
					if (b > 1)
					{
						array.Add(new PdfCosNumber(g));
					}
					b = 0;
				}

				// A third integer pushes the oldest one out: for "1 2 3 R", 1 is added as a
				// number, r becomes 2, b drops to 1, the case below sets g to 3, and the reference
				// becomes AddinSite(2, 3).
				if (t == DeploymentContext.idLength && b == 2)
				{
					array.Add(new PdfCosNumber(r));
					r = g;
					b--;
				}

				switch (t)
				{
					case DeploymentContext.versionPosition:
					case DeploymentContext.windowHandle:
					case DeploymentContext.handlerLength:
					case DeploymentContext.firstOptions:
					case DeploymentContext.addressInitialized:
					case DeploymentContext.reasonCache:
						return null;
					case DeploymentContext.syncObjectToken:
						array.HideActivator = false;
						return array;

					case DeploymentContext.idLength:
						if (b == 0)
						{
							r = (int)PdfStringHelper.UnregisterStream(stringBuffer, 0, til);
						}
						if (b == 1)
						{
							g = (int)PdfStringHelper.UnregisterStream(stringBuffer, 0, til);
						}
						b++;
						break;

					case DeploymentContext.previousKeywords:
						// The reference keyword needs exactly two pending integers; "5 R" fails
						// the whole array.
						if (b != 2) return null;
						array.Add(new AddinSite(r, g));
						b = 0;
						break;

					case DeploymentContext.currentSession:
						PdfCosArray al = ReadPdfFile(stringBuffer, index, size);
						if (al == null) return null;
						array.Add(al);
						break;

					case DeploymentContext.childWrapper:
						PdfCosDictionary dict = ReadPdfStream(stringBuffer, index, size);
						if (dict == null) return null;
						array.Add(dict);
						break;

					case DeploymentContext.nextUserData:
						// Name tokens are looked up with a leading "/" added to the token text.
						array.Add(PdfNames.GetMatchingName("/" + NodeStream.ListWindow.DetachBitmap(stringBuffer, 0, til)));
						break;

					case DeploymentContext.parentGenerator:
						array.Add(new PdfCosNumber(PdfStringHelper.UnregisterStream(stringBuffer, 0, til)));
						break;

					case DeploymentContext.idHeader:
						byte[] ffg = new byte[til];
						Array.Copy(stringBuffer, ffg, til);
						// The copy keeps the raw token intact for the handler; index is cast to
						// int, so object numbers above int range wrap.
						ffg = _securityHandler.SortPciture(ffg, (int)index, size);
						// A null result from the handler becomes an empty string rather than
						// failing the array.
						if (ffg == null) ffg = new byte[0];
						PdfCosString pcs = new PdfCosString(PdfStringHelper.ChangeTemplate(ffg, 0, ffg.Length));
						pcs.BinaryValue = ffg;
						array.Add(pcs);
						break;

					case DeploymentContext.childKeywords:
						array.Add(new PdfCosBoolean(true));
						break;

					case DeploymentContext.addressCollection:
						array.Add(new PdfCosBoolean(false));
						break;

					case DeploymentContext.timerLength:
						array.Add(PdfCosNull.FormatNode);
						break;

					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Wraps the entries read by ReadPdfDocument, passing null through when the dictionary
		/// could not be read.
		/// </summary>
		internal PdfCosDictionary ReadPdfStream(byte[] stringBuffer, long index, int size)
		{
			Dictionary<PdfCosName, PdfCosObject> entries = ReadPdfDocument(stringBuffer, index, size);
			if (entries == null) return null;
			return new PdfCosDictionary(entries);
		}

		/// <summary>
		/// EnsureSufficientExecutionStack throws when too little stack remains for an average call;
		/// that exception is turned into false.
		/// </summary>
		private static bool HasSufficientStack()
		{
			try
			{
				RuntimeHelpers.EnsureSufficientExecutionStack();
				return true;
			}
			catch (InsufficientExecutionStackException)
			{
				return false;
			}
		}

		/// <summary>
		/// Reads key/value pairs until firstOptions, or until a generatorInstance token spelling
		/// "ID", which also ends the dictionary. Returns null on any other bad token.
		/// </summary>
		internal Dictionary<PdfCosName, PdfCosObject> ReadPdfDocument(byte[] stringBuffer, long index, int size)
		{
			if (!HasSufficientStack()) return null;

			DeploymentContext t;
			string name = null;
			PdfCosObject value;
			int til;
			long re, ad;
			bool hh = true;


			Dictionary<PdfCosName, PdfCosObject> dictionary = new Dictionary<PdfCosName, PdfCosObject>();

			while (true)
			{
				til = _tokenGenerator.OpenEmulator(stringBuffer, out t);

				if (til < 0) return null;

				// The inner loop lets a token already read as lookahead be processed again as the
				// next key or as the end, without reading another token.
				hh = true;

				while (hh)
				{
					hh = false;

					if (t == DeploymentContext.firstOptions) return dictionary;
					if (t == DeploymentContext.generatorInstance && til == 2 && stringBuffer[0] == 'I' && stringBuffer[1] == 'D') return dictionary;

					// Apart from the two endings above, every entry must start with a name token.
					if (t != DeploymentContext.nextUserData) return null;

					name = NodeStream.ListWindow.DetachBitmap(stringBuffer, 0, til);

					til = _tokenGenerator.OpenEmulator(stringBuffer, out t);

					if (til < 0) return null;

					switch (t)
					{
						case DeploymentContext.currentSession:
							value = ReadPdfFile(stringBuffer, index, size);
							if (value == null) return null;
							break;

						case DeploymentContext.childWrapper:
							value = ReadPdfStream(stringBuffer, index, size);
							if (value == null) return null;
							break;

						case DeploymentContext.nextUserData:
							value = PdfNames.GetMatchingName("/" + NodeStream.ListWindow.DetachBitmap(stringBuffer, 0, til));
							break;

						case DeploymentContext.parentGenerator:
							value = new PdfCosNumber(PdfStringHelper.UnregisterStream(stringBuffer, 0, til));
							break;

						case DeploymentContext.idHeader:
							byte[] ffg = new byte[til];
							Array.Copy(stringBuffer, ffg, til);
							ffg = _securityHandler.SortPciture(ffg, (int)index, size);
							if (ffg != null)
							{
								value = new PdfCosString(PdfStringHelper.ChangeTemplate(ffg, 0, ffg.Length));
								((PdfCosString)value).BinaryValue = ffg;
							}
							else
							{
								value = new PdfCosString();
							}
							break;

						case DeploymentContext.childKeywords:
							value = new PdfCosBoolean(true);
							break;

						case DeploymentContext.addressCollection:
							value = new PdfCosBoolean(false);
							break;

						case DeploymentContext.timerLength:
							value = PdfCosNull.FormatNode;
							break;

						// An integer may stand alone or start an "object generation reference"
						// triple, so one more token is read to decide.
						case DeploymentContext.idLength:
							re = (long)PdfStringHelper.UnregisterStream(stringBuffer, 0, til);
							til = _tokenGenerator.OpenEmulator(stringBuffer, out t);
							if (til < 0) return null;

							// If the next token is an ending or a name, the integer was a plain
							// value; anything else must be a second integer followed by
							// previousKeywords.
							if (t != DeploymentContext.firstOptions && t != DeploymentContext.nextUserData && (t != DeploymentContext.generatorInstance || til != 2 || stringBuffer[0] != 'I' || stringBuffer[1] != 'D'))
							{
								//check for reference
								if (t == DeploymentContext.idLength)
								{
									ad = (long)PdfStringHelper.UnregisterStream(stringBuffer, 0, til);

									til = _tokenGenerator.OpenEmulator(stringBuffer, out t);
									if (til < 0) return null;

									if (t == DeploymentContext.previousKeywords)
									{
										value = new AddinSite((int)re, (int)ad);
									}
									else
									{
										return null;
									}
								}
								else
								{
									return null;
								}
							}
							else
							{
								PdfCosName mn = PdfNames.GetMatchingName("/" + name);
								dictionary[mn] = new PdfCosNumber(re);
								// hh keeps the lookahead token in t and til, so the inner loop
								// handles it as the next key or as the end.
								hh = true;
								continue;
							}

							break;

						default:
							return null;
					}

					// Entries with an empty key are dropped; a repeated key keeps the last value
					// because the indexer overwrites it.
					if (name != null && name.Length > 0)
					{
						PdfCosName mn = PdfNames.GetMatchingName("/" + name);
						dictionary[mn] = value;
					}

					name = null;
					value = null;
				}
			}
		}

		/// <summary>
		/// Reads a single value with no object header and no following token. objectNumber only
		/// tags a dictionary result.
		/// </summary>
		internal PdfCosObject ReadDirectObject(byte[] stringBuffer, int objectNumber)
		{
			DeploymentContext t;
			PdfCosObject value = null;

			int til = _tokenGenerator.OpenEmulator(stringBuffer, out t);
			if (til < 0) return null;

			switch (t)
			{
				// No lookahead is done, so an integer here is always a plain number, never the
				// start of a reference.
				case DeploymentContext.idLength:
				case DeploymentContext.parentGenerator:
					value = new PdfCosNumber(PdfStringHelper.UnregisterStream(stringBuffer, 0, til));
					break;

				case DeploymentContext.childKeywords:
					value = new PdfCosBoolean(true);
					break;

				case DeploymentContext.addressCollection:
					value = new PdfCosBoolean(false);
					break;

				case DeploymentContext.timerLength:
					value = new PdfCosNull();
					break;

				case DeploymentContext.childWrapper:
					// Zero is passed as object number and generation for strings nested inside.
					Dictionary<PdfCosName, PdfCosObject> entries = ReadPdfDocument(stringBuffer, 0, 0);
					if (entries == null) return null;
					PdfCosDictionaryContainer container = new PdfCosDictionaryContainer(entries);
					container.CloseToolbox = objectNumber;
					container.OriginalObjectNumber = objectNumber;
					value = container;
					break;

				case DeploymentContext.currentSession:
					value = ReadPdfFile(stringBuffer, 0, 0);
					if (value == null) return null;
					break;

				case DeploymentContext.nextUserData:
					value = PdfNames.GetMatchingName("/" + NodeStream.ListWindow.DetachBitmap(stringBuffer, 0, til));
					break;

				case DeploymentContext.idHeader:
					// Strings read here are built from the token bytes directly, without passing
					// through the security handler.
					value = new PdfCosString(PdfStringHelper.ChangeTemplate(stringBuffer, 0, til));
					break;

				default:
					return null;
			}

			return value;
		}

		/// <summary>
		/// Expects two integers (object number and generation) and windowHandle, then the value and
		/// a closing token. A dictionary followed by valuesDisposed becomes a stream object with
		/// its data read.
		/// </summary>
		internal PdfCosObject ReadPdfObject(byte[] stringBuffer)
		{
			PdfCosObject value = null;
			long re = 0;
			int gen = 0;
			long ad = 0;
			PdfBlockStream streamData = null;

			DeploymentContext t;


			int til = _tokenGenerator.OpenEmulator(stringBuffer, out t);
			if (til < 0) return null;

			if (t != DeploymentContext.idLength) return null;

			re = (int)PdfStringHelper.UnregisterStream(stringBuffer, 0, til);

			til = _tokenGenerator.OpenEmulator(stringBuffer, out t);
			if (til < 0) return null;

			if (t != DeploymentContext.idLength) return null;

			gen = (int)PdfStringHelper.UnregisterStream(stringBuffer, 0, til);

			til = _tokenGenerator.OpenEmulator(stringBuffer, out t);
			if (til < 0) return null;

			if (t != DeploymentContext.windowHandle) return null;

			til = _tokenGenerator.OpenEmulator(stringBuffer, out t);
			if (til < 0) return null;

			bool isDictionaryEnded = false;

			switch (t)
			{
				case DeploymentContext.currentSession:
					// re and gen go down so nested strings are handled with this object's number
					// and generation.
					value = ReadPdfFile(stringBuffer, re, gen);
					if (value == null) return null;
					break;

				case DeploymentContext.childWrapper:
					value = ReadPdfStream(stringBuffer, re, gen);
					if (value == null) return null;
					break;

				case DeploymentContext.nextUserData:
					value = PdfNames.GetMatchingName("/" + NodeStream.ListWindow.DetachBitmap(stringBuffer, 0, til));
					break;

				case DeploymentContext.parentGenerator:
					value = new PdfCosNumber(PdfStringHelper.UnregisterStream(stringBuffer, 0, til));
					break;

				case DeploymentContext.idHeader:
					byte[] ffg = new byte[til];
					Array.Copy(stringBuffer, ffg, til);
					ffg = _securityHandler.SortPciture(ffg, (int)re, gen);
					if (ffg != null)
					{
						value = new PdfCosString(PdfStringHelper.ChangeTemplate(ffg, 0, ffg.Length));
					}
					else
					{
						// Unlike the array and dictionary readers, a null handler result turns the
						// whole string value into the null object.
						value = PdfCosNull.FormatNode;
					}
					break;

				case DeploymentContext.childKeywords:
					value = new PdfCosBoolean(true);
					break;

				case DeploymentContext.addressCollection:
					value = new PdfCosBoolean(false);
					break;

				case DeploymentContext.timerLength:
					value = PdfCosNull.FormatNode;
					break;

				case DeploymentContext.idLength:
					int tr = (int)PdfStringHelper.UnregisterStream(stringBuffer, 0, til);
					til = _tokenGenerator.OpenEmulator(stringBuffer, out t);
					if (til < 0) return null;

					// After a lone integer the next token is already read, so isDictionaryEnded
					// stops a second read below; for "7 8 R" the value becomes AddinSite(7, 8).
					if (t == DeploymentContext.valuesDisposed || t == DeploymentContext.handlerLength)
					{
						value = new PdfCosNumber(tr);
						isDictionaryEnded = true;
					}
					else if (t == DeploymentContext.idLength)
					{
						int gr = (int)PdfStringHelper.UnregisterStream(stringBuffer, 0, til);
						til = _tokenGenerator.OpenEmulator(stringBuffer, out t);
						if (til < 0) return null;

						if (t == DeploymentContext.previousKeywords)
						{
							value = new AddinSite(tr, gr);
						}
						else
						{
							return null;
						}
					}
					else
					{
						return null;
					}

					break;

				// An object whose body is just handlerLength yields the null object.
				case DeploymentContext.handlerLength:
					value = PdfCosNull.FormatNode;
					isDictionaryEnded = true;
					break;

				default:
					return null;
			}

			if (!isDictionaryEnded)
			{
				til = _tokenGenerator.OpenEmulator(stringBuffer, out t);
				if (til < 0) return null;
			}

			// The byte after valuesDisposed is read raw: spaces are skipped, and after a CR a
			// following LF is consumed too, so ad is the offset of the first data byte.
			if (t == DeploymentContext.valuesDisposed)
			{
				int ch;

				ch = _stream.ReadByte();

				int mm;
				while (ch == 32)
				{
					mm = _stream.ReadByte();
					ch = mm;
				}

				if (ch == 13)
				{
					ch = _stream.Peek();
					if (ch == 10) ch = _stream.ReadByte();
				}

				ad = _stream.Position;

				// Stream data is read only when /Length comes back as zero or more; the default -1
				// means no data is read.
				int length = ((PdfCosDictionary)value).Allocate("/Length", -1);
				if (length >= 0) streamData = ReadStreamData(length, (int)re, gen, _securityHandler, stringBuffer);
			}
			else if (t == DeploymentContext.handlerLength)
			{
				ad = 0;
			}
			else
			{
				ad = 0;
			}

			if (value.Type == PdfCosObjectType.Dictionary)
			{
				PdfCosDictionaryContainer dic = null;
				// ad is above zero only on the stream path, so other dictionaries become plain
				// containers.
				if (ad > 0)
				{
					dic = ((PdfCosDictionary)value).FreeResource();
					((PdfCosStream)dic).InternalStream = streamData;
					((PdfCosStream)dic).UnregisterTreeNode = ad;
				}
				else
				{
					dic = ((PdfCosDictionary)value).SaveComponent();
				}

				// Both identity properties get the header's object number, and RegisterToolbar
				// gets its generation.
				dic.CloseToolbox = re;
				dic.OriginalObjectNumber = re;
				dic.RegisterToolbar = gen;

				value = dic;
			}

			return value;
		}

		/// <summary>
		/// Copies length bytes from the current stream position into a PdfBlockStream, using
		/// stringBuffer as scratch space, which overwrites its token contents.
		/// </summary>
		internal PdfBlockStream ReadStreamData(int length, int objectNumber, int generation, PdfSecurityHandler securityHandler, byte[] stringBuffer)
		{
			int count = 0;
			int read = 0;
			PdfBlockStream data = new PdfBlockStream();

			do
			{
				// With a 4096-byte buffer and length 10000, the loop reads 4096, 4096 and 1808
				// bytes; a read shorter than requested ends the loop early with less data.
				count = stringBuffer.Length < length ? stringBuffer.Length : length;
				read = _stream.Read(stringBuffer, 0, count);
				data.Write(stringBuffer, 0, read);
				length -= read;
			}
			while (length > 0 && count == read);

			data.Position = 0;
			// The data is rewound so the handler starts at its first byte; with "as", a returned
			// object that is not a PdfBlockStream gives null.
			data = securityHandler.SortPciture(data, objectNumber, generation) as PdfBlockStream;

			return data;
		}
	}
}
