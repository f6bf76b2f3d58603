/*
 * Loads a PDF's cross-reference data and resolves objects from it on demand. DisableStream checks
 * the header and finds the startxref offset near the end of the file. RegisterDomain then follows
 * the chain of classic xref tables and xref streams through /XRefStm and /Prev, filling the shared
 * _objects array and appending each section's trailer to _xrefs. ProcessVector is a separate path
 * that rebuilds the same data by scanning the whole file for object headers. RebuildNetwork turns
 * indirect references into parsed objects and caches each one in its XrefEntry; the page-tree and
 * traversal helpers build on it. All methods share _reader, _parser and _buffer, so each one
 * repositions the reader before parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	internal partial class ToolboxSite
	{
		/// <summary>
		/// Offsets of xref sections RegisterDomain has already read. A repeated offset means the
		/// /Prev or /XRefStm chain loops, and the load is reported as failed instead of recursing
		/// forever.
		/// </summary>
		HashSet<long> _visitedXrefOffsets = new HashSet<long>();

		/// <summary>
		/// Returns true only when four things hold: the header stamp is present, a startxref offset
		/// above zero is found, the whole xref chain parses, and every in-use ('n') entry points
		/// inside the stream. Entries of other types are not range-checked here. The SortImage
		/// result is kept in _startXrefOffset, which GenerateWindow exposes.
		/// </summary>
		internal bool DisableStream()
		{
			bool loaded = false;

			bool eofresult = this.DisableReference();

			if( eofresult )
			{
				_startXrefOffset = this.SortImage();

				if( _startXrefOffset > 0 )
				{
					if( this.RegisterDomain( _buffer, _startXrefOffset ) )
					{
						loaded = true;

						// check all objects to be read
						for( int i = 0; i < _objects.Length; i++ )
						{
							// Null slots are object numbers that no section listed; they are
							// skipped, not treated as damage.
							if( _objects[ i ] != null )
							{
								if( _objects[ i ].ReplaceBookmark == 'n' ) // normal objects
								{
									//check if object offset beyond file
									if( this._objects[ i ].AddStore < 0 || this._objects[ i ].AddStore >= this._reader.Length )
									{
										// One offset outside 0..Length-1 is enough to reject the
										// file, and the loop stops at the first such entry.
										loaded = false;
										break;
									}
								}
							}
						}
					}
				}
			}

			return loaded;
		}

		/// <summary>
		/// Grows _objects to at least objectCount slots, keeping existing entries at the same
		/// indexes. It never shrinks the array, so a smaller count from a section read later has no
		/// effect. Example: with 10 slots and a count of 25, the first 10 entries are copied into a
		/// new 25-slot array.
		/// </summary>
		private void RegisterToolbar( long objectCount )
		{
			if( _objects == null )
			{
				_objects = new XrefEntry[ objectCount ];
			}
			else
			{
				if( objectCount > _objects.Length )
				{
					XrefEntry[] newObjects = new XrefEntry[ objectCount ];
					Array.Copy( _objects, 0, newObjects, 0, _objects.Length );
					_objects = newObjects;
				}
			}
		}

		/// <summary>
		/// Seeks to the start and reads up to 1024 bytes into _buffer. It then reports whether the
		/// %PDF- stamp is found in _buffer from index 0, treating a non-negative LoadMenu result as
		/// found.
		/// </summary>
		internal bool DisableReference()
		{
			long filePosition = this._reader.Seek( 0, SeekOrigin.Begin );

			_reader.Read( _buffer, 0, 1024 );

			byte[] pdfVersionStamp = new byte[] { ( byte )'%', ( byte )'P', ( byte )'D', ( byte )'F', ( byte )'-' };

			int pdfStampStart = ResourceStream.LoadMenu( _buffer, 0, pdfVersionStamp );
			return ( pdfStampStart >= 0 );
		}

		/// <summary>
		/// Reads the last 4096 bytes (the whole file if it is shorter) and scans them backward for
		/// the keyword startxref, so the last occurrence in the file wins. The digits that follow,
		/// after any whitespace, are parsed as the offset. Returns -1 when the keyword is absent or
		/// nothing could be read. Example: a tail ending in "startxref\n1234\n%%EOF" yields 1234.
		/// </summary>
		internal long SortImage()
		{
			byte[] startBuffer = new byte[ 4096 ];
			long startXrefPosition = -1;
			// Example: for a 10,000-byte file the read starts at 5,904; for a 3,000-byte file it
			// starts at 0 and reads all 3,000 bytes.
			long seekPosition = _reader.Length < startBuffer.Length ? 0 : _reader.Length - startBuffer.Length;
			long pos = _reader.Seek( seekPosition, System.IO.SeekOrigin.Begin );
			int length = _reader.Read( startBuffer, 0, startBuffer.Length );
			if( length > 0 )
			{
				byte[] startxref = new byte[] { ( byte )'s', ( byte )'t', ( byte )'a', ( byte )'r', ( byte )'t', ( byte )'x', ( byte )'r', ( byte )'e', ( byte )'f' };

				// Begin at the end of buffer and search for start xref.
				for( int i = length - startxref.Length; i >= 0; i-- )
				{
					// The loop starts i at length minus 9, so the 9-byte keyword comparison never
					// runs past the bytes actually read.
					if( ResourceStream.ChangeTemplate( startBuffer, i, startxref, 0, startxref.Length ) )
					{
						i = i + startxref.Length;
						for( ; i < length && ResourceStream.ViewLine( startBuffer[ i ] ); i++ ) // skip white spaces
						{
						}

						int start = i;
						for( ; i < length && startBuffer[ i ] >= '0' && startBuffer[ i ] <= '9'; i++ ) // read number
						{
						}

						// i - start is the digit count; when no digits follow the keyword, an
						// empty range is passed on.
						startXrefPosition = PdfStringHelper.UnregisterStream( startBuffer, start, i - start );
						break;
					}
				}
			}
			return startXrefPosition;
		}

		/// <summary>
		/// Reads the xref section at position and then, recursively, the sections it points to:
		/// /XRefStm first, then /Prev. The newest section is read first and both table readers only
		/// fill empty slots, so entries from newer sections win over the same object numbers in
		/// older ones. A failure anywhere in the chain makes the whole call return false.
		/// </summary>
		internal bool RegisterDomain( byte[] buffer, long position )
		{
			if( !_visitedXrefOffsets.Add( position ) )
				return false; // an xref already read: the offsets loop, the file is damaged

			bool loaded = DeployView( buffer, position );
			if( loaded ) // normal xref
			{
				// On success DeployView appended exactly one entry to _xrefs, so the last element
				// is the trailer of the section just read. The recursive calls below append after
				// it; in a load that starts with an empty _xrefs, _xrefs[0] is the trailer found
				// at startxref.
				Mivoza.Pdf.Core.Cos.PdfCosStream xref = _xrefs[ _xrefs.Count - 1 ];	// last opened Xref.

				// try to read from new Xref Stream, PDF 1.5
				long xrefStmValue = ( long )xref.DeployNode( "/XRefStm", -1d );
				if( xrefStmValue > 0 )
				{
					if( !RegisterDomain( buffer, ( long )xrefStmValue ) )
						return false;
				}

				long prev = ( long )xref.DeployNode( "/Prev", -1d );
				if( prev > 0 )
				{
					if( !RegisterDomain( buffer, ( long )prev ) )
						return false;
				}

				return true;
			}
			else
			{
				return false; // if one of control points fails, entire file is marked as damaged.
			}

		}

		/// <summary>
		/// Skips whitespace at position and steps back one byte so the parser sees the first
		/// significant character. It then dispatches on that character: 'x' means a classic xref
		/// table, and a digit means an indirect object header for an xref stream. Any other
		/// character returns false.
		/// </summary>
		internal bool DeployView( byte[] buffer, long position )
		{
			bool loaded = false;

			long reposition = _reader.Seek( position, System.IO.SeekOrigin.Begin );	// seek into position read xref or xref stream

			int chr = _reader.ReadByte();
			while( ResourceStream.ViewLine( chr ) )
				chr = _reader.ReadByte();

			long pos = _reader.Seek( -1, System.IO.SeekOrigin.Current ); // move back

			// check if file starts with 'xref' or number. Number indicates, that xref table is xref stream.
			if( chr == 'x' ) // xref table
			{
				loaded = UpdateCondition( buffer );
			}
			else if( chr >= '0' && chr <= '9' ) // xref stream
			{
				loaded = CleanResource( buffer );
			}

			return loaded;
		}

		/// <summary>
		/// Parses a classic xref table. It reads the xref keyword, then subsections of "start
		/// count", each followed by count entries of offset, generation and type letter. It stops
		/// at the first non-digit, then reads the trailer keyword and dictionary. Example: "0 3"
		/// followed by "0000000000 65535 f", "0000000017 00000 n" and "0000000081 00000 n" fills
		/// slots 0..2 with a free entry and two in-use entries at 17 and 81. The trailer dictionary
		/// is converted with FreeResource and appended to _xrefs.
		/// </summary>
		private bool UpdateCondition( byte[] buffer )
		{
			int chr;
			DeploymentContext token;
			int tokensize;

			byte[] _tokentable = new byte[] { ( byte )'x', ( byte )'r', ( byte )'e', ( byte )'f' };
			// The xref keyword must be found in what ExitDisk reads into buffer; otherwise the
			// position did not hold a table and false is returned.
			int len = _reader.ExitDisk( buffer );
			if( ResourceStream.LoadMenu( buffer, 0, _tokentable ) == -1 )
				return false;

			while( true )
			{
				_parser.AddStore.AddStore();

				// nect element after xref should be number as object number or trailer
				chr = this._reader.Peek();

				if( chr >= '0' && chr <= '9' ) // object number
				{
					// read sections
					tokensize = _parser.AddStore.OpenEmulator( buffer, out token );
					if( token != DeploymentContext.timerLength ) // should be number read number of entries
						return false;

					// Each token is read into buffer from index 0, so each number is parsed from
					// the start of buffer using the token's size.
					int start = ( int )PdfStringHelper.UnregisterStream( buffer, 0, tokensize );

					tokensize = _parser.AddStore.OpenEmulator( buffer, out token );
					if( token != DeploymentContext.timerLength ) // should be number read number of entries
						return false;

					int count = ( int )PdfStringHelper.UnregisterStream( buffer, 0, tokensize );

					// Rejects negative values and ranges whose end would overflow int, because
					// start + count is used below as an array length and loop bound.
					if( start < 0 || count < 0 || ( long )start + count > int.MaxValue )
						return false;

					RegisterToolbar( start + count );
					for( int i = start; i < start + count; i++ )
					{
						tokensize = _parser.AddStore.OpenEmulator( buffer, out token );
						if( token != DeploymentContext.timerLength ) // should be number
							return false;

						long offset = ( long )PdfStringHelper.UnregisterStream( buffer, 0, tokensize );

						//read generation
						tokensize = _parser.AddStore.OpenEmulator( buffer, out token );
						if( token != DeploymentContext.timerLength ) // should be number
							return false;

						int generation = ( int )PdfStringHelper.UnregisterStream( buffer, 0, tokensize );

						//read if object is compressed or normal
						tokensize = _parser.AddStore.OpenEmulator( buffer, out token );
						// The type is taken from the first byte of the third token, so 'n', 'f' or
						// any other letter is stored as read; no token-type check is made here.
						char maintype = ( char )buffer[ 0 ];

						if( offset == 0 && generation == 65535 && maintype == 'f' && i == 1 )
						{
							// table wrongly starts at 1 with the free list head, store it as object 0
							// http://www.mail-archive.com/poppler@lists.freedesktop.org/msg06015.html
							// https://bugs.freedesktop.org/show_bug.cgi?id=28349
							i = 0;
						}

						// Slots already filled by a newer section are kept; this section only
						// supplies objects not seen yet.
						if( _objects[ i ] == null )
						{
							_objects[ i ] = new XrefEntry( offset, generation, maintype );
						}
					}
				} // if( chr>= '0' && chr<= '9')
				else
				{
					break;
				}
			} // while(true)

			//Trailer dictionary
			tokensize = _parser.AddStore.OpenEmulator( buffer, out token );
			// After the last subsection, the trailer keyword and an opening dictionary token must
			// follow; ReadPdfStream then reads the dictionary itself.
			if( token != DeploymentContext.versionPosition ) // read trailer
				return false;

			tokensize = _parser.AddStore.OpenEmulator( buffer, out token );
			if( token != DeploymentContext.childWrapper ) // open trailer dictionary
				return false;

			Mivoza.Pdf.Core.Cos.PdfCosDictionary cosObj = _parser.ReadPdfStream( buffer, 0, 0 );
			if( cosObj == null )
				return false;

			Mivoza.Pdf.Core.Cos.PdfCosStream xref = cosObj.FreeResource();
			_xrefs.Add( xref );

			return true;
		}

		/// <summary>
		/// Reads the indirect object at the reader position as an xref stream and decodes its
		/// binary rows. /Size sets the minimum array size. /Index, when present, lists pairs of
		/// start and count; otherwise one range 0..Size-1 is used. /W gives the byte widths of the
		/// three fields in each row. Returns false when the object is not a stream, /Size is
		/// negative, an /Index pair is negative or /W is missing.
		/// </summary>
		internal bool CleanResource( byte[] buffer )
		{
			bool loaded = false;
			Mivoza.Pdf.Core.Cos.PdfCosStream xrefStream = _parser.ReadPdfObject( buffer ) as Mivoza.Pdf.Core.Cos.PdfCosStream;
			if( xrefStream != null )
			{
				// Set as soon as one xref stream is parsed; TestDeployment exposes it.
				isXrefStreamCreated = true;

				// Added before the checks below, so a stream rejected afterwards still stays in
				// _xrefs.
				_xrefs.Add( xrefStream );

				int size = xrefStream.Allocate( "/Size", 0 );
				if( size < 0 )
					return false;

				RegisterToolbar( size );
				// Makes sure index CloseToolbox of the xref stream fits in _objects even when
				// /Size is too small.
				if( xrefStream.CloseToolbox >= _objects.Length )
					RegisterToolbar( xrefStream.CloseToolbox + 1 );

				Mivoza.Pdf.Core.Cos.PdfCosArray w = xrefStream[ "/W" ] as Mivoza.Pdf.Core.Cos.PdfCosArray;

				if( w != null )
				{
					int w0 = w.SortActivator( 0 );
					int w1 = w.SortActivator( 1 );
					int w2 = w.SortActivator( 2 );

					Mivoza.Pdf.Core.PdfBlockStream ms = xrefStream.DecodedStream as Mivoza.Pdf.Core.PdfBlockStream;

					Mivoza.Pdf.Core.Cos.PdfCosArray indexArr = xrefStream[ "/Index" ] as Mivoza.Pdf.Core.Cos.PdfCosArray;

					if( indexArr == null )
					{
						loaded = EditNode( ms, 0, size, w0, w1, w2 );
					}
					else
					{
						// The rows for all subsections follow one another in the decoded data, so
						// each EditNode call continues where the previous one stopped. Example:
						// /Index [0 5 20 3] decodes 5 rows for objects 0..4, then 3 rows for
						// 20..22.
						for( int k = 0; k < indexArr.Length; k += 2 )
						{
							int start = indexArr.SortActivator( k );
							int count = indexArr.SortActivator( k + 1 );
							if( start < 0 || count < 0 )
								return false;

							// loaded keeps only the last pair's result, and EditNode returns true
							// in every case.
							loaded = EditNode( ms, start, count, w0, w1, w2 );
						}
					}
				}
			}

			return loaded;
		}

		/// <summary>
		/// Decodes objCount rows from ms into _objects starting at objStart. Each field is read
		/// big-endian over its width in bytes: the type, then the offset (for 'o' entries, the
		/// object stream number RebuildNetwork loads), then the third field. Example: widths 1 2 1
		/// and bytes 01 00 1F 00 give type 1, offset 31 and 0, stored as an 'n' entry at 31.
		/// </summary>
		internal bool EditNode( Mivoza.Pdf.Core.PdfBlockStream ms, int objStart, int objCount, int w0, int w1, int w2 )
		{
			int i;

			int f1 = 0;
			int f2 = 0;
			int f3 = 0;

			for( int j = objStart; j < objStart + objCount; j++ )
			{
				// The fields are reset for each row. A field whose width is 0 stays 0 and consumes
				// no bytes.
				f3 = f2 = f1 = 0;
				for( i = 0; i < w0; i++ )
					f1 = ( f1 << 8 ) + ms.ReadByte();

				for( i = 0; i < w1; i++ )
					f2 = ( f2 << 8 ) + ms.ReadByte();

				for( i = 0; i < w2; i++ )
					f3 = ( f3 << 8 ) + ms.ReadByte();

				// Out-of-range rows are still read in full above, which keeps the following rows
				// aligned in the stream.
				if( j < 0 || j >= _objects.Length )
					continue;

				if( _objects[ j ] == null )
				{
					// A zero type width makes every row type 1 (in use). Types other than 0, 1 and
					// 2 get '\0', which RebuildNetwork does not load and DisableStream does not
					// range-check.
					int tp = w0 == 0 ? 1 : f1;
					char type;
					switch( tp )
					{
						case 0:
							type = 'f';
							break;
						case 1:
							type = 'n';
							break;
						case 2:
							type = 'o';
							break;
						default:
							type = '\0';
							break;
					}

					long f2Value = w1 != 0 ? f2 : 0;
					int f3Value = w2 != 0 ? f3 : 0;

					_objects[ j ] = new XrefEntry( f2Value, f3Value, type );
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the object an indirect reference points to, parsing it on first use and caching
		/// it in the XrefEntry so later calls return the same instance. Object number 0, numbers
		/// beyond _objects and empty slots give null. 'n' entries are parsed at their file offset,
		/// and 'o' entries are taken from the object stream whose number the entry holds. 'f'
		/// entries give the shared PdfCosNull.FormatNode. Stream data read here is read with the
		/// security handler passed in.
		/// </summary>
		internal Mivoza.Pdf.Core.Cos.PdfCosObject RebuildNetwork( AddinSite iRef, Mivoza.Pdf.Core.Security.PdfSecurityHandler context )
		{
			Mivoza.Pdf.Core.Cos.PdfCosObject cosObj = null;

			long objNumber = iRef.DisableStream;
			if( objNumber > 0 ) // zero means null
			{
				if( objNumber < _objects.Length )
				{
					//Finding object
					XrefEntry xobj = _objects[ objNumber ];

					if( xobj != null )
					{
						cosObj = xobj.QuoteActivity;
						if( cosObj == null ) // not loaded yet
						{
							char pdfCosObjTyp = xobj.ReplaceBookmark;
							switch( pdfCosObjTyp ) //Loading object;
							{
								case 'n': //normal objects
									// The reader is shared and nested loads below move it
									// elsewhere, so every load seeks first.
									long pos = _reader.Seek( xobj.AddStore, System.IO.SeekOrigin.Begin );

									cosObj = _parser.ReadPdfObject( _buffer );

									Mivoza.Pdf.Core.Cos.PdfCosStream objStream = cosObj as Mivoza.Pdf.Core.Cos.PdfCosStream;
									// A stream whose data is still unread (InternalStream null)
									// and whose /Length is an indirect reference gets its data
									// here. The length object is resolved first, which moves the
									// reader, so the reader is sent back to the data position
									// before ReadStreamData. If /Length does not resolve to a
									// number, the data stays unread.
									if( objStream != null &&
										objStream.UnregisterTreeNode > 0 &&
										objStream.InternalStream == null )
									{
										if( objStream[ Mivoza.Pdf.Core.PdfNames.Length ] is AddinSite )
										{
											Mivoza.Pdf.Core.Cos.PdfCosNumber length = this.RebuildNetwork( objStream[ Mivoza.Pdf.Core.PdfNames.Length ] as AddinSite, context ) as Mivoza.Pdf.Core.Cos.PdfCosNumber;

											if( length != null )
											{
												long off = _reader.Seek( objStream.UnregisterTreeNode, System.IO.SeekOrigin.Begin );
												objStream.InternalStream = _parser.ReadStreamData( ( int )length.Value, ( int )objStream.CloseToolbox, ( int )objStream.RegisterToolbar, context, _buffer );
											}
										}
									}
									break;

								case 'o': //Compressed in other streams objects
									// For compressed objects, AddStore holds the number of the
									// object stream. Loading that stream and parsing it with
									// GenerateDockingPane fills this entry's cache, which is then
									// read back.
									AddinSite value = new AddinSite( ( int )xobj.AddStore, 0 );
									Mivoza.Pdf.Core.Cos.PdfCosStream stream = this.RebuildNetwork( value, context ) as Mivoza.Pdf.Core.Cos.PdfCosStream;
									this.GenerateDockingPane( stream, ( int )objNumber );

									cosObj = _objects[ objNumber ].QuoteActivity;

									Mivoza.Pdf.Core.Cos.PdfCosDictionary objectAsDict = cosObj as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
									if( objectAsDict != null )
									{
										// Dictionaries taken from object streams are wrapped in a
										// PdfCosDictionaryContainer that carries the object
										// number. The wrapper replaces the cached value, so every
										// caller gets the numbered form.
										Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer dictContainer = new Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer( objectAsDict );
										dictContainer.CloseToolbox = objNumber;
										dictContainer.OriginalObjectNumber = objNumber;
										_objects[ objNumber ].QuoteActivity = dictContainer;
										cosObj = dictContainer;
									}
									break;

								case 'f': // Free objects
									cosObj = Mivoza.Pdf.Core.Cos.PdfCosNull.FormatNode;
									break;
							}
							// A null result, such as for an unknown type letter, is stored too, so
							// the next call for that number tries to load it again.
							xobj.QuoteActivity = cosObj;
						}
					}
				}
			}
			return cosObj;
		}

		/// <summary>
		/// Parses an object stream. Its decoded data begins with /N pairs of object number and
		/// relative offset, and each object starts at /First plus its offset. Example: the header
		/// "5 0 6 12" with /First 20 places object 5 at 20 and object 6 at 32. Every number must be
		/// in 1.._objects.Length-1, or PdfInvalidDataException is thrown. A null stream is ignored.
		/// </summary>
		private void GenerateDockingPane( Mivoza.Pdf.Core.Cos.PdfCosStream objStream, int objNumber )
		{
			if( objStream == null )
				return;

			int n = objStream.Allocate( "/N", 0 );
			int first = objStream.Allocate( "/First", 0 );

			List<int> objectNumbers = new List<int>();
			List<int> offsets = new List<int>();

			Mivoza.Pdf.Core.PdfBlockStream strContent = objStream.DecodedStream as Mivoza.Pdf.Core.PdfBlockStream;

			DomainEditor tempParser = new DomainEditor( strContent );
			DeploymentContext token = DeploymentContext.timerLength;

			// Stops early on the dataSet token, so a short header yields fewer pairs than /N. A
			// token that is not a number leaves 0 in the pair, which then fails the range check
			// below.
			for( int i = 0; i < n && token != DeploymentContext.dataSet; i++ )
			{
				int objectNumber = 0;
				int offset = 0;

				int length = tempParser.AddStore.OpenEmulator( _buffer, out token );
				if( token == DeploymentContext.timerLength )
				{
					objectNumber = ( int )PdfStringHelper.UnregisterStream( _buffer, 0, length );
				}

				length = tempParser.AddStore.OpenEmulator( _buffer, out token );
				if( token == DeploymentContext.timerLength )
				{
					offset = ( int )PdfStringHelper.UnregisterStream( _buffer, 0, length );
				}

				objectNumbers.Add( objectNumber );
				offsets.Add( offset );
			}

			for( int i = 0; i < objectNumbers.Count; i++ )
			{
				if( objectNumbers[ i ] < 1 || objectNumbers[ i ] >= _objects.Length )
				{
					throw new Mivoza.Pdf.Core.Exceptions.PdfInvalidDataException( string.Format( "Object {0} is out of range (1..{1})", objectNumbers[ i ], _objects.Length - 1 ) );
				}

				strContent.Seek( first + offsets[ i ], System.IO.SeekOrigin.Begin );
				Mivoza.Pdf.Core.Cos.PdfCosObject obj = tempParser.ReadDirectObject( _buffer, objectNumbers[ i ] );
				// A parsed object is stored only when its xref entry says it lives in this very
				// stream; copies of objects that newer entries place elsewhere are parsed but
				// dropped.
				if( _objects[ objectNumbers[ i ] ].ReplaceBookmark == 'o' )
				{
					if( _objects[ objectNumbers[ i ] ].AddStore == objStream.CloseToolbox )
					{
						_objects[ objectNumbers[ i ] ].QuoteActivity = obj;
					}
				}
			}
		}

		/// <summary>
		/// Walks every cached object and replaces the indirect references inside its dictionaries
		/// and arrays with the referenced objects, loading them as needed. References that do not
		/// resolve become PdfCosNull.FormatNode. Only direct nesting is recursed into: a reference
		/// is replaced, but its target is not walked from here, so reference cycles do not cause
		/// recursion.
		/// </summary>
		internal void ExitFile()
		{
			for( int i = 0; i < _objects.Length; i++ )
			{
				if( _objects[ i ] != null )
				{
					if( _objects[ i ].QuoteActivity != null )
					{
						switch( _objects[ i ].QuoteActivity.Type )
						{
							case Mivoza.Pdf.Core.Cos.PdfCosObjectType.Dictionary:
							case Mivoza.Pdf.Core.Cos.PdfCosObjectType.Cos:
								NameValueCollection_Checking( _objects[ i ].QuoteActivity as Mivoza.Pdf.Core.Cos.PdfCosDictionary );
								break;

							case Mivoza.Pdf.Core.Cos.PdfCosObjectType.Array:
								NumberCheckerInRange( _objects[ i ].QuoteActivity as Mivoza.Pdf.Core.Cos.PdfCosArray );
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Dictionary step of ExitFile's walk: references are replaced in place, nested direct
		/// dictionaries and arrays are visited recursively, and other values are left as they are.
		/// </summary>
		private void NameValueCollection_Checking( Mivoza.Pdf.Core.Cos.PdfCosDictionary cosDict )
		{
			foreach( string key in cosDict.Keys )
			{
				Mivoza.Pdf.Core.Cos.PdfCosObjectType cosObjType = cosDict[ key ].Type;
				switch( cosObjType )
				{
					case Mivoza.Pdf.Core.Cos.PdfCosObjectType.IndirectReference:
						Mivoza.Pdf.Core.Cos.PdfCosObject cosReferencedOrNUllObj = this.RebuildNetwork( cosDict[ key ] as AddinSite, _securityHandler );
						if( cosReferencedOrNUllObj == null )
						{
							cosReferencedOrNUllObj = Mivoza.Pdf.Core.Cos.PdfCosNull.FormatNode;
						}

						cosDict[ key ] = cosReferencedOrNUllObj;
						break;

					case Mivoza.Pdf.Core.Cos.PdfCosObjectType.Dictionary:
						NameValueCollection_Checking( cosDict[ key ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary );
						break;

					case Mivoza.Pdf.Core.Cos.PdfCosObjectType.Array:
						NumberCheckerInRange( cosDict[ key ] as Mivoza.Pdf.Core.Cos.PdfCosArray );
						break;
				} // switch
			}
		}

		/// <summary>
		/// Array counterpart of NameValueCollection_Checking, replacing elements by index.
		/// </summary>
		private void NumberCheckerInRange( Mivoza.Pdf.Core.Cos.PdfCosArray cosArray )
		{
			for( int i = 0; i < cosArray.Length; i++ )
			{
				Mivoza.Pdf.Core.Cos.PdfCosObjectType cosObjType = cosArray[ i ].Type;
				switch( cosObjType )
				{
					case Mivoza.Pdf.Core.Cos.PdfCosObjectType.IndirectReference:
						Mivoza.Pdf.Core.Cos.PdfCosObject cosReferencedOrNUllObj = this.RebuildNetwork( cosArray[ i ] as AddinSite, _securityHandler );
						if( cosReferencedOrNUllObj == null )
						{
							cosReferencedOrNUllObj = Mivoza.Pdf.Core.Cos.PdfCosNull.FormatNode;
						}

						cosArray[ i ] = cosReferencedOrNUllObj;
						break;

					case Mivoza.Pdf.Core.Cos.PdfCosObjectType.Dictionary:
						NameValueCollection_Checking( cosArray[ i ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary );
						break;

					case Mivoza.Pdf.Core.Cos.PdfCosObjectType.Array:
						NumberCheckerInRange( cosArray[ i ] as Mivoza.Pdf.Core.Cos.PdfCosArray );
						break;
				} // switch
			}
		}

		/// <summary>
		/// Returns the page index of an object number, or -1 when neither DisposeWindow nor
		/// LoadPageObjects recorded it. Indexes follow the order in which those walks reached the
		/// leaves.
		/// </summary>
		internal int ChangeServer( long position )
		{
			return _pageObjectNumbers.IndexOf( position );
		}

		/// <summary>
		/// Finds the page dictionary for a zero-based page number by walking the page tree from the
		/// catalog's /Pages. That entry must already be a dictionary, as SortNetwork leaves it.
		/// Throws ArgumentOutOfRangeException outside 0.._pageCount-1.
		/// </summary>
		internal Mivoza.Pdf.Core.Cos.PdfCosDictionary Allocate( int pageNumber )
		{
			if( pageNumber < 0 || pageNumber >= _pageCount )
				throw new System.ArgumentOutOfRangeException( "pageNumber" );

			Mivoza.Pdf.Core.Cos.PdfCosDictionary currentPagesDictionary = ( Mivoza.Pdf.Core.Cos.PdfCosDictionary )_root[ Mivoza.Pdf.Core.PdfNames.Pages ];

			Mivoza.Pdf.Core.Cos.PdfCosArray ss = new Mivoza.Pdf.Core.Cos.PdfCosArray();
			ss.Add( currentPagesDictionary );
			int index = 0;
			return this.Allocate( currentPagesDictionary, pageNumber, ref index );
		}

		/// <summary>
		/// Depth-first search that counts pages in nextIndex. A leaf (Type /Page or no /Kids)
		/// matches when nextIndex equals pageNumber; otherwise /Count (1 if absent) gives how many
		/// pages the node holds. A node whose range excludes the target is skipped by adding its
		/// count, and one that contains it is searched kid by kid. Example: a root with /Count 5
		/// and kids A (/Count 3) and B (/Count 2), looking for page 4. A is skipped, so nextIndex
		/// becomes 3; B is entered, its first leaf moves nextIndex to 4, and its second leaf
		/// matches.
		/// </summary>
		private Mivoza.Pdf.Core.Cos.PdfCosDictionary Allocate( Mivoza.Pdf.Core.Cos.PdfCosDictionary pagesDictionary, int pageNumber, ref int nextIndex )
		{
			if( pagesDictionary.SelectSolution( "/Type", "" ) == "/Page" ||
				pagesDictionary[ Mivoza.Pdf.Core.PdfNames.Kids ] == null )
			{
				if( pageNumber == nextIndex )
				{
					return pagesDictionary; // Found proper page
				}
			}

			int count = pagesDictionary.Allocate( "/Count", 1 );

			if( pageNumber >= nextIndex && pageNumber < nextIndex + count )
			{
				Mivoza.Pdf.Core.Cos.PdfCosObject kidsObj = pagesDictionary[ Mivoza.Pdf.Core.PdfNames.Kids ];
				Mivoza.Pdf.Core.Cos.PdfCosArray kids = kidsObj as Mivoza.Pdf.Core.Cos.PdfCosArray;
				if( kids == null )
				{
					if( kidsObj is AddinSite )
					{
						// Kids given as a reference are resolved but not stored back;
						// RebuildNetwork's cache makes the next lookup cheap.
						kids = RebuildNetwork( kidsObj as AddinSite, this._securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosArray;
					}
				}

				if( kids == null )
					return null; // Invalid pages tree

				Mivoza.Pdf.Core.Cos.PdfCosDictionary result = null;
				for( int i = 0; i < kids.Length; i++ )
				{
					result = kids[ i ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					if( result == null )
					{
						if( kids[ i ] is AddinSite )
						{
							result = RebuildNetwork( kids[ i ] as AddinSite, this._securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
						}
					}
					result = Allocate( result, pageNumber, ref nextIndex );
					if( result != null )
					{
						return result;
					}
				}
			}
			else
			{
				nextIndex = nextIndex + count;
			}

			return null;
		}

		/// <summary>
		/// Resolves indirect references throughout the dictionaries and arrays reachable from obj
		/// and writes the resolved objects into their parents. It uses an explicit stack instead of
		/// recursion. In dictionaries, references to /Page and /Pages containers are left as
		/// references, and in arrays /Page containers are, so the walk does not pull in the page
		/// tree. With unInitPageObject true, each PdfCosDictionaryContainer popped from the stack
		/// has its CloseToolbox set to 0.
		/// </summary>
		private void AttachPciture( Mivoza.Pdf.Core.Cos.PdfCosObject obj, bool unInitPageObject )
		{
			System.Collections.Generic.Stack<Mivoza.Pdf.Core.Cos.PdfCosObject> objStack = new System.Collections.Generic.Stack<Mivoza.Pdf.Core.Cos.PdfCosObject>();
			objStack.Push( obj );

			System.Collections.Generic.Dictionary<Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer, bool> visitedDictsAsKeys = new System.Collections.Generic.Dictionary<Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer, bool>(); // used as key

			while( objStack.Count > 0 )
			{
				Mivoza.Pdf.Core.Cos.PdfCosObject currentObj = objStack.Pop();
				switch( currentObj.Type )
				{
					case Mivoza.Pdf.Core.Cos.PdfCosObjectType.Dictionary:
					case Mivoza.Pdf.Core.Cos.PdfCosObjectType.Cos:
						if( currentObj.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.Cos )
						{
							if( unInitPageObject )
							{
								( ( Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer )currentObj ).CloseToolbox = 0;
								( ( Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer )currentObj ).HideActivator = true;
							}
						}

						Mivoza.Pdf.Core.Cos.PdfCosDictionary currentDict = currentObj as Mivoza.Pdf.Core.Cos.PdfCosDictionary;

						string[] keys = currentDict.Keys;

						for( int i = 0; i < keys.Length; i++ )
						{
							currentObj = currentDict[ keys[ i ] ];
							Mivoza.Pdf.Core.Cos.PdfCosObjectType t = currentObj.Type;

							if( t == Mivoza.Pdf.Core.Cos.PdfCosObjectType.IndirectReference )
							{
								currentObj = RebuildNetwork( currentObj as AddinSite, this._securityHandler );
								if( currentObj != null )
								{
									// prev keeps the reference so it can be put back if the target
									// turns out to be a page-tree node.
									Mivoza.Pdf.Core.Cos.PdfCosObject prev = currentDict[ keys[ i ] ];
									t = currentObj.Type;

									currentDict[ keys[ i ] ] = currentObj;

									if( currentObj.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.Cos )
									{
										currentObj = currentObj as Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer;
										t = Mivoza.Pdf.Core.Cos.PdfCosObjectType.Dictionary;

										string type = ( currentObj as Mivoza.Pdf.Core.Cos.PdfCosDictionary ).SelectSolution( "/Type", "" );
										if( type == "/Page" || type == "/Pages" ) // not possible to unload document
										{
											// Setting t back to IndirectReference keeps the page
											// node off the stack.
											t = Mivoza.Pdf.Core.Cos.PdfCosObjectType.IndirectReference;
											currentDict[ keys[ i ] ] = prev;
										}
									}
								}
							}

							if( t == Mivoza.Pdf.Core.Cos.PdfCosObjectType.Array || t == Mivoza.Pdf.Core.Cos.PdfCosObjectType.Dictionary )
							{
								objStack.Push( currentObj );
							}
						}
						currentDict.HideActivator = false;
						break;

					case Mivoza.Pdf.Core.Cos.PdfCosObjectType.Array:
						Mivoza.Pdf.Core.Cos.PdfCosArray currentArray = currentObj as Mivoza.Pdf.Core.Cos.PdfCosArray;
						for( int i = 0; i < currentArray.Length; i++ )
						{
							currentObj = currentArray[ i ];
							Mivoza.Pdf.Core.Cos.PdfCosObjectType t = currentObj.Type;

							if( t == Mivoza.Pdf.Core.Cos.PdfCosObjectType.IndirectReference )
							{
								currentObj = RebuildNetwork( currentObj as AddinSite, this._securityHandler );
								if( currentObj != null )
								{
									if( currentObj.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.Cos )
									{
										string type = ( currentObj as Mivoza.Pdf.Core.Cos.PdfCosDictionary ).SelectSolution( "/Type", "" );
										// In arrays only /Page containers stay as references; a
										// /Pages container is stored and walked.
										if( type != "/Page" )
										{
											currentArray[ i ] = currentObj;
											t = Mivoza.Pdf.Core.Cos.PdfCosObjectType.Dictionary;
										}
									}
									else
									{
										t = currentObj.Type;
										currentArray[ i ] = currentObj;
									}
								}
							}

							if( t == Mivoza.Pdf.Core.Cos.PdfCosObjectType.Array || t == Mivoza.Pdf.Core.Cos.PdfCosObjectType.Dictionary )
							{
								objStack.Push( currentObj );
							}
						}
						currentArray.HideActivator = false;
						break;

				}
			}

			visitedDictsAsKeys.Clear();
		}

		/// <summary>
		/// Rebuilds the cross-reference data by scanning the file from offset to the end, without
		/// using any xref table. Each object header found yields an in-use entry whose offset is
		/// the position of its object number. Each trailer or /XRef dictionary met inserts a new
		/// trailer at the front of _xrefs. That trailer holds the latest non-null /Root, /Info,
		/// /Encrypt, /ID and /Prev seen so far, and a /Size one above the largest object number.
		/// Always returns true.
		/// </summary>
		internal bool ProcessVector( long offset )
		{
			_reader.Position = offset;
			long startOffset = _reader.Position;

			int n = this._reader.Read( _buffer, 0, 1024 );

			_reader.Position = startOffset;

			byte[] pdfVersionStamp = new byte[] { ( byte )'%', ( byte )'P', ( byte )'D', ( byte )'F', ( byte )'-' };

			int pdfStampStart = ResourceStream.LoadMenu( _buffer, 0, pdfVersionStamp );
			if( pdfStampStart >= 0 )
			{
				_reader.Position = startOffset + pdfStampStart + 8; // add file stamp. Length of Stamp is 8.
			}

			Mivoza.Pdf.Core.Cos.PdfCosObject encrypt = null;
			Mivoza.Pdf.Core.Cos.PdfCosObject id = null;
			Mivoza.Pdf.Core.Cos.PdfCosObject cat = null;
			Mivoza.Pdf.Core.Cos.PdfCosObject info = null;
			Mivoza.Pdf.Core.Cos.PdfCosObject prevObj = null;
			long currentPosition = 0;
			long objNo = 0;
			long position = 0;
			long generation = 0;
			long generationx = 0;
			long nextPosition = 0;
			System.Collections.Generic.List<long[]> values = new System.Collections.Generic.List<long[]>();
			int length = 0;
			long maxObjNo = 0;

			DeploymentContext token;
			do
			{
				currentPosition = this._reader.Position;
				// read object key
				length = _parser.AddStore.OpenEmulator( _buffer, out token );
				// The last two numbers and their positions are kept as a sliding window. Example
				// for "12 0": reading 12 sets generation to 12 and nextPosition to its position.
				// Reading 0 then moves 12 into position and that position into generationx. So at
				// the header token the triple is object 12, generation 0, and the offset of "12".
				if( token == DeploymentContext.timerLength )
				{
					generationx = nextPosition;
					position = generation;
					nextPosition = currentPosition;
					generation = ( int )PdfStringHelper.UnregisterStream( _buffer, 0, length );
				}

				// A header token records the triple and then reads the object's dictionary with
				// ChangeOptions. When the object has stream data, ChangeOptions also moves the
				// reader past it.
				if( token == DeploymentContext.windowHandle )
				{
					long[] data = new long[] { position, generation, generationx };
					values.Add( data );

					if( position > maxObjNo )
						maxObjNo = position;

					Mivoza.Pdf.Core.Cos.PdfCosDictionary xref = this.ChangeOptions( ref encrypt, ref id );
					if( xref != null )
					{
						if( xref.GetKeyValueAsString( Mivoza.Pdf.Core.PdfNames.Type, "" ) == "/XRef" )
						{
							if( xref[ Mivoza.Pdf.Core.PdfNames.Encrypt ] != null )
								encrypt = xref[ Mivoza.Pdf.Core.PdfNames.Encrypt ];

							if( xref[ Mivoza.Pdf.Core.PdfNames.ID ] != null )
								id = xref[ Mivoza.Pdf.Core.PdfNames.ID ];

							if( xref[ Mivoza.Pdf.Core.PdfNames.Root ] != null )
								cat = xref[ Mivoza.Pdf.Core.PdfNames.Root ];

							if( xref[ Mivoza.Pdf.Core.PdfNames.Info ] != null )
								info = xref[ Mivoza.Pdf.Core.PdfNames.Info ];

							if( xref[ Mivoza.Pdf.Core.PdfNames.Prev ] != null )
								prevObj = xref[ Mivoza.Pdf.Core.PdfNames.Prev ];

							Mivoza.Pdf.Core.Cos.PdfCosStream stream = new Mivoza.Pdf.Core.Cos.PdfCosStream();

							stream[ Mivoza.Pdf.Core.PdfNames.Size ] = new Mivoza.Pdf.Core.Cos.PdfCosNumber( maxObjNo + 1 );
							stream[ Mivoza.Pdf.Core.PdfNames.Root ] = cat;
							stream[ Mivoza.Pdf.Core.PdfNames.Encrypt ] = encrypt;
							stream[ Mivoza.Pdf.Core.PdfNames.Info ] = info;
							stream[ Mivoza.Pdf.Core.PdfNames.Prev ] = prevObj;
							stream[ Mivoza.Pdf.Core.PdfNames.ID ] = id;
							_xrefs.Insert( 0, stream );
						}
					}
				}

				if( token == DeploymentContext.childWrapper ) // trailer dictionary
				{
					Mivoza.Pdf.Core.Cos.PdfCosDictionary trailDict = _parser.ReadPdfStream( _buffer, 0, 0 );
					if( trailDict == null )
						continue; // a trailer that does not parse is passed over and the scan goes on
					//test trailer dictionary against member dictionary
					if( trailDict[ Mivoza.Pdf.Core.PdfNames.Encrypt ] != null )
						encrypt = trailDict[ Mivoza.Pdf.Core.PdfNames.Encrypt ];

					if( trailDict[ Mivoza.Pdf.Core.PdfNames.ID ] != null )
						id = trailDict[ Mivoza.Pdf.Core.PdfNames.ID ];

					if( trailDict[ Mivoza.Pdf.Core.PdfNames.Root ] != null )
						cat = trailDict[ Mivoza.Pdf.Core.PdfNames.Root ];

					if( trailDict[ Mivoza.Pdf.Core.PdfNames.Info ] != null )
						info = trailDict[ Mivoza.Pdf.Core.PdfNames.Info ];

					if( trailDict[ Mivoza.Pdf.Core.PdfNames.Prev ] != null )
						prevObj = trailDict[ Mivoza.Pdf.Core.PdfNames.Prev ];

					Mivoza.Pdf.Core.Cos.PdfCosStream stream = new Mivoza.Pdf.Core.Cos.PdfCosStream();

					stream[ Mivoza.Pdf.Core.PdfNames.Size ] = new Mivoza.Pdf.Core.Cos.PdfCosNumber( maxObjNo + 1 );
					stream[ Mivoza.Pdf.Core.PdfNames.Root ] = cat;
					stream[ Mivoza.Pdf.Core.PdfNames.Encrypt ] = encrypt;
					stream[ Mivoza.Pdf.Core.PdfNames.Info ] = info;
					stream[ Mivoza.Pdf.Core.PdfNames.Prev ] = prevObj;
					stream[ Mivoza.Pdf.Core.PdfNames.ID ] = id;
					_xrefs.Insert( 0, stream );
				}

				if( token == DeploymentContext.nextQuery ) // 'obj' keyword
				{
					_reader.ReadByte();
				}
			} while( token != DeploymentContext.dataSet ); // EOF

			// Entries are written in scan order without a null check, so when an object number
			// occurs more than once, the last occurrence in the file wins.
			this.RegisterToolbar( maxObjNo + 1 );

			for( int i = 0; i < values.Count; i++ )
			{
				long[] array = values[ i ];
				objNo = array[ 0 ];
				generation = array[ 1 ];
				generationx = array[ 2 ];
				_objects[ objNo ] = new XrefEntry( generationx, ( int )generation, 'n' );
			}

			// Slot 0 is overwritten with a free entry, whatever the scan found.
			_objects[ 0 ] = new XrefEntry( 0, 65536, 'f' );

			return true;
		}

		/// <summary>
		/// Reads the object body after a header. If it starts with a dictionary, the dictionary is
		/// parsed, /Encrypt and /ID are copied into the ref parameters for /XRef dictionaries, and
		/// /Length is taken. Tokens are then skipped until one of four stop tokens or the end. When
		/// the stop is valuesDisposed, one end-of-line byte (plus the LF of a CR LF pair) is
		/// skipped and the stream length is checked. Throws PdfInvalidDataException when the
		/// dictionary cannot be parsed.
		/// </summary>
		private Mivoza.Pdf.Core.Cos.PdfCosDictionary ChangeOptions( ref Mivoza.Pdf.Core.Cos.PdfCosObject encrypt, ref Mivoza.Pdf.Core.Cos.PdfCosObject id )
		{
			Mivoza.Pdf.Core.Cos.PdfCosDictionary cosDict = null;
			DeploymentContext token;
			long streamLength = 0;
			long dictPosition = 0;

			int length = _parser.AddStore.OpenEmulator( _buffer, out token );
			if( token == DeploymentContext.childWrapper ) // start of dictionary
			{
				cosDict = _parser.ReadPdfStream( _buffer, 0, 0 );

				if( cosDict == null )
				{
					throw new Mivoza.Pdf.Core.Exceptions.PdfInvalidDataException( "Cannot parse dictionary." );
				}

				if( cosDict.SelectSolution( "/Type", "" ) == "/XRef" )
				{
					if( cosDict[ Mivoza.Pdf.Core.PdfNames.Encrypt ] != null )
						encrypt = cosDict[ Mivoza.Pdf.Core.PdfNames.Encrypt ];

					if( cosDict[ Mivoza.Pdf.Core.PdfNames.ID ] != null )
						id = cosDict[ Mivoza.Pdf.Core.PdfNames.ID ];
				}

				streamLength = cosDict.Allocate( "/Length", 0 );
				// An indirect /Length reads as 0. Raising it to 1 makes the length check below
				// run, and that check falls back to scanning unless the expected token happens to
				// follow one byte in.
				if( streamLength == 0 && cosDict[ Mivoza.Pdf.Core.PdfNames.Length ] is AddinSite )
					streamLength++;
			}

			while( token != DeploymentContext.valuesDisposed &&
				token != DeploymentContext.handlerLength &&
				token != DeploymentContext.nextQuery &&
				token != DeploymentContext.dataSet )
			{
				length = _parser.AddStore.OpenEmulator( _buffer, out token );
			}

			if( token == DeploymentContext.valuesDisposed )
			{
				int chr = this._reader.ReadByte();
				if( chr == 13 ) // \r
				{
					chr = _reader.Peek();
					if( chr == 10 ) // \n
					{
						int g = this._reader.ReadByte();
					}
				}

				dictPosition = this._reader.Position;

				// With a known length, the reader jumps past the data and expects
				// previousPropStore; any other token starts a forward scan from the data start.
				if( streamLength > 0 )
				{
					this._reader.Position = dictPosition + streamLength;
					length = _parser.AddStore.OpenEmulator( _buffer, out token );
					if( token != DeploymentContext.previousPropStore )
					{
						// repair stream length 
						this._reader.Position = dictPosition;
						byte[] endstream = new byte[] { ( byte )'e', ( byte )'n', ( byte )'d', ( byte )'s', ( byte )'t', ( byte )'r', ( byte )'e', ( byte )'a', ( byte )'m' };
						byte[] endobj = new byte[] { ( byte )'e', ( byte )'n', ( byte )'d', ( byte )'o', ( byte )'b', ( byte )'j' };
						int endlen = endobj.Length;
						int n = this._reader.Read( _buffer, 0, endlen );

						// _buffer[0..5] is a six-byte sliding window: each step shifts it left by
						// one and appends the next byte. This stops when the window reads endobj
						// or the first six bytes of endstream, or when the file ends. streamLength
						// then becomes the distance from the data start to the start of that
						// keyword.
						while( !ResourceStream.ChangeTemplate( _buffer, 0, endstream, 0, endlen )
							&& !ResourceStream.ChangeTemplate( _buffer, 0, endobj, 0, endlen ) )
						{
							chr = this._reader.ReadByte();
							if( chr == -1 )
								break;

							for( int i = 0; i < endlen - 1; i++ )
								_buffer[ i ] = _buffer[ i + 1 ];

							_buffer[ endlen - 1 ] = ( byte )chr;
						}

						streamLength = this._reader.Position - dictPosition - endlen;
					}
				}

			}

			return cosDict;
		}

		/// <summary>
		/// Points _root at the object cached for the /Root reference of _xrefs[0], without loading
		/// it. If that cached value is not a dictionary, null is passed to TextFileTable.
		/// </summary>
		internal void SelectContext()
		{
			AddinSite rootObj = _xrefs[ 0 ][ Mivoza.Pdf.Core.PdfNames.Root ] as AddinSite;
			if( rootObj != null && rootObj.DisableStream >= 0 && rootObj.DisableStream < this.ProcessPackage.Length )
			{
				XrefEntry catalog = this.ProcessPackage[ rootObj.DisableStream ];
				if( catalog != null )
					this._root = new TextFileTable( catalog.QuoteActivity as Mivoza.Pdf.Core.Cos.PdfCosDictionary );
			}
		}
	}
}
