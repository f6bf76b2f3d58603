/*
 * Reads a PDF file on demand. It checks the header, finds startxref near the end of the file, and
 * follows the chain of cross-reference tables or streams to build an object table indexed by
 * object number. ShowView is a second path: a token scan of the whole file for when those offsets
 * cannot be used. ReplaceActivator resolves references lazily, caching each parsed object in its
 * table entry and unpacking compressed object streams. Callers then set up decryption, load the
 * catalog with CleanPlugin and the page tree with AddPlugin, because the page walks read the
 * resolved Pages dictionary from the catalog. Every read shares one 1 MB workspace and one file
 * position, so reads seek first and nested loads restore the position.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
	internal class ImageInvoker
	{
		#region Fields

		/// <summary>
		/// Every parse and raw read writes into this buffer, including reads made deep inside
		/// recursive ReplaceActivator calls, so its contents are only valid until the next read and
		/// must not be held across calls.
		/// </summary>
		private readonly byte[] currentOutput = new byte[1024 * 1024];	// Workspace

		private ActivatorType childUrl;						// Parser (work with PdfReader)
		private Core.Security.PdfSecurityHandler queryToken;					// Security handler (allow tp decrypt objects)
		/// <summary>
		/// Index 0 is the trailer consulted for Encrypt, ID, Root and Info. After ResolveDeployment
		/// it is the section found at startxref, which is read first. After ShowView it is the
		/// synthetic trailer built from the last trailer met in file order.
		/// </summary>
		private System.Collections.Generic.List<Core.Cos.PdfCosStream> pathEnabled;		// All trailers
		private EditorToken lastNames;						// Pdf file stream
		private string lineSet;						// Pdf version
		/// <summary>
		/// Indexed by object number; a null slot means no cross-reference entry listed that number.
		/// Each entry holds an offset or containing stream number (EditClient), a type letter
		/// (RegisterBookmark) and the cached object (SourceFile).
		/// </summary>
		private LineProvider[] logList = null;					// Pdf file objects
		/// <summary>
		/// Holds ExtractDomain's result, -1 when the keyword was not found.
		/// </summary>
		private long reasonDisposed;						// Offset to last cross reference stream
		/// <summary>
		/// Set by GenerateWindow as soon as any cross-reference stream is found, even if a classic
		/// table was also read.
		/// </summary>
		private bool variableInitialized = false;				// Xref stream was read
		/// <summary>
		/// Built by CleanPlugin or BatchBuildAddin; most methods below index it directly, so one of
		/// those must have run first.
		/// </summary>
		private ComponentContext lockID;						// Root browser
		private Core.Cos.PdfCosDictionary fontCache;				// Optional content properties
		private Core.Cos.PdfCosDictionary keywordsHandle;			// Acro form
		private Core.Cos.PdfCosDictionaryContainer urlAvailable;		// Info dictionary
		/// <summary>
		/// Filled by ShowGroup with leaf page dictionaries in tree order; IncreaseMemory clears it
		/// between its two walks.
		/// </summary>
		private System.Collections.Generic.List<Core.Cos.PdfCosObject> rootCancel;		// Pages
		/// <summary>
		/// Original object numbers of leaf pages in tree order, appended by ShowGroup and
		/// PrintBitmap, never cleared in this class, and searched by UnregisterProject.
		/// </summary>
		private System.Collections.Generic.List<long> captionCount;		// Pages object numbers
		/// <summary>
		/// Offsets of cross-reference sections already parsed, so a /Prev chain that points back to
		/// an earlier section stops instead of recursing forever.
		/// </summary>
		private readonly System.Collections.Generic.HashSet<long> visitedXrefs = new System.Collections.Generic.HashSet<long>();	// Read xref sections
		/// <summary>
		/// Read from the Pages /Count by AddPlugin. It bounds the index accepted by BuildDisk,
		/// ConnectBuilder, ChangeComponent and ReplaceResource, so with its initial 0 those methods
		/// throw for every index until AddPlugin has run.
		/// </summary>
		private int parentVariable;						// Page count

		#endregion Fields

		#region Initialization

		internal ImageInvoker(System.IO.Stream document)
		{
			lastNames = new EditorToken(document);
			// The parser reads from the same stream object, so every Seek on lastNames sets where
			// the next parser call starts.
			childUrl = new ActivatorType(lastNames);
			pathEnabled = new System.Collections.Generic.List<Core.Cos.PdfCosStream>();
			rootCancel = new System.Collections.Generic.List<Core.Cos.PdfCosObject>();
			captionCount = new System.Collections.Generic.List<long>();
		}



		#endregion Initialization


		#region Methods

		/// <summary>
		/// Sets up decryption from the newest trailer's /Encrypt reference using the given
		/// password. A StreamEventArgs handler is stored first so the Encrypt dictionary itself can
		/// be resolved before a real handler exists. With no Encrypt reference, or one that does
		/// not resolve to a container, that first handler stays and the parser is left unchanged.
		/// Objects resolved before this call stay cached as they were read, so it belongs right
		/// after the cross-references are loaded.
		/// </summary>
		internal void ClearTreeNode(string masterPassword)
		{
			queryToken = new StreamEventArgs();
			// Encryption dictionary
			GroupScope encryptRef = pathEnabled[0]["/Encrypt"] as GroupScope;
			if (encryptRef != null)
			{
				Core.Cos.PdfCosDictionaryContainer encrypt = this.ReplaceActivator(encryptRef, queryToken) as Core.Cos.PdfCosDictionaryContainer;
				if (encrypt != null)
				{
					// Resolves all references nested in the Encrypt dictionary while the
					// preliminary handler is in force.
					DetachMethod(encrypt, false);

					// File Identification
					byte[] documentID = null;
					// Only the first element of the ID array is used, as raw bytes; without an ID
					// array the handler receives null.
					Core.Cos.PdfCosArray documentIDs = pathEnabled[0]["/ID"] as Core.Cos.PdfCosArray;
					if (documentIDs != null)
					{
						documentID = (documentIDs[0] as Core.Cos.PdfCosString).BinaryValue;
					}

					// Security Handler
					queryToken = Core.Security.PdfStandardSecurityHandler.SaveOptions(encrypt, documentID, masterPassword);
					// Installing the handler on the parser affects later object reads;
					// ReplaceActivator also passes queryToken when it reads stream data.
					childUrl.SecurityHandler = queryToken;
				}
			}
		}



		/// <summary>
		/// Builds the standard handler for the supplied key through SortPath and checks it. Status
		/// 1 runs AttachPath and status 2 runs HideActivator, each on the returned encrypted and
		/// version bytes. Any other status, a missing Encrypt reference or an Encrypt object that
		/// is not a container returns true. The handler is kept in queryToken but, unlike in
		/// ClearTreeNode, not installed on the parser.
		/// </summary>
		internal bool ExitComponent(string menuKey, int validationStatus)
		{
			bool success = true;
			// Encryption dictionary
			queryToken = new StreamEventArgs();
			GroupScope encryptRef = pathEnabled[0]["/Encrypt"] as GroupScope;
			if (encryptRef != null)
			{
				Core.Cos.PdfCosDictionaryContainer encrypt = this.ReplaceActivator(encryptRef, queryToken) as Core.Cos.PdfCosDictionaryContainer;
				if (encrypt != null)
				{
					DetachMethod(encrypt, false);

					// File Identification
					byte[] documentID = null;
					Core.Cos.PdfCosArray documentIDs = pathEnabled[0]["/ID"] as Core.Cos.PdfCosArray;
					if (documentIDs != null)
					{
						documentID = (documentIDs[0] as Core.Cos.PdfCosString).BinaryValue;
					}

					// Settings and revision
					byte[] encrypted;
					byte[] version;
					byte[] permissions;
					byte[] hashAlgorithm;
					byte[] trueDocID;

					// Security Handler
					queryToken = Core.Security.PdfStandardSecurityHandler.SortPath(encrypt, documentID, menuKey, out encrypted, out version, out permissions, out hashAlgorithm, out trueDocID);

					switch (validationStatus)
					{
						case 1:
							success = (queryToken as Core.Security.PdfStandardSecurityHandler).AttachPath(encrypted, version);
							break;

						case 2:
							success = (queryToken as Core.Security.PdfStandardSecurityHandler).HideActivator(encrypted, version);
							break;
					}
				}
			}

			return success;
		}



		/// <summary>
		/// Loads the catalog named by the newest trailer's /Root and wraps it in a ComponentContext
		/// kept in lockID. It throws when Root is not a reference, or when that reference does not
		/// resolve to a container, for example an object number outside the table or a free entry,
		/// which yields the null object.
		/// </summary>
		internal void CleanPlugin()
		{
			var rootReference = pathEnabled[0][Core.PdfNames.Root] as GroupScope;
			if (rootReference == null)
			{
				throw new Core.Exceptions.PdfInvalidDataException("Root entry is missing in file trailer.");
			}

			var rootDictionary = this.ReplaceActivator(rootReference, queryToken) as Core.Cos.PdfCosDictionaryContainer;
			if (rootDictionary == null)
			{
				throw new Core.Exceptions.PdfInvalidDataException("Root object is missing in Pdf file.");
			}

			// Create document root browser
			lockID = new ComponentContext(rootDictionary);
			// The wrapper takes the container's object number as both its current and original
			// number. The table entry for that number gets the wrapper as ProcessControl, so later
			// code can reach the catalog by object number.
			lockID.FreeMenuItem = rootDictionary.FreeMenuItem;
			lockID.OriginalObjectNumber = rootDictionary.FreeMenuItem;
			this.logList[rootDictionary.FreeMenuItem].ProcessControl = lockID;
		}



		/// <summary>
		/// Loads the optional content properties from the catalog into fontCache, accepting either
		/// a direct dictionary or a reference, and returns quietly when neither yields a
		/// dictionary. D and its ON, OFF and Locked arrays are resolved one level and written back
		/// as direct objects. The OCProperties dictionary itself is not written back into the
		/// catalog.
		/// </summary>
		internal void CleanStub()
		{
			fontCache = lockID[Core.PdfNames.OCProperties] as Core.Cos.PdfCosDictionary;
			if (fontCache == null)
			{
				GroupScope ocPropertiesRef = lockID[Core.PdfNames.OCProperties] as GroupScope; // Alternative reference
				if (ocPropertiesRef != null)
				{
					fontCache = this.ReplaceActivator(ocPropertiesRef, queryToken) as Core.Cos.PdfCosDictionary;
				}

				if (fontCache == null)
				{
					return;
				}
			}

			// OCProperties -> "<</OCGs [4 0 R 7 0 R] /D << /ON [4 0 R 7 0 R] /OFF [null] /Locked [11 0 R] >> >>"
			Core.Cos.PdfCosDictionary objD = fontCache[Core.PdfNames.D] as Core.Cos.PdfCosDictionary;
			if (objD == null)
			{
				GroupScope objDRef = fontCache[Core.PdfNames.D] as GroupScope;
				if (objDRef != null)
				{
					objD = this.ReplaceActivator(objDRef, queryToken) as Core.Cos.PdfCosDictionary;
					if (objD != null)
					{
						// Writing back replaces the reference in place; entries that fail to
						// resolve keep their reference.
						fontCache[Core.PdfNames.D] = objD;
					}
				}
			}

			if (objD != null)
			{
				// Optional content default configuration
				// D is default configuration dictionary container ->
				// "<< /ON [4 0 R 7 0 R] /OFF [null] /Locked [11 0 R] >>"
				var dConfOn = objD[Core.PdfNames.ON] as Core.Cos.PdfCosArray;
				if (dConfOn == null)
				{
					GroupScope onRef = objD[Core.PdfNames.ON] as GroupScope;
					if (onRef != null)
					{
						dConfOn = this.ReplaceActivator(onRef, queryToken) as Core.Cos.PdfCosArray;
						if (dConfOn != null)
						{
							objD[Core.PdfNames.ON] = dConfOn;
						}
					}
				}

				var dConfoff = objD[Core.PdfNames.OFF] as Core.Cos.PdfCosArray;
				if (dConfoff == null)
				{
					GroupScope offRef = objD[Core.PdfNames.OFF] as GroupScope;
					if (offRef != null)
					{
						dConfoff = this.ReplaceActivator(offRef, queryToken) as Core.Cos.PdfCosArray;
						if (dConfoff != null)
						{
							objD[Core.PdfNames.OFF] = dConfoff;
						}
					}
				}

				var dConfLocked = objD[Core.PdfNames.Locked] as Core.Cos.PdfCosArray;
				if (dConfLocked == null)
				{
					GroupScope lockedRef = objD[Core.PdfNames.Locked] as GroupScope;
					if (lockedRef != null)
					{
						dConfLocked = this.ReplaceActivator(lockedRef, queryToken) as Core.Cos.PdfCosArray;
						if (dConfLocked != null)
						{
							objD[Core.PdfNames.Locked] = dConfLocked;
						}
					}
				}
			}
		}



		/// <summary>
		/// Loads the interactive form dictionary into keywordsHandle, then its default resources
		/// and their font dictionary, resolving each level given as a reference and storing the
		/// result back in its parent. DetachMethod then resolves every reference nested in the font
		/// dictionary. A missing AcroForm returns early; a missing DR or Font only stops the walk
		/// at that level.
		/// </summary>
		internal void NavigatePackage()
		{
			keywordsHandle = lockID[Core.PdfNames.AcroForm] as Core.Cos.PdfCosDictionary;
			if (keywordsHandle == null)
			{
				GroupScope acroFormRef = lockID[Core.PdfNames.AcroForm] as GroupScope; // Alternative reference
				if (acroFormRef != null)
				{
					keywordsHandle = this.ReplaceActivator(acroFormRef, queryToken) as Core.Cos.PdfCosDictionary;
				}

				if (keywordsHandle == null)
				{
					return;
				}
			}

			// AcroForm -> "/Fields [3 0 R 6 0 R 9 0 R 10 0 R] /NeedAppearances true /DR 12 0 R"
			/*
			 * DR Resource dictionary that shall contain default resources (such as fonts, patterns or colour spaces) that can be used when updating field 
			 * appearances. In particular, it shall contain a Font resource that shall be used to determine default appearance strings.
			 */
			Core.Cos.PdfCosDictionary defaultResourceDict = keywordsHandle[Core.PdfNames.DR] as Core.Cos.PdfCosDictionary;
			if (defaultResourceDict == null)
			{
				GroupScope defaultResourceRef = keywordsHandle[Core.PdfNames.DR] as GroupScope;
				if (defaultResourceRef != null)
				{
					defaultResourceDict = this.ReplaceActivator(defaultResourceRef, queryToken) as Core.Cos.PdfCosDictionary;
					if (defaultResourceDict != null)
					{
						keywordsHandle[Core.PdfNames.DR] = defaultResourceDict;
					}
				}
			}

			if (defaultResourceDict != null)
			{
				Core.Cos.PdfCosDictionary fontDict = defaultResourceDict[Core.PdfNames.Font] as Core.Cos.PdfCosDictionary;
				if (fontDict == null)
				{
					GroupScope fontRef = defaultResourceDict[Core.PdfNames.Font] as GroupScope;
					if (fontRef != null)
					{
						fontDict = this.ReplaceActivator(fontRef, queryToken) as Core.Cos.PdfCosDictionary;
						if (fontDict != null)
						{
							defaultResourceDict[Core.PdfNames.Font] = fontDict;
						}
					}
				}

				// AcroForm fonts as fonts resource
				if (fontDict != null)
				{
					// readLinearizedXref is false, so the font containers reached keep their
					// object numbers.
					DetachMethod(fontDict, false);
				}
			}
		}



		internal void ClonePackage()
		{
			// Info is taken only when the trailer holds it as a reference; a direct Info
			// dictionary, or a reference that resolves to something other than a container, leaves
			// urlAvailable unchanged.
			GroupScope infoRef = pathEnabled[0][Core.PdfNames.Info] as GroupScope;
			if (infoRef != null)
			{
				urlAvailable = this.ReplaceActivator(infoRef, queryToken) as Core.Cos.PdfCosDictionaryContainer;
			}
		}



		/// <summary>
		/// Walks the page tree twice, starting from the resolved Pages dictionary that AddPlugin
		/// puts into the catalog. CopyImage resolves kid references in place, and its additions to
		/// rootCancel are then discarded. ShowGroup then rebuilds the list as leaf pages in tree
		/// order, dropping kids that cannot be resolved and lowering the counts above them.
		/// </summary>
		internal void IncreaseMemory()
		{
			Core.Cos.PdfCosDictionary pages = lockID[Core.PdfNames.Pages] as Core.Cos.PdfCosDictionary;
			CopyImage(pages);
			rootCancel.Clear();
			ShowGroup(pages);
		}



		/// <summary>
		/// Resolves the catalog's /Pages reference, stores the result back in the catalog as a
		/// PdfCosDictionaryContainer and reads the total page count into parentVariable. It throws
		/// when Pages is not a reference, or when the reference resolves to anything other than a
		/// dictionary or container. Later page walks read Pages from the catalog and expect the
		/// resolved dictionary placed here.
		/// </summary>
		internal Core.Cos.PdfCosDictionary AddPlugin()
		{
			GroupScope pagesRef = lockID[Core.PdfNames.Pages] as GroupScope;
			if (pagesRef == null)
			{
				throw new Core.Exceptions.PdfInvalidDataException("Pages entry is missing in document catalog.");
			}

			Core.Cos.PdfCosDictionaryContainer pagesDict = null;
			Core.Cos.PdfCosObject pagesObject = this.ReplaceActivator(pagesRef, queryToken);
			if (pagesObject == null || (pagesObject.Type != Core.Cos.PdfCosObjectType.Dictionary && pagesObject.Type != Core.Cos.PdfCosObjectType.Cos))
			{
				throw new Core.Exceptions.PdfInvalidDataException("Pages object is missing in Pdf file.");
			}

			if (pagesObject.Type == Core.Cos.PdfCosObjectType.Dictionary)
			{
				// A plain dictionary is wrapped so it carries the reference's object number as
				// both current and original number.
				pagesDict = new Core.Cos.PdfCosDictionaryContainer(pagesObject as Core.Cos.PdfCosDictionary);
				pagesDict.FreeMenuItem = pagesRef.DeployPartition;
				pagesDict.OriginalObjectNumber = pagesRef.DeployPartition;
			}
			else
			{
				pagesDict = pagesObject as Core.Cos.PdfCosDictionaryContainer;
			}

			lockID[Core.PdfNames.Pages] = pagesDict;

			if (pagesDict[Core.PdfNames.Count] != null)
			{
				// A Count stored as a reference is resolved and written back so that InsertDrive
				// below can read it as a number; without a Count entry the default of 0 pages is
				// used.
				if (pagesDict[Core.PdfNames.Count].Type == Core.Cos.PdfCosObjectType.IndirectReference)
				{
					Core.Cos.PdfCosObject count = this.ReplaceActivator(pagesDict[Core.PdfNames.Count] as GroupScope, queryToken);
					pagesDict[Core.PdfNames.Count] = count;
				}
			}

			parentVariable = pagesDict.InsertDrive("/Count", 0);
			return pagesDict;
		}



		/// <summary>
		/// A recursive pass over the page tree that resolves kid references in place. A /Visited
		/// marker is set on entry and removed before returning, so a node that is its own ancestor
		/// is not walked again. Kids may be stored as a direct array or behind a reference. Count
		/// here is read with a default of 0.
		/// </summary>
		private void CopyImage(Core.Cos.PdfCosDictionary kidDictionary)
		{
			if (kidDictionary["/Visited"] != null)
			{
				// Page tree loop detected
				return;
			}

			kidDictionary["/Visited"] = Core.Cos.PdfCosNull.FormatNode;

			// Kids : "/Kids [(5 0 R) (4 0 R)]"
			// Kids may be null, example : "/Type /Pages /Count 5 /Kids null"
			Core.Cos.PdfCosArray kidsArray = kidDictionary[Core.PdfNames.Kids] as Core.Cos.PdfCosArray;
			if (kidsArray == null)
			{
				GroupScope kidsRef = kidDictionary[Core.PdfNames.Kids] as GroupScope;
				if (kidsRef != null)
				{
					kidsArray = this.ReplaceActivator(kidsRef, queryToken) as Core.Cos.PdfCosArray;
				}
			}

			// Count : "/Count 5"
			int count = kidDictionary.InsertDrive("/Count", 0);

			if (kidsArray is Core.Cos.PdfCosArray)
			{
				// Count is the number of leaf pages below a node, so a mismatch means nested Pages
				// nodes: each kid reference is resolved, stored back in Kids and walked. Example:
				// a root with Count 5 and Kids [A B] is walked further, while a node with Count 3
				// and three kids takes the else branch.
				if (kidsArray.Length != count)
				{
					// Kids references are invalid
					for (int i = 0; i < kidsArray.Length; i++)
					{
						GroupScope kidRef = kidsArray[i] as GroupScope;
						if (kidRef != null)
						{
							Core.Cos.PdfCosObject kid = this.ReplaceActivator(kidRef, queryToken);
							if (kid != null)
							{
								kidsArray[i] = kid;
								CopyImage(kid as Core.Cos.PdfCosDictionaryContainer);
							}
						}
					}

					// Clears the modified flag after the in-place replacements above.
					kidsArray.HideActivator = false;
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						// Kids are appended as stored, which may still be references;
						// IncreaseMemory empties rootCancel after this pass.
						rootCancel.Add(kidsArray[i]);
					}
				}
			}

			kidDictionary.HideServer("/Visited");
			kidDictionary.HideActivator = false;
		}



		/// <summary>
		/// A recursive pass over the page tree that collects leaf pages. Kids and Parent references
		/// are resolved and written back, so afterwards each reached node points to its parent as
		/// an object. A node with a Kids array is an inner node. Any other node is a leaf: it is
		/// appended to rootCancel and its OriginalObjectNumber to captionCount, so both lists
		/// follow document page order. Leaves are cast to PdfCosDictionaryContainer, and the result
		/// of that cast is dereferenced.
		/// </summary>
		private void ShowGroup(Core.Cos.PdfCosDictionary kidDictionary)
		{
			if (kidDictionary["/Visited"] != null)
			{
				// Page tree loop detected
				return;
			}

			kidDictionary["/Visited"] = Core.Cos.PdfCosNull.FormatNode;

			// Kids : "/Kids [(5 0 R) (4 0 R)]"
			// Kids may be null, example : "/Type /Pages /Count 5 /Kids null"
			Core.Cos.PdfCosArray kidsArray = kidDictionary[Core.PdfNames.Kids] as Core.Cos.PdfCosArray;
			if (kidsArray == null)
			{
				GroupScope kidsRef = kidDictionary[Core.PdfNames.Kids] as GroupScope;
				if (kidsRef != null)
				{
					kidsArray = this.ReplaceActivator(kidsRef, queryToken) as Core.Cos.PdfCosArray;
				}
			}

			// Parent
			GroupScope parentRef = kidDictionary[Core.PdfNames.Parent] as GroupScope;
			// Resolving Parent here lets the Count update below climb the tree through direct
			// dictionaries.
			if (parentRef != null)
			{
				kidDictionary[Core.PdfNames.Parent] = this.ReplaceActivator(parentRef, queryToken);
			}

			if (kidsArray is Core.Cos.PdfCosArray)
			{
				for (int i = 0; i < kidsArray.Length; i++)
				{
					Core.Cos.PdfCosDictionary kid = kidsArray[i] as Core.Cos.PdfCosDictionary;
					if (kid == null)
					{
						GroupScope kidRef = kidsArray[i] as GroupScope;
						if (kidRef != null)
						{
							kid = this.ReplaceActivator(kidRef, queryToken) as Core.Cos.PdfCosDictionary;
						}
					}

					if (kid != null)
					{
						kidsArray[i] = kid;
						ShowGroup(kid as Core.Cos.PdfCosDictionaryContainer);
					}
					else
					{
						// A kid that cannot be resolved is removed, and the index is stepped back
						// so the element that shifts into slot i is not skipped.
						kidsArray.RemoveAt(i);
						i--;

						// Update Count for all Pages parents
						Core.Cos.PdfCosDictionary currentKid = kidDictionary;
						Core.Cos.PdfCosDictionary parentKid = kidDictionary;
						// Each ancestor's Count drops by one, and a Count of 0 is left as it is.
						// Example: a broken kid under a node with Count 4 whose parent has Count
						// 10 leaves 3 and 9. A parent still held as a reference is resolved for
						// this walk but not written back.
						while (currentKid != null)
						{
							int count = currentKid.InsertDrive(Core.PdfNames.Count, 0);
							if (count != 0)
							{
								count--;
								currentKid[Core.PdfNames.Count] = new Core.Cos.PdfCosNumber(count);
							}

							parentKid = currentKid[Core.PdfNames.Parent] as Core.Cos.PdfCosDictionary;
							if (parentKid == null)
							{
								GroupScope grandParentRef = currentKid[Core.PdfNames.Parent] as GroupScope;
								if (grandParentRef != null)
								{
									parentKid = this.ReplaceActivator(grandParentRef, queryToken) as Core.Cos.PdfCosDictionary;
								}
							}

							currentKid = parentKid;
						}
					}
				}

				kidsArray.HideActivator = false;
			}
			else
			{
				rootCancel.Add(kidDictionary);
				captionCount.Add((kidDictionary as Core.Cos.PdfCosDictionaryContainer).OriginalObjectNumber);
			}

			kidDictionary.HideServer("/Visited");
			kidDictionary.HideActivator = false;
		}



		/// <summary>
		/// Rebuilds captionCount from the catalog's resolved Pages dictionary.
		/// </summary>
		internal void PrintBitmap()
		{
			Core.Cos.PdfCosDictionary pages = lockID[Core.PdfNames.Pages] as Core.Cos.PdfCosDictionary;
			PrintBitmap(pages);
		}



		/// <summary>
		/// Only the top level is handled here. Kids are resolved and written back, and each
		/// resolved kid is walked by ShowGroup, which also appends to rootCancel. Kids that fail to
		/// resolve are left in place and no counts are adjusted. When Pages has no Kids array, it
		/// is recorded as the only leaf.
		/// </summary>
		private void PrintBitmap(Core.Cos.PdfCosDictionary kidDictionary)
		{
			if (kidDictionary["/Visited"] != null)
			{
				// Page tree loop detected
				return;
			}

			kidDictionary["/Visited"] = Core.Cos.PdfCosNull.FormatNode;

			// Kids : "/Kids [(5 0 R) (4 0 R)]"
			// Kids may be null, example : "/Type /Pages /Count 5 /Kids null"
			Core.Cos.PdfCosArray kidsArray = kidDictionary[Core.PdfNames.Kids] as Core.Cos.PdfCosArray;
			if (kidsArray == null)
			{
				GroupScope kidsRef = kidDictionary[Core.PdfNames.Kids] as GroupScope;
				if (kidsRef != null)
				{
					kidsArray = this.ReplaceActivator(kidsRef, queryToken) as Core.Cos.PdfCosArray;
				}
			}

			if (kidsArray is Core.Cos.PdfCosArray)
			{
				for (int i = 0; i < kidsArray.Length; i++)
				{
					Core.Cos.PdfCosDictionary kid = kidsArray[i] as Core.Cos.PdfCosDictionary;
					if (kid == null)
					{
						GroupScope kidRef = kidsArray[i] as GroupScope;
						if (kidRef != null)
						{
							kid = this.ReplaceActivator(kidRef, queryToken) as Core.Cos.PdfCosDictionary;
						}
					}

					if (kid != null)
					{
						kidsArray[i] = kid;
						ShowGroup(kid as Core.Cos.PdfCosDictionaryContainer);
					}
				}

				kidsArray.HideActivator = false;
			}
			else
			{
				captionCount.Add((kidDictionary as Core.Cos.PdfCosDictionaryContainer).OriginalObjectNumber);
			}

			kidDictionary.HideServer("/Visited");
			kidDictionary.HideActivator = false;
		}



		/// <summary>
		/// Loads every table entry that has no cached object yet, in object-number order. Normal
		/// entries are parsed at their offset, and a stream whose data is still missing has its
		/// length resolved and its data read. A compressed entry loads its whole object stream
		/// through ListToolbox, which fills every member at once. Free entries cache the null
		/// object, and entries of unknown type are left unloaded.
		/// </summary>
		internal void AddBookmark()
		{
			// Read all indirect locations
			for (int i = 0; i < logList.Length; i++)
			{
				if (logList[i] == null)
				{
					continue;
				}

				// Entries already cached are skipped, including those filled as a side effect of
				// an earlier object stream.
				if (logList[i].SourceFile != null)
				{
					continue;
				}

				// Read items from this location
				switch (logList[i].RegisterBookmark)
				{
					case 'n':               // normal
						lastNames.Seek(logList[i].EditClient, System.IO.SeekOrigin.Begin);
						logList[i].SourceFile = childUrl.ReadIndirectObject(currentOutput);

						Core.Cos.PdfCosStream stream = logList[i].SourceFile as Core.Cos.PdfCosStream;
						if (stream == null)
						{
							break;
						}

						// DisableOutline is the position used below to seek to the stream data;
						// with no such position, or with data already present, there is nothing
						// left to read.
						if (stream.DisableOutline <= 0)
						{
							break;
						}

						if (stream.InternalStream != null)
						{
							break;
						}

						// Length is stored as reference
						GroupScope lengthRef = stream[Core.PdfNames.Length] as GroupScope;
						if (lengthRef == null)
						{
							break;
						}

						Core.Cos.PdfCosNumber length = this.ReplaceActivator(lengthRef, queryToken) as Core.Cos.PdfCosNumber;
						// Example: Width 100 and Height 50 give an estimate of 15000 bytes; a
						// stream lacking both keys gets a length of 0.
						if (length == null)
						{
							// Length is unavailable, estimate it from image size
							int width = stream.InsertDrive(Core.PdfNames.Width, 0);
							int height = stream.InsertDrive(Core.PdfNames.Height, 0);
							length = new Core.Cos.PdfCosNumber(width * height * 3);
						}

						// Resolving the length may have moved the shared stream, so seek back to
						// the data position before reading.
						lastNames.Seek(stream.DisableOutline, System.IO.SeekOrigin.Begin);
						stream.InternalStream = childUrl.ReadStreamData((int)length.Value, (int)stream.FreeMenuItem, (int)stream.RebuildStream, queryToken, currentOutput);
						break;

					case 'o':               // compressed in object stream
						// For a compressed entry, EditClient holds the number of the containing
						// object stream, which is looked up with generation 0.
						GroupScope objectStreamRef = new GroupScope((int)logList[i].EditClient, 0);
						Core.Cos.PdfCosStream objectStream = this.ReplaceActivator(objectStreamRef, queryToken) as Core.Cos.PdfCosStream;
						ListToolbox(objectStream, i);
						break;

					case 'f':               // free
						logList[i].SourceFile = Core.Cos.PdfCosNull.FormatNode;
						break;
				}
			}
		}



		/// <summary>
		/// Resolves the value stored under elementName. It looks first in the catalog and, when the
		/// key is absent there, in the Names dictionary, which is resolved and written back into
		/// the catalog if it is given by reference. A reference value is resolved and stored back
		/// in whichever dictionary held it. A dictionary, container or array value then has its
		/// nested references resolved.
		/// </summary>
		internal void CloseWindow(string elementName)
		{
			Core.Cos.PdfCosDictionary targetDictionary = lockID;

			// Read Dests (if exist in Names dictionary as Dests) or named destination (if exist in Dests dictionary)
			Core.Cos.PdfCosObject destination = targetDictionary[elementName];

			if (destination == null)
			{
				// destination not found in root dictionary, check in Names dictionary
				Core.Cos.PdfCosDictionary names = targetDictionary[Core.PdfNames.Names] as Core.Cos.PdfCosDictionary;
				if (names == null)
				{
					GroupScope namesRef = lockID[Core.PdfNames.Names] as GroupScope;
					if (namesRef != null)
					{
						names = this.ReplaceActivator(namesRef, queryToken) as Core.Cos.PdfCosDictionary;
						if (names != null)
						{
							lockID[Core.PdfNames.Names] = names;
						}
					}
				}

				if (names is Core.Cos.PdfCosDictionary)
				{
					targetDictionary = names;
					destination = targetDictionary[elementName];        // Alternative reference
				}
			}

			if (destination != null)
			{
				if (destination.Type == Core.Cos.PdfCosObjectType.IndirectReference)
				{
					destination = this.ReplaceActivator(destination as GroupScope, queryToken);
				}
			}

			// A reference that cannot be resolved yields null, so the entry keeps its reference.
			if (destination != null)
			{
				targetDictionary[elementName] = destination;

				if (destination.Type == Core.Cos.PdfCosObjectType.Cos || destination.Type == Core.Cos.PdfCosObjectType.Dictionary || destination.Type == Core.Cos.PdfCosObjectType.Array)
				{
					DetachMethod(destination, false);
				}
			}
		}



		/// <summary>
		/// Resolves kid references in the page tree with CopyImage, which needs the Pages
		/// dictionary placed by AddPlugin. It then loads the Outlines dictionary from the catalog
		/// and resolves every reference beneath it. With readLinearizedXref set, each container
		/// reached has its object number reset. The outline dictionary is returned, or null when
		/// absent, and is not written back into the catalog.
		/// </summary>
		internal Core.Cos.PdfCosDictionary UpdateControl()
		{
			// Reorganize page tree
			CopyImage(lockID[Core.PdfNames.Pages] as Core.Cos.PdfCosDictionary);

			// Load outlines
			Core.Cos.PdfCosDictionary outlines = lockID[Core.PdfNames.Outlines] as Core.Cos.PdfCosDictionary;
			if (outlines == null)
			{
				GroupScope outlinesRef = lockID[Core.PdfNames.Outlines] as GroupScope;
				if (outlinesRef != null)
				{
					outlines = this.ReplaceActivator(outlinesRef, queryToken) as Core.Cos.PdfCosDictionary;
				}
			}

			// Load references
			if (outlines != null)
			{
				// Load outlines and destinations so that they are ready for further processing (export to other formats)
				DetachMethod(outlines, true);
			}

			return outlines;
		}



		/// <summary>
		/// Resolves the Names dictionary, storing it back in the catalog, then resolves its
		/// JavaScript tree, stores that back and resolves every reference inside it. A missing
		/// level at either step ends the call quietly.
		/// </summary>
		internal void ReplaceDisk()
		{
			// Get named catalog container
			Core.Cos.PdfCosDictionary catalogContainer = lockID[Core.PdfNames.Names] as Core.Cos.PdfCosDictionary;
			if (catalogContainer == null)
			{
				GroupScope catalogRef = lockID[Core.PdfNames.Names] as GroupScope;
				if (catalogRef != null)
				{
					catalogContainer = this.ReplaceActivator(catalogRef, queryToken) as Core.Cos.PdfCosDictionary;
					if (catalogContainer != null)
					{
						lockID[Core.PdfNames.Names] = catalogContainer;
					}
				}
			}

			if (catalogContainer == null)
			{
				return;
			}

			// Get JavaScript container dictionary
			Core.Cos.PdfCosDictionary javaScript = catalogContainer[Core.PdfNames.JavaScript] as Core.Cos.PdfCosDictionary;
			if (javaScript == null)
			{
				GroupScope javaScriptRef = catalogContainer[Core.PdfNames.JavaScript] as GroupScope;
				if (javaScriptRef != null)
				{
					javaScript = this.ReplaceActivator(javaScriptRef, queryToken) as Core.Cos.PdfCosDictionary;
				}
			}

			if (javaScript == null)
			{
				return;
			}
			// Assigned document level scripts
			catalogContainer[Core.PdfNames.JavaScript] = javaScript;

			// Load references
			DetachMethod(javaScript, true);
		}



		/// <summary>
		/// Same steps as ReplaceDisk, applied to the EmbeddedFiles tree of the Names dictionary.
		/// </summary>
		internal void ToggleAction()
		{
			// Get named catalog container
			Core.Cos.PdfCosDictionary catalogContainer = lockID[Core.PdfNames.Names] as Core.Cos.PdfCosDictionary;
			if (catalogContainer == null)
			{
				GroupScope catalogRef = lockID[Core.PdfNames.Names] as GroupScope;
				if (catalogRef != null)
				{
					catalogContainer = this.ReplaceActivator(catalogRef, queryToken) as Core.Cos.PdfCosDictionary;
					if (catalogContainer != null)
					{
						lockID[Core.PdfNames.Names] = catalogContainer;
					}
				}
			}

			if (catalogContainer == null)
			{
				return;
			}

			// Get embedded file dictionary
			Core.Cos.PdfCosDictionary embeddedFile = catalogContainer[Core.PdfNames.EmbeddedFiles] as Core.Cos.PdfCosDictionary;
			if (embeddedFile == null)
			{
				GroupScope embeddedFileRef = catalogContainer[Core.PdfNames.EmbeddedFiles] as GroupScope;
				if (embeddedFileRef != null)
				{
					embeddedFile = this.ReplaceActivator(embeddedFileRef, queryToken) as Core.Cos.PdfCosDictionary;
				}
			}

			if (embeddedFile == null)
			{
				return;
			}
			catalogContainer[Core.PdfNames.EmbeddedFiles] = embeddedFile;

			// Load references
			DetachMethod(embeddedFile, true);
		}



		/// <summary>
		/// Same steps as ReplaceDisk, applied to the Dests entry of the Names dictionary.
		/// </summary>
		internal void EditForm()
		{
			// Get named catalog dictionary
			Core.Cos.PdfCosDictionary catalogDictionary = lockID[Core.PdfNames.Names] as Core.Cos.PdfCosDictionary;
			if (catalogDictionary == null)
			{
				GroupScope catalogRef = lockID[Core.PdfNames.Names] as GroupScope;
				if (catalogRef != null)
				{
					catalogDictionary = this.ReplaceActivator(catalogRef, queryToken) as Core.Cos.PdfCosDictionary;
					if (catalogDictionary != null)
					{
						lockID[Core.PdfNames.Names] = catalogDictionary;
					}
				}
			}

			if (catalogDictionary == null)
			{
				return;
			}

			// Get old style destinations
			Core.Cos.PdfCosDictionary destinations = catalogDictionary[Core.PdfNames.Dests] as Core.Cos.PdfCosDictionary;
			if (destinations == null)
			{
				GroupScope destinationsRef = catalogDictionary[Core.PdfNames.Dests] as GroupScope;
				if (destinationsRef != null)
				{
					destinations = this.ReplaceActivator(destinationsRef, queryToken) as Core.Cos.PdfCosDictionary;
				}
			}

			if (destinations == null)
			{
				return;
			}
			catalogDictionary[Core.PdfNames.Dests] = destinations;

			// Load references
			DetachMethod(destinations, true);
		}



		/// <summary>
		/// Finds the page at a zero-based index and resolves its top-level entries in place,
		/// returning the shared page dictionary itself. Annots are resolved deeply only when
		/// includeAnnots is set. Resources are resolved together with their Font, XObject,
		/// ColorSpace, Pattern, Shading and Properties entries, one level deep. Any other top-level
		/// reference is replaced by its object.
		/// </summary>
		internal Core.Cos.PdfCosDictionary BuildDisk(int targetPageIndex, bool includeAnnots, bool removeAll)
		{
			// Valid indexes run from 0 to the page count minus one, so for a 5-page document index
			// 5 throws.
			if (targetPageIndex < 0 || targetPageIndex >= parentVariable)
			{
				throw new ArgumentOutOfRangeException("pageNumber");
			}

			Core.Cos.PdfCosDictionary result = ReplaceResource(targetPageIndex);

			foreach (string key in result.Keys)
			{
				if (key == "/Annots")
				{
					if (!includeAnnots)
					{
						continue;
					}

					// Read annotations
					DetachMethod(result[Core.PdfNames.Annots], false);
				}
				else if (key == "/Contents")
				{
					// With removeAll, a Contents reference to a container is wrapped in a
					// one-element array that still holds the reference. Example: Contents 7 0 R
					// becomes [7 0 R].
					if (!removeAll)
					{
						continue;
					}

					Core.Cos.PdfCosObject contents = result[Core.PdfNames.Contents];
					if (contents.Type != Core.Cos.PdfCosObjectType.IndirectReference)
					{
						continue;
					}

					GroupScope indirectRef = contents as GroupScope;
					long objNum = indirectRef.DeployPartition;
					contents = ReplaceActivator(indirectRef, queryToken);
					if (contents.Type != Core.Cos.PdfCosObjectType.Cos)
					{
						continue;
					}

					// Clear object cache
					this.logList[objNum].SourceFile = null;

					Core.Cos.PdfCosArray parentContentsContainer = new Core.Cos.PdfCosArray();
					parentContentsContainer.Add(indirectRef);
					result[Core.PdfNames.Contents] = parentContentsContainer;
				}
				else if (key == "/Resources")
				{
					Core.Cos.PdfCosObject resources = result[Core.PdfNames.Resources];
					if (resources.Type == Core.Cos.PdfCosObjectType.IndirectReference)
					{
						resources = ReplaceActivator(resources as GroupScope, queryToken);
					}

					if (resources == null)
					{
						continue;
					}

					result[Core.PdfNames.Resources] = resources;
					Core.Cos.PdfCosDictionary resourcesDictionary = resources as Core.Cos.PdfCosDictionary;
					// Fix all references
					GroupScope fonts = resourcesDictionary[Core.PdfNames.Font] as GroupScope;
					if (fonts != null)
					{
						resourcesDictionary[Core.PdfNames.Font] = ReplaceActivator(fonts, queryToken);
					}

					GroupScope xObject = resourcesDictionary[Core.PdfNames.XObject] as GroupScope;
					if (xObject != null)
					{
						resourcesDictionary[Core.PdfNames.XObject] = ReplaceActivator(xObject, queryToken);
					}

					GroupScope colorSpace = resourcesDictionary[Core.PdfNames.ColorSpace] as GroupScope;
					if (colorSpace != null)
					{
						resourcesDictionary[Core.PdfNames.ColorSpace] = ReplaceActivator(colorSpace, queryToken);
					}

					GroupScope pattern = resourcesDictionary[Core.PdfNames.Pattern] as GroupScope;
					if (pattern != null)
					{
						resourcesDictionary[Core.PdfNames.Pattern] = ReplaceActivator(pattern, queryToken);
					}

					GroupScope shading = resourcesDictionary[Core.PdfNames.Shading] as GroupScope;
					if (shading != null)
					{
						resourcesDictionary[Core.PdfNames.Shading] = ReplaceActivator(shading, queryToken);
					}

					GroupScope properties = resourcesDictionary[Core.PdfNames.Properties] as GroupScope;
					if (properties != null)
					{
						resourcesDictionary[Core.PdfNames.Properties] = ReplaceActivator(properties, queryToken);
					}

					// Clear modified flag (e.g for implicit references)
					resourcesDictionary.HideActivator = false;
				}
				else
				{
					Core.Cos.PdfCosObject value = result[key];
					if (value.Type == Core.Cos.PdfCosObjectType.IndirectReference)
					{
						value = ReplaceActivator(value as GroupScope, queryToken);
						result[key] = value;
					}
				}
			}

			// Clear modified flag (e.g for memory refereces)
			result.HideActivator = false;
			return result;
		}





		/// <summary>
		/// Finds the page at a zero-based index and prepares it to stand alone. Resources, the five
		/// page boxes and Rotate are pulled from ancestors when the page lacks them. With
		/// mergeInheritedAttributes, the page is also converted by DriveProvider.CheckDialog and
		/// every reference under it is resolved. When merging without resetAttributes, the object
		/// table is swapped for an entry-by-entry copy during the call, so objects first loaded in
		/// the call are cached only in the copy.
		/// </summary>
		internal Core.Cos.PdfCosDictionary ConnectBuilder(int targetPageIndex, bool mergeInheritedAttributes, bool resetAttributes)
		{
			if (targetPageIndex < 0 || targetPageIndex >= parentVariable)
			{
				throw new ArgumentOutOfRangeException("pageNumber");
			}

			LineProvider[] source = logList;

			// We need to restore objects so original file is not spoiled
			if (mergeInheritedAttributes && !resetAttributes)
			{
				// Each slot is rebuilt as a new LineProvider from its entry, so cache writes made
				// during the call go to the new entries, not the originals.
				LineProvider[] objects = new LineProvider[logList.Length];
				for (int i = 0; i < objects.Length; i++)
				{
					if (logList[i] != null)
					{
						objects[i] = new LineProvider(logList[i]);
					}
				}

				logList = objects;
			}

			Core.Cos.PdfCosDictionary pageDictionary = ReplaceResource(targetPageIndex);

			// Correct object number for registry
			RegisterAddin(pageDictionary);

			if (mergeInheritedAttributes)
			{
				long originalOn = (pageDictionary as Core.Cos.PdfCosDictionaryContainer).OriginalObjectNumber;
				// The conversion result gets the page's original object number back.
				pageDictionary = DriveProvider.CheckDialog(pageDictionary);
				(pageDictionary as Core.Cos.PdfCosDictionaryContainer).OriginalObjectNumber = originalOn;
				DetachMethod(pageDictionary, true);

				// Converted object has shared Page Annots array. Copy array
				Core.Cos.PdfCosArray annotsArray = pageDictionary[Core.PdfNames.Annots] as Core.Cos.PdfCosArray;
				// A new array with the same elements lets the caller add or remove annotations
				// without changing the array the source page uses; the elements themselves stay
				// the same objects.
				if (annotsArray is Core.Cos.PdfCosArray)
				{
					Core.Cos.PdfCosArray annotsArrayCopy = new Core.Cos.PdfCosArray();
					for (int i = 0; i < annotsArray.Length; i++)
					{
						annotsArrayCopy.Add(annotsArray[i]);
					}

					pageDictionary[Core.PdfNames.Annots] = annotsArrayCopy;
				}
			}

			QuoteFunction(pageDictionary, Core.PdfNames.MediaBox);
			QuoteFunction(pageDictionary, Core.PdfNames.CropBox);
			QuoteFunction(pageDictionary, Core.PdfNames.TrimBox);
			QuoteFunction(pageDictionary, Core.PdfNames.BleedBox);
			QuoteFunction(pageDictionary, Core.PdfNames.ArtBox);

			// Rotate is inherited the same way as the boxes, but as a number.
			DetachComponent(pageDictionary);
			// The original table is put back before returning, whether or not it was swapped.
			logList = source;

			return pageDictionary;
		}



		/// <summary>
		/// Gets inherited attribute from page tree
		/// </summary>
		private void QuoteFunction(Core.Cos.PdfCosDictionary pageDictionary, Core.Cos.PdfCosName attributeName)
		{
			// When the page lacks the attribute, an array value is sought up the Parent chain and
			// copied onto the page. The first loop runs only while Parent is still a reference,
			// and it looks only at parents already cached in the table, stopping at the first
			// uncached one. The second runs only when Parent is a resolved dictionary; it follows
			// direct Parent links and loads an attribute stored as a reference. The nearest
			// ancestor holding the attribute wins.
			if (pageDictionary[attributeName] == null)
			{
				// key not found, try inherit
				Core.Cos.PdfCosArray parentAttribute = null;
				// Attribute is inheritable
				if (pageDictionary[Core.PdfNames.Parent] != null)
				{
					// search indirect references
					GroupScope parentRef = pageDictionary[Core.PdfNames.Parent] as GroupScope;
					while (parentRef != null)
					{
						LineProvider reference = logList[parentRef.DeployPartition];
						if (reference == null)
						{
							break;
						}

						Core.Cos.PdfCosDictionary parent = reference.SourceFile as Core.Cos.PdfCosDictionary;
						if (parent == null)
						{
							break;
						}

						parentAttribute = parent[attributeName] as Core.Cos.PdfCosArray;
						if (parentAttribute != null)
						{
							// found as indirect reference
							break;
						}

						parentRef = parent[Core.PdfNames.Parent] as GroupScope;
					}

					// now search direct references
					Core.Cos.PdfCosDictionary parentDictionary = pageDictionary[Core.PdfNames.Parent] as Core.Cos.PdfCosDictionary;
					while (parentDictionary != null)
					{
						parentAttribute = parentDictionary[attributeName] as Core.Cos.PdfCosArray;
						if (parentAttribute == null)
						{
							GroupScope parentReference = parentDictionary[attributeName] as GroupScope;
							if (parentReference != null)
							{
								LineProvider parentDictionaryRef = logList[parentReference.DeployPartition];
								if (parentDictionaryRef == null)
								{
									break;
								}

								if (parentDictionaryRef.SourceFile == null)
								{
									parentDictionaryRef.SourceFile = ReplaceActivator(parentReference, queryToken) as Core.Cos.PdfCosArray;
								}

								parentAttribute = parentDictionaryRef.SourceFile as Core.Cos.PdfCosArray;
							}
						}

						// found as direct reference, use
						if (parentAttribute != null)
						{
							break;
						}

						// continue searching
						parentDictionary = parentDictionary[Core.PdfNames.Parent] as Core.Cos.PdfCosDictionary;
					}
				}

				if (parentAttribute != null)
				{
					pageDictionary[attributeName] = parentAttribute;
				}
			}
		}



		private void DetachComponent(Core.Cos.PdfCosDictionary pageDictionary)
		{
			// Same inheritance search as QuoteFunction, for Rotate and accepting a number; when no
			// ancestor has it, the page keeps no Rotate entry.
			if (pageDictionary[Core.PdfNames.Rotate] == null)
			{
				// drop key = setting to parent's value, or when missing, to default
				Core.Cos.PdfCosNumber parentRotate = null;
				// Attribute is inheritable
				if (pageDictionary[Core.PdfNames.Parent] != null)
				{
					// search indirect references
					GroupScope parentRef = pageDictionary[Core.PdfNames.Parent] as GroupScope;
					while (parentRef != null)
					{
						LineProvider reference = logList[parentRef.DeployPartition];
						if (reference == null)
						{
							break;
						}

						Core.Cos.PdfCosDictionary parent = reference.SourceFile as Core.Cos.PdfCosDictionary;
						if (parent == null)
						{
							break;
						}

						parentRotate = parent[Core.PdfNames.Rotate] as Core.Cos.PdfCosNumber;
						if (parentRotate != null)
						{
							// found as indirect reference
							break;
						}

						parentRef = parent[Core.PdfNames.Parent] as GroupScope;
					}

					// now search direct references
					Core.Cos.PdfCosDictionary parentDictionary = pageDictionary[Core.PdfNames.Parent] as Core.Cos.PdfCosDictionary;
					while (parentDictionary != null)
					{
						parentRotate = parentDictionary[Core.PdfNames.Rotate] as Core.Cos.PdfCosNumber;
						if (parentRotate == null)
						{
							GroupScope parentReference = parentDictionary[Core.PdfNames.Rotate] as GroupScope;
							if (parentReference != null)
							{
								LineProvider parentDictionaryRef = logList[parentReference.DeployPartition];
								if (parentDictionaryRef == null)
								{
									break;
								}

								if (parentDictionaryRef.SourceFile == null)
								{
									parentDictionaryRef.SourceFile = ReplaceActivator(parentReference, queryToken) as Core.Cos.PdfCosArray;
								}

								parentRotate = parentDictionaryRef.SourceFile as Core.Cos.PdfCosNumber;
							}
						}

						// found as direct reference, use
						if (parentRotate != null)
						{
							break;
						}

						// continue searching
						parentDictionary = parentDictionary[Core.PdfNames.Parent] as Core.Cos.PdfCosDictionary;
					}
				}

				if (parentRotate != null)
				{
					pageDictionary[Core.PdfNames.Rotate] = parentRotate;
				}
			}
		}



		private void RegisterAddin(Core.Cos.PdfCosDictionary pageDictionary)
		{
			// Same inheritance search, for Resources and accepting a dictionary. In the direct
			// walk, a Resources reference on an ancestor is copied onto the page as a reference
			// and the walk continues, so a dictionary found further up replaces it. A page that
			// already has Resources is left unchanged.
			if (pageDictionary[Core.PdfNames.Resources] == null)
			{
				// drop key = setting to parent's value, or when missing, to default
				Core.Cos.PdfCosDictionary parentResources = null;
				// Attribute is inheritable
				if (pageDictionary[Core.PdfNames.Parent] != null)
				{
					// search indirect references
					GroupScope parentRef = pageDictionary[Core.PdfNames.Parent] as GroupScope;
					while (parentRef != null)
					{
						LineProvider reference = logList[parentRef.DeployPartition];
						if (reference == null)
						{
							break;
						}

						Core.Cos.PdfCosDictionary parent = reference.SourceFile as Core.Cos.PdfCosDictionary;
						if (parent == null)
						{
							break;
						}

						parentResources = parent[Core.PdfNames.Resources] as Core.Cos.PdfCosDictionary;
						if (parentResources != null)
						{
							// found as indirect reference
							break;
						}

						parentRef = parent[Core.PdfNames.Parent] as GroupScope;
					}

					// now search direct references
					Core.Cos.PdfCosDictionary parentDictionary = pageDictionary[Core.PdfNames.Parent] as Core.Cos.PdfCosDictionary;
					while (parentDictionary != null)
					{
						parentResources = parentDictionary[Core.PdfNames.Resources] as Core.Cos.PdfCosDictionary;
						if (parentResources == null)
						{
							GroupScope parentReference = parentDictionary[Core.PdfNames.Resources] as GroupScope;
							if (parentReference != null)
							{
								pageDictionary[Core.PdfNames.Resources] = parentReference;
							}
						}

						// found as direct reference, use
						if (parentResources != null)
						{
							break;
						}

						// continue searching
						parentDictionary = parentDictionary[Core.PdfNames.Parent] as Core.Cos.PdfCosDictionary;
					}
				}

				if (parentResources != null)
				{
					pageDictionary[Core.PdfNames.Resources] = parentResources;
				}
			}
		}




		/// <summary>
		/// Builds a separate dictionary describing the page at a zero-based index from six of the
		/// page's entries. MediaBox and CropBox are first filled from ancestors, so the page itself
		/// gains any inherited boxes. DetachMethod then resolves the copy's references with
		/// readLinearizedXref set, which resets the object numbers of the containers it reaches.
		/// </summary>
		internal Core.Cos.PdfCosDictionary ChangeComponent(int targetPageIndex)
		{
			if (targetPageIndex < 0 || targetPageIndex >= parentVariable)
			{
				throw new ArgumentOutOfRangeException("pageNumber");
			}

			// Load page dictionary
			Core.Cos.PdfCosDictionary pageDict = ReplaceResource(targetPageIndex);

			// Some producers ignore page dictionary attributes inheritance, e.g. may skip MediaBox or CropBox, kids use reference to one CropBox etc.
			QuoteFunction(pageDict, Core.PdfNames.MediaBox);
			QuoteFunction(pageDict, Core.PdfNames.CropBox);

			// Some producers copy attributes (MediaBox ... ) from page to page in page collection so tracing indirects is unreliable, avoid using references and copy by value

			Core.Cos.PdfCosDictionary metadata = new Core.Cos.PdfCosDictionary();
			metadata[Core.PdfNames.MediaBox] = pageDict[Core.PdfNames.MediaBox];
			metadata[Core.PdfNames.CropBox] = pageDict[Core.PdfNames.CropBox];
			metadata[Core.PdfNames.Rotate] = pageDict[Core.PdfNames.Rotate];
			metadata[Core.PdfNames.Contents] = pageDict[Core.PdfNames.Contents];
			metadata[Core.PdfNames.Resources] = pageDict[Core.PdfNames.Resources];
			metadata[Core.PdfNames.Group] = pageDict[Core.PdfNames.Group];

			DetachMethod(metadata, true);

			QuoteFunction(metadata, Core.PdfNames.MediaBox);
			QuoteFunction(metadata, Core.PdfNames.CropBox);

			return metadata;
		}

		#endregion Methods









		#region Properties

		/// <summary>
		/// Read-only views of the reader's state. DeployPartition returns the table array current
		/// at the moment of the call. UnregisterSymbol replaces that array when it grows, and
		/// ConnectBuilder swaps it during its call, so a caller should not hold on to the array.
		/// </summary>
		internal ActivatorType SaveServer => childUrl;

		internal Core.Security.PdfSecurityHandler SplitActivator => queryToken;

		internal string PrintPlugin => lineSet;

		internal long AttachPciture => reasonDisposed;

		internal bool CopyBookmark => variableInitialized;

		internal ComponentContext UpdateActivity => lockID;

		internal Core.Cos.PdfCosDictionary CleanProcess => fontCache;

		internal Core.Cos.PdfCosDictionary DisposeActivity => keywordsHandle;

		internal Core.Cos.PdfCosDictionaryContainer SplitDatabase => urlAvailable;

		internal LineProvider[] DeployPartition => logList;

		internal System.Collections.Generic.List<Core.Cos.PdfCosObject> RebuildStream => rootCancel;

		internal int InsertReference => parentVariable;


		/// <summary>
		/// The number of table slots: one more than the highest object number the table can hold.
		/// </summary>
		internal long CloneTreeNode => logList.Length;

		#endregion Properties










		/// <summary>
		/// The normal load path: header, startxref, then the cross-reference chain. It returns
		/// false when any step fails, or when a normal entry's offset lies outside the file, for
		/// example offset 50000 in a 40000-byte file. Entries and trailers read before the failure
		/// stay in place.
		/// </summary>
		internal bool ResolveDeployment()
		{
			bool result = false;

			// Check file beginning
			if (DisposeStub())
			{
				// Check file end
				reasonDisposed = ExtractDomain();
				if (reasonDisposed > 0)
				{
					// Read xrefs
					if (ClearIcon(currentOutput, reasonDisposed))
					{
						// If file is not linearized then it will be ok
						result = true;

						// Check if all objects were loaded
						for (int i = 0; i < logList.Length; i++)
						{
							if (logList[i] != null && logList[i].RegisterBookmark == 'n')
							{
								if (logList[i].EditClient < 0 || logList[i].EditClient >= lastNames.Length)
								{
									// Corrupted xref table, maybe file is linearized - use other method to parse it
									result = false;
									break;
								}
							}
						}
					}
				}
			}

			return result;
		}


		/// <summary>
		/// Grows the object table to at least requiredSize slots, keeping existing entries at their
		/// indexes, with new slots starting as null. A smaller request leaves the table alone, so
		/// it never shrinks.
		/// </summary>
		private void UnregisterSymbol(long requiredSize)
		{
			if (logList == null)
			{
				logList = new LineProvider[requiredSize];
			}
			else
			{
				if (requiredSize > logList.Length)
				{
					// Enlarge
					LineProvider[] objects = new LineProvider[requiredSize];
					System.Array.Copy(logList, 0, objects, 0, logList.Length);
					logList = objects;
				}
			}
		}




		/// <summary>
		/// Reads up to 1024 bytes from the start of the file into the workspace and searches them
		/// for the header signature, which may sit after leading bytes. On a match, the three
		/// characters after the five-byte signature become the version string. Returns whether the
		/// signature was found.
		/// </summary>
		internal bool DisposeStub()
		{
			lastNames.Seek(0, System.IO.SeekOrigin.Begin);
			int bytesRead = lastNames.Read(currentOutput, 0, 1024); // or Header length

			byte[] pdfHeader = new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D };
			int pdfStart = AddinCollection.BoyarMoore(currentOutput, 0, pdfHeader);
			if (pdfStart >= 0)
			{
				lineSet = BitmapEditor.FormatAddin.IncreaseTreeNode(currentOutput, pdfStart + 5, 3);
			}

			return pdfStart >= 0;
		}


		/// <summary>
		/// Finds the startxref keyword in the last 4096 bytes of the file, or in the whole file
		/// when it is shorter, then skips the whitespace after it and parses the following run of
		/// digits. Example: a tail of startxref, newline, 18342, newline and the end marker returns
		/// 18342. Returns -1 when the keyword is absent.
		/// </summary>
		internal long ExtractDomain()
		{
			byte[] endBuffer = new byte[4096];
			long startXref = -1;

			long endLocator = lastNames.Length < endBuffer.Length ? 0 : lastNames.Length - endBuffer.Length;
			lastNames.Seek(endLocator, System.IO.SeekOrigin.Begin);
			int bytesRead = lastNames.Read(endBuffer, 0, endBuffer.Length);
			if (bytesRead > 0)
			{
				byte[] startxrefKey = new byte[] { 0x73, 0x74, 0x61, 0x72, 0x74, 0x78, 0x72, 0x65, 0x66 }; // startxref

				// Scanning backwards finds the last keyword first, which belongs to the newest
				// update section.
				for (int i = bytesRead - startxrefKey.Length; i >= 0; i--)
				{
					if (AddinCollection.CompareBytes(endBuffer, i, startxrefKey, 0, startxrefKey.Length))
					{
						i += 9; // Skip startxref	

						// Check for EOLs
						while (i < bytesRead && AddinCollection.IsWhiteSpaceCharacter(endBuffer[i])) i++;

						int startIndex = i;

						while (i < bytesRead && endBuffer[i] >= '0' && endBuffer[i] <= '9') i++;
						int length = i - startIndex;
						startXref = (long)OutlineSerializer.ClearDialog(endBuffer, startIndex, length);
						break;
					}
				}
			}

			return startXref;
		}


		/// <summary>
		/// Reads one cross-reference section and, recursively, the sections it points to. Each
		/// section appends its trailer to pathEnabled, and the table keeps the first entry it sees
		/// for each object number. So the section at startxref, read first, takes precedence over
		/// older sections reached through /Prev. A failure anywhere in the chain returns false.
		/// </summary>
		internal bool ClearIcon(byte[] cachedBuffer, long path)
		{
			// Read xref section at given position
			if (NavigateMenu(cachedBuffer, path))
			{
				var now = pathEnabled[pathEnabled.Count - 1];
				// Recorded only after a successful read; a /Prev pointing to any offset already
				// visited is not followed.
				visitedXrefs.Add(path);

				// Additional - read all XRefStms contents (it will load objets)
				long xrefStm = (long)now.ReplaceAddin("/XRefStm", -1);
				if (xrefStm > 0)
				{
					if (!ClearIcon(cachedBuffer, xrefStm))
					{
						return false;
					}
				}

				// Read previous XRef location and load that (plus all trailers) too
				long prev = (long)now.ReplaceAddin("/Prev", -1);
				if (prev > 0 && !visitedXrefs.Contains(prev))
				{
					if (!ClearIcon(cachedBuffer, prev))
					{
						return false;
					}
				}

				// Complete
				return true;
			}
			else
			{
				return false;
			}
		}





		/// <summary>
		/// Dispatches on the first non-whitespace byte at the given offset. An x starts a classic
		/// table, read by RegisterConnection. A digit starts an indirect object, read by
		/// GenerateWindow as a cross-reference stream. Any other byte returns false.
		/// </summary>
		internal bool NavigateMenu(byte[] cachedBuffer, long requestedPosition)
		{
			bool result = false;
			lastNames.Seek(requestedPosition, System.IO.SeekOrigin.Begin);
			int c = lastNames.ReadByte();
			while (AddinCollection.IsWhiteSpaceCharacter(c))
			{
				c = lastNames.ReadByte();
			}

			// Steps back one byte so the reader starts at that first significant byte.
			lastNames.Seek(-1, System.IO.SeekOrigin.Current);

			// "xref" ?
			if (c == 'x')
			{
				result = RegisterConnection(cachedBuffer);
			}
			else if (c >= '0' && c <= '9')
			{
				result = GenerateWindow(cachedBuffer);
			}

			return result;
		}




		/// <summary>
		/// Parses a classic table: a first line holding the xref keyword, then subsections, each a
		/// start number and a count followed by that many entries of offset, generation and type
		/// letter, then the trailer keyword and dictionary. Slots already filled are kept, so a
		/// newer section read earlier takes precedence. The trailer is added to pathEnabled only
		/// when everything parses. Example: subsection 0 3 grows the table to 3 slots and fills
		/// objects 0, 1 and 2.
		/// </summary>
		private bool RegisterConnection(byte[] cachedBuffer)
		{
			byte[] iconKey = new byte[] { 0x78, 0x72, 0x65, 0x66 }; //xref

			int iconLength = lastNames.ReadLine(cachedBuffer); // reset buffer
			if (AddinCollection.BoyarMoore(cachedBuffer, 0, iconKey) == -1)
			{
				return false;
			}

			int value;
			ConfigManager tag;
			// Register entries
			while (true)
			{
				childUrl.Parser.EditClient();
				value = lastNames.Peek();
				// The subsections end at the first byte that is not a digit, where the trailer
				// keyword should begin.
				if (value < '0' || value > '9')
				{
					break;
				}

				// Start xref
				iconLength = childUrl.Parser.RemovePath(cachedBuffer, out tag);
				if (tag != ConfigManager.lastNames)
				{
					return false;
				}

				int startXref = (int)OutlineSerializer.ClearDialog(cachedBuffer, 0, iconLength);

				// Count
				iconLength = childUrl.Parser.RemovePath(cachedBuffer, out tag);
				if (tag != ConfigManager.lastNames)
				{
					return false;
				}

				int count = (int)OutlineSerializer.ClearDialog(cachedBuffer, 0, iconLength);

				// Each entry occupies bytes in the file, so the section cannot be larger than the file
				if (startXref < 0 || count < 0 || count > lastNames.Length || (long)startXref + count > int.MaxValue)
				{
					return false;
				}

				// Ensure we have enough entries
				UnregisterSymbol((long)startXref + count);

				// Read count xref entries
				for (int i = startXref; i < startXref + count; i++)
				{
					// Offset
					iconLength = childUrl.Parser.RemovePath(cachedBuffer, out tag);
					if (tag != ConfigManager.lastNames)
					{
						return false;
					}

					long registryUrl = (long)OutlineSerializer.ClearDialog(cachedBuffer, 0, iconLength);

					// Generation
					iconLength = childUrl.Parser.RemovePath(cachedBuffer, out tag);
					if (tag != ConfigManager.lastNames)
					{
						return false;
					}

					int coloringPortMouseDown = (int)OutlineSerializer.ClearDialog(cachedBuffer, 0, iconLength);

					// n/f
					iconLength = childUrl.Parser.RemovePath(cachedBuffer, out tag);

					// Only the first byte of the third token is kept as the entry type.
					char installationStatus = (char)cachedBuffer[0];

					// A subsection declared as starting at 1 whose first entry is offset 0,
					// generation 65535 and free is treated as starting at 0. Both i and startXref
					// are reset, so the remaining entries shift down by one. Example: subsection 1
					// 3 with that first entry fills objects 0, 1 and 2 instead of 1, 2 and 3.
					if (registryUrl == 0 && coloringPortMouseDown == 65535 && installationStatus == 'f' && i == 1)
					{
						// Adobe bug. XRef missing 0 entry; first location is free
						i = 0;
						startXref = 0;
					}

					// Populate location
					if (logList[i] == null)
					{
						logList[i] = new LineProvider(registryUrl, coloringPortMouseDown, installationStatus);
					}
				}
			}

			// Trailer keyword
			iconLength = childUrl.Parser.RemovePath(cachedBuffer, out tag);
			// After the entries, the next two tokens must be the trailer keyword and the start of
			// a dictionary; otherwise the section is rejected.
			if (tag != ConfigManager.variableInitialized)
			{
				return false;
			}

			// Start trailer section
			iconLength = childUrl.Parser.RemovePath(cachedBuffer, out tag);
			if (tag != ConfigManager.node)
			{
				return false;
			}

			// Trailer section start - read it
			Core.Cos.PdfCosDictionary trailerDictionary = childUrl.ReadDictionaryObject(cachedBuffer, 0, 0);
			if (trailerDictionary == null)
			{
				return false;
			}

			Core.Cos.PdfCosStream trailer = trailerDictionary.FreeResource();
			pathEnabled.Add(trailer);
			return true;
		}




		/// <summary>
		/// Parses the object at the current position as a cross-reference stream, records it as a
		/// trailer and fills the table from its decoded rows. /W gives the byte widths of the three
		/// fields in each row. /Index lists pairs of first object number and count, and without it
		/// one run from 0 to Size is read. It returns false without /W, for a negative Size or for
		/// a non-stream object; with /Index, the result is that of the last run.
		/// </summary>
		internal bool GenerateWindow(byte[] cachedBuffer)
		{
			bool result = false;

			// Xref stream present
			// Stream must be dictionary
			Core.Cos.PdfCosStream stream = childUrl.ReadIndirectObject(cachedBuffer) as Core.Cos.PdfCosStream;
			if (stream != null)
			{
				variableInitialized = true;

				// Add as trailer
				pathEnabled.Add(stream);

				int size = stream.InsertDrive("/Size", 0);
				if (size < 0)
				{
					return false;
				}

				// Ensure buffer size
				UnregisterSymbol(size);

				// Ensure buffer size for the stream object itself
				if (stream.FreeMenuItem >= logList.Length)
				{
					UnregisterSymbol(stream.FreeMenuItem + 1);
				}

				Core.Cos.PdfCosArray wArray = stream["/W"] as Core.Cos.PdfCosArray;
				if (wArray != null)
				{
					int w1 = wArray.SortActivator(0);
					int w2 = wArray.SortActivator(1);
					int w3 = wArray.SortActivator(2);

					Core.PdfBlockStream decodedStream = stream.DecodedStream as Core.PdfBlockStream;

					// Some objects might be missing
					Core.Cos.PdfCosArray index = stream["/Index"] as Core.Cos.PdfCosArray;
					if (index == null)
					{
						result = CloneClient(decodedStream, 0, size, w1, w2, w3);
					}
					else
					{
						// Example: /Index [0 5 10 3] reads rows for objects 0 to 4 and then 10 to
						// 12 from one continuous decoded stream.
						for (int i = 0; i < index.Length; i += 2)
						{
							int iFirst = index.SortActivator(i);
							int iSize = index.SortActivator(i + 1);
							if (iFirst < 0 || iSize < 0 || (long)iFirst + iSize > int.MaxValue)
							{
								return false;
							}

							// Ensure buffer size for this subsection
							UnregisterSymbol((long)iFirst + iSize);
							result = CloneClient(decodedStream, iFirst, iSize, w1, w2, w3);
						}
					}
				}
			}

			return result;
		}



		/// <summary>
		/// Decodes size rows for objects first onward, reading each field big-endian over w1, w2
		/// and w3 bytes. Type 0 becomes free, 1 normal and 2 compressed. Any other type becomes the
		/// zero character, for which ReplaceActivator finds no object. Rows for slots already
		/// filled are still read, which keeps the stream aligned, but they are not stored. Example:
		/// W [1 2 1] and bytes 01 00 0F 00 give a normal entry at offset 15 with generation 0.
		/// </summary>
		internal bool CloneClient(Core.PdfBlockStream stream, int first, int size, int w1, int w2, int w3)
		{
			if (first < 0 || size < 0 || (long)first + size > logList.Length)
			{
				return false;
			}

			for (int i = first; i < first + size; i++)
			{
				int type = 0;	   // Xref type (allow default value i.e. 0) "If Wi is 0, then required field is not present, and the default value shall be used."
				int field2 = 0;
				int field3 = 0;

				int j;

				// Read field
				for (j = 0; j < w1; j++)
				{
					type = (type << 8) + stream.ReadByte();
				}

				for (j = 0; j < w2; j++)
				{
					field2 = (field2 << 8) + stream.ReadByte();
				}

				for (j = 0; j < w3; j++)
				{
					field3 = (field3 << 8) + stream.ReadByte();
				}

				if (logList[i] == null)
				{
					// With w1 of 0 the type field is absent and defaults to 1, a normal object.
					int valueType = w1 == 0 ? 1 : type;
					char d;
					switch (valueType)
					{
						// Free objects
						case 0:
							{
								d = 'f';
								break;
							}

						// Normal indirect objects
						case 1:
							{
								d = 'n';
								break;
							}

						// Compressed objects
						case 2:
							{
								d = 'o';
								break;
							}

						default:
							{
								d = '\0';
								break;
							}
					}

					// For compressed rows, field2 is the containing stream's number and field3 the
					// member's index in it.
					long registryUrl = w2 == 0 ? 0 : field2;
					int coloringPortMouseDown = w3 == 0 ? 0 : field3;

					logList[i] = new LineProvider(registryUrl, coloringPortMouseDown, d);
				}
			}

			return true;
		}


		/// <summary>
		/// Resolves an indirect reference through the table, parsing the object on first use and
		/// caching it in the entry, so later lookups return the same instance. Object 0, numbers
		/// outside the table and empty slots give null, and free entries give the null object.
		/// Loading can recurse: for a stream length stored as a reference, and for the object
		/// stream that holds a compressed object.
		/// </summary>
		internal Core.Cos.PdfCosObject ReplaceActivator(GroupScope refObjectNumber, Core.Security.PdfSecurityHandler security)
		{
			Core.Cos.PdfCosObject result = null;
			long objectNumber = refObjectNumber.DeployPartition;

			if (objectNumber > 0 && objectNumber < logList.Length)
			{
				LineProvider registry = logList[objectNumber];
				if (registry != null)
				{
					result = registry.SourceFile;
					if (result == null)
					{
						switch (registry.RegisterBookmark)
						{
							case 'n':       // normal
								lastNames.Seek(registry.EditClient, System.IO.SeekOrigin.Begin);
								result = childUrl.ReadIndirectObject(currentOutput);

								// Data is read here only for a stream whose data is still missing
								// and whose Length is a reference; a length that does not resolve
								// to a number leaves the data unread.
								if (result is Core.Cos.PdfCosStream)
								{
									Core.Cos.PdfCosStream stream = result as Core.Cos.PdfCosStream;
									if (stream.DisableOutline > 0)
									{
										if (stream.InternalStream == null)
										{
											// Sometimes length is unavailable till we open the file because of compression
											// In that case, length is stored as reference
											if (stream[Core.PdfNames.Length] is GroupScope)
											{
												Core.Cos.PdfCosNumber length = ReplaceActivator(stream[Core.PdfNames.Length] as GroupScope, security) as Core.Cos.PdfCosNumber;
												if (length != null)
												{
													// Must not store position, as it may be overwritten later
													lastNames.Seek(stream.DisableOutline, System.IO.SeekOrigin.Begin);
													stream.InternalStream = childUrl.ReadStreamData((int)length.Value, (int)stream.FreeMenuItem, (int)stream.RebuildStream, security, currentOutput);
												}
											}
										}
									}
								}
								break;

							case 'o':       // compressed in object stream
								GroupScope objectStreamRef = new GroupScope((int)registry.EditClient, 0);
								Core.Cos.PdfCosStream stmObj = ReplaceActivator(objectStreamRef, security) as Core.Cos.PdfCosStream;
								// Parsing the object stream caches every member whose entry points
								// at this stream, not only the one requested.
								ListToolbox(stmObj, (int)objectNumber);

								// Verify results
								result = logList[objectNumber].SourceFile;
								Core.Cos.PdfCosDictionary resultDictionary = result as Core.Cos.PdfCosDictionary;
								if (resultDictionary != null)
								{
									// A dictionary from an object stream is wrapped in a container
									// carrying the object number, and the wrapper replaces the
									// cached entry.
									Core.Cos.PdfCosDictionaryContainer aux = new Core.Cos.PdfCosDictionaryContainer(resultDictionary);
									aux.FreeMenuItem = objectNumber;
									aux.OriginalObjectNumber = objectNumber;
									logList[objectNumber].SourceFile = aux;
									result = aux;
								}
								break;

							case 'f':       // free
								result = Core.Cos.PdfCosNull.FormatNode;
								break;
						}

						// A null result leaves the entry looking unloaded, so the next lookup
						// tries again.
						registry.SourceFile = result;
					}
				}
			}

			return result;
		}


		/// <summary>
		/// Parses an object stream. Its header holds /N pairs of object number and relative offset,
		/// and each object is read from /First plus its offset in the decoded data. A parsed object
		/// is stored only when the table entry for that number is compressed and names this stream,
		/// so entries taken from other sections are not overwritten. Example: /First 20 and header
		/// pair 12 35 parse object 12 at decoded offset 55.
		/// </summary>
		private void ListToolbox(Core.Cos.PdfCosStream objectStreamContainer, int requestedObject)
		{
			int n = objectStreamContainer.InsertDrive("/N", 0);
			int firstOffset = objectStreamContainer.InsertDrive("/First", 0);

			int[] objectOffsets = new int[n];
			int[] objectNumbers = new int[n];
			Core.PdfBlockStream decodedStream = objectStreamContainer.DecodedStream as Core.PdfBlockStream;
			ActivatorType decodedParser = new ActivatorType(decodedStream);

			ConfigManager f = ConfigManager.fontCache;
			for (int i = 0; i < n; i++)
			{
				int readBytes = decodedParser.Parser.RemovePath(currentOutput, out f);
				// A token that is not a number leaves the slot at 0, which the range check below
				// rejects with an exception.
				if (f == ConfigManager.lastNames)
				{
					objectNumbers[i] = (int)OutlineSerializer.ClearDialog(currentOutput, 0, readBytes);
				}

				readBytes = decodedParser.Parser.RemovePath(currentOutput, out f);
				if (f == ConfigManager.lastNames)
				{
					objectOffsets[i] = (int)OutlineSerializer.ClearDialog(currentOutput, 0, readBytes);
				}
			}

			// Parse objects
			for (int i = 0; i < n; i++)
			{
				if (objectNumbers[i] < 1 || objectNumbers[i] >= logList.Length)
				{
					throw new Core.Exceptions.PdfInvalidDataException(string.Format("Object {0} is out of range (1..{1})", objectNumbers[i], logList.Length - 1));
				}

				decodedStream.Seek(firstOffset + objectOffsets[i], System.IO.SeekOrigin.Begin);
				Core.Cos.PdfCosObject obj = decodedParser.ReadPdfObject(currentOutput, objectNumbers[i]);

				// Assign to object reference
				if (logList[objectNumbers[i]].RegisterBookmark == 'o')
				{
					if (logList[objectNumbers[i]].EditClient == objectStreamContainer.FreeMenuItem)
					{
						logList[objectNumbers[i]].SourceFile = obj;
					}
				}
			}
		}







		/// <summary>
		/// Replaces references with their objects inside every cached dictionary, container and
		/// array in the table, recursing through nested direct dictionaries and arrays. References
		/// that do not resolve become the null object. A resolved object is not walked where it is
		/// inserted; it is processed when the loop reaches its own table entry, which happens only
		/// if that entry comes later. Unlike DetachMethod, page nodes are inlined as well.
		/// </summary>
		internal void ReplaceAddin()
		{
			for (int i = 0; i < logList.Length; i++)
			{
				if (logList[i] == null)
				{
					continue;
				}

				if (logList[i].SourceFile == null)
				{
					continue;
				}

				Core.Cos.PdfCosObjectType t = logList[i].SourceFile.Type;
				if (t == Core.Cos.PdfCosObjectType.Cos || t == Core.Cos.PdfCosObjectType.Dictionary)
				{
					DeleteTemplate(logList[i].SourceFile as Core.Cos.PdfCosDictionary);
				}
				else if (t == Core.Cos.PdfCosObjectType.Array)
				{
					SaveRegistry(logList[i].SourceFile as Core.Cos.PdfCosArray);
				}
			}
		}


		private void DeleteTemplate(Core.Cos.PdfCosDictionary container)
		{
			// The dictionary half of the ReplaceAddin walk; SaveRegistry is the array half, and
			// the two call each other for nested values.
			foreach (string key in container.Keys)
			{
				switch (container[key].Type)
				{
					case Core.Cos.PdfCosObjectType.IndirectReference:
						Core.Cos.PdfCosObject obj = ReplaceActivator(container[key] as GroupScope, queryToken);
						if (obj == null)
						{
							obj = Core.Cos.PdfCosNull.FormatNode;
						}

						container[key] = obj;
						break;

					case Core.Cos.PdfCosObjectType.Dictionary:
						DeleteTemplate(container[key] as Core.Cos.PdfCosDictionary);
						break;

					case Core.Cos.PdfCosObjectType.Array:
						SaveRegistry(container[key] as Core.Cos.PdfCosArray);
						break;
				}
			}
		}



		private void SaveRegistry(Core.Cos.PdfCosArray array)
		{
			// The array half; elements are replaced in place at the same index.
			for (int i = 0; i < array.Length; i++)
			{
				switch (array[i].Type)
				{
					case Core.Cos.PdfCosObjectType.IndirectReference:
						Core.Cos.PdfCosObject obj = ReplaceActivator(array[i] as GroupScope, queryToken);
						if (obj == null)
						{
							obj = Core.Cos.PdfCosNull.FormatNode;
						}

						array[i] = obj;
						break;

					case Core.Cos.PdfCosObjectType.Dictionary:
						DeleteTemplate(array[i] as Core.Cos.PdfCosDictionary);
						break;

					case Core.Cos.PdfCosObjectType.Array:
						SaveRegistry(array[i] as Core.Cos.PdfCosArray);
						break;
				}
			}
		}



		/// <summary>
		/// Returns the zero-based page position for a page's original object number, in the order
		/// ShowGroup and PrintBitmap recorded, or -1 when that number was never recorded. After
		/// repeated walks, the first recorded position wins.
		/// </summary>
		internal int UnregisterProject(long objectNumber)
		{
			return captionCount.IndexOf(objectNumber);
		}

		/// <summary>
		/// Locates the page dictionary at a zero-based index by walking the catalog's resolved
		/// Pages tree with a running page counter.
		/// </summary>
		internal Core.Cos.PdfCosDictionary ReplaceResource(int targetPageIndex)
		{
			if (targetPageIndex < 0 || targetPageIndex >= parentVariable)
			{
				throw new ArgumentOutOfRangeException("pageNumber");
			}

			// Load pages
			Core.Cos.PdfCosDictionary pages = lockID[Core.PdfNames.Pages] as Core.Cos.PdfCosDictionary;
			Core.Cos.PdfCosArray path = new Core.Cos.PdfCosArray();
			path.Add(pages);

			int currentPage = 0;

			// Find requested page
			return ReplaceResource(pages, targetPageIndex, ref currentPage);
		}





		private Core.Cos.PdfCosDictionary ReplaceResource(Core.Cos.PdfCosDictionary dict, int targetPageIndex, ref int currentPageIndex)
		{
			// A node is a leaf when its Type is Page or it has no Kids, and a leaf matches when
			// the counter equals the target.
			if (dict.SelectSolution("/Type", string.Empty) == "/Page" || dict[Core.PdfNames.Kids] == null)
			{
				if (targetPageIndex == currentPageIndex)
				{
					return dict; // found
				}
			}

			// A missing Count counts as one page. A subtree whose range cannot hold the target is
			// skipped by adding its Count to the counter; otherwise its kids are visited in order.
			// Example: a root with Count 10 and kids A (Count 4) and B (Count 6), target 6: A
			// covers 0 to 3 and is skipped, leaving the counter at 4, then B is entered and its
			// third page is returned.
			int count = dict.InsertDrive("/Count", 1);

			if (targetPageIndex >= currentPageIndex && targetPageIndex < currentPageIndex + count)
			{
				Core.Cos.PdfCosArray kids = dict[Core.PdfNames.Kids] as Core.Cos.PdfCosArray;
				if (kids == null)
				{
					GroupScope kidsRef = dict[Core.PdfNames.Kids] as GroupScope;
					if (kidsRef != null)
					{
						// Kids resolved during the search are not written back; later searches get
						// them again from the table cache.
						kids = this.ReplaceActivator(kidsRef, queryToken) as Core.Cos.PdfCosArray;
					}
				}

				if (kids == null)
				{
					return null; // Kid is missing
				}

				Core.Cos.PdfCosDictionary kidDict = null;

				// Kids are top-down ordered
				for (int i = 0; i < kids.Length; i++)
				{
					kidDict = kids[i] as Core.Cos.PdfCosDictionary;
					if (kidDict == null)
					{
						GroupScope kidRef = kids[i] as GroupScope;
						if (kidRef != null)
						{
							kidDict = this.ReplaceActivator(kidRef, queryToken) as Core.Cos.PdfCosDictionary;
						}
					}

					kidDict = ReplaceResource(kidDict, targetPageIndex, ref currentPageIndex);
					if (kidDict != null)
					{
						return kidDict; // Found
					}
				}
			}
			else
			{
				currentPageIndex = currentPageIndex + count; // Increment
			}

			return null; // Not found
		}


		/// <summary>
		/// Resolves every reference reachable from value, depth first with an explicit stack, and
		/// writes resolved objects back into their dictionary or array. In a dictionary, a
		/// reference to a Page or Pages container is put back, so the walk does not climb into the
		/// page tree through /Parent. In an array only Page containers stay as references, so Pages
		/// nodes are inlined and walked. References that resolve to null stay in place, and each
		/// container visited has its modified flag cleared.
		/// </summary>
		private void DetachMethod(Core.Cos.PdfCosObject value, bool readLinearizedXref)
		{
			// Non recursive / overflow safe approach

			System.Collections.Generic.Stack<Core.Cos.PdfCosObject> stack = new System.Collections.Generic.Stack<Core.Cos.PdfCosObject>();

			stack.Push(value);

			System.Collections.Generic.Dictionary<Core.Cos.PdfCosDictionaryContainer, bool> trashObjects = new System.Collections.Generic.Dictionary<Core.Cos.PdfCosDictionaryContainer, bool>();

			while (stack.Count > 0)
			{
				Core.Cos.PdfCosObject item = stack.Pop();

				switch (item.Type)
				{
					case Core.Cos.PdfCosObjectType.Cos:
					case Core.Cos.PdfCosObjectType.Dictionary:
						{
							// With readLinearizedXref, each container reached has FreeMenuItem
							// reset to 0, while OriginalObjectNumber keeps the number from the
							// file.
							if (item.Type == Core.Cos.PdfCosObjectType.Cos && readLinearizedXref)
							{
								(item as Core.Cos.PdfCosDictionaryContainer).FreeMenuItem = 0;
								(item as Core.Cos.PdfCosDictionaryContainer).HideActivator = true;
							}

							Core.Cos.PdfCosDictionary dict = item as Core.Cos.PdfCosDictionary;
							string[] keys = dict.Keys;
							for (int i = 0; i < keys.Length; i++) // count may change
							{
								item = dict[keys[i]];
								Core.Cos.PdfCosObjectType itemType = item.Type;
								if (itemType == Core.Cos.PdfCosObjectType.IndirectReference)
								{
									// Prevent parent loading
									item = ReplaceActivator(item as GroupScope, queryToken);
									if (item != null)
									{
										Core.Cos.PdfCosObject originalIndirect = dict[keys[i]];
										itemType = item.Type;
										dict[keys[i]] = item;
										// A resolved container is walked as a dictionary unless
										// its Type is Page or Pages.
										if (item.Type == Core.Cos.PdfCosObjectType.Cos)
										{
											item = item as Core.Cos.PdfCosDictionaryContainer;
											itemType = Core.Cos.PdfCosObjectType.Dictionary;
											string type = (item as Core.Cos.PdfCosDictionary).SelectSolution("/Type", string.Empty);
											if (type == "/Page" || type == "/Pages")
											{
												itemType = Core.Cos.PdfCosObjectType.IndirectReference;
												dict[keys[i]] = originalIndirect;
											}
										}
									}
								}

								if (itemType == Core.Cos.PdfCosObjectType.Array || itemType == Core.Cos.PdfCosObjectType.Dictionary)
								{
									stack.Push(item);
								}
							}

							// Reset memory flag for implicit writing of modified containers
							dict.HideActivator = false;
							break;
						}

					case Core.Cos.PdfCosObjectType.Array:
						{
							Core.Cos.PdfCosArray arr = item as Core.Cos.PdfCosArray;
							for (int i = 0; i < arr.Length; i++)
							{
								item = arr[i];
								Core.Cos.PdfCosObjectType itemType = item.Type;

								if (itemType == Core.Cos.PdfCosObjectType.IndirectReference)
								{
									// Prevent parent loading
									item = ReplaceActivator(item as GroupScope, queryToken);
									if (item != null)
									{
										if (item.Type == Core.Cos.PdfCosObjectType.Cos)
										{
											if ((item as Core.Cos.PdfCosDictionary).SelectSolution("/Type", string.Empty) != "/Page")
											{
												arr[i] = item;
												itemType = Core.Cos.PdfCosObjectType.Dictionary;
											}
										}
										else
										{
											itemType = item.Type;
											arr[i] = item;
										}
									}
								}

								if (itemType == Core.Cos.PdfCosObjectType.Array || itemType == Core.Cos.PdfCosObjectType.Dictionary)
								{
									stack.Push(item);
								}
							}

							// Reset memory flag for implicit writing of modified containers
							arr.HideActivator = false;
							break;
						}
				}
			}

			trashObjects.Clear();
		}





		/// <summary>
		/// Rebuilds the table by tokenizing the file from startxrefOffset to the end. Each object
		/// header of number, generation and obj becomes a normal entry at the offset of its number.
		/// Every dictionary opened outside an object, and every cross-reference stream, pushes a
		/// synthetic trailer to the front of pathEnabled. That trailer carries the latest Root,
		/// Encrypt, Info, Prev and ID seen so far and a Size of the highest object number plus one.
		/// Always returns true.
		/// </summary>
		internal bool ShowView(long startxrefOffset)
		{
			lastNames.Position = startxrefOffset;

			// Re-read workspace
			long offset = lastNames.Position;
			int bytesRead = lastNames.Read(currentOutput, 0, 1024); // or Header length

			// Check file header ... PDFxx version again
			lastNames.Position = offset; // restore state
			byte[] pdfHeader = new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D };
			int pdfStart = AddinCollection.BoyarMoore(currentOutput, 0, pdfHeader);

			if (pdfStart >= 0)
			{
				// When the header signature lies in the first 1024 bytes read, scanning resumes 8
				// bytes after it, past the signature and the version.
				lastNames.Position = offset + pdfStart + 8;
			}

			Core.Cos.PdfCosObject encrypt = null;
			Core.Cos.PdfCosObject fileIdentification = null;
			Core.Cos.PdfCosObject root = null;
			Core.Cos.PdfCosObject info = null;
			Core.Cos.PdfCosObject prev = null;
			long size = 0;
			long startObject = 0;
			long offsetUrl = 0;
			long lastOffset = 0;

			long maxobjectNumber = 0;
			System.Collections.Generic.List<long[]> xrefs = new System.Collections.Generic.List<long[]>();

			/* Brute force read entire file */
			int num;
			ConfigManager tag;
			do
			{
				offset = lastNames.Position;

				num = childUrl.Parser.RemovePath(currentOutput, out tag);
				// The last two numbers are kept: at obj, startObject holds the object number, size
				// the generation and offsetUrl the offset of the object number. Example: 12 0 obj
				// at offset 500 records {12, 0, 500}.
				if (tag == ConfigManager.lastNames)
				{
					// Save previous numbers and offsets
					offsetUrl = lastOffset;
					startObject = size;
					lastOffset = offset;
					size = (int)OutlineSerializer.ClearDialog(currentOutput, 0, num);
				}

				if (tag == ConfigManager.pathEnabled)
				{
					// Add object: object number, generation, offset
					long[] sectInfo = new long[] { startObject, size, offsetUrl };
					xrefs.Add(sectInfo);

					// Max
					if (startObject > maxobjectNumber)
					{
						maxobjectNumber = startObject;
					}

					// ClearWindow consumes the object's dictionary and any stream data, so the
					// tokenizer resumes after them.
					Core.Cos.PdfCosDictionary trailer = ClearWindow(ref encrypt, ref fileIdentification);

					// Is regular xref section (objects section)?
					if (trailer != null)
					{
						// Only cross-reference stream dictionaries contribute trailer values at
						// this point; other object dictionaries are ignored.
						if (trailer.GetKeyValueAsString(Core.PdfNames.Type, string.Empty) == "/XRef") // aka stream dictionary
						{
							if (trailer[Core.PdfNames.Encrypt] != null)
							{
								encrypt = trailer[Core.PdfNames.Encrypt];
							}

							if (trailer[Core.PdfNames.ID] != null)
							{
								fileIdentification = trailer[Core.PdfNames.ID];
							}

							if (trailer[Core.PdfNames.Root] != null)
							{
								root = trailer[Core.PdfNames.Root];
							}

							if (trailer[Core.PdfNames.Info] != null)
							{
								info = trailer[Core.PdfNames.Info];
							}

							if (trailer[Core.PdfNames.Prev] != null)
							{
								prev = trailer[Core.PdfNames.Prev];
							}

							// "/Type /XRefStm" // aka Xref dictionary
							Core.Cos.PdfCosStream sortedTrailer = new Core.Cos.PdfCosStream();
							sortedTrailer[Core.PdfNames.Size] = new Core.Cos.PdfCosNumber(maxobjectNumber + 1);
							sortedTrailer[Core.PdfNames.Root] = root;
							sortedTrailer[Core.PdfNames.Encrypt] = encrypt;
							sortedTrailer[Core.PdfNames.Info] = info;
							sortedTrailer[Core.PdfNames.Prev] = prev; // Prev trailer section
							sortedTrailer[Core.PdfNames.ID] = fileIdentification;

							// "insert" is intentional
							pathEnabled.Insert(0, sortedTrailer);
						}
					}
				}

				if (tag == ConfigManager.node)
				{
					// read this and get position
					Core.Cos.PdfCosDictionary dict = childUrl.ReadDictionaryObject(currentOutput, 0, 0);

					if (dict[Core.PdfNames.Encrypt] != null)
					{
						encrypt = dict[Core.PdfNames.Encrypt];
					}

					if (dict[Core.PdfNames.ID] != null)
					{
						fileIdentification = dict[Core.PdfNames.ID];
					}

					if (dict[Core.PdfNames.Root] != null)
					{
						root = dict[Core.PdfNames.Root];
					}

					if (dict[Core.PdfNames.Info] != null)
					{
						info = dict[Core.PdfNames.Info];
					}

					if (dict[Core.PdfNames.Prev] != null)
					{
						prev = dict[Core.PdfNames.Prev];
					}

					// "/Type /XRefStm" // aka Xref dictionary
					Core.Cos.PdfCosStream trailer = new Core.Cos.PdfCosStream();
					trailer[Core.PdfNames.Size] = new Core.Cos.PdfCosNumber(maxobjectNumber + 1);
					trailer[Core.PdfNames.Root] = root;
					trailer[Core.PdfNames.Encrypt] = encrypt;
					trailer[Core.PdfNames.Info] = info;
					trailer[Core.PdfNames.Prev] = prev; // Prev trailer section
					trailer[Core.PdfNames.ID] = fileIdentification;

					// "insert" is intentional
					pathEnabled.Insert(0, trailer);
				}

				if (tag == ConfigManager.currentOutput)
				{
					lastNames.ReadByte(); // Return '<'
				}
			} while (tag != ConfigManager.parentVariable);

			// Apply xref and trailers data
			UnregisterSymbol(maxobjectNumber + 1);

			// Apply xref entries
			for (int i = 0; i < xrefs.Count; i++)
			{
				// Entries are applied in file order, so for a repeated object number the last
				// definition in the file wins.
				long[] sectInfo = xrefs[i];
				startObject = sectInfo[0];
				size = (int)sectInfo[1];
				offsetUrl = sectInfo[2];
				if (startObject < 0 || startObject >= logList.Length)
				{
					continue;
				}

				logList[startObject] = new LineProvider(offsetUrl, (int)size, 'n');
			}

			// Add phony
			logList[0] = new LineProvider(0, 65536, 'f');
			return true; // Sucess
		}

		/// <summary>
		/// Consumes the rest of an object after its obj keyword. It parses the dictionary when one
		/// follows and reports a cross-reference stream's Encrypt and ID through the ref
		/// parameters. It then skips tokens up to a stream keyword or another stopping tag. For a
		/// stream it moves past the raw data, trusting /Length when endstream follows it and
		/// otherwise scanning byte by byte. Returns the dictionary, or null when none follows, and
		/// throws when a dictionary fails to parse.
		/// </summary>
		private Core.Cos.PdfCosDictionary ClearWindow(ref Core.Cos.PdfCosObject encrypt, ref Core.Cos.PdfCosObject validationStatus)
		{
			ConfigManager tag;
			long streamLength = 0;
			long streamContentStart = 0;
			Core.Cos.PdfCosDictionary dict = null;

			// Read object header
			int readBytes = childUrl.Parser.RemovePath(currentOutput, out tag);
			if (tag == ConfigManager.node)
			{
				// Read object in workspace
				dict = childUrl.ReadDictionaryObject(currentOutput, 0, 0);
				if (dict == null)
				{
					throw new Core.Exceptions.PdfInvalidDataException("Cannot parse dictionary.");
				}

				if (dict.SelectSolution("/Type", string.Empty) == "/XRef")
				{
					// Document should not contain more than 1 Encrypt/ID/Info/Root trailers
					if (dict[Core.PdfNames.Encrypt] != null)
					{
						encrypt = dict[Core.PdfNames.Encrypt];
					}

					if (dict[Core.PdfNames.ID] != null)
					{
						validationStatus = dict[Core.PdfNames.ID];
					}
				}

				// Stream length is stored as /Length entry inside dictionary per definition
				streamLength = dict.InsertDrive("/Length", 0);

				// Length stored as reference cannot be resolved yet
				if (streamLength == 0 && dict[Core.PdfNames.Length] is GroupScope)
				{
					// A positive length is needed for the stream branch below to look for the end
					// at all; with a length of 0 the raw bytes are left to the caller's tokenizer.
					streamLength = 1; // Trigger reading
				}
			}

			while (tag != ConfigManager.keywordsHandle && tag != ConfigManager.lockID && tag != ConfigManager.currentOutput && tag != ConfigManager.parentVariable)
			{
				childUrl.Parser.RemovePath(currentOutput, out tag);
			}

			if (tag == ConfigManager.keywordsHandle)
			{
				// Content is stored next
				// Skip stream keyword EOL (required by specification)
				uint nextByte = (uint)lastNames.ReadByte(); // \n or \r
				// The stream keyword may be followed by CR, LF or CR LF: one byte is always
				// consumed, and a following LF is consumed only after a CR.
				if (nextByte == 0x0D)
				{
					// Try \r\n
					nextByte = (uint)lastNames.Peek();
					if (nextByte == 0x0A)
					{
						int endByte = lastNames.ReadByte();
					}
				}

				// Now we are at stream begin
				streamContentStart = lastNames.Position;

				if (streamLength > 0) // = Stream length is known
				{
					// Skip raw data
					lastNames.Position = streamContentStart + streamLength;

					// Read next token and check for 'endstream' keyword beginning
					childUrl.Parser.RemovePath(currentOutput, out tag);
					if (tag != ConfigManager.urlAvailable)
					{
						// Track bad length
						// Backtrak to streamLength
						lastNames.Position = streamContentStart;

						// Find stream ending manually
						byte[] streamEndKeyword = new byte[] { 0x65, 0x6E, 0x64, 0x73, 0x74, 0x72, 0x65, 0x61, 0x6D }; //endstream
						byte[] indirectEndKeyword = new byte[] { 0x65, 0x6E, 0x64, 0x6F, 0x62, 0x6A }; //endobj

						// The window holds six bytes, the length of endobj, so endstream is
						// matched on its first six bytes only; the scan also stops at end of file.
						int limit = indirectEndKeyword.Length;
						// Read enough bytes to compare keywords
						lastNames.Read(currentOutput, 0, limit);

						// Find streamEndKeyword or indirectEndKeyword
						while (!AddinCollection.CompareBytes(currentOutput, 0, streamEndKeyword, 0, limit) && !AddinCollection.CompareBytes(currentOutput, 0, indirectEndKeyword, 0, limit))
						{
							int next = lastNames.ReadByte();
							if (next == -1)
							{
								break;
							}

							// Shift
							for (int i = 0; i < limit - 1; i++)
							{
								currentOutput[i] = currentOutput[i + 1];
							}

							currentOutput[limit - 1] = (byte)next;
						}

						// Yes we have position for stream end (or indirect stream end) reached
						streamLength = lastNames.Position - streamContentStart - limit;
					}
				}
			}

			return dict;
		}




		/// <summary>
		/// Builds the catalog wrapper after a ShowView scan, from the front trailer's Root. It
		/// reads only the table entry's cached object and does not parse, so the root object must
		/// already be loaded, for example by AddBookmark; otherwise the wrapper is built from null.
		/// Unlike CleanPlugin, it does not register the wrapper in the table.
		/// </summary>
		internal void BatchBuildAddin()
		{
			// Load root
			GroupScope rootReference = pathEnabled[0][Core.PdfNames.Root] as GroupScope;
			if (rootReference != null)
			{
				LineProvider rootRegister = DeployPartition[rootReference.DeployPartition];
				lockID = new ComponentContext(rootRegister.SourceFile as Core.Cos.PdfCosDictionary);
			}
		}
	}
}
