/*
 * Holds the state of one loaded PDF and the steps that run on it after the cross-reference data is
 * read. These steps set up decryption, load the catalog, document info and optional-content
 * settings, count and list pages, and resolve the parts of a page, outline or name tree a caller
 * needs. Everything goes through RebuildNetwork and the shared _objects cache, so a resolved
 * object is one instance wherever it is used. Several steps need others first: /Encrypt, /Info and
 * /Root are read from _xrefs[0], and RemoveActivator sets _root. SortNetwork replaces the
 * catalog's /Pages reference with the dictionary that ClearImage, DisposeWindow, DetachOutline and
 * the page lookups cast it to.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	internal partial class ToolboxSite
	{
		/// <summary>
		/// One 1 MiB scratch buffer shared by every read. The parser writes each token into it from
		/// index 0, so its contents are valid only until the next read.
		/// </summary>
		byte[] _buffer = new byte[1024 * 1024];
		ReadAheadStream _reader;
		DomainEditor _parser;
		Mivoza.Pdf.Core.Security.PdfSecurityHandler _securityHandler;
		/// <summary>
		/// Offset found after startxref: 0 until DisableStream runs, -1 when no keyword was found.
		/// </summary>
		long _startXrefOffset;
		bool isXrefStreamCreated;
		/// <summary>
		/// Trailer dictionaries in load order; index 0 is the one whose /Root, /Info, /Encrypt and
		/// /ID are used.
		/// </summary>
		List<Mivoza.Pdf.Core.Cos.PdfCosStream> _xrefs;
		TextFileTable _root;
		Mivoza.Pdf.Core.Cos.PdfCosDictionary _ocp;
		Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer _info;
		/// <summary>
		/// Cross-reference entries indexed by object number. Slots may be null, and each entry
		/// caches its parsed object.
		/// </summary>
		XrefEntry[] _objects;
		/// <summary>
		/// Leaf page objects in tree order, rebuilt by ClearImage.
		/// </summary>
		List<Mivoza.Pdf.Core.Cos.PdfCosObject> _pageObjects;
		/// <summary>
		/// Object numbers of leaf pages in the order the walks reach them; ChangeServer turns one
		/// back into a page index.
		/// </summary>
		List<long> _pageObjectNumbers;
		/// <summary>
		/// Page count from the root /Count, set by SortNetwork and used as the bound for page
		/// lookups.
		/// </summary>
		int _pageCount;
		
		/// <summary>
		/// Wraps the input in ReadAheadStream and builds the parser on that wrapper, so the parser
		/// and the loader's seeks work on one read position.
		/// </summary>
		internal ToolboxSite( System.IO.Stream inStream )
		{
			_reader = new ReadAheadStream( inStream );
			_parser = new DomainEditor( _reader );

			_xrefs = new List<Mivoza.Pdf.Core.Cos.PdfCosStream>();

			_pageObjects = new List<Mivoza.Pdf.Core.Cos.PdfCosObject>();
			_pageObjectNumbers = new List<long>();
		}

		/// <summary>
		/// Sets up decryption with a user password. A default OptionsTable handler is installed
		/// first so the /Encrypt dictionary itself can be read, and its nested references are
		/// resolved with AttachPciture. The first string of the trailer /ID, when present, is
		/// passed with the password to SaveOptions. Only then is the new handler given to the
		/// parser, so objects cached before this call keep the form they were read in. When
		/// /Encrypt is not a reference, only the default handler is set.
		/// </summary>
		internal void SplitStore( string userPassword )
		{
			_securityHandler = new OptionsTable();

			Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer encrypt;

			Mivoza.Pdf.Core.Cos.PdfCosObject encryptObj = _xrefs[0][ "/Encrypt" ];
			if( encryptObj is AddinSite ) // load encrypt
			{
				encrypt = this.RebuildNetwork( ( AddinSite )encryptObj, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer;
				if( encrypt != null )
				{
					AttachPciture( encrypt, false );
					byte[] userkey = null;
					Mivoza.Pdf.Core.Cos.PdfCosArray id = _xrefs[0][ "/ID" ] as Mivoza.Pdf.Core.Cos.PdfCosArray;
					if( id != null )
					{
						// Only the first element of /ID is used, and it is cast to PdfCosString,
						// so another type there throws InvalidCastException.
						userkey = ( ( Mivoza.Pdf.Core.Cos.PdfCosString )id[ 0 ] ).BinaryValue;
					}
					_securityHandler = Mivoza.Pdf.Core.Security.PdfStandardSecurityHandler.SaveOptions( encrypt, userkey, userPassword );
					
					_parser.SecurityHandler = _securityHandler;
				}
			}
		}

		/// <summary>
		/// Works like SplitStore but builds the handler with SortPath, which also hands back udata,
		/// uedata, odata and oedata. It then checks the password the way passwordType asks: 1 calls
		/// AttachPath and 2 calls HideActivator, each with udata and uedata. Any other
		/// passwordType, or a file without an /Encrypt reference, returns true.
		/// </summary>
		internal bool RebuildContext( string password, int passwordType )
		{
			bool autoDetect = true;
			_securityHandler = new OptionsTable();

			Mivoza.Pdf.Core.Cos.PdfCosObject encryptObj = _xrefs[0][ "/Encrypt" ];
			if( encryptObj is AddinSite ) // load encrypt
			{
				Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer encrypt = this.RebuildNetwork( ( AddinSite )encryptObj, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer;
				if( encrypt != null )
				{
					AttachPciture( encrypt, false );
					// Here /ID must be present as an array whose first element is a string; a
					// missing /ID throws, unlike in SplitStore, which skips it.
					byte[] id = ( ( ( Mivoza.Pdf.Core.Cos.PdfCosArray )_xrefs[ 0 ][ "/ID" ] )[ 0 ] as Mivoza.Pdf.Core.Cos.PdfCosString ).BinaryValue;

					byte[] actualId, udata, uedata, odata, oedata;
					_securityHandler = Mivoza.Pdf.Core.Security.PdfStandardSecurityHandler.SortPath( encrypt, id, password, out udata, out uedata, out odata, out oedata, out actualId );

					switch( passwordType )
					{
						case 1:
							autoDetect = ((Mivoza.Pdf.Core.Security.PdfStandardSecurityHandler) _securityHandler).AttachPath( udata, uedata );
							break;

						case 2:
							autoDetect = ((Mivoza.Pdf.Core.Security.PdfStandardSecurityHandler) _securityHandler).HideActivator( udata, uedata );
							break;
					}
				}
			}

			return autoDetect;
		}

		/// <summary>
		/// Loads the catalog from the trailer /Root reference and wraps it in TextFileTable with
		/// the same object number. The wrapper is written back into the cache, so later references
		/// to the catalog resolve to _root itself. Throws PdfInvalidDataException when /Root is not
		/// a reference or does not resolve to a dictionary container.
		/// </summary>
		internal void RemoveActivator()
		{
			AddinSite docroot = _xrefs[ 0 ][ Mivoza.Pdf.Core.PdfNames.Root ] as AddinSite;
			if( docroot == null )
				throw new Mivoza.Pdf.Core.Exceptions.PdfInvalidDataException( "Root entry is missing in file trailer." );

			Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer cat = this.RebuildNetwork( docroot, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer;
			if( cat == null )
				throw new Mivoza.Pdf.Core.Exceptions.PdfInvalidDataException( "Root object is missing in Pdf file." );

			_root = new TextFileTable( ( Mivoza.Pdf.Core.Cos.PdfCosDictionary )cat );
			_root.CloseToolbox = cat.CloseToolbox;
			_root.OriginalObjectNumber = cat.CloseToolbox;
			
			this._objects[ cat.CloseToolbox ].QuoteActivity = _root;
		}

		/// <summary>
		/// Resolves the optional-content settings one level deep: /OCProperties into _ocp, its /D
		/// into a dictionary, and /ON, /OFF and /Locked inside that into arrays. Each resolved
		/// value is stored back into its parent, except that _ocp itself is not written back into
		/// _root. When /OCProperties is missing, _ocp is null and nothing else happens.
		/// </summary>
		internal void SearchServer()
		{
			Mivoza.Pdf.Core.Cos.PdfCosObject ocpObj = _root[ Mivoza.Pdf.Core.PdfNames.OCProperties ];
			_ocp = ocpObj as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
			if( _ocp == null )
			{
				if( ocpObj is AddinSite )
				{
					_ocp = RebuildNetwork( ( AddinSite )ocpObj, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
				}
			}

			if( _ocp != null )
			{
				Mivoza.Pdf.Core.Cos.PdfCosObject ocdObj = _ocp[ Mivoza.Pdf.Core.PdfNames.D ];
				Mivoza.Pdf.Core.Cos.PdfCosDictionary ocd = ocdObj as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
				if( ocd == null )
				{
					if( ocdObj is AddinSite )
					{
						ocd = RebuildNetwork( ( AddinSite )ocdObj, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
						if( ocd != null )
						{
							_ocp[ Mivoza.Pdf.Core.PdfNames.D ] = ocd;
						}
					}
				}

				if( ocd != null )
				{
					Mivoza.Pdf.Core.Cos.PdfCosObject onObj = ocd[ Mivoza.Pdf.Core.PdfNames.ON ];
					Mivoza.Pdf.Core.Cos.PdfCosArray on = onObj as Mivoza.Pdf.Core.Cos.PdfCosArray;
					if( on == null )
					{
						if( onObj is AddinSite )
						{
							on = RebuildNetwork( ( AddinSite )onObj, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosArray;
							if( on != null )
							{
								ocd[ Mivoza.Pdf.Core.PdfNames.ON ] = on;
							}
						}
					}

					Mivoza.Pdf.Core.Cos.PdfCosObject offObj = ocd[ Mivoza.Pdf.Core.PdfNames.OFF ];
					Mivoza.Pdf.Core.Cos.PdfCosArray off = offObj as Mivoza.Pdf.Core.Cos.PdfCosArray;
					if( off == null )
					{
						if( offObj is AddinSite )
						{
							off = RebuildNetwork( ( AddinSite )offObj, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosArray;
							if( off != null )
							{
								ocd[ Mivoza.Pdf.Core.PdfNames.OFF ] = off;
							}
						}
					}

					Mivoza.Pdf.Core.Cos.PdfCosObject lockedObj = ocd[ Mivoza.Pdf.Core.PdfNames.Locked ];
					Mivoza.Pdf.Core.Cos.PdfCosArray locked = lockedObj as Mivoza.Pdf.Core.Cos.PdfCosArray;
					if( locked == null )
					{
						if( lockedObj is AddinSite )
						{
							locked = RebuildNetwork( ( AddinSite )lockedObj, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosArray;
							if( locked != null )
							{
								ocd[ Mivoza.Pdf.Core.PdfNames.Locked ] = locked;
							}
						}
					}
				}

			}
		}

		/// <summary>
		/// Resolves the trailer /Info reference into _info; a direct dictionary or a missing entry
		/// leaves _info unchanged.
		/// </summary>
		internal void ExitDisk()
		{
			Mivoza.Pdf.Core.Cos.PdfCosObject infoObj = _xrefs[ 0 ][ Mivoza.Pdf.Core.PdfNames.Info ];
			if( infoObj is AddinSite )
			{
				_info = RebuildNetwork( ( AddinSite )infoObj, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer;
			}
		}

		/// <summary>
		/// Rebuilds _pageObjects in two passes. CheckPagesObject first resolves subtrees whose
		/// /Count disagrees with their kids. Then the list is cleared and LoadPageObjects fills it
		/// with the leaves in order.
		/// </summary>
		internal void ClearImage()
		{
			Mivoza.Pdf.Core.Cos.PdfCosObject pages = _root[ Mivoza.Pdf.Core.PdfNames.Pages ];
			CheckPagesObject( ( Mivoza.Pdf.Core.Cos.PdfCosDictionary )pages );
			_pageObjects.Clear();
			LoadPageObjects( ( Mivoza.Pdf.Core.Cos.PdfCosDictionary )pages );
		}

		/// <summary>
		/// Resolves the catalog's /Pages into a numbered PdfCosDictionaryContainer and stores it
		/// back into _root. It also resolves an indirect /Count and sets _pageCount from /Count (0
		/// if absent). Throws PdfInvalidDataException when /Pages is not a reference or does not
		/// resolve to a dictionary. Because it needs a reference, a second call finds the stored
		/// container instead and throws.
		/// </summary>
		internal Mivoza.Pdf.Core.Cos.PdfCosDictionary SortNetwork()
		{
			AddinSite pagesObj = _root[ Mivoza.Pdf.Core.PdfNames.Pages ] as AddinSite;
			if( pagesObj == null )
				throw new Mivoza.Pdf.Core.Exceptions.PdfInvalidDataException( "Pages entry is missing in document catalog." );

			Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer pages = null;
			Mivoza.Pdf.Core.Cos.PdfCosObject pagesOresolved = this.RebuildNetwork( pagesObj, _securityHandler );
			if( pagesOresolved == null || ( pagesOresolved.Type != Mivoza.Pdf.Core.Cos.PdfCosObjectType.Dictionary && pagesOresolved.Type != Mivoza.Pdf.Core.Cos.PdfCosObjectType.Cos ) )
				throw new Mivoza.Pdf.Core.Exceptions.PdfInvalidDataException( "Pages object is missing in Pdf file." );

			if( pagesOresolved.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.Dictionary )
			{
				pages = new Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer( pagesOresolved as Mivoza.Pdf.Core.Cos.PdfCosDictionary );
				// The container takes its object number from the reference, since a plain
				// dictionary carries none.
				pages.CloseToolbox = pagesObj.DisableStream;
				pages.OriginalObjectNumber = pagesObj.DisableStream;
			}
			else
			{
				pages = pagesOresolved as Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer;
			}

			_root[ Mivoza.Pdf.Core.PdfNames.Pages ] = pages;

			Mivoza.Pdf.Core.Cos.PdfCosObject pageCountObj = pages[ Mivoza.Pdf.Core.PdfNames.Count ];
			
			if( pageCountObj != null && pageCountObj.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.IndirectReference )
			{
				Mivoza.Pdf.Core.Cos.PdfCosObject pageCountO = this.RebuildNetwork( pageCountObj as AddinSite, _securityHandler );
				// An indirect /Count is replaced by its value so that InsertDrive reads a number.
				pages[ Mivoza.Pdf.Core.PdfNames.Count ] = pageCountO;
			}

			_pageCount = pages.InsertDrive( "/Count", 0 );

			return ( Mivoza.Pdf.Core.Cos.PdfCosDictionary )pages;
		}

		/// <summary>
		/// Walks the page tree, checking each node's /Count against the length of /Kids. Where they
		/// differ, indirect kids are resolved, stored in place and checked in turn. Where they
		/// match, the kids are added to _pageObjects as they stand, references included. The
		/// /Visited key marks a node while it is being walked, so a tree that loops back to that
		/// node returns at once.
		/// </summary>
		private void CheckPagesObject( Mivoza.Pdf.Core.Cos.PdfCosDictionary pages )
		{
			if( pages[ "/Visited" ] != null )
				return;

			pages[ "/Visited" ] = Mivoza.Pdf.Core.Cos.PdfCosNull.FormatNode;

			Mivoza.Pdf.Core.Cos.PdfCosObject kidsObj = pages[ Mivoza.Pdf.Core.PdfNames.Kids ];
			Mivoza.Pdf.Core.Cos.PdfCosArray kids = kidsObj as Mivoza.Pdf.Core.Cos.PdfCosArray;
			if( kids == null )
			{
				if( kidsObj is AddinSite )
				{
					kids = RebuildNetwork( ( AddinSite )kidsObj, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosArray;
				}
			}

			// Count defaults to 0, so a node with kids but no /Count always takes the resolving
			// branch.
			int count = pages.Allocate( "/Count", 0 );
			if( kids != null )
			{
				if( kids.Length != count )
				{
					//Some files have wrong Count key in Pages dictionary, so we make all sanity tests and set inheritable resources in kids dictionaries
					for( int i = 0; i < kids.Length; i++ )
					{
						Mivoza.Pdf.Core.Cos.PdfCosObject kidObj = kids[ i ];
						if( kidObj is AddinSite )
						{
							Mivoza.Pdf.Core.Cos.PdfCosObject kidColosed = this.RebuildNetwork( kidObj as AddinSite, _securityHandler );
							if( kidColosed != null )
							{
								kids[ i ] = kidColosed;
								CheckPagesObject( kidColosed as Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer );
							}
						}
					}

					kids.HideActivator = false;
				}
				else
				{
					for( int i = 0; i < kids.Length; i++ )
					{
						// These kids may still be references; ClearImage clears this list right
						// after this walk and LoadPageObjects rebuilds it.
						_pageObjects.Add( kids[ i ] );
					}
				}
			}

			// HideServer is given the marker key on the way out. Later walks of the same node,
			// such as LoadPageObjects right after this, rely on the key being absent, since its
			// presence ends a walk at once.
			pages.HideServer( "/Visited" );
			pages.HideActivator = false;
		}

		/// <summary>
		/// Resolves every kid and the node's /Parent, recursing into the kids. Each leaf (a node
		/// without /Kids) is appended to _pageObjects and its number to _pageObjectNumbers, in tree
		/// order. A kid that does not resolve to a dictionary is removed, and /Count is lowered by
		/// one on this node and on each ancestor reached through /Parent, unless it is already 0.
		/// Example: removing one bad kid from a node with /Count 3 under a root with /Count 10
		/// leaves 2 and 9.
		/// </summary>
		private void LoadPageObjects( Mivoza.Pdf.Core.Cos.PdfCosDictionary pages )
		{
			if( pages[ "/Visited" ] != null )
				return;

			pages[ "/Visited" ] = Mivoza.Pdf.Core.Cos.PdfCosNull.FormatNode;

			Mivoza.Pdf.Core.Cos.PdfCosObject kidsObj = pages[ Mivoza.Pdf.Core.PdfNames.Kids ];
			Mivoza.Pdf.Core.Cos.PdfCosArray kids = kidsObj as Mivoza.Pdf.Core.Cos.PdfCosArray;
			if( kids == null )
			{
				if( kidsObj is AddinSite )
				{
					kids = RebuildNetwork( ( AddinSite )kidsObj, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosArray;
				}
			}

			Mivoza.Pdf.Core.Cos.PdfCosObject parentObj = pages[ Mivoza.Pdf.Core.PdfNames.Parent ];
			if( parentObj is AddinSite )
			{
				// /Parent is replaced by the resolved object, which RegisterClient's
				// direct-dictionary walk can then follow.
				pages[ Mivoza.Pdf.Core.PdfNames.Parent ] = this.RebuildNetwork( parentObj as AddinSite, _securityHandler );
			}

			if( kids != null )
			{
				for( int i = 0; i < kids.Length; i++ )
				{
					Mivoza.Pdf.Core.Cos.PdfCosDictionary kid = kids[ i ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					if( kid == null )
					{
						if( kids[ i ] is AddinSite )
						{
							kid = RebuildNetwork( kids[ i ] as AddinSite, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
						}
					}

					if( kid != null ) // found Page 
					{
						kids[ i ] = kid;

						this.LoadPageObjects( kid as Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer );
					}
					else // pages tree contains wrong object
					{
						kids.RemoveAt( i );
						// i-- makes the next iteration look at the element that moved into this
						// index.
						i--;
						Mivoza.Pdf.Core.Cos.PdfCosDictionary current = pages;
						while( current != null )
						{
							int count = current.Allocate( Mivoza.Pdf.Core.PdfNames.Count, 0 );
							if( count != 0 )
							{
								count--;
								current[ Mivoza.Pdf.Core.PdfNames.Count ] = new Mivoza.Pdf.Core.Cos.PdfCosNumber( count );
							}

							parentObj = current[ Mivoza.Pdf.Core.PdfNames.Parent ];
							if( parentObj is AddinSite )
							{
								current = this.RebuildNetwork( parentObj as AddinSite, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
							}
							else
							{
								current = parentObj as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
							}
						}
					}
				}

				kids.HideActivator = false;
			}
			else
			{
				_pageObjects.Add( pages );
				// A leaf must be a PdfCosDictionaryContainer to supply its object number; the cast
				// throws otherwise.
				_pageObjectNumbers.Add( ( ( Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer )pages ).OriginalObjectNumber );
			}

			pages.HideServer( "/Visited" );
			pages.HideActivator = false;
		}

		/// <summary>
		/// Collects leaf object numbers in tree order into _pageObjectNumbers, resolving kids on
		/// the way. Unlike LoadPageObjects, it does not remove bad kids or touch _pageObjects or
		/// /Count.
		/// </summary>
		internal void DisposeWindow()
		{
			Mivoza.Pdf.Core.Cos.PdfCosObject pages = _root[ Mivoza.Pdf.Core.PdfNames.Pages ];
			this.DisposeWindow( ( Mivoza.Pdf.Core.Cos.PdfCosDictionary )pages );
		}

		private void DisposeWindow( Mivoza.Pdf.Core.Cos.PdfCosDictionary pages )
		{
			if( pages[ "/Visited" ] != null )
				return;

			pages[ "/Visited" ] = Mivoza.Pdf.Core.Cos.PdfCosNull.FormatNode;

			Mivoza.Pdf.Core.Cos.PdfCosObject kidsObj = pages[ Mivoza.Pdf.Core.PdfNames.Kids ];
			Mivoza.Pdf.Core.Cos.PdfCosArray kids = kidsObj as Mivoza.Pdf.Core.Cos.PdfCosArray;
			if( kids == null )
			{
				if( kidsObj is AddinSite )
				{
					kids = RebuildNetwork( ( AddinSite )kidsObj, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosArray;
				}
			}

			if( kids != null )
			{
				for( int i = 0; i < kids.Length; i++ )
				{
					Mivoza.Pdf.Core.Cos.PdfCosDictionary kid = kids[ i ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					if( kid == null )
					{
						if( kids[ i ] is AddinSite )
						{
							kid = RebuildNetwork( kids[ i ] as AddinSite, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
						}
					}

					if( kid != null ) // found Page 
					{
						kids[ i ] = kid;

						this.DisposeWindow( kid );
					}
				}

				kids.HideActivator = false;
			}
			else
			{
				_pageObjectNumbers.Add( ( ( Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer )pages ).OriginalObjectNumber );
			}

			pages.HideServer("/Visited");
			pages.HideActivator = false;
		}

		/// <summary>
		/// Loads every entry that has no cached object yet, in object-number order, following
		/// RebuildNetwork's rules with two differences. First, a stream whose indirect /Length does
		/// not resolve gets a guessed length of /Width times /Height times 3 (100 by 50 gives
		/// 15000). Second, compressed objects are parsed through GenerateDockingPane without
		/// wrapping dictionaries in numbered containers. One object stream fills every 'o' entry
		/// that points at it, so its later entries are already cached when the loop reaches them.
		/// </summary>
		internal void ExtractDirectory()
		{
			for( int i = 0; i < _objects.Length; i++ )
			{
				if( _objects[ i ] != null )
				{
					if( _objects[ i ].QuoteActivity == null )
					{
						switch( _objects[ i ].ReplaceBookmark )
						{
							case 'n':
								// Each load seeks first, since the shared reader is left wherever
								// the previous parse stopped.
								long u = _reader.Seek( _objects[ i ].AddStore, System.IO.SeekOrigin.Begin );
								_objects[ i ].QuoteActivity = this._parser.ReadPdfObject( _buffer );

								Mivoza.Pdf.Core.Cos.PdfCosStream objStream = _objects[ i ].QuoteActivity as Mivoza.Pdf.Core.Cos.PdfCosStream;
								if( objStream != null &&
									objStream.UnregisterTreeNode > 0 &&
									objStream.InternalStream == null )
								{
									if( objStream[ Mivoza.Pdf.Core.PdfNames.Length ] is AddinSite )
									{
										Mivoza.Pdf.Core.Cos.PdfCosNumber length = this.RebuildNetwork( objStream[ Mivoza.Pdf.Core.PdfNames.Length ] as AddinSite, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosNumber;

										if( length == null )
										{
											int width = objStream.Allocate( Mivoza.Pdf.Core.PdfNames.Width, 0 );
											int height = objStream.Allocate( Mivoza.Pdf.Core.PdfNames.Height, 0 );
											length = new Mivoza.Pdf.Core.Cos.PdfCosNumber( width * height * 3 );
										}

										if( length != null )
										{
											long off = _reader.Seek( objStream.UnregisterTreeNode, System.IO.SeekOrigin.Begin );
											objStream.InternalStream = _parser.ReadStreamData( ( int )length.Value, ( int )objStream.CloseToolbox, ( int )objStream.RegisterToolbar, _securityHandler, _buffer );
										}
									}
								}
								break;

							case 'o':
								AddinSite value = new AddinSite( ( int )_objects[ i ].AddStore, 0 );
								Mivoza.Pdf.Core.Cos.PdfCosStream stream = this.RebuildNetwork( value, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosStream;
								this.GenerateDockingPane( stream, i );
								break;

							case 'f':
								_objects[ i ].QuoteActivity = Mivoza.Pdf.Core.Cos.PdfCosNull.FormatNode;
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Looks up name as a key of the catalog first, then of the catalog's /Names dictionary;
		/// /Names is resolved and stored back when it is a reference. A found value is resolved and
		/// written back under the same key. It is then walked with AttachPciture when it is a
		/// dictionary, container or array. A name found in neither place leaves everything
		/// unchanged.
		/// </summary>
		internal void SaveStore( string name )
		{
			Mivoza.Pdf.Core.Cos.PdfCosDictionary names = _root;
			Mivoza.Pdf.Core.Cos.PdfCosObject namedObj = names[ name ];

			if( namedObj == null )
			{
				Mivoza.Pdf.Core.Cos.PdfCosDictionary namesDict = _root[ Mivoza.Pdf.Core.PdfNames.Names ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
				if( namesDict == null )
				{
					if( _root[ Mivoza.Pdf.Core.PdfNames.Names ] is AddinSite )
					{
						namesDict = this.RebuildNetwork( _root[ Mivoza.Pdf.Core.PdfNames.Names ] as AddinSite, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
						if( namesDict != null )
						{
							_root[ Mivoza.Pdf.Core.PdfNames.Names ] = namesDict;
						}
					}
				}

				if( namesDict != null )
				{
					names = namesDict;
					namedObj = names[ name ];
				}
			}

			if( namedObj != null && namedObj.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.IndirectReference )
			{
				namedObj = this.RebuildNetwork( namedObj as AddinSite, _securityHandler );
			}

			if( namedObj != null )
			{
				names[ name ] = namedObj;
				if( namedObj.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.Cos || namedObj.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.Dictionary || namedObj.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.Array )
				{
					AttachPciture( namedObj, false );
				}
			}
		}

		/// <summary>
		/// Runs CheckPagesObject first, so indirect kids of page-tree nodes with a wrong /Count are
		/// already resolved. The outline root is then walked with unInitPageObject true, which
		/// zeroes the CloseToolbox of every container reached. The resolved outline dictionary is
		/// returned but not stored back into _root.
		/// </summary>
		internal Mivoza.Pdf.Core.Cos.PdfCosDictionary DetachOutline()
		{
			CheckPagesObject( ( Mivoza.Pdf.Core.Cos.PdfCosDictionary )_root[ Mivoza.Pdf.Core.PdfNames.Pages ] );
			Mivoza.Pdf.Core.Cos.PdfCosObject outlinesObj = _root[ Mivoza.Pdf.Core.PdfNames.Outlines ];

			Mivoza.Pdf.Core.Cos.PdfCosDictionary outlines = outlinesObj as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
			if( outlines == null )
			{
				if( outlinesObj is AddinSite )
					outlines = RebuildNetwork( ( AddinSite )outlinesObj, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
			}

			if( outlines != null )
				AttachPciture( outlines, true );

			return outlines;
		}

		/// <summary>
		/// Resolves /Names and its /JavaScript entry, storing both back, and walks the JavaScript
		/// tree with unInitPageObject true.
		/// </summary>
		internal void TestStream()
		{
			Mivoza.Pdf.Core.Cos.PdfCosDictionary names = _root[ Mivoza.Pdf.Core.PdfNames.Names ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
			if( names == null )
			{
				if( _root[ Mivoza.Pdf.Core.PdfNames.Names ] is AddinSite )
				{
					names = this.RebuildNetwork( _root[ Mivoza.Pdf.Core.PdfNames.Names ] as AddinSite, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					if( names != null )
					{
						_root[ Mivoza.Pdf.Core.PdfNames.Names ] = names;
					}
				}
			}
			if( names != null )
			{
				Mivoza.Pdf.Core.Cos.PdfCosDictionary jsArray = names[ Mivoza.Pdf.Core.PdfNames.JavaScript ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
				if( jsArray == null )
				{
					if( names[ Mivoza.Pdf.Core.PdfNames.JavaScript ] is AddinSite )
					{
						jsArray = this.RebuildNetwork( names[ Mivoza.Pdf.Core.PdfNames.JavaScript ] as AddinSite, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					}
				}

				if( jsArray != null )
				{
					names[ Mivoza.Pdf.Core.PdfNames.JavaScript ] = jsArray;
					this.AttachPciture( jsArray, true );
				}
			}
		}

		/// <summary>
		/// Same steps as TestStream, applied to the /EmbeddedFiles entry of /Names.
		/// </summary>
		internal void ListCommand()
		{
			Mivoza.Pdf.Core.Cos.PdfCosDictionary names = _root[ Mivoza.Pdf.Core.PdfNames.Names ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
			if( names == null )
			{
				if( _root[ Mivoza.Pdf.Core.PdfNames.Names ] is AddinSite )
				{
					names = this.RebuildNetwork( _root[ Mivoza.Pdf.Core.PdfNames.Names ] as AddinSite, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					if( names != null )
					{
						_root[ Mivoza.Pdf.Core.PdfNames.Names ] = names;
					}
				}
			}
			if( names != null )
			{
				Mivoza.Pdf.Core.Cos.PdfCosDictionary embeddedFilesObj = names[ Mivoza.Pdf.Core.PdfNames.EmbeddedFiles ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
				if( embeddedFilesObj == null )
				{
					if( names[ Mivoza.Pdf.Core.PdfNames.EmbeddedFiles ] is AddinSite )
					{
						embeddedFilesObj = this.RebuildNetwork( names[ Mivoza.Pdf.Core.PdfNames.EmbeddedFiles ] as AddinSite, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					}
				}

				if( embeddedFilesObj != null )
				{
					names[ Mivoza.Pdf.Core.PdfNames.EmbeddedFiles ] = embeddedFilesObj;
					this.AttachPciture( embeddedFilesObj, true );
				}
			}
		}

		/// <summary>
		/// Same steps as TestStream, applied to the /Dests entry of /Names.
		/// </summary>
		internal void UpdateComponent()
		{
			Mivoza.Pdf.Core.Cos.PdfCosDictionary names = _root[ Mivoza.Pdf.Core.PdfNames.Names ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
			if( names == null )
			{
				if( _root[ Mivoza.Pdf.Core.PdfNames.Names ] is AddinSite )
				{
					names = this.RebuildNetwork( _root[ Mivoza.Pdf.Core.PdfNames.Names ] as AddinSite, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					if( names != null )
					{
						_root[ Mivoza.Pdf.Core.PdfNames.Names ] = names;
					}
				}
			}
			if( names != null )
			{
				Mivoza.Pdf.Core.Cos.PdfCosDictionary destsObj = names[ Mivoza.Pdf.Core.PdfNames.Dests ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
				if( destsObj == null )
				{
					if( names[ Mivoza.Pdf.Core.PdfNames.Dests ] is AddinSite )
					{
						destsObj = this.RebuildNetwork( names[ Mivoza.Pdf.Core.PdfNames.Dests ] as AddinSite, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					}
				}

				if( destsObj != null )
				{
					names[ Mivoza.Pdf.Core.PdfNames.Dests ] = destsObj;
					this.AttachPciture( destsObj, true );
				}
			}
		}

		/// <summary>
		/// Returns a page dictionary with its entries resolved one level deep. /Annots is passed to
		/// AttachPciture when replaceAnnots is set, and /Contents is handled when replaceStreams is
		/// set. /Resources is resolved along with its /Font, /XObject, /ColorSpace, /Pattern,
		/// /Shading and /Properties entries, and any other indirect entry is resolved in place.
		/// Inherited values are not looked up here. Throws ArgumentOutOfRangeException for a page
		/// outside 0.._pageCount-1.
		/// </summary>
		internal Mivoza.Pdf.Core.Cos.PdfCosDictionary ResolveTextFile( int pageNumber, bool replaceAnnots, bool replaceStreams )
		{
			if( pageNumber < 0 || pageNumber >= _pageCount )
				throw new System.ArgumentOutOfRangeException( "pageNumber" );

			Mivoza.Pdf.Core.Cos.PdfCosDictionary page = this.Allocate( pageNumber );
			foreach( string key in page.Keys )
			{
				if( key == "/Annots" )
				{
					if( !replaceAnnots ) continue;
					this.AttachPciture( page[ Mivoza.Pdf.Core.PdfNames.Annots ], false );
				}
				else if( key == "/Contents" )
				{
					if( !replaceStreams ) continue;
					Mivoza.Pdf.Core.Cos.PdfCosObject contents = page[ Mivoza.Pdf.Core.PdfNames.Contents ];
					// A /Contents reference that resolves to a container is put back as a
					// one-element array holding the reference. Its cache slot is cleared, so the
					// content stream is read again the next time it is resolved.
					if( contents.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.IndirectReference )
					{
						AddinSite cr = ( AddinSite )contents;
						long o = cr.DisableStream;
						contents = this.RebuildNetwork( cr, this._securityHandler );
						if( contents != null && contents.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.Cos )
						{
							this._objects[ o ].QuoteActivity = null;
							Mivoza.Pdf.Core.Cos.PdfCosArray arr = new Mivoza.Pdf.Core.Cos.PdfCosArray();
							arr.Add( cr );
							page[ Mivoza.Pdf.Core.PdfNames.Contents ] = arr;
						}
					}
				}
				else if( key == "/Resources" )
				{
					Mivoza.Pdf.Core.Cos.PdfCosObject resources = page[ Mivoza.Pdf.Core.PdfNames.Resources ];
					if( resources.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.IndirectReference )
					{
						resources = this.RebuildNetwork( resources as AddinSite, this._securityHandler );
					}

					// A /Resources reference that cannot be resolved leaves the page entry
					// unchanged.
					if( resources == null ) continue;
					page[ Mivoza.Pdf.Core.PdfNames.Resources ] = resources;

					Mivoza.Pdf.Core.Cos.PdfCosDictionary resDict = ( Mivoza.Pdf.Core.Cos.PdfCosDictionary )resources;
					//Resolve 'first level' resources
					AddinSite fonts = resDict[ Mivoza.Pdf.Core.PdfNames.Font ] as AddinSite;
					if( fonts != null )
						resDict[ Mivoza.Pdf.Core.PdfNames.Font ] = this.RebuildNetwork( fonts, this._securityHandler );

					AddinSite xobjects = resDict[ Mivoza.Pdf.Core.PdfNames.XObject ] as AddinSite;
					if( xobjects != null )
						resDict[ Mivoza.Pdf.Core.PdfNames.XObject ] = this.RebuildNetwork( xobjects, this._securityHandler );

					AddinSite colorSpaces = resDict[ Mivoza.Pdf.Core.PdfNames.ColorSpace ] as AddinSite;
					if( colorSpaces != null )
						resDict[ Mivoza.Pdf.Core.PdfNames.ColorSpace ] = this.RebuildNetwork( colorSpaces, this._securityHandler );

					AddinSite patterns = resDict[ Mivoza.Pdf.Core.PdfNames.Pattern ] as AddinSite;
					if( patterns != null )
						resDict[ Mivoza.Pdf.Core.PdfNames.Pattern ] = this.RebuildNetwork( patterns, this._securityHandler );

					AddinSite shadings = resDict[ Mivoza.Pdf.Core.PdfNames.Shading ] as AddinSite;
					if( shadings != null )
						resDict[ Mivoza.Pdf.Core.PdfNames.Shading ] = this.RebuildNetwork( shadings, this._securityHandler );

					AddinSite properties = resDict[ Mivoza.Pdf.Core.PdfNames.Properties ] as AddinSite;
					if( properties != null )
						resDict[ Mivoza.Pdf.Core.PdfNames.Properties ] = this.RebuildNetwork( properties, this._securityHandler );

					resDict.HideActivator = false;
				}
				else
				{
					Mivoza.Pdf.Core.Cos.PdfCosObject obj = page[ key ];
					if( obj.Type == Mivoza.Pdf.Core.Cos.PdfCosObjectType.IndirectReference )
					{
						obj = this.RebuildNetwork( obj as AddinSite, this._securityHandler );
						page[ key ] = obj;
					}
				}
			}

			page.HideActivator = false;
			return page;
		}
		
		/// <summary>
		/// Prepares a page with inherited /Resources and page boxes filled in. When replaceAnnots
		/// is set without replaceStreams, _objects is swapped for a copy of every entry for the
		/// length of the call. Objects resolved during the call are then cached in the copies
		/// rather than in the original entries. With replaceAnnots, the page is replaced by what
		/// DialogProvider.LoadMenu returns, keeps its OriginalObjectNumber, and is walked with
		/// unInitPageObject true.
		/// </summary>
		internal Mivoza.Pdf.Core.Cos.PdfCosDictionary ReduceSymbol( int pageNumber, bool replaceAnnots, bool replaceStreams )
		{
			if( pageNumber < 0 || pageNumber >= _pageCount )
				throw new System.ArgumentOutOfRangeException( "pageNumber" );

			XrefEntry[] objects = this._objects;
			Mivoza.Pdf.Core.Cos.PdfCosDictionary page;
			if( replaceAnnots && !replaceStreams )
			{
				XrefEntry[] copy = new XrefEntry[ this._objects.Length ];
				for( int i = 0; i < copy.Length; i++ )
				{
					if( this._objects[ i ] != null )
					{
						copy[ i ] = new XrefEntry( this._objects[ i ] );
					}
				}
				this._objects = copy;
			}

			page = this.Allocate( pageNumber );

			this.ResolveDirectory( page );

			if( replaceAnnots ) //make shallow copy of page dict, page doesn't live beyond rendering unless replaced annots
			{
				long on = ( ( Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer )page ).OriginalObjectNumber;
				page = DialogProvider.LoadMenu( page );
				( ( Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer )page ).OriginalObjectNumber = on;
				AttachPciture( page, true );
			}

			RegisterClient( page, Mivoza.Pdf.Core.PdfNames.MediaBox );
			RegisterClient( page, Mivoza.Pdf.Core.PdfNames.CropBox );
			RegisterClient( page, Mivoza.Pdf.Core.PdfNames.TrimBox );
			RegisterClient( page, Mivoza.Pdf.Core.PdfNames.BleedBox );
			RegisterClient( page, Mivoza.Pdf.Core.PdfNames.ArtBox );

			// Restores the array saved at the start; when no copy was made, this is the same
			// array.
			_objects = objects;

			return page;
		}
		/// <summary>
		/// Fills a missing page box from the nearest ancestor that has it. A /Parent given as a
		/// reference is followed through cached entries only, stopping at the first ancestor not
		/// yet loaded. A /Parent given as a dictionary is followed directly, and an indirect box
		/// found there is resolved and cached. Only one of the two loops can run for a given page,
		/// because /Parent is either a reference or a dictionary. Nothing is written when no
		/// ancestor has the box.
		/// </summary>
		private void RegisterClient( Mivoza.Pdf.Core.Cos.PdfCosDictionary page, Mivoza.Pdf.Core.Cos.PdfCosName boxType )
		{
			if( page[ boxType ] == null )
			{
				Mivoza.Pdf.Core.Cos.PdfCosArray box = null;
				if( page[ Mivoza.Pdf.Core.PdfNames.Parent ] != null )
				{
					AddinSite parent = page[ Mivoza.Pdf.Core.PdfNames.Parent ] as AddinSite;
					while( parent != null )
					{
						if( parent.DisableStream < 0 || parent.DisableStream >= _objects.Length )
							break;

						XrefEntry xobj = _objects[ parent.DisableStream ];
						if( xobj == null )
							break;

						Mivoza.Pdf.Core.Cos.PdfCosDictionary dict = xobj.QuoteActivity as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
						if( dict == null )
							break;

						box = dict[ boxType ] as Mivoza.Pdf.Core.Cos.PdfCosArray;
						if( box != null )
							break;

						parent = dict[ Mivoza.Pdf.Core.PdfNames.Parent ] as AddinSite;
					}

					Mivoza.Pdf.Core.Cos.PdfCosDictionary dict2 = page[ Mivoza.Pdf.Core.PdfNames.Parent ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					while( dict2 != null )
					{
						box = dict2[ boxType ] as Mivoza.Pdf.Core.Cos.PdfCosArray;
						if( box == null )
						{
							Mivoza.Pdf.Core.Cos.PdfCosObject boxObj = dict2[ boxType ];
							if( boxObj is AddinSite )
							{
								long boxNumber = ( ( AddinSite )boxObj ).DisableStream;
								if( boxNumber < 0 || boxNumber >= _objects.Length )
									break;

								XrefEntry xobj = _objects[ boxNumber ];

								if( xobj == null )
									break;

								if( xobj.QuoteActivity == null )
									xobj.QuoteActivity = this.RebuildNetwork( boxObj as AddinSite, _securityHandler ) as Mivoza.Pdf.Core.Cos.PdfCosArray;

								box = xobj.QuoteActivity as Mivoza.Pdf.Core.Cos.PdfCosArray;
							}
						}

						if( box != null )
							break;

						dict2 = dict2[ Mivoza.Pdf.Core.PdfNames.Parent ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					}
				}

				if( box != null )
					page[ boxType ] = box;
			}
		}
		/// <summary>
		/// Same inheritance walk as RegisterClient, applied to /Resources, except that an
		/// ancestor's /Resources given as a reference is never resolved and so is not inherited.
		/// </summary>
		private void ResolveDirectory( Mivoza.Pdf.Core.Cos.PdfCosDictionary page )
		{
			if( page[ Mivoza.Pdf.Core.PdfNames.Resources ] == null )
			{
				Mivoza.Pdf.Core.Cos.PdfCosDictionary resources = null;
				if( page[ Mivoza.Pdf.Core.PdfNames.Parent ] != null )
				{
					AddinSite parent = page[ Mivoza.Pdf.Core.PdfNames.Parent ] as AddinSite;
					while( parent != null )
					{
						if( parent.DisableStream < 0 || parent.DisableStream >= _objects.Length )
							break;

						XrefEntry xobj = _objects[ parent.DisableStream ];
						if( xobj == null )
							break;

						Mivoza.Pdf.Core.Cos.PdfCosDictionary dict = xobj.QuoteActivity as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
						if( dict == null )
							break;

						resources = dict[ Mivoza.Pdf.Core.PdfNames.Resources ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
						if( resources != null )
							break;

						parent = dict[ Mivoza.Pdf.Core.PdfNames.Parent ] as AddinSite;
					}

					Mivoza.Pdf.Core.Cos.PdfCosDictionary dict2 = page[ Mivoza.Pdf.Core.PdfNames.Parent ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					while( dict2 != null )
					{
						resources = dict2[ Mivoza.Pdf.Core.PdfNames.Resources ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
						if( resources != null )
							break;

						dict2 = dict2[ Mivoza.Pdf.Core.PdfNames.Parent ] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
					}
				}

				if( resources != null )
					page[ Mivoza.Pdf.Core.PdfNames.Resources ] = resources;
			}
		}

		/// <summary>
		/// Builds a new dictionary holding only the page's /MediaBox and /CropBox (inherited where
		/// missing), /Rotate, /Contents and /Resources. It then walks that dictionary with
		/// unInitPageObject true, so the referenced content and resources are resolved into it.
		/// /Rotate is copied only from the page itself, not from its ancestors.
		/// </summary>
		internal Mivoza.Pdf.Core.Cos.PdfCosDictionary DeployLine( int pageNumber )
		{
			if( pageNumber < 0 || pageNumber >= _pageCount )
				throw new System.ArgumentOutOfRangeException( "pageNumber" );

			Mivoza.Pdf.Core.Cos.PdfCosDictionary page = this.Allocate( pageNumber );

			RegisterClient( page, Mivoza.Pdf.Core.PdfNames.MediaBox );
			RegisterClient( page, Mivoza.Pdf.Core.PdfNames.CropBox );

			Mivoza.Pdf.Core.Cos.PdfCosDictionary miniPage = new Mivoza.Pdf.Core.Cos.PdfCosDictionary();
			miniPage[ Mivoza.Pdf.Core.PdfNames.MediaBox ] = page[ Mivoza.Pdf.Core.PdfNames.MediaBox ];
			miniPage[ Mivoza.Pdf.Core.PdfNames.CropBox ] = page[ Mivoza.Pdf.Core.PdfNames.CropBox ];
			miniPage[ Mivoza.Pdf.Core.PdfNames.Rotate ] = page[ Mivoza.Pdf.Core.PdfNames.Rotate ];
			miniPage[ Mivoza.Pdf.Core.PdfNames.Contents ] = page[ Mivoza.Pdf.Core.PdfNames.Contents ];
			miniPage[ Mivoza.Pdf.Core.PdfNames.Resources ] = page[ Mivoza.Pdf.Core.PdfNames.Resources ];

			AttachPciture( miniPage, true );
			RegisterClient( miniPage, Mivoza.Pdf.Core.PdfNames.MediaBox );
			RegisterClient( miniPage, Mivoza.Pdf.Core.PdfNames.CropBox );

			return miniPage;
		}

		/// <summary>
		/// Read-only views of the loader state; ExitAssistant is the size of _objects, one more
		/// than the highest object number it can hold.
		/// </summary>
		internal DomainEditor DisconnectSymbol => _parser;
		internal Mivoza.Pdf.Core.Security.PdfSecurityHandler NavigateClient => this._securityHandler;
		internal long GenerateWindow => _startXrefOffset;
		internal bool TestDeployment => isXrefStreamCreated;
		internal TextFileTable EnableGroup => _root;
		internal Mivoza.Pdf.Core.Cos.PdfCosDictionary FormatDatabase => _ocp;
		internal Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer SearchAssistant => _info;
		internal XrefEntry[] ProcessPackage => _objects;
		internal List<Mivoza.Pdf.Core.Cos.PdfCosObject> PublishRegistry => _pageObjects;
		internal int EditImage => _pageCount;
		internal long ExitAssistant => _objects.Length;
	}
}
