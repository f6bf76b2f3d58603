/*
 * Parses a PDF file over a seekable stream and loads its objects on demand. ReadFileStructure
 * finds the header and startxref and walks the cross-reference chain into an entry table indexed
 * by object number, plus a trailer list whose first item is consulted for /Root, /Encrypt and
 * /Info; RebuildXrefTable fills the same state by scanning every token. LoadObject reads an
 * entry's object from its file offset or from inside an object stream and caches it on the entry.
 * The catalog, page-tree, form, name and page loaders all fetch through LoadObject with
 * securityHandler, and most of them write loaded objects back in place of indirect references.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Core.Security;
using System;
using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// All reads share one stream position, one parser and one scratch buffer, so calls on one
    /// instance must not overlap; each loader leaves the stream wherever its last read ended.
    /// </summary>
    internal class PdfFileParser
    {
        /// <summary>
        /// The enum's zero value; every place that compares a token with it then parses that
        /// token's text as a number.
        /// </summary>
        private const PdfObjectTokenType NumberToken = default(PdfObjectTokenType);

        /// <summary>
        /// Shared with parser, which is built over this same wrapper: every Seek here decides where
        /// the next parser read starts, which is how entry offsets turn into object reads.
        /// </summary>
        private PdfFileReadStream stream;
        /// <summary>
        /// Reads tokens, dictionaries, indirect objects and stream data from stream; its
        /// SecurityHandler is only changed by SetupSecurityHandler.
        /// </summary>
        private PdfObjectParser parser;
        /// <summary>
        /// Null until ReadFileStructure succeeds or SetupSecurityHandler or CheckPassword runs; the
        /// loaders pass it to LoadObject, which hands it on when reading stream data.
        /// </summary>
        private PdfSecurityHandler securityHandler;
        /// <summary>
        /// The three bytes that follow the header signature, set by FindHeader; stays null when no
        /// signature is found.
        /// </summary>
        private string pdfVersion;
        /// <summary>
        /// The number after the last 'startxref' in the file's final 4096 bytes, or -1 when there
        /// is none; ReadFileStructure needs it above zero.
        /// </summary>
        private long startXrefOffset;
        /// <summary>
        /// Set once, by the first section actually read, which is the one at startxref; later
        /// sections in the chain leave usesXrefStreams alone, so a hybrid file reports the kind of
        /// its newest section.
        /// </summary>
        private bool xrefKindDetected;
        private bool usesXrefStreams;
        /// <summary>
        /// ReadXrefChain appends the section read first at index 0, and RebuildXrefTable inserts
        /// each new trailer at the front, so index 0 holds either the startxref trailer or the last
        /// one the scan found; that is the one read for /Root, /Encrypt, /ID and /Info.
        /// </summary>
        private List<PdfCosStream> trailers;
        /// <summary>
        /// Set by LoadCatalog or CreateCatalogFromLoadedRoot; every catalog-based loader
        /// dereferences it, so one of those must run first.
        /// </summary>
        private Component catalog;
        private PdfCosDictionary optionalContentProperties;
        private PdfCosDictionary acroForm;
        private PdfCosDictionaryContainer documentInfo;
        /// <summary>
        /// Indexed by object number; a slot stays null when no section lists that number. 'n'
        /// entries hold a file offset, 'o' entries hold in Offset the number of the object stream
        /// that contains the object, and 'f' marks a free slot; ReferencedObject caches the loaded
        /// object.
        /// </summary>
        private PdfXrefEntry[] xrefTable;
        /// <summary>
        /// Page leaves in document order, filled by CollectPageDictionaries; LoadPages takes a page
        /// from here when the index falls inside the list.
        /// </summary>
        private List<PdfCosDictionaryContainer> pageDictionaries;
        /// <summary>
        /// Object numbers of page leaves in the order the walks reached them; both walks that fill
        /// it only append, and GetPageIndex maps a number back with IndexOf.
        /// </summary>
        private List<long> pageObjectNumbers;
        /// <summary>
        /// Taken from the root /Count by LoadPageTreeRoot or set through PageCount; GetPage,
        /// LoadPage and LoadPageContentEntries reject indexes outside 0..pageCount-1.
        /// </summary>
        private int pageCount;
        /// <summary>
        /// Offsets of sections already read in the current chain walk; ReadXrefChain refuses to
        /// read one twice, so a /Prev or /XRefStm loop ends with failure instead of endless
        /// recursion.
        /// </summary>
        private HashSet<long> visitedXrefOffsets = new HashSet<long>();

        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes of scratch space reused by token reads, object
        /// parsing, the header search and the repair scan; each call overwrites it, so nothing read
        /// into it survives the next read.
        /// </summary>
        private byte[] buffer = new byte[5 * 1024 * 1024];
        /// <summary>
        /// Wraps the caller's stream once and builds the parser over that wrapper; xrefTable stays
        /// null until ReadFileStructure or RebuildXrefTable sizes it.
        /// </summary>
        internal PdfFileParser(Stream stream)
        {
            this.stream = new PdfFileReadStream(stream);
            this.parser = new PdfObjectParser(this.stream);
            this.trailers = new List<PdfCosStream>();
            this.pageDictionaries = new List<PdfCosDictionaryContainer>();
            this.pageObjectNumbers = new List<long>();
        }

        /// <summary>
        /// Chooses the decryption handler from the first trailer's /Encrypt, which may be an
        /// indirect reference or an inline dictionary. Without /Encrypt the pass-through handler
        /// stays and the parser is not touched; with it, every reference inside the encryption
        /// dictionary is resolved, the first /ID element becomes the document identifier (null when
        /// the trailer has no /ID array), and PdfStandardSecurityHandler.SaveOptions builds the
        /// handler from these and the password.
        /// </summary>
        internal void SetupSecurityHandler(string password)
        {
            // Trailers come from ReadFileStructure or RebuildXrefTable; calling this before
            // either, or after a scan that found none, ends here.
            if (this.trailers.Count == 0)
                throw new PdfInvalidDataException("PDF file does not contain any trailer objects.");

            PdfCosDictionary encryptDictionary = null;
            // Set before the encryption dictionary is loaded so that dictionary is read without
            // decryption, and left in place when the file has no /Encrypt.
            this.securityHandler = new PassThroughSecurityHandler();
            PdfCosIndirectReference encryptReference = this.trailers[0]["/Encrypt"] as PdfCosIndirectReference;
            if (encryptReference != null)
                encryptDictionary = this.LoadObject(encryptReference, this.securityHandler, true, "") as PdfCosDictionary;
            else
                encryptDictionary = this.trailers[0]["/Encrypt"] as PdfCosDictionary;

            if (encryptDictionary != null)
            {
                // Every reference nested in the encryption dictionary is replaced by its object
                // before SaveOptions reads it; false leaves the ClonePackage of nested containers
                // untouched and true loads stream data.
                this.LoadReferencedObjects(encryptDictionary, false, true);
                byte[] documentId = null;
                PdfCosArray idArray = this.trailers[0]["/ID"] as PdfCosArray;
                if (idArray != null)
                    documentId = (idArray[0] as PdfCosString).BinaryValue;

                this.securityHandler = PdfStandardSecurityHandler.SaveOptions(encryptDictionary, documentId, password);
                // The parser gets the same handler, so from here on the parser and this class hold
                // one handler.
                this.parser.SecurityHandler = this.securityHandler;
            }
        }

        /// <summary>
        /// Tests a password against an indirect /Encrypt dictionary. SortPath builds a standard
        /// handler from that dictionary, the first /ID element and the password and yields five
        /// byte arrays; only the first two are used, by AttachPath when checkKind is 1 or by
        /// HideActivator when it is 2. Any other checkKind, a direct or missing /Encrypt, or an
        /// encryption object that is not a container returns true. securityHandler is reset to
        /// pass-through on every call and then replaced, but unlike SetupSecurityHandler the parser
        /// is not given the new handler.
        /// </summary>
        internal bool CheckPassword(string password, int checkKind)
        {
            bool result = true;
            this.securityHandler = new PassThroughSecurityHandler();
            PdfCosIndirectReference encryptReference = this.trailers[0]["/Encrypt"] as PdfCosIndirectReference;
            if (encryptReference != null)
            {
                PdfCosDictionaryContainer encryptDictionary = this.LoadObject(encryptReference, this.securityHandler, true, "") as PdfCosDictionaryContainer;
                if (encryptDictionary != null)
                {
                    this.LoadReferencedObjects(encryptDictionary, false, true);
                    byte[] documentId = (((this.trailers[0]["/ID"] as PdfCosArray)[0]) as PdfCosString).BinaryValue;

                    byte[] firstValue;
                    byte[] secondValue;
                    byte[] thirdValue;
                    byte[] fourthValue;
                    byte[] fifthValue;

                    this.securityHandler = PdfStandardSecurityHandler.SortPath(encryptDictionary, documentId, password, out firstValue, out secondValue, out thirdValue, out fourthValue, out fifthValue);
                    switch (checkKind)
                    {
                        case 1:
                            result = (this.securityHandler as PdfStandardSecurityHandler).AttachPath(firstValue, secondValue);
                            break;
                        case 2:
                            result = (this.securityHandler as PdfStandardSecurityHandler).HideActivator(firstValue, secondValue);
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the catalog from the first trailer's /Root, which must be an indirect reference
        /// loading as a dictionary container; otherwise PdfInvalidDataException is thrown. The
        /// root's ClonePackage is copied into both ClonePackage and OriginalObjectNumber of the new
        /// Component.
        /// </summary>
        internal void LoadCatalog()
        {
            PdfCosIndirectReference rootReference = this.trailers[0][PdfNames.Root] as PdfCosIndirectReference;
            if (rootReference == null)
                throw new PdfInvalidDataException("Root entry is missing in file trailer.");

            PdfCosDictionaryContainer root = this.LoadObject(rootReference, this.securityHandler, true, "") as PdfCosDictionaryContainer;
            if (root == null)
                throw new PdfInvalidDataException("Root object is missing in Pdf file.");

            this.catalog = new Component(root);
            this.catalog.ClonePackage = root.ClonePackage;
            this.catalog.OriginalObjectNumber = root.ClonePackage;

            // The Component replaces the cached container in the entry at that ClonePackage, so a
            // later LoadObject for the root returns this Component instance rather than the
            // container it was built from.
            this.xrefTable[root.ClonePackage].ReferencedObject = this.catalog;
        }

        /// <summary>
        /// Loads the catalog's /OCProperties, its default configuration /D and the /ON, /OFF and
        /// /Locked arrays of that configuration. Each may be inline or indirect; a loaded /D and
        /// loaded arrays are written back into their parent, while /OCProperties itself only goes
        /// to optionalContentProperties, so the catalog keeps its reference. A value of another
        /// type simply gives no result at that level, and nothing is thrown.
        /// </summary>
        internal void LoadOptionalContentProperties()
        {
            this.optionalContentProperties = this.catalog[PdfNames.OCProperties] as PdfCosDictionary;
            if (this.optionalContentProperties == null)
            {
                PdfCosIndirectReference propertiesReference = this.catalog[PdfNames.OCProperties] as PdfCosIndirectReference;
                if (propertiesReference != null)
                    this.optionalContentProperties = this.LoadObject(propertiesReference, this.securityHandler, true, "") as PdfCosDictionary;
            }

            if (this.optionalContentProperties != null)
            {
                PdfCosDictionary defaultConfig = this.optionalContentProperties[PdfNames.D] as PdfCosDictionary;
                if (defaultConfig == null)
                {
                    PdfCosIndirectReference defaultConfigReference = this.optionalContentProperties[PdfNames.D] as PdfCosIndirectReference;
                    if (defaultConfigReference != null)
                    {
                        defaultConfig = this.LoadObject(defaultConfigReference, this.securityHandler, true, "") as PdfCosDictionary;
                        if (defaultConfig != null)
                            this.optionalContentProperties[PdfNames.D] = defaultConfig;
                    }
                }

                if (defaultConfig != null)
                {
                    // /ON, /OFF and /Locked are handled the same way: only an object that loads as
                    // an array is stored back, so a reference to anything else stays a reference.
                    PdfCosArray onArray = defaultConfig[PdfNames.ON] as PdfCosArray;
                    if (onArray == null)
                    {
                        PdfCosIndirectReference onReference = defaultConfig[PdfNames.ON] as PdfCosIndirectReference;
                        if (onReference != null)
                        {
                            onArray = this.LoadObject(onReference, this.securityHandler, true, "") as PdfCosArray;
                            if (onArray != null)
                                defaultConfig[PdfNames.ON] = onArray;
                        }
                    }

                    PdfCosArray offArray = defaultConfig[PdfNames.OFF] as PdfCosArray;
                    if (offArray == null)
                    {
                        PdfCosIndirectReference offReference = defaultConfig[PdfNames.OFF] as PdfCosIndirectReference;
                        if (offReference != null)
                        {
                            offArray = this.LoadObject(offReference, this.securityHandler, true, "") as PdfCosArray;
                            if (offArray != null)
                                defaultConfig[PdfNames.OFF] = offArray;
                        }
                    }

                    PdfCosArray lockedArray = defaultConfig[PdfNames.Locked] as PdfCosArray;
                    if (lockedArray == null)
                    {
                        PdfCosIndirectReference lockedReference = defaultConfig[PdfNames.Locked] as PdfCosIndirectReference;
                        if (lockedReference != null)
                        {
                            lockedArray = this.LoadObject(lockedReference, this.securityHandler, true, "") as PdfCosArray;
                            if (lockedArray != null)
                                defaultConfig[PdfNames.Locked] = lockedArray;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the catalog's /AcroForm, its /DR default resources and the /Font dictionary inside
        /// them, then resolves everything below that font dictionary. /DR and /Font are written
        /// back into their parents once loaded, while the form dictionary only goes to acroForm; a
        /// missing entry at any level stops the chain without error.
        /// </summary>
        internal void LoadAcroForm()
        {
            this.acroForm = this.catalog[PdfNames.AcroForm] as PdfCosDictionary;
            if (this.acroForm == null)
            {
                PdfCosIndirectReference acroFormReference = this.catalog[PdfNames.AcroForm] as PdfCosIndirectReference;
                if (acroFormReference != null)
                    this.acroForm = this.LoadObject(acroFormReference, this.securityHandler, true, "") as PdfCosDictionary;
            }

            if (this.acroForm != null)
            {
                PdfCosDictionary defaultResources = this.acroForm[PdfNames.DR] as PdfCosDictionary;
                if (defaultResources == null)
                {
                    PdfCosIndirectReference defaultResourcesReference = this.acroForm[PdfNames.DR] as PdfCosIndirectReference;
                    if (defaultResourcesReference != null)
                    {
                        defaultResources = this.LoadObject(defaultResourcesReference, this.securityHandler, true, "") as PdfCosDictionary;
                        if (defaultResources != null)
                            this.acroForm[PdfNames.DR] = defaultResources;
                    }
                }

                if (defaultResources != null)
                {
                    PdfCosDictionary fonts = defaultResources[PdfNames.Font] as PdfCosDictionary;
                    if (fonts == null)
                    {
                        PdfCosIndirectReference fontsReference = defaultResources[PdfNames.Font] as PdfCosIndirectReference;
                        if (fontsReference != null)
                        {
                            fonts = this.LoadObject(fontsReference, this.securityHandler, true, "") as PdfCosDictionary;
                            if (fonts != null)
                                defaultResources[PdfNames.Font] = fonts;
                        }
                    }

                    // Every reference under the font dictionary, at any depth, is replaced by its
                    // object, with stream data read too.
                    if (fonts != null)
                        this.LoadReferencedObjects(fonts, false, true);
                }
            }
        }

        /// <summary>
        /// Only an indirect /Info is loaded; an inline /Info dictionary, or an object that does not
        /// load as a container, leaves documentInfo null.
        /// </summary>
        internal void LoadDocumentInfo()
        {
            PdfCosIndirectReference infoReference = this.trailers[0][PdfNames.Info] as PdfCosIndirectReference;
            if (infoReference != null)
                this.documentInfo = this.LoadObject(infoReference, this.securityHandler, true, "") as PdfCosDictionaryContainer;
        }

        /// <summary>
        /// Rebuilds pageDictionaries from the tree under the catalog's /Pages, which must already
        /// be an inline dictionary, as LoadPageTreeRoot leaves it. PreparePageTree runs first and
        /// loads kids in place; the list is then cleared, dropping whatever PreparePageTree added,
        /// and CollectPageDictionaries refills it in document order. pageObjectNumbers is not
        /// cleared and gains one more number per leaf on every call.
        /// </summary>
        internal void LoadPageDictionaries()
        {
            PdfCosDictionary pages = this.catalog[PdfNames.Pages] as PdfCosDictionary;
            this.PreparePageTree(pages);
            this.pageDictionaries.Clear();
            this.CollectPageDictionaries(pages);
        }

        /// <summary>
        /// Resolves the catalog's /Pages reference, stores the loaded node back into the catalog
        /// and takes the page count from it. A plain dictionary is wrapped in a
        /// PdfCosDictionaryContainer whose ClonePackage and OriginalObjectNumber are the
        /// reference's object number; a Cos result is used as a container already. Any other
        /// result, or a /Pages that is not a reference, throws PdfInvalidDataException. It must run
        /// before the page loaders, which expect the inline node and pageCount.
        /// </summary>
        internal PdfCosDictionary LoadPageTreeRoot()
        {
            PdfCosIndirectReference pagesReference = this.catalog[PdfNames.Pages] as PdfCosIndirectReference;
            if (pagesReference == null)
                throw new PdfInvalidDataException("Pages entry is missing in document catalog.");

            PdfCosDictionaryContainer pages = null;
            PdfCosObject pagesObject = this.LoadObject(pagesReference, this.securityHandler, true, "");
            if (pagesObject == null || (pagesObject.Type != PdfCosObjectType.Dictionary && pagesObject.Type != PdfCosObjectType.Cos))
                throw new PdfInvalidDataException("Pages object is missing in Pdf file.");

            if (pagesObject.Type == PdfCosObjectType.Dictionary)
            {
                pages = new PdfCosDictionaryContainer(pagesObject as PdfCosDictionary);
                pages.ClonePackage = pagesReference.ObjectNumber;
                pages.OriginalObjectNumber = pagesReference.ObjectNumber;
            }
            else
                pages = pagesObject as PdfCosDictionaryContainer;

            this.catalog[PdfNames.Pages] = pages;
            if (pages[PdfNames.Count] != null)
            {
                // An indirect /Count is loaded and written back, so the /Count entry holds the
                // loaded object when pageCount is taken from it.
                if (pages[PdfNames.Count].Type == PdfCosObjectType.IndirectReference)
                {
                    PdfCosObject count = this.LoadObject(pages[PdfNames.Count] as PdfCosIndirectReference, this.securityHandler, true, "");
                    pages[PdfNames.Count] = count;
                }
            }

            // pageCount comes from /Count through InsertDrive with 0 as its second argument; every
            // page index accepted later is checked against it.
            this.pageCount = pages.InsertDrive("/Count", 0);

            return pages;
        }

        /// <summary>
        /// Walks the tree below node, replacing indirect kids with loaded dictionaries so later
        /// walks find inline nodes. A node whose /Kids length differs from its /Count is treated as
        /// intermediate: each indirect kid is loaded, put back into /Kids and walked. A node whose
        /// /Kids length equals its /Count is treated as holding pages: its inline dictionaries are
        /// added to pageDictionaries, wrapped when not containers, and nothing is loaded or walked.
        /// A node without /Kids is passed over.
        /// </summary>
        private void PreparePageTree(PdfCosDictionary node)
        {
            // A node still carrying the /Visited mark set below returns at once, so a /Kids cycle
            // cannot recurse without end.
            if (node["/Visited"] != null)
                return;

            node["/Visited"] = PdfCosNull.FormatNode;

            PdfCosArray kids = node[PdfNames.Kids] as PdfCosArray;
            if (kids == null)
            {
                PdfCosIndirectReference kidsReference = node[PdfNames.Kids] as PdfCosIndirectReference;
                if (kidsReference != null)
                    kids = this.LoadObject(kidsReference, this.securityHandler, true, "") as PdfCosArray;
            }

            int count = node.InsertDrive("/Count", 0);
            if (kids != null)
            {
                // E.g. /Count 5 with two kids loads and walks both; /Count 3 with three kids lists
                // the inline ones among them as pages without walking them.
                if (kids.Length != count)
                {
                    for (int index = 0; index < kids.Length; index++)
                    {
                        PdfCosIndirectReference kidReference = kids[index] as PdfCosIndirectReference;
                        if (kidReference != null)
                        {
                            PdfCosDictionary kid = this.LoadObject(kidReference, this.securityHandler, true, "") as PdfCosDictionary;
                            if (kid != null)
                            {
                                // Putting the loaded dictionary back into /Kids lets
                                // CollectPageDictionaries, FindPage and LoadReferencedObjects see
                                // the inline object instead of loading it again.
                                kids[index] = kid;
                                this.PreparePageTree(kid);
                            }
                        }
                    }

                    kids.HideActivator = false;
                }
                else
                {
                    for (int index = 0; index < kids.Length; index++)
                    {
                        PdfCosDictionary kid = kids[index] as PdfCosDictionary;
                        if (kid != null)
                        {
                            // Convert dictionary to page dictionary container
                            PdfCosDictionaryContainer page = kid as PdfCosDictionaryContainer;
                            if (page == null)
                                page = new PdfCosDictionaryContainer(kid);

                            // The wrapper goes into the list only; /Kids still holds the unwrapped
                            // dictionary.
                            this.pageDictionaries.Add(page);
                        }
                    }
                }
            }

            node.HideServer("/Visited");
            node.HideActivator = false;
        }

        /// <summary>
        /// Depth-first walk that appends each leaf (a node with no /Kids after resolving) to
        /// pageDictionaries and its OriginalObjectNumber to pageObjectNumbers, in document order.
        /// Indirect kids and an indirect /Parent are loaded and written back inline. A kid that
        /// does not load as a dictionary is removed and /Count is lowered by one on the node and on
        /// each ancestor. A leaf that is not yet a container is wrapped, and the wrapper takes its
        /// place in the parent's /Kids when it is found there.
        /// </summary>
        internal void CollectPageDictionaries(PdfCosDictionary node)
        {
            // Same guard as in PreparePageTree: a node still carrying the /Visited mark returns
            // without adding anything.
            if (node["/Visited"] != null)
                return;

            bool replacedInParent = false;
            node["/Visited"] = PdfCosNull.FormatNode;
            PdfCosArray kids = node[PdfNames.Kids] as PdfCosArray;
            if (kids == null)
            {
                PdfCosIndirectReference kidsReference = node[PdfNames.Kids] as PdfCosIndirectReference;
                if (kidsReference != null)
                    kids = this.LoadObject(kidsReference, this.securityHandler, true, "") as PdfCosArray;
            }

            PdfCosIndirectReference parentReference = node[PdfNames.Parent] as PdfCosIndirectReference;
            if (parentReference != null)
                node[PdfNames.Parent] = this.LoadObject(parentReference, this.securityHandler, true, "");

            if (kids != null)
            {
                for (int index = 0; index < kids.Length; index++)
                {
                    PdfCosDictionary kid = kids[index] as PdfCosDictionary;
                    if (kid == null)
                    {
                        PdfCosIndirectReference kidReference = kids[index] as PdfCosIndirectReference;
                        if (kidReference != null)
                            kid = this.LoadObject(kidReference, this.securityHandler, true, "") as PdfCosDictionary;
                    }

                    if (kid != null)
                    {
                        kids[index] = kid;
                        this.CollectPageDictionaries(kid);
                    }
                    else
                    {
                        // missing kid - remove it and decrement page counts up the tree
                        kids.RemoveAt(index);
                        // Steps back so the kid that moved into the removed slot is visited next;
                        // e.g. in [A, X, C] with X missing, removing index 1 moves C to 1 and the
                        // loop resumes there.
                        index--;
                        PdfCosDictionary ancestor = node;
                        PdfCosDictionary parent = node;
                        // Walks from node upward through /Parent, lowering each non-zero /Count by
                        // one; e.g. a node with /Count 4 under a root with /Count 10 ends at 3 and
                        // 9. A /Count of 0 is left alone, and the walk stops at the first node
                        // without a dictionary parent.
                        for (; ancestor != null; ancestor = parent)
                        {
                            int count = ancestor.InsertDrive(PdfNames.Count, 0);
                            if (count != 0)
                            {
                                count--;
                                ancestor[PdfNames.Count] = new PdfCosNumber((double)count);
                            }

                            // An inline parent is followed directly; an indirect one is loaded for
                            // the walk but not written back into /Parent.
                            parent = ancestor[PdfNames.Parent] as PdfCosDictionary;
                            if (parent == null)
                            {
                                PdfCosIndirectReference ancestorParentReference = ancestor[PdfNames.Parent] as PdfCosIndirectReference;
                                if (ancestorParentReference != null)
                                    parent = this.LoadObject(ancestorParentReference, this.securityHandler, true, "") as PdfCosDictionary;
                            }
                        }
                    }
                }

                kids.HideActivator = false;
            }
            else
            {
                PdfCosDictionaryContainer page = node as PdfCosDictionaryContainer;
                if (page == null)
                {
                    page = new PdfCosDictionaryContainer(node);
                    // The parent is read from the wrapper, and only a container parent whose
                    // inline /Kids array holds this exact node gets that slot replaced.
                    PdfCosDictionaryContainer parent = page[PdfNames.Parent] as PdfCosDictionaryContainer;
                    if (parent != null)
                    {
                        PdfCosArray parentKids = parent[PdfNames.Kids] as PdfCosArray;
                        if (parentKids != null)
                        {
                            int position = parentKids.IndexOf(node);
                            if (position != -1)
                            {
                                parentKids[position] = page;
                                page.HideServer("/Visited");
                                replacedInParent = true;
                            }
                        }
                    }
                }

                this.pageDictionaries.Add(page);

                if (page != null)
                    this.pageObjectNumbers.Add(page.OriginalObjectNumber);
            }

            node.HideServer("/Visited");
            // HideActivator ends true only on a leaf whose wrapper replaced it in the parent's
            // /Kids; every other node ends with false.
            node.HideActivator = replacedInParent;
        }

        /// <summary>
        /// Fills pageObjectNumbers from the inline /Pages node with a walk like
        /// CollectPageDictionaries, but without removing missing kids, fixing counts or touching
        /// pageDictionaries. The list is appended to, not cleared, so each call adds one number per
        /// leaf.
        /// </summary>
        internal void LoadPageObjectNumbers()
        {
            PdfCosDictionary pages = this.catalog[PdfNames.Pages] as PdfCosDictionary;
            this.CollectPageObjectNumbers(pages);
        }

        /// <summary>
        /// A leaf (a node without /Kids) contributes its OriginalObjectNumber and must be a
        /// PdfCosDictionaryContainer for the cast below to give a value. A kid that fails to load
        /// is skipped and its reference stays in /Kids.
        /// </summary>
        private void CollectPageObjectNumbers(PdfCosDictionary node)
        {
            if (node["/Visited"] != null)
                return;

            node["/Visited"] = PdfCosNull.FormatNode;

            PdfCosArray kids = node[PdfNames.Kids] as PdfCosArray;
            if (kids == null)
            {
                PdfCosIndirectReference kidsReference = node[PdfNames.Kids] as PdfCosIndirectReference;
                if (kidsReference != null)
                    kids = this.LoadObject(kidsReference, this.securityHandler, true, "") as PdfCosArray;
            }

            if (kids != null)
            {
                for (int index = 0; index < kids.Length; index++)
                {
                    PdfCosDictionary kid = kids[index] as PdfCosDictionary;
                    if (kid == null)
                    {
                        PdfCosIndirectReference kidReference = kids[index] as PdfCosIndirectReference;
                        if (kidReference != null)
                            kid = this.LoadObject(kidReference, this.securityHandler, true, "") as PdfCosDictionary;
                    }

                    if (kid != null)
                    {
                        kids[index] = kid;
                        this.CollectPageObjectNumbers(kid);
                    }
                }

                kids.HideActivator = false;
            }
            else
            {
                this.pageObjectNumbers.Add((node as PdfCosDictionaryContainer).OriginalObjectNumber);
            }

            node.HideServer("/Visited");
            node.HideActivator = false;
        }

        /// <summary>
        /// Loads every entry that has no cached object yet, in object-number order. Direct objects
        /// are read at their offsets, and a stream whose data was not read because its /Length is
        /// indirect has that data read here. A compressed object is filled by parsing its whole
        /// object stream, so later members of that stream are already cached when the loop reaches
        /// them. Entries of any type other than 'n', 'o' and 'f' stay unloaded.
        /// </summary>
        internal void LoadAllObjects()
        {
            for (int index = 0; index < this.xrefTable.Length; index++)
            {
                if (this.xrefTable[index] != null)
                {
                    if (this.xrefTable[index].ReferencedObject == null)
                    {
                        switch (this.xrefTable[index].Type)
                        {
                            case 'n':
                                {
                                    this.stream.Seek(this.xrefTable[index].Offset, SeekOrigin.Begin);
                                    this.xrefTable[index].ReferencedObject = this.parser.ReadIndirectObject(this.buffer, true, "");
                                    PdfCosStream cosStream = this.xrefTable[index].ReferencedObject as PdfCosStream;
                                    if (cosStream == null)
                                        break;
                                    // A stream without a data start (DisposeToolbar of zero or
                                    // less) or with data already present needs nothing more;
                                    // DisposeToolbar is the position the data read below seeks to.
                                    if (cosStream.DisposeToolbar <= 0 || cosStream.InternalStream != null)
                                        break;

                                    PdfCosIndirectReference lengthReference = cosStream[PdfNames.Length] as PdfCosIndirectReference;
                                    if (lengthReference == null)
                                        break;

                                    PdfCosNumber length = this.LoadObject(lengthReference, this.securityHandler, true, "") as PdfCosNumber;
                                    // When the length object is missing or not a number, the size
                                    // is taken as /Width × /Height × 3 from the stream's
                                    // dictionary; e.g. 200 by 100 gives 60,000 bytes.
                                    if (length == null)
                                    {
                                        int width = cosStream.InsertDrive(PdfNames.Width, 0);
                                        int height = cosStream.InsertDrive(PdfNames.Height, 0);
                                        length = new PdfCosNumber((double)(width * height * 3));
                                    }

                                    this.stream.Seek(cosStream.DisposeToolbar, SeekOrigin.Begin);
                                    int streamLength = (int)length.Value;
                                    cosStream.InternalStream = this.parser.ReadStreamData(streamLength, (int)cosStream.ClonePackage, (int)cosStream.SequenceNumber, this.securityHandler, this.buffer);
                                }
                                break;
                            case 'o':
                                {
                                    // object is in object stream
                                    PdfCosIndirectReference objectStreamReference = new PdfCosIndirectReference((int)this.xrefTable[index].Offset, 0);
                                    PdfCosStream objectStream = this.LoadObject(objectStreamReference, this.securityHandler, true, "") as PdfCosStream;
                                    // LoadObjectStream stores every member whose entry names this
                                    // stream, not only the one at index.
                                    if (objectStream != null)
                                        this.LoadObjectStream(objectStream, index);
                                }
                                break;
                            case 'f':
                                // Free entries get PdfCosNull.FormatNode, so they count as loaded
                                // and are skipped by later passes.
                                this.xrefTable[index].ReferencedObject = PdfCosNull.FormatNode;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads every uncached entry like LoadAllObjects, then gives data to each stream whose
        /// data is still missing or empty. The first pass only collects such streams, keyed by xref
        /// index; an object stream with an indirect /Length gets its data at once, because its
        /// members are parsed in the same pass. The second pass resolves each collected stream's
        /// /Length and, when it is below 3, estimates the size from the distance to the next
        /// object's offset, reads that raw, trims it at the last 'endstream' and decrypts it
        /// afterwards.
        /// </summary>
        internal void LoadAllObjectsAndStreamData()
        {
            Dictionary<int, PdfCosStream> streamsWithoutData = new Dictionary<int, PdfCosStream>();
            for (int index = 0; index < this.xrefTable.Length; index++)
            {
                if (this.xrefTable[index] != null && this.xrefTable[index].ReferencedObject == null)
                {
                    switch (this.xrefTable[index].Type)
                    {
                        case 'n':
                            {
                                this.stream.Seek(this.xrefTable[index].Offset, SeekOrigin.Begin);
                                this.xrefTable[index].ReferencedObject = this.parser.ReadIndirectObject(this.buffer, true, "");
                                PdfCosStream cosStream = this.xrefTable[index].ReferencedObject as PdfCosStream;
                                if (cosStream == null)
                                    break;
                                // Data that was read but came out empty counts as missing, so such
                                // a stream is retried in the second pass.
                                if (cosStream.DisposeToolbar <= 0)
                                    break;
                                if (cosStream.InternalStream != null && cosStream.InternalStream.Length != 0)
                                    break;

                                streamsWithoutData[index] = cosStream;
                            }
                            break;
                        case 'o':
                            {
                                PdfCosIndirectReference objectStreamReference = new PdfCosIndirectReference((int)this.xrefTable[index].Offset, 0);
                                PdfCosStream objectStream = this.LoadObject(objectStreamReference, this.securityHandler, true, "") as PdfCosStream;
                                if (objectStream == null)
                                    break;

                                if (objectStream.InternalStream == null)
                                {
                                    PdfCosIndirectReference lengthReference = objectStream[PdfNames.Length] as PdfCosIndirectReference;
                                    if (lengthReference != null)
                                    {
                                        PdfCosNumber length = this.LoadObject(lengthReference, this.securityHandler, true, "") as PdfCosNumber;
                                        if (length != null)
                                        {
                                            this.stream.Seek(objectStream.DisposeToolbar, SeekOrigin.Begin);
                                            int streamLength = (int)length.Value;
                                            objectStream.InternalStream = this.parser.ReadStreamData(streamLength, (int)objectStream.ClonePackage, (int)objectStream.SequenceNumber, this.securityHandler, this.buffer);
                                            // Its data has just been read, so the entry keyed by
                                            // its OriginalObjectNumber is dropped from the second
                                            // pass.
                                            streamsWithoutData.Remove((int)objectStream.OriginalObjectNumber);
                                        }
                                    }
                                }

                                // An object stream that still has no data is not parsed, and its
                                // members stay unloaded.
                                if (objectStream.InternalStream != null)
                                    this.LoadObjectStream(objectStream, index);
                            }
                            break;
                        case 'f':
                            this.xrefTable[index].ReferencedObject = PdfCosNull.FormatNode;
                            break;
                    }
                }
            }

            if (streamsWithoutData.Count > 0)
            {
                // The offset of every table slot in ascending order, including 0 for empty slots
                // and the Offset field of 'o' and 'f' entries; built once and shared by every
                // estimate below.
                long[] sortedOffsets = this.GetSortedOffsets();
                foreach (KeyValuePair<int, PdfCosStream> entry in streamsWithoutData)
                {
                    PdfCosStream cosStream = entry.Value;
                    string subtype = cosStream.SelectSolution("/Subtype", "");
                    PdfCosNumber length = null;
                    // /Length may be indirect, inline or absent; a missing or non-numeric value
                    // becomes 0, which sends the stream to the estimate.
                    PdfCosIndirectReference lengthReference = cosStream[PdfNames.Length] as PdfCosIndirectReference;
                    if (lengthReference != null)
                        length = this.LoadObject(lengthReference, this.securityHandler, true, "") as PdfCosNumber;
                    else
                        length = cosStream[PdfNames.Length] as PdfCosNumber;

                    if (length == null)
                        length = new PdfCosNumber(0d);

                    bool lengthFromOffsets = false;
                    this.stream.Seek(cosStream.DisposeToolbar, SeekOrigin.Begin);
                    int streamLength = (int)length.Value;
                    // Lengths of 0, 1 or 2 count as unusable; e.g. an object at offset 1000 whose
                    // data starts at 1040, with the next larger offset at 5000, gets 5000 - 1040 =
                    // 3960 bytes, which also takes in 'endstream', 'endobj' and the whitespace
                    // around them.
                    if (streamLength < 3)
                    {
                        // estimate length from the offset of the next object
                        long objectOffset = this.xrefTable[entry.Key].Offset;
                        int offsetIndex = Array.IndexOf(sortedOffsets, objectOffset);
                        if (offsetIndex != -1)
                        {
                            // Array.IndexOf returns the first equal value, so this loop steps past
                            // duplicates to the next larger offset; when the offset is not in the
                            // array at all, the short length stands.
                            while (offsetIndex < sortedOffsets.Length && sortedOffsets[offsetIndex] == objectOffset)
                                offsetIndex++;

                            // The last object in the file reads up to the end of the stream.
                            if (offsetIndex == sortedOffsets.Length)
                                streamLength = (int)(this.parser.Stream.Length - cosStream.DisposeToolbar);
                            else
                                streamLength = (int)(sortedOffsets[offsetIndex] - cosStream.DisposeToolbar);

                            lengthFromOffsets = true;
                        }
                    }

                    // A zero or negative length, e.g. when the next offset lies before the data
                    // start, gives an empty PdfBlockStream instead of a read.
                    if (streamLength > 0)
                    {
                        // An estimate runs past the data into the closing keywords, so it is read
                        // with a pass-through handler and trimmed before the document's handler
                        // sees it. Image streams and streams with a usable declared length are
                        // read at that length with the document's handler.
                        if (subtype != "/Image" && lengthFromOffsets)
                        {
                            cosStream.InternalStream = this.parser.ReadStreamData(streamLength, (int)cosStream.ClonePackage, (int)cosStream.SequenceNumber, new PassThroughSecurityHandler(), this.buffer);
                            byte[] endStreamKeyword = new byte[] { 0x65, 0x6e, 0x64, 0x73, 0x74, 0x72, 0x65, 0x61, 0x6d }; // 'endstream'
                            byte[] candidate = new byte[endStreamKeyword.Length];
                            // The search starts nine bytes before the end and moves toward the
                            // start, so the last 'endstream' wins; position 0 is never tested.
                            // Data of nine bytes or less is emptied.
                            if (cosStream.InternalStream.Length > endStreamKeyword.Length)
                            {
                                long position = cosStream.InternalStream.Length - endStreamKeyword.Length;
                                for (; position > 0; position--)
                                {
                                    cosStream.InternalStream.Position = position;
                                    cosStream.InternalStream.Read(candidate, 0, candidate.Length);
                                    if (PdfSyntaxHelper.RangeEquals(endStreamKeyword, 0, candidate, 0, endStreamKeyword.Length))
                                        break;
                                }

                                // Cutting at the match drops the keyword and everything after it,
                                // while whitespace before it remains. With no match, data of 21
                                // bytes or less is emptied and longer data is kept whole.
                                if (position > 0)
                                    cosStream.InternalStream.SetLength(position);
                                else if (cosStream.InternalStream.Length <= 21)
                                    cosStream.InternalStream.SetLength(0);
                            }
                            else
                                cosStream.InternalStream.SetLength(0);

                            // Only what is left after trimming is decrypted, and only when the
                            // handler is not pass-through; SortPciture's result is taken as a
                            // PdfStream.
                            if (cosStream.InternalStream.Length > 0 && !(this.securityHandler is PassThroughSecurityHandler))
                                cosStream.InternalStream = this.securityHandler.SortPciture(cosStream.InternalStream, (int)cosStream.ClonePackage, (int)cosStream.SequenceNumber) as PdfStream;
                        }
                        else
                            cosStream.InternalStream = this.parser.ReadStreamData(streamLength, (int)cosStream.ClonePackage, (int)cosStream.SequenceNumber, this.securityHandler, this.buffer);
                    }
                    else
                        cosStream.InternalStream = new PdfBlockStream();
                }
            }
        }

        /// <summary>
        /// One value per table slot, 0 for empty ones, sorted ascending with duplicates kept.
        /// </summary>
        private long[] GetSortedOffsets()
        {
            long[] offsets = new long[this.xrefTable.Length];
            for (int index = 0; index < this.xrefTable.Length; index++)
            {
                if (this.xrefTable[index] != null)
                    offsets[index] = this.xrefTable[index].Offset;
            }

            Array.Sort(offsets);
            return offsets;
        }

        /// <summary>
        /// Resolves one entry by key, looking first in the catalog and, when the catalog lacks it,
        /// in /Names, which is loaded and written into the catalog when indirect. An indirect value
        /// is loaded and written back into whichever dictionary held it, and a dictionary,
        /// container or array value then has every reference beneath it resolved with stream data.
        /// A key found in neither place changes nothing beyond loading /Names.
        /// </summary>
        internal void LoadCatalogEntry(string key)
        {
            PdfCosDictionary owner = this.catalog;
            PdfCosObject value = owner[key];
            // Check root dictionary
            if (value == null)
            {
                // Check names dictionary
                PdfCosDictionary names = owner[PdfNames.Names] as PdfCosDictionary;
                if (names == null)
                {
                    PdfCosIndirectReference namesReference = this.catalog[PdfNames.Names] as PdfCosIndirectReference;
                    if (namesReference != null)
                    {
                        names = this.LoadObject(namesReference, this.securityHandler, true, "") as PdfCosDictionary;
                        if (names != null)
                            this.catalog[PdfNames.Names] = names;
                    }
                }

                if (names != null)
                {
                    owner = names;
                    value = owner[key];
                }
            }

            if (value != null)
            {
                if (value.Type == PdfCosObjectType.IndirectReference)
                    value = this.LoadObject(value as PdfCosIndirectReference, this.securityHandler, true, "");
            }

            if (value != null)
            {
                owner[key] = value;
                if (value.Type == PdfCosObjectType.Cos ||
                    value.Type == PdfCosObjectType.Dictionary ||
                    value.Type == PdfCosObjectType.Array)
                    this.LoadReferencedObjects(value, false, true);
            }
        }

        /// <summary>
        /// Runs PreparePageTree on the inline /Pages first, then loads /Outlines, inline or
        /// indirect, and resolves everything beneath it with containers detached. The dictionary is
        /// returned but not stored back into the catalog; null means none loads as a dictionary.
        /// </summary>
        internal PdfCosDictionary LoadOutlines()
        {
            this.PreparePageTree(this.catalog[PdfNames.Pages] as PdfCosDictionary);
            PdfCosDictionary outlines = this.catalog[PdfNames.Outlines] as PdfCosDictionary;
            if (outlines == null)
            {
                PdfCosIndirectReference outlinesReference = this.catalog[PdfNames.Outlines] as PdfCosIndirectReference;
                if (outlinesReference != null)
                    outlines = this.LoadObject(outlinesReference, this.securityHandler, true, "") as PdfCosDictionary;
            }

            if (outlines != null)
                this.LoadReferencedObjects(outlines, true, true);

            return outlines;
        }

        /// <summary>
        /// Loads /Names (written into the catalog when indirect) and its /JavaScript entry, writes
        /// the loaded entry back and resolves everything beneath it with containers detached. A
        /// missing /Names or /JavaScript ends the call without error.
        /// </summary>
        internal void LoadJavaScript()
        {
            PdfCosDictionary names = this.catalog[PdfNames.Names] as PdfCosDictionary;
            if (names == null)
            {
                PdfCosIndirectReference namesReference = this.catalog[PdfNames.Names] as PdfCosIndirectReference;
                if (namesReference != null)
                {
                    names = this.LoadObject(namesReference, this.securityHandler, true, "") as PdfCosDictionary;
                    if (names != null)
                        this.catalog[PdfNames.Names] = names;
                }
            }

            if (names != null)
            {
                PdfCosDictionary javaScript = names[PdfNames.JavaScript] as PdfCosDictionary;
                if (javaScript == null)
                {
                    PdfCosIndirectReference javaScriptReference = names[PdfNames.JavaScript] as PdfCosIndirectReference;
                    if (javaScriptReference != null)
                        javaScript = this.LoadObject(javaScriptReference, this.securityHandler, true, "") as PdfCosDictionary;
                }

                if (javaScript != null)
                {
                    names[PdfNames.JavaScript] = javaScript;
                    this.LoadReferencedObjects(javaScript, true, true);
                }
            }
        }

        /// <summary>
        /// Same steps as LoadJavaScript for /EmbeddedFiles; loadStreamData is passed through to
        /// LoadObject for every object reached beneath it.
        /// </summary>
        internal void LoadEmbeddedFiles(bool loadStreamData)
        {
            PdfCosDictionary names = this.catalog[PdfNames.Names] as PdfCosDictionary;
            if (names == null)
            {
                PdfCosIndirectReference namesReference = this.catalog[PdfNames.Names] as PdfCosIndirectReference;
                if (namesReference != null)
                {
                    names = this.LoadObject(namesReference, this.securityHandler, true, "") as PdfCosDictionary;
                    if (names != null)
                        this.catalog[PdfNames.Names] = names;
                }
            }

            if (names != null)
            {
                PdfCosDictionary embeddedFiles = names[PdfNames.EmbeddedFiles] as PdfCosDictionary;
                if (embeddedFiles == null)
                {
                    PdfCosIndirectReference embeddedFilesReference = names[PdfNames.EmbeddedFiles] as PdfCosIndirectReference;
                    if (embeddedFilesReference != null)
                        embeddedFiles = this.LoadObject(embeddedFilesReference, this.securityHandler, true, "") as PdfCosDictionary;
                }

                if (embeddedFiles != null)
                {
                    names[PdfNames.EmbeddedFiles] = embeddedFiles;
                    this.LoadReferencedObjects(embeddedFiles, true, loadStreamData);
                }
            }
        }

        /// <summary>
        /// Same steps as LoadJavaScript for /Dests, always with stream data.
        /// </summary>
        internal void LoadNamedDestinations()
        {
            PdfCosDictionary names = this.catalog[PdfNames.Names] as PdfCosDictionary;
            if (names == null)
            {
                PdfCosIndirectReference namesReference = this.catalog[PdfNames.Names] as PdfCosIndirectReference;
                if (namesReference != null)
                {
                    names = this.LoadObject(namesReference, this.securityHandler, true, "") as PdfCosDictionary;
                    if (names != null)
                        this.catalog[PdfNames.Names] = names;
                }
            }

            if (names != null)
            {
                PdfCosDictionary dests = names[PdfNames.Dests] as PdfCosDictionary;
                if (dests == null)
                {
                    PdfCosIndirectReference destsReference = names[PdfNames.Dests] as PdfCosIndirectReference;
                    if (destsReference != null)
                        dests = this.LoadObject(destsReference, this.securityHandler, true, "") as PdfCosDictionary;
                }

                if (dests != null)
                {
                    names[PdfNames.Dests] = dests;
                    this.LoadReferencedObjects(dests, true, true);
                }
            }
        }

        /// <summary>
        /// Returns the page at pageIndex with its entries resolved one level, deeper where asked.
        /// /Annots is resolved recursively only when loadAnnotations is set, and an indirect
        /// /Contents is handled only when loadContents is set. /Resources is loaded and written
        /// back, and so are its /Font, /XObject, /ColorSpace, /Pattern, /Shading and /Properties
        /// values; any other indirect entry is replaced by its object.
        /// </summary>
        internal PdfCosDictionary LoadPage(int pageIndex, bool loadAnnotations, bool loadContents)
        {
            if (pageIndex < 0 || pageIndex >= this.pageCount)
                throw new ArgumentOutOfRangeException("pageNumber");

            PdfCosDictionary page = this.GetPage(pageIndex);

            foreach (string key in page.Keys)
            {
                if (key == "/Annots")
                {
                    if (loadAnnotations)
                        this.LoadReferencedObjects(page[PdfNames.Annots], false, true);
                }
                else if (key == "/Contents")
                {
                    if (!loadContents)
                        continue;

                    PdfCosObject contents = page[PdfNames.Contents];
                    if (contents.Type == PdfCosObjectType.IndirectReference)
                    {
                        PdfCosIndirectReference contentsReference = contents as PdfCosIndirectReference;
                        long objectNumber = contentsReference.ObjectNumber;
                        contents = this.LoadObject(contentsReference, this.securityHandler, true, "");
                        if (contents.Type == PdfCosObjectType.Cos)
                        {
                            // Clearing the cached object makes the next LoadObject for this number
                            // read it again from the file; e.g. /Contents 12 0 R whose object has
                            // type Cos becomes [12 0 R] and entry 12 is emptied.
                            this.xrefTable[objectNumber].ReferencedObject = null;
                            PdfCosArray contentsArray = new PdfCosArray();
                            contentsArray.Add(contentsReference);
                            page[PdfNames.Contents] = contentsArray;
                        }
                        else if (contents.Type == PdfCosObjectType.Array)
                        {
                            this.xrefTable[objectNumber].ReferencedObject = null;
                            page[PdfNames.Contents] = contents;
                        }
                    }
                }
                else if (key == "/Resources")
                {
                    PdfCosObject resourcesObject = page[PdfNames.Resources];
                    // Only the six listed sub-entries are resolved, and only one level deep;
                    // references inside them stay.
                    if (resourcesObject.Type == PdfCosObjectType.IndirectReference)
                        resourcesObject = this.LoadObject(resourcesObject as PdfCosIndirectReference, this.securityHandler, true, "");

                    if (resourcesObject != null)
                    {
                        page[PdfNames.Resources] = resourcesObject;
                        PdfCosDictionary resources = resourcesObject as PdfCosDictionary;

                        PdfCosIndirectReference fontReference = resources[PdfNames.Font] as PdfCosIndirectReference;
                        if (fontReference != null)
                            resources[PdfNames.Font] = this.LoadObject(fontReference, this.securityHandler, true, "");

                        PdfCosIndirectReference xObjectReference = resources[PdfNames.XObject] as PdfCosIndirectReference;
                        if (xObjectReference != null)
                            resources[PdfNames.XObject] = this.LoadObject(xObjectReference, this.securityHandler, true, "");

                        PdfCosIndirectReference colorSpaceReference = resources[PdfNames.ColorSpace] as PdfCosIndirectReference;
                        if (colorSpaceReference != null)
                            resources[PdfNames.ColorSpace] = this.LoadObject(colorSpaceReference, this.securityHandler, true, "");

                        PdfCosIndirectReference patternReference = resources[PdfNames.Pattern] as PdfCosIndirectReference;
                        if (patternReference != null)
                            resources[PdfNames.Pattern] = this.LoadObject(patternReference, this.securityHandler, true, "");

                        PdfCosIndirectReference shadingReference = resources[PdfNames.Shading] as PdfCosIndirectReference;
                        if (shadingReference != null)
                            resources[PdfNames.Shading] = this.LoadObject(shadingReference, this.securityHandler, true, "");

                        PdfCosIndirectReference propertiesReference = resources[PdfNames.Properties] as PdfCosIndirectReference;
                        if (propertiesReference != null)
                            resources[PdfNames.Properties] = this.LoadObject(propertiesReference, this.securityHandler, true, "");

                        // some dictionaries may be changed - update xref
                        resources.HideActivator = false;
                    }
                }
                else
                {
                    PdfCosObject value = page[key];
                    if (value.Type == PdfCosObjectType.IndirectReference)
                    {
                        value = this.LoadObject(value as PdfCosIndirectReference, this.securityHandler, true, "");
                        page[key] = value;
                    }
                }
            }

            page.HideActivator = false;

            return page;
        }

        /// <summary>
        /// Returns the pages at pageIndexes, each with inherited resources, boxes and /Rotate
        /// filled in. With copyPages and no keepXrefTable the loop runs on copies of every xref
        /// entry, so objects loaded meanwhile are cached on the copies, and the original array is
        /// restored at the end. With copyPages each page goes through
        /// PageDictionaryCloner.RebuildControl, keeps its OriginalObjectNumber, is resolved with
        /// containers detached and gets its own /Annots array.
        /// </summary>
        internal PdfCosDictionary[] LoadPages(int[] pageIndexes, bool copyPages, bool keepXrefTable)
        {
            PdfXrefEntry[] originalXrefTable = this.xrefTable;
            if (copyPages)
            {
                if (!keepXrefTable)
                {
                    PdfXrefEntry[] copiedXrefTable = new PdfXrefEntry[this.xrefTable.Length];
                    for (int index = 0; index < copiedXrefTable.Length; index++)
                    {
                        if (this.xrefTable[index] != null)
                            copiedXrefTable[index] = new PdfXrefEntry(this.xrefTable[index]);
                    }
                    this.xrefTable = copiedXrefTable;
                }
            }

            PdfCosDictionary[] pages = new PdfCosDictionary[pageIndexes.Length];
            for (int index = 0; index < pageIndexes.Length; index++)
            {
                PdfCosDictionary page = null;
                // The cached list is used when the index falls inside it; otherwise, or when that
                // slot is null, GetPage walks the tree and checks the index against pageCount.
                if (pageIndexes[index] < this.pageDictionaries.Count)
                    page = this.pageDictionaries[pageIndexes[index]];

                if (page == null)
                    page = this.GetPage(pageIndexes[index]);

                this.InheritResources(page);

                if (copyPages)
                {
                    // The number is read before RebuildControl and set on its result, so the
                    // result carries the same OriginalObjectNumber as the page it came from.
                    long originalObjectNumber = (page as PdfCosDictionaryContainer).OriginalObjectNumber;
                    page = PageDictionaryCloner.RebuildControl(page);
                    (page as PdfCosDictionaryContainer).OriginalObjectNumber = originalObjectNumber;
                    this.LoadReferencedObjects(page, true, true);
                    // A fresh array holding the same annotation objects lets the copied page's
                    // /Annots change without changing the source array.
                    PdfCosArray annotations = page[PdfNames.Annots] as PdfCosArray;
                    if (annotations != null)
                    {
                        PdfCosArray copiedAnnotations = new PdfCosArray();
                        for (int annotationIndex = 0; annotationIndex < annotations.Length; annotationIndex++)
                            copiedAnnotations.Add(annotations[annotationIndex]);
                        page[PdfNames.Annots] = copiedAnnotations;
                    }
                }

                // Boxes and /Rotate are looked up on the page as it stands after copying, through
                // whatever /Parent it carries.
                this.InheritPageAttribute(page, PdfNames.MediaBox);
                this.InheritPageAttribute(page, PdfNames.CropBox);
                this.InheritPageAttribute(page, PdfNames.TrimBox);
                this.InheritPageAttribute(page, PdfNames.BleedBox);
                this.InheritPageAttribute(page, PdfNames.ArtBox);
                this.InheritRotate(page);
                pages[index] = page;
            }

            // Also runs when no copy was made, where it assigns the same array.
            this.xrefTable = originalXrefTable;

            return pages;
        }

        // find page attribute in page dictionary and all parents
        private void InheritPageAttribute(PdfCosDictionary page, PdfCosName attributeName)
        {
            // Fills a missing box from the nearest ancestor that holds it as an array. Only one of
            // the two loops can run: when /Parent is a reference, ancestors are followed only
            // through objects already cached in the table and nothing is loaded; when /Parent is
            // inline, ancestors are followed inline and an indirect value is loaded through its
            // entry and cached there. E.g. a page without /MediaBox under a node with [0 0 612
            // 792] gets that array.
            if (page[attributeName] == null)
            {
                PdfCosArray attribute = null;
                if (page[PdfNames.Parent] != null)
                {
                    // find inherited attribute
                    PdfCosIndirectReference parentReference = page[PdfNames.Parent] as PdfCosIndirectReference;
                    while (parentReference != null)
                    {
                        // A missing entry or a parent that is not loaded yet ends the search by
                        // reference.
                        PdfXrefEntry parentEntry = this.XrefTable[parentReference.ObjectNumber];
                        if (parentEntry == null) break;

                        PdfCosDictionary parent = parentEntry.ReferencedObject as PdfCosDictionary;
                        if (parent == null) break;

                        attribute = parent[attributeName] as PdfCosArray;
                        if (attribute != null) break;
                        parentReference = parent[PdfNames.Parent] as PdfCosIndirectReference;
                    }

                    // inherited attribute is not found
                    PdfCosDictionary loadedParent = page[PdfNames.Parent] as PdfCosDictionary;
                    while (loadedParent != null)
                    {
                        attribute = loadedParent[attributeName] as PdfCosArray;
                        if (attribute == null)
                        {
                            PdfCosIndirectReference attributeReference = loadedParent[attributeName] as PdfCosIndirectReference;
                            if (attributeReference != null)
                            {
                                PdfXrefEntry attributeEntry = this.XrefTable[attributeReference.ObjectNumber];
                                if (attributeEntry == null) break;

                                // An ancestor's indirect value loads once and stays cached on its
                                // entry, so later pages reuse it.
                                if (attributeEntry.ReferencedObject == null)
                                    attributeEntry.ReferencedObject = this.LoadObject(attributeReference, this.securityHandler, true, "") as PdfCosArray;

                                attribute = attributeEntry.ReferencedObject as PdfCosArray;
                            }
                        }

                        if (attribute != null)
                            break;

                        loadedParent = loadedParent[PdfNames.Parent] as PdfCosDictionary;
                    }
                }

                if (attribute != null)
                    page[attributeName] = attribute;
            }
        }

        // find page rotation in page dictionary and all parents
        private void InheritRotate(PdfCosDictionary page)
        {
            // Same two-loop search as InheritPageAttribute, accepting a number; e.g. a page under
            // a node with /Rotate 90 gets 90 when it has none of its own, and a page with no
            // /Rotate anywhere above stays without it.
            if (page[PdfNames.Rotate] == null)
            {
                PdfCosNumber rotate = null;
                if (page[PdfNames.Parent] != null)
                {
                    // find inherited attribute
                    PdfCosIndirectReference parentReference = page[PdfNames.Parent] as PdfCosIndirectReference;
                    while (parentReference != null)
                    {
                        PdfXrefEntry parentEntry = this.XrefTable[parentReference.ObjectNumber];
                        if (parentEntry == null) break;

                        PdfCosDictionary parent = parentEntry.ReferencedObject as PdfCosDictionary;
                        if (parent == null) break;

                        rotate = parent[PdfNames.Rotate] as PdfCosNumber;
                        if (rotate != null) break;

                        parentReference = parent[PdfNames.Parent] as PdfCosIndirectReference;
                    }

                    // inherited attribute is not found
                    PdfCosDictionary loadedParent = page[PdfNames.Parent] as PdfCosDictionary;
                    while (loadedParent != null)
                    {
                        rotate = loadedParent[PdfNames.Rotate] as PdfCosNumber;
                        if (rotate == null)
                        {
                            PdfCosIndirectReference rotateReference = loadedParent[PdfNames.Rotate] as PdfCosIndirectReference;
                            if (rotateReference != null)
                            {
                                PdfXrefEntry rotateEntry = this.XrefTable[rotateReference.ObjectNumber];
                                if (rotateEntry == null) break;

                                if (rotateEntry.ReferencedObject == null)
                                    rotateEntry.ReferencedObject = this.LoadObject(rotateReference, this.securityHandler, true, "") as PdfCosNumber;

                                rotate = rotateEntry.ReferencedObject as PdfCosNumber;
                            }
                        }

                        if (rotate != null)
                            break;

                        loadedParent = loadedParent[PdfNames.Parent] as PdfCosDictionary;
                    }
                }

                if (rotate != null)
                    page[PdfNames.Rotate] = rotate;
            }
        }

        /// <summary>
        /// Sets the /Resources the page should use: the nearest ancestor /Resources found by the
        /// two-loop search of InheritPageAttribute, combined with the page's own. When both exist
        /// and differ they are merged through PageHelper.UpdateAspect; when only the inherited one
        /// exists it is used; when only the page's own exists the else branch gives null and the
        /// page is left as it was. A container result becomes a plain PdfCosDictionary before it is
        /// stored.
        /// </summary>
        private void InheritResources(PdfCosDictionary page)
        {
            PdfCosDictionary inheritedResources = null;
            if (page[PdfNames.Parent] != null)
            {
                // find inherited resources
                PdfCosIndirectReference parentReference = page[PdfNames.Parent] as PdfCosIndirectReference;
                while (parentReference != null)
                {
                    PdfXrefEntry parentEntry = this.XrefTable[parentReference.ObjectNumber];
                    if (parentEntry == null) break;

                    PdfCosDictionary parent = parentEntry.ReferencedObject as PdfCosDictionary;
                    if (parent == null) break;

                    // Unlike the box search, the reference walk finds an ancestor's /Resources
                    // only when it is inline in a cached parent.
                    inheritedResources = parent[PdfNames.Resources] as PdfCosDictionary;
                    if (inheritedResources != null) break;

                    parentReference = parent[PdfNames.Parent] as PdfCosIndirectReference;
                }

                // inherited resources are not found
                PdfCosDictionary loadedParent = page[PdfNames.Parent] as PdfCosDictionary;
                while (loadedParent != null)
                {
                    inheritedResources = loadedParent[PdfNames.Resources] as PdfCosDictionary;
                    if (inheritedResources == null)
                    {
                        PdfCosIndirectReference resourcesReference = loadedParent[PdfNames.Resources] as PdfCosIndirectReference;
                        if (resourcesReference != null)
                        {
                            PdfXrefEntry resourcesEntry = this.XrefTable[resourcesReference.ObjectNumber];
                            if (resourcesEntry != null)
                            {
                                // An indirect ancestor /Resources is loaded once and cached on its
                                // entry.
                                if (resourcesEntry.ReferencedObject == null)
                                    resourcesEntry.ReferencedObject = this.LoadObject(resourcesReference, this.securityHandler, true, "");

                                inheritedResources = resourcesEntry.ReferencedObject as PdfCosDictionary;
                            }
                        }
                    }

                    if (inheritedResources != null)
                        break;

                    loadedParent = loadedParent[PdfNames.Parent] as PdfCosDictionary;
                }
            }

            PdfCosDictionary pageResources = page[PdfNames.Resources] as PdfCosDictionary;
            if (pageResources == null)
            {
                PdfCosIndirectReference pageResourcesReference = page[PdfNames.Resources] as PdfCosIndirectReference;
                if (pageResourcesReference != null)
                {
                    PdfXrefEntry pageResourcesEntry = this.XrefTable[pageResourcesReference.ObjectNumber];
                    if (pageResourcesEntry != null)
                    {
                        // The page's own indirect /Resources is loaded and cached the same way,
                        // and its /Type entry is then assigned null.
                        if (pageResourcesEntry.ReferencedObject == null)
                            pageResourcesEntry.ReferencedObject = this.LoadObject(pageResourcesReference, this.securityHandler, true, "");

                        pageResources = pageResourcesEntry.ReferencedObject as PdfCosDictionary;
                        if (pageResources != null)
                            pageResources[PdfNames.Type] = null;
                    }
                }
            }

            // if both resource dictionaries were found
            // merge them
            if (pageResources != null && inheritedResources != null)
            {
                // Identical dictionaries on both sides are not merged with themselves.
                if (pageResources != inheritedResources)
                    pageResources = PageHelper.UpdateAspect(pageResources, inheritedResources);
            }
            else
                pageResources = inheritedResources;

            if (pageResources != null)
            {
                // The new PdfCosDictionary is built from the container's DeleteDisk.
                if (pageResources.Type == PdfCosObjectType.Cos)
                    pageResources = new PdfCosDictionary(pageResources.DeleteDisk);

                page[PdfNames.Resources] = pageResources;
            }
        }

        /// <summary>
        /// Returns a new dictionary with seven of the page's entries: /MediaBox and /CropBox
        /// (inherited from ancestors first), /Rotate, /Contents, /Resources, /Group and /Annots,
        /// each assigned null when the page lacks it. The values are resolved with containers
        /// detached, and /Annots gets a fresh array, so changes to the result's list do not reach
        /// the page's array. /Rotate and /Resources are not inherited here.
        /// </summary>
        internal PdfCosDictionary LoadPageContentEntries(int pageIndex)
        {
            if (pageIndex < 0 || pageIndex >= this.pageCount)
                throw new ArgumentOutOfRangeException("pageNumber");

            PdfCosDictionary page = this.GetPage(pageIndex);

            // The page itself is updated in place, so the inherited boxes stay on it after this
            // call.
            this.InheritPageAttribute(page, PdfNames.MediaBox);
            this.InheritPageAttribute(page, PdfNames.CropBox);

            // prepare result dictionary
            PdfCosDictionary result = new PdfCosDictionary();
            result[PdfNames.MediaBox] = page[PdfNames.MediaBox];
            result[PdfNames.CropBox] = page[PdfNames.CropBox];
            result[PdfNames.Rotate] = page[PdfNames.Rotate];
            result[PdfNames.Contents] = page[PdfNames.Contents];
            result[PdfNames.Resources] = page[PdfNames.Resources];
            result[PdfNames.Group] = page[PdfNames.Group];
            result[PdfNames.Annots] = page[PdfNames.Annots];

            this.LoadReferencedObjects(result, true, true);

            this.InheritPageAttribute(result, PdfNames.MediaBox);
            this.InheritPageAttribute(result, PdfNames.CropBox);
            PdfCosArray annotations = result[PdfNames.Annots] as PdfCosArray;
            if (annotations != null)
            {
                PdfCosArray copiedAnnotations = new PdfCosArray();
                for (int i = 0; i < annotations.Length; i++)
                    copiedAnnotations.Add(annotations[i]);
                result[PdfNames.Annots] = copiedAnnotations;
            }
            return result;
        }

        /// <summary>
        /// The parser shares this instance's stream, so reads through it move the same position.
        /// </summary>
        internal PdfObjectParser Parser
        {
            get { return this.parser; }
        }

        internal PdfSecurityHandler SecurityHandler
        {
            get { return this.securityHandler; }
        }

        internal string PdfVersion
        {
            get { return this.pdfVersion; }
        }

        internal long StartXrefOffset
        {
            get { return this.startXrefOffset; }
        }

        internal bool UsesXrefStreams
        {
            get { return this.usesXrefStreams; }
        }

        internal Component Catalog
        {
            get { return this.catalog; }
        }

        internal PdfCosDictionary OptionalContentProperties
        {
            get { return this.optionalContentProperties; }
        }

        internal PdfCosDictionary AcroForm
        {
            get { return this.acroForm; }
        }

        internal PdfCosDictionaryContainer DocumentInfo
        {
            get { return this.documentInfo; }
        }

        /// <summary>
        /// The live array; the Inherit methods read it through here, so during LoadPages they see
        /// the copied entries.
        /// </summary>
        internal PdfXrefEntry[] XrefTable
        {
            get { return this.xrefTable; }
        }

        internal List<PdfCosDictionaryContainer> PageDictionaries
        {
            get { return this.pageDictionaries; }
        }

        /// <summary>
        /// Setting it moves the bound that GetPage, LoadPage and LoadPageContentEntries check;
        /// nothing here keeps it in step with /Count.
        /// </summary>
        internal int PageCount
        {
            get { return this.pageCount; }
            set { this.pageCount = value; }
        }

        /// <summary>
        /// One more than the highest object number the table can hold.
        /// </summary>
        internal long XrefTableSize
        {
            get { return this.xrefTable.Length; }
        }

        /// <summary>
        /// Reads the header, startxref and the whole chain, then checks them: true only when the
        /// header lies in the first 1024 bytes, startxref is above 0, every section in the chain
        /// parses, every 'n' entry points inside the file, and the first trailer's /Root loads as a
        /// dictionary container. On that path it also sets the pass-through handler used for the
        /// root load. A false result does not undo the partly filled table and trailers.
        /// </summary>
        internal bool ReadFileStructure()
        {
            bool result = false;
            int headerPosition = this.FindHeader();
            if (headerPosition >= 0)
            {
                this.startXrefOffset = this.FindStartXrefOffset();
                if (this.startXrefOffset > 0)
                {
                    // Cleared so a repeated call can walk the chain again; the table and trailers
                    // are not reset, so entries already present keep precedence.
                    this.visitedXrefOffsets.Clear();
                    if (this.ReadXrefChain(this.buffer, this.startXrefOffset, headerPosition))
                    {
                        result = true;
                        for (int index = 0; index < this.xrefTable.Length; index++)
                        {
                            if (this.xrefTable[index] != null && this.xrefTable[index].Type == 'n')
                            {
                                // E.g. in a 10,000-byte file an entry at offset 12,000, or a
                                // negative one, fails the whole structure.
                                if (this.xrefTable[index].Offset < 0 || this.xrefTable[index].Offset >= this.stream.Length)
                                {
                                    result = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (result)
            {
                this.securityHandler = new PassThroughSecurityHandler();
                PdfCosDictionaryContainer root = null;
                PdfCosIndirectReference rootReference = this.trailers[0][PdfNames.Root] as PdfCosIndirectReference;
                if (rootReference != null)
                    root = this.LoadObject(rootReference, this.securityHandler, true, "") as PdfCosDictionaryContainer;

                result = root != null;
            }

            return result;
        }

        /// <summary>
        /// Grows the table to size slots, copying existing entries to the same indexes; a smaller
        /// or equal size leaves it as is, so it never shrinks, e.g. a 20-slot table asked for 10
        /// stays at 20.
        /// </summary>
        private void EnsureXrefTableSize(long size)
        {
            if (this.xrefTable == null)
                this.xrefTable = new PdfXrefEntry[size];
            else
            {
                if (size > this.xrefTable.Length)
                {
                    PdfXrefEntry[] expandedTable = new PdfXrefEntry[size];
                    Array.Copy(this.xrefTable, 0, expandedTable, 0, this.xrefTable.Length);
                    this.xrefTable = expandedTable;
                }
            }
        }

        /// <summary>
        /// Reads the first 1024 bytes and returns the signature's position in them, which
        /// ReadXrefSection uses as the shift for files with bytes before the header. The three
        /// bytes after the five-byte signature become pdfVersion through
        /// WinAnsiEncoding.DeployMenuItem.DisconnectServer; e.g. a file starting '%PDF-1.7' gives
        /// position 0 and version "1.7". A negative position means no signature.
        /// </summary>
        internal int FindHeader()
        {
            this.stream.Seek(0, SeekOrigin.Begin);
            this.stream.Read(this.buffer, 0, 1024);

            byte[] signature = new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2d }; // '%PDF-'

            int position = PdfSyntaxHelper.IndexOf(this.buffer, 0, signature);
            if (position >= 0)
                this.pdfVersion = WinAnsiEncoding.DeployMenuItem.DisconnectServer(this.buffer, position + 5, 3);

            return position;
        }

        /// <summary>
        /// Reads the last 4096 bytes, or the whole file when shorter; e.g. a 10,000-byte file is
        /// read from 5,904. The tail is scanned backward so the last 'startxref' wins, whitespace
        /// after it is skipped and the digits that follow are parsed. Returns -1 when the keyword
        /// is absent.
        /// </summary>
        internal long FindStartXrefOffset()
        {
            byte[] tail = new byte[4096];
            long startXref = -1;
            long tailStart = this.stream.Length < tail.Length ? 0 : this.stream.Length - tail.Length;
            this.stream.Seek(tailStart, SeekOrigin.Begin);
            int bytesRead = this.stream.Read(tail, 0, tail.Length);
            if (bytesRead > 0)
            {
                byte[] keyword = new byte[] { 0x73, 0x74, 0x61, 0x72, 0x74, 0x78, 0x72, 0x65, 0x66 }; // 'startxref'
                for (int index = bytesRead - keyword.Length; index >= 0; index--)
                {
                    if (PdfSyntaxHelper.RangeEquals(tail, index, keyword, 0, keyword.Length))
                    {
                        // Moves past the nine keyword bytes.
                        index += 9;

                        while (index < bytesRead && PdfSyntaxHelper.IsWhitespace(tail[index]))
                            index++;

                        int numberStart = index;
                        while (index < bytesRead && tail[index] >= 0x30 && tail[index] <= 0x39) index++;
                        startXref = (long)PdfValueConverter.ParseNumber(tail, numberStart, index - numberStart);

                        break;
                    }
                }
            }

            return startXref;
        }

        /// <summary>
        /// Reads the section at xrefOffset, then follows the trailer it appended: first /XRefStm,
        /// then /Prev, each recursively. Sections only fill empty slots, so whatever is read first
        /// wins; reading the startxref section first, and a hybrid file's /XRefStm before /Prev,
        /// gives newer entries precedence. A revisited offset, a /Prev equal to the current offset
        /// or not inside the file, or any failing section fails the whole chain.
        /// </summary>
        internal bool ReadXrefChain(byte[] buffer, long xrefOffset, int headerOffset)
        {
            this.visitedXrefOffsets.Add(xrefOffset);
            if (this.ReadXrefSection(buffer, xrefOffset, headerOffset))
            {
                PdfCosStream trailer = this.trailers[this.trailers.Count - 1];
                // Only values above zero are followed; -1 is passed as DeployNode's second
                // argument.
                long xrefStreamOffset = (long)trailer.DeployNode("/XRefStm", -1d);
                if (xrefStreamOffset > 0)
                {
                    if (this.visitedXrefOffsets.Contains(xrefStreamOffset) || !this.ReadXrefChain(buffer, xrefStreamOffset, headerOffset))
                        return false;
                }

                long previousOffset = (long)trailer.DeployNode("/Prev", -1d);
                if (previousOffset > 0)
                {
                    if (previousOffset == xrefOffset || previousOffset >= this.stream.Length || this.visitedXrefOffsets.Contains(previousOffset))
                        return false;

                    if (!this.ReadXrefChain(buffer, previousOffset, headerOffset))
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads one section, choosing by its first non-whitespace byte: 'x' starts a classic
        /// table, a digit starts the 'N G obj' of a cross-reference stream. If that fails and the
        /// header is not at offset 0, it retries once with xrefOffset and the stored offsets
        /// shifted by the header position; e.g. header at 100 and startxref 5000 retries at 5100
        /// and stores offsets plus 100.
        /// </summary>
        internal bool ReadXrefSection(byte[] buffer, long xrefOffset, int headerOffset)
        {
            bool result = false;
            int offsetShift = 0;

            for (int attempt = 0; attempt < 2; attempt++)
            {
                this.stream.Seek(xrefOffset, SeekOrigin.Begin);

                int value = this.stream.ReadByte();
                while (PdfSyntaxHelper.IsWhitespace(value))
                    value = this.stream.ReadByte();

                // Steps back so the tokenizer starts on the byte just inspected.
                this.stream.Seek(-1, SeekOrigin.Current);

                if (value == 0x78) // 'x'
                {
                    if (!this.xrefKindDetected)
                    {
                        this.xrefKindDetected = true;
                        this.usesXrefStreams = false;
                    }

                    result = this.ReadXrefTable(buffer, offsetShift);
                }
                else if (value >= 0x30 && value <= 0x39) // ['0'..'9']
                {
                    if (!this.xrefKindDetected)
                    {
                        this.xrefKindDetected = true;
                        this.usesXrefStreams = true;
                    }

                    result = this.ReadXrefStream(buffer, offsetShift);
                }

                // A header offset of 0 leaves nothing to shift by, so there is no second attempt.
                if (result || headerOffset == 0)
                    break;

                xrefOffset += headerOffset;
                offsetShift = headerOffset;
            }

            return result;
        }

        /// <summary>
        /// Parses a classic table: 'xref', then subsections of 'first count' each followed by count
        /// entries of offset, generation and type, then 'trailer' and its dictionary, which is
        /// appended to trailers. Another subsection is recognised by a leading digit after
        /// whitespace. Entries only fill empty slots, so a section read earlier keeps its values. A
        /// token of the wrong kind returns false, possibly after some entries were stored.
        /// </summary>
        private bool ReadXrefTable(byte[] buffer, int offsetShift)
        {
            PdfObjectTokenType tokenType;
            int tokenLength = this.parser.Tokenizer.ReadToken(buffer, out tokenType);
            if (tokenType != PdfObjectTokenType.Xref)
                return false;

            while (true)
            {
                this.parser.Tokenizer.SkipWhitespace();

                int next = this.stream.Peek();
                if (next < 0x30 || next > 0x39)
                    break;

                tokenLength = this.parser.Tokenizer.ReadToken(buffer, out tokenType);
                if (tokenType != NumberToken)
                    return false;

                int firstObject = (int)PdfValueConverter.ParseNumber(buffer, 0, tokenLength);
                tokenLength = this.parser.Tokenizer.ReadToken(buffer, out tokenType);
                if (tokenType != NumberToken)
                    return false;

                int count = (int)PdfValueConverter.ParseNumber(buffer, 0, tokenLength);
                // first + count may not exceed the file length, a bound a real table stays under
                // since each listed entry takes bytes in the file.
                if (firstObject < 0 || count < 0 || (long)firstObject + count > this.stream.Length)
                    return false;

                this.EnsureXrefTableSize(firstObject + count);
                for (int i = firstObject; i < firstObject + count; i++)
                {
                    tokenLength = this.parser.Tokenizer.ReadToken(buffer, out tokenType);
                    if (tokenType != NumberToken)
                        return false;

                    long offset = (long)PdfValueConverter.ParseNumber(buffer, 0, tokenLength);

                    tokenLength = this.parser.Tokenizer.ReadToken(buffer, out tokenType);
                    if (tokenType != NumberToken)
                        return false;

                    int generation = (int)PdfValueConverter.ParseNumber(buffer, 0, tokenLength);

                    tokenLength = this.parser.Tokenizer.ReadToken(buffer, out tokenType);
                    // The type is the first byte of the third token.
                    char entryType = (char)buffer[0];
                    // Resetting i and firstObject to 0 maps the subsection onto 0..count-1; e.g.
                    // '1 3' whose first entry is '0 65535 f' stores its three entries at 0, 1 and
                    // 2 instead of 1, 2 and 3.
                    if (offset == 0 && generation == 65535 && entryType == 'f' && i == 1)
                    {
                        // the first free object in the table is not object zero - treat it as object zero
                        i = firstObject = 0;
                    }

                    // A slot filled by an earlier section is kept; offsetShift is added to every
                    // entry here, free ones included.
                    if (this.xrefTable[i] == null)
                        this.xrefTable[i] = new PdfXrefEntry(offset + offsetShift, generation, entryType);
                }
            }

            tokenLength = this.parser.Tokenizer.ReadToken(buffer, out tokenType);
            if (tokenType != PdfObjectTokenType.Trailer)
                return false;

            tokenLength = this.parser.Tokenizer.ReadToken(buffer, out tokenType);
            if (tokenType != PdfObjectTokenType.DictionaryStart)
                return false;

            PdfCosDictionary trailerDictionary = this.parser.ReadDictionary(buffer, 0L, 0);
            if (trailerDictionary == null)
                return false;

            // The trailer dictionary becomes the PdfCosStream kept in trailers through
            // FreeResource.
            PdfCosStream trailer = trailerDictionary.FreeResource();
            this.trailers.Add(trailer);

            return true;
        }

        /// <summary>
        /// Parses a cross-reference stream at the current position: the stream object is appended
        /// to trailers, /Size (0 up to the file length) sizes the table, which also grows to
        /// ClonePackage + 1, and /W gives the byte widths of the three fields. Entries are decoded
        /// from DecodedStream as one run 0..Size-1 or per /Index pair. The result is false when the
        /// object is not a stream or has no /W array, and otherwise comes from the last run
        /// decoded.
        /// </summary>
        internal bool ReadXrefStream(byte[] buffer, int offsetShift)
        {
            // Cross reference stream.
            bool result = false;

            PdfCosStream xrefStream = this.parser.ReadIndirectObject(buffer, true, "") as PdfCosStream;
            if (xrefStream != null)
            {
                this.trailers.Add(xrefStream);

                int size = xrefStream.InsertDrive("/Size", 0);
                if (size < 0 || size > this.stream.Length)
                    return false;

                this.EnsureXrefTableSize(size); // prealocate table

                // Grown only when ClonePackage is below the file length, the same bound used for
                // counts.
                if (xrefStream.ClonePackage >= this.xrefTable.Length && xrefStream.ClonePackage < this.stream.Length)
                    this.EnsureXrefTableSize(xrefStream.ClonePackage + 1); // expand table

                PdfCosArray widths = xrefStream["/W"] as PdfCosArray;
                if (widths != null)
                {
                    // E.g. /W [1 2 1] means four bytes per entry: one type byte, two offset bytes,
                    // one generation byte.
                    int typeWidth = widths.SortActivator(0);
                    int offsetWidth = widths.SortActivator(1);
                    int generationWidth = widths.SortActivator(2);

                    PdfBlockStream data = xrefStream.DecodedStream as PdfBlockStream;

                    PdfCosArray sections = xrefStream["/Index"] as PdfCosArray;
                    if (sections == null)
                        result = this.ReadXrefStreamEntries(data, 0, size, typeWidth, offsetWidth, generationWidth, offsetShift); // default index
                    else
                    {
                        // may have more sections
                        for (int i = 0; i < sections.Length; i += 2)
                        {
                            // Each /Index pair is checked against the file length, and the table
                            // grows to first + count before its run is decoded.
                            int firstObject = sections.SortActivator(i);
                            int count = sections.SortActivator(i + 1);
                            if (firstObject < 0 || count < 0 || (long)firstObject + count > this.stream.Length)
                                return false;

                            this.EnsureXrefTableSize(firstObject + count);
                            result = this.ReadXrefStreamEntries(data, firstObject, count, typeWidth, offsetWidth, generationWidth, offsetShift);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Decodes count fixed-width entries into slots firstObject onward; each field is
        /// big-endian, e.g. bytes 01 1F 40 00 with /W [1 2 1] give type 1, offset 0x1F40 = 8000 and
        /// generation 0. Bytes are read for every entry even when the slot is already filled, so
        /// the entries after it stay aligned. Always returns true.
        /// </summary>
        internal bool ReadXrefStreamEntries(PdfBlockStream data, int firstObject, int count, int typeWidth, int offsetWidth, int generationWidth, int offsetShift)
        {
            int typeField = 0, offsetField = 0, generationField = 0;
            for (int i = firstObject; i < firstObject + count; i++)
            {
                generationField = offsetField = typeField = 0;
                for (int j = 0; j < typeWidth; j++)
                    typeField = (typeField << 8) + data.ReadByte();

                for (int j = 0; j < offsetWidth; j++)
                    offsetField = (offsetField << 8) + data.ReadByte();

                for (int j = 0; j < generationWidth; j++)
                    generationField = (generationField << 8) + data.ReadByte();

                if (this.xrefTable[i] == null)
                {
                    // A zero type width means type 1; 0 is free, 1 in use, 2 compressed with
                    // Offset holding the object-stream number, and any other type becomes '\0',
                    // which LoadObject does not load.
                    int entryKind = typeWidth != 0 ? typeField : 1;
                    char entryType;
                    switch (entryKind)
                    {
                        case 0:
                            entryType = 'f';
                            break;
                        case 1:
                            entryType = 'n';
                            break;
                        case 2:
                            entryType = 'o';
                            break;
                        default:
                            entryType = '\0';
                            break;
                    }

                    long offset = offsetWidth != 0 ? offsetField : 0L;
                    // Only in-use entries hold file offsets, so only they get the header shift.
                    if (entryType == 'n')
                        offset += offsetShift;
                    int generation = generationWidth != 0 ? generationField : 0;
                    this.xrefTable[i] = new PdfXrefEntry(offset, generation, entryType);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the object for reference, loading and caching it on its entry, or null when the
        /// number is 0, out of range, has no entry or has an entry type not handled here. A cached
        /// object is returned as is unless it is a stream with UpdateServer set and stream data is
        /// wanted, in which case it is read again. handler is used for data read after an indirect
        /// /Length and for loading object streams; ReadIndirectObject is not given it.
        /// </summary>
        internal PdfCosObject LoadObject(PdfCosIndirectReference reference, PdfSecurityHandler handler, bool loadStreamData = true, string expectedType = "")
        {
            PdfCosObject cosObject = null;
            long objectNumber = reference.ObjectNumber;

            if (objectNumber > 0 && objectNumber < this.xrefTable.Length)
            {
                PdfXrefEntry entry = this.xrefTable[objectNumber];
                if (entry != null)
                {
                    cosObject = entry.ReferencedObject;

                    PdfCosStream loadedStream = cosObject as PdfCosStream;
                    bool reloadStream = (loadedStream != null && loadedStream.UpdateServer) && loadStreamData;

                    if ((cosObject == null) || reloadStream)
                    {
                        // read object
                        switch (entry.Type)
                        {
                            case 'n':
                                {
                                    // object is not loaded - load it...
                                    this.stream.Seek(entry.Offset, SeekOrigin.Begin);
                                    cosObject = this.parser.ReadIndirectObject(this.buffer, loadStreamData, expectedType);

                                    PdfCosStream cosStream = cosObject as PdfCosStream;
                                    bool dataMissing = cosStream != null && cosStream.DisposeToolbar > 0 && cosStream.InternalStream == null;
                                    if (dataMissing && loadStreamData)
                                    {
                                        // stream data has not been loaded because its length is an indirect reference
                                        PdfCosIndirectReference lengthReference = cosStream[PdfNames.Length] as PdfCosIndirectReference;
                                        if (lengthReference != null)
                                        {
                                            // The length object is loaded recursively with
                                            // expectedType "number"; a length that does not load
                                            // as a number leaves the stream without data.
                                            PdfCosNumber length = this.LoadObject(lengthReference, handler, loadStreamData, "number") as PdfCosNumber;
                                            if (length != null)
                                            {
                                                this.stream.Seek(cosStream.DisposeToolbar, SeekOrigin.Begin);
                                                cosStream.InternalStream = this.parser.ReadStreamData((int)length.Value, (int)cosStream.ClonePackage, (int)cosStream.SequenceNumber, handler, this.buffer);
                                            }
                                        }
                                    }
                                }
                                break;
                            case 'o':
                                {
                                    // object is in object stream
                                    PdfCosIndirectReference objectStreamReference = new PdfCosIndirectReference((int)entry.Offset, 0);
                                    // The containing stream is loaded recursively with its data
                                    // and parsed as a whole; e.g. entry 15 of type 'o' with Offset
                                    // 7 loads 7 0 R and then takes object 15 from it.
                                    PdfCosStream objectStream = this.LoadObject(objectStreamReference, handler, true, "") as PdfCosStream;
                                    if (objectStream != null)
                                    {
                                        this.LoadObjectStream(objectStream, (int)objectNumber);
                                        cosObject = this.xrefTable[objectNumber].ReferencedObject;

                                        // A compressed dictionary is wrapped in a container
                                        // recording its number, like the one LoadPageTreeRoot
                                        // builds, and the container replaces the plain dictionary
                                        // in the cache.
                                        PdfCosDictionary dictionary = cosObject as PdfCosDictionary;
                                        if (dictionary != null)
                                        {
                                            PdfCosDictionaryContainer container = new PdfCosDictionaryContainer(dictionary);
                                            container.ClonePackage = objectNumber;
                                            container.OriginalObjectNumber = objectNumber;
                                            this.xrefTable[objectNumber].ReferencedObject = container;
                                            cosObject = container;
                                        }
                                    }
                                    break;
                                }
                            case 'f':
                                cosObject = PdfCosNull.FormatNode;
                                break;
                        }

                        // Stored even when null, e.g. for an unknown entry type, so the next call
                        // tries again.
                        entry.ReferencedObject = cosObject;
                    }
                }
            }

            return cosObject;
        }

        /// <summary>
        /// Parses every object in objectStream: /N pairs of 'number offset' come first, and each
        /// object starts at /First plus its offset in the decoded data; e.g. /N 2, /First 12 and
        /// header '10 0 11 25' put object 10 at byte 12 and object 11 at byte 37. An object is
        /// cached only when its entry is still of type 'o' and its Offset equals this stream's
        /// ClonePackage, so members a newer entry places elsewhere are not overwritten.
        /// </summary>
        private void LoadObjectStream(PdfCosStream objectStream, int objectNumber)
        {
            int objectCount = objectStream.InsertDrive("/N", 0);
            int firstOffset = objectStream.InsertDrive("/First", 0);
            int[] objectNumbers = new int[objectCount];
            int[] objectOffsets = new int[objectCount];

            PdfBlockStream data = objectStream.DecodedStream as PdfBlockStream;
            PdfObjectParser objectParser = new PdfObjectParser(data);
            PdfObjectTokenType tokenType = PdfObjectTokenType.Null;
            // A pair whose tokens are not numbers leaves 0 in both arrays, and object number 0
            // then fails the range check below.
            for (int index = 0; index < objectCount; index++)
            {
                int tokenLength = objectParser.Tokenizer.ReadToken(this.buffer, out tokenType);
                if (tokenType == NumberToken)
                    objectNumbers[index] = (int)PdfValueConverter.ParseNumber(this.buffer, 0, tokenLength);

                tokenLength = objectParser.Tokenizer.ReadToken(this.buffer, out tokenType);
                if (tokenType == NumberToken)
                    objectOffsets[index] = (int)PdfValueConverter.ParseNumber(this.buffer, 0, tokenLength);
            }

            for (int k = 0; k < objectCount; k++)
            {
                // E.g. object 40 in a 30-slot table throws with the range 1..29.
                if (objectNumbers[k] < 1 || objectNumbers[k] >= this.xrefTable.Length)
                    throw new PdfInvalidDataException(string.Format("Object {0} is out of range (1..{1})", objectNumbers[k], this.xrefTable.Length - 1));
                data.Seek(firstOffset + objectOffsets[k], SeekOrigin.Begin);
                // The object number is passed along because the data holds no 'obj' header for it.
                PdfCosObject cosObject = objectParser.ReadObjectWithoutHeader(this.buffer, objectNumbers[k]);

                if (this.xrefTable[objectNumbers[k]].Type == 'o')
                {
                    if (this.xrefTable[objectNumbers[k]].Offset == objectStream.ClonePackage)
                        this.xrefTable[objectNumbers[k]].ReferencedObject = cosObject;
                }
            }
        }

        /// <summary>
        /// Replaces indirect references with loaded objects throughout every cached dictionary,
        /// container and array in the table, then in page dictionaries whose OriginalObjectNumber
        /// is 0. A reference is replaced but its target is not walked from there; each cached
        /// target is handled in its own turn of the table loop. Objects loaded during this pass at
        /// indexes the loop has not reached yet are walked later, those at earlier indexes are not.
        /// </summary>
        internal void ResolveAllReferences()
        {
            for (int index = 0; index < this.xrefTable.Length; index++)
            {
                if (this.xrefTable[index] != null)
                {
                    if (this.xrefTable[index].ReferencedObject != null)
                    {
                        switch (this.xrefTable[index].ReferencedObject.Type)
                        {
                            default:
                                continue;
                            case PdfCosObjectType.Cos:
                            case PdfCosObjectType.Dictionary:
                                this.ResolveDictionaryReferences(this.xrefTable[index].ReferencedObject as PdfCosDictionary);
                                continue;
                            case PdfCosObjectType.Array:
                                this.ResolveArrayReferences(this.xrefTable[index].ReferencedObject as PdfCosArray);
                                continue;
                        }
                    }
                }
            }

            for (int index = 0; index < this.pageDictionaries.Count; index++)
            {
                if (this.pageDictionaries[index].OriginalObjectNumber == 0)
                    this.ResolveDictionaryReferences(this.pageDictionaries[index]);
            }
        }

        /// <summary>
        /// Recurses into inline dictionaries and arrays; a reference that does not load becomes
        /// PdfCosNull.FormatNode, and values of type Cos are not descended into.
        /// </summary>
        private void ResolveDictionaryReferences(PdfCosDictionary dictionary)
        {
            foreach (string key in dictionary.Keys)
            {
                switch (dictionary[key].Type)
                {
                    case PdfCosObjectType.IndirectReference:
                        PdfCosObject value = this.LoadObject(dictionary[key] as PdfCosIndirectReference, this.securityHandler, true, "");
                        if (value == null)
                            value = PdfCosNull.FormatNode;

                        dictionary[key] = value;
                        break;

                    case PdfCosObjectType.Dictionary:
                        this.ResolveDictionaryReferences(dictionary[key] as PdfCosDictionary);
                        break;

                    case PdfCosObjectType.Array:
                        this.ResolveArrayReferences(dictionary[key] as PdfCosArray);
                        break;
                }
            }
        }

        /// <summary>
        /// Same rules as ResolveDictionaryReferences, applied to array elements by index.
        /// </summary>
        private void ResolveArrayReferences(PdfCosArray array)
        {
            for (int index = 0; index < array.Length; index++)
            {
                switch (array[index].Type)
                {
                    case PdfCosObjectType.IndirectReference:
                        PdfCosObject value = this.LoadObject(array[index] as PdfCosIndirectReference, this.securityHandler, true, "");
                        if (value == null)
                            value = PdfCosNull.FormatNode;

                        array[index] = value;
                        break;

                    case PdfCosObjectType.Dictionary:
                        this.ResolveDictionaryReferences(array[index] as PdfCosDictionary);
                        break;

                    case PdfCosObjectType.Array:
                        this.ResolveArrayReferences(array[index] as PdfCosArray);
                        break;
                }
            }
        }

        /// <summary>
        /// Position of objectNumber in pageObjectNumbers, or -1 when absent; when repeated walks
        /// have added duplicates, the first match counts.
        /// </summary>
        internal int GetPageIndex(long objectNumber)
        {
            return this.pageObjectNumbers.IndexOf(objectNumber);
        }

        /// <summary>
        /// Finds the page by walking from the inline /Pages node with a running index that starts
        /// at 0.
        /// </summary>
        internal PdfCosDictionary GetPage(int pageIndex)
        {
            if (pageIndex < 0 || pageIndex >= this.pageCount)
                throw new ArgumentOutOfRangeException("pageNumber");

            PdfCosDictionary pages = this.catalog[PdfNames.Pages] as PdfCosDictionary;

            int currentIndex = 0;

            return this.FindPage(pages, pageIndex, ref currentIndex);
        }

        /// <summary>
        /// Returns the leaf whose document-order index equals pageIndex, advancing currentIndex
        /// past each subtree that cannot hold it. A node is a leaf when its /Type is /Page or it
        /// has no /Kids; /Count is read with 1 as InsertDrive's second argument. E.g. kids A
        /// (/Count 3) and B (/Count 2), pageIndex 4: A covers 0..2, so currentIndex becomes 3; B
        /// covers 3..4 and is entered; its first leaf, with count 1, moves the index to 4, and the
        /// second leaf is returned.
        /// </summary>
        private PdfCosDictionary FindPage(PdfCosDictionary node, int pageIndex, ref int currentIndex)
        {
            if (node.SelectSolution("/Type", "") == "/Page" || node[PdfNames.Kids] == null)
            {
                // this is leaf node - page
                if (pageIndex == currentIndex)
                    return node;
            }

            int count = node.InsertDrive("/Count", 1);

            // Only a subtree whose range [currentIndex, currentIndex + count) holds the target is
            // entered; any other only adds its count.
            if (pageIndex >= currentIndex && pageIndex < currentIndex + count)
            {
                PdfCosArray kids = node[PdfNames.Kids] as PdfCosArray;
                if (kids == null)
                {
                    PdfCosIndirectReference kidsReference = node[PdfNames.Kids] as PdfCosIndirectReference;
                    if (kidsReference != null)
                        kids = this.LoadObject(kidsReference, this.securityHandler, true, "") as PdfCosArray;
                }

                // A node in range whose kids cannot be loaded yields null, and its caller moves on
                // to the next kid.
                if (kids == null)
                    return null;

                PdfCosDictionary kid = null;
                for (int i = 0; i < kids.Length; i++)
                {
                    // if dictionary is indirect reference - load it
                    kid = kids[i] as PdfCosDictionary;
                    if (kid == null)
                    {
                        PdfCosIndirectReference kidReference = kids[i] as PdfCosIndirectReference;
                        if (kidReference != null)
                            kid = this.LoadObject(kidReference, this.securityHandler, true, "") as PdfCosDictionary;
                    }

                    // An indirect kid is loaded for the search but not written back into /Kids.
                    kid = this.FindPage(kid, pageIndex, ref currentIndex);
                    if (kid != null)
                        return kid;
                }
            }
            else
            {
                currentIndex += count;
            }

            return null;
        }

        /// <summary>
        /// Replaces every indirect reference reachable from root with its loaded object,
        /// depth-first through an explicit stack rather than recursion. Under a dictionary key, a
        /// loaded container whose /Type is /Page or /Pages is put back as its reference; in an
        /// array, only /Page is. With detachContainers, each Cos node popped gets ClonePackage 0
        /// and HideActivator true. A value already inline with type Cos is not pushed; only a
        /// container just loaded from a reference is pushed, as a dictionary.
        /// </summary>
        private void LoadReferencedObjects(PdfCosObject root, bool detachContainers, bool loadStreamData)
        {
            Stack<PdfCosObject> pending = new Stack<PdfCosObject>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                PdfCosObject current = pending.Pop();
                switch (current.Type)
                {
                    case PdfCosObjectType.Cos:
                    case PdfCosObjectType.Dictionary:
                        {
                            // The root itself is included when it is a Cos node.
                            if (current.Type == PdfCosObjectType.Cos && detachContainers)
                            {
                                (current as PdfCosDictionaryContainer).ClonePackage = 0;
                                (current as PdfCosDictionaryContainer).HideActivator = true;
                            }

                            PdfCosDictionary dictionary = current as PdfCosDictionary;
                            string[] keys = dictionary.Keys;
                            for (int i = 0; i < keys.Length; i++)
                            {
                                PdfCosObject value = dictionary[keys[i]];
                                PdfCosObjectType valueType = value.Type;
                                if (valueType == PdfCosObjectType.IndirectReference)
                                {
                                    value = this.LoadObject(value as PdfCosIndirectReference, this.securityHandler, loadStreamData, "");
                                    if (value != null)
                                    {
                                        PdfCosObject reference = dictionary[keys[i]];
                                        valueType = value.Type;
                                        dictionary[keys[i]] = value;
                                        if (value.Type == PdfCosObjectType.Cos)
                                        {
                                            // A loaded container is walked as a dictionary, unless
                                            // it is a page node, which gets its reference back and
                                            // is not walked.
                                            value = value as PdfCosDictionaryContainer;
                                            valueType = PdfCosObjectType.Dictionary;
                                            string type = (value as PdfCosDictionary).SelectSolution("/Type", "");
                                            if (type == "/Page" || type == "/Pages")
                                            {
                                                // pages stay referenced indirectly
                                                valueType = PdfCosObjectType.IndirectReference;
                                                dictionary[keys[i]] = reference;
                                            }
                                        }
                                    }
                                }

                                // Only arrays and dictionaries are walked further; strings,
                                // numbers, names and inline Cos values stop here.
                                if (valueType == PdfCosObjectType.Array || valueType == PdfCosObjectType.Dictionary)
                                    pending.Push(value);
                            }

                            dictionary.HideActivator = false;
                        }
                        break;
                    case PdfCosObjectType.Array:
                        {
                            PdfCosArray array = current as PdfCosArray;
                            for (int i = 0; i < array.Length; i++)
                            {
                                PdfCosObject item = array[i];
                                PdfCosObjectType itemType = item.Type;
                                if (itemType == PdfCosObjectType.IndirectReference)
                                {
                                    item = this.LoadObject(item as PdfCosIndirectReference, this.securityHandler, loadStreamData, "");
                                    if (item != null)
                                    {
                                        if (item.Type == PdfCosObjectType.Cos)
                                        {
                                            // Only /Page stays a reference here; a /Pages
                                            // container found in an array is inlined and walked.
                                            if ((item as PdfCosDictionary).SelectSolution("/Type", "") != "/Page")
                                            {
                                                array[i] = item;
                                                itemType = PdfCosObjectType.Dictionary;
                                            }
                                        }
                                        else
                                        {
                                            itemType = item.Type;
                                            array[i] = item;
                                        }
                                    }
                                }

                                if (itemType == PdfCosObjectType.Array || itemType == PdfCosObjectType.Dictionary)
                                    pending.Push(item);
                            }

                            array.HideActivator = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the xref table and trailers by scanning every token from startOffset to the end
        /// of the stream, without reading any xref section. Each 'N G obj' header becomes an in-use
        /// entry at the offset of N, and ParseRepairedObject steps over the object's dictionary and
        /// stream data. Each top-level dictionary and each /XRef stream dictionary updates running
        /// /Encrypt, /ID, /Root, /Info and /Prev values and inserts a trailer built from them at
        /// index 0. Later headers for a number overwrite earlier ones; the result is always true.
        /// </summary>
        internal bool RebuildXrefTable(long startOffset)
        {
            this.stream.Position = startOffset;
            long position = this.stream.Position;
            this.stream.Read(this.buffer, 0, 1024);
            this.stream.Position = position;
            byte[] signature = new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2d }; // '%PDF-'
            int headerPosition = PdfSyntaxHelper.IndexOf(this.buffer, 0, signature);
            // Skips the eight bytes of '%PDF-x.y' when the header lies in the first 1024 bytes
            // after startOffset; otherwise the scan starts at startOffset itself.
            if (headerPosition >= 0)
                this.stream.Position = position + headerPosition + 8;

            PdfCosObject encrypt = null;
            PdfCosObject id = null;
            PdfCosObject root = null;
            PdfCosObject info = null;
            PdfCosObject prev = null;
            long tokenPosition = 0;
            long previousNumber = 0;
            long maxObjectNumber = 0;
            long lastNumber = 0;
            long previousNumberPosition = 0;
            long lastNumberPosition = 0;
            List<long[]> foundObjects = new List<long[]>();
            int tokenLength = 0;
            PdfObjectTokenType tokenType;
            do
            {
                tokenPosition = this.stream.Position;
                tokenLength = this.parser.Tokenizer.ReadToken(this.buffer, out tokenType);
                if (tokenType == NumberToken)
                {
                    // The last two numbers and the position of the earlier one are kept, so at
                    // 'obj' they give object number, generation and offset; e.g. '12 0 obj' at
                    // position 5000 records object 12, generation 0, offset 5000.
                    previousNumberPosition = lastNumberPosition;
                    previousNumber = lastNumber;
                    lastNumberPosition = tokenPosition;
                    lastNumber = (int)PdfValueConverter.ParseNumber(this.buffer, 0, tokenLength);
                }

                if (tokenType == PdfObjectTokenType.Obj)
                {
                    // object header: object number, generation, offset
                    if (previousNumber >= 0 && previousNumber < this.stream.Length)
                    {
                        // A negative object number, or one not below the file length, is not
                        // recorded.
                        foundObjects.Add(new long[] { previousNumber, lastNumber, previousNumberPosition });
                        if (previousNumber > maxObjectNumber)
                            maxObjectNumber = previousNumber;
                    }

                    // Reads the object body so the scan resumes after it instead of inside its
                    // stream data; for a /XRef dictionary its /Encrypt and /ID also come back
                    // through the ref arguments.
                    PdfCosDictionary objectDictionary = this.ParseRepairedObject(ref encrypt, ref id);
                    if (objectDictionary != null)
                    {
                        // A cross-reference stream also acts as a trailer: its keys update the
                        // running values and a trailer is built from them.
                        if (objectDictionary.GetKeyValueAsString(PdfNames.Type, "") == "/XRef")
                        {
                            if (objectDictionary[PdfNames.Encrypt] != null)
                                encrypt = objectDictionary[PdfNames.Encrypt];
                            if (objectDictionary[PdfNames.ID] != null)
                                id = objectDictionary[PdfNames.ID];
                            if (objectDictionary[PdfNames.Root] != null)
                                root = objectDictionary[PdfNames.Root];
                            if (objectDictionary[PdfNames.Info] != null)
                                info = objectDictionary[PdfNames.Info];
                            if (objectDictionary[PdfNames.Prev] != null)
                                prev = objectDictionary[PdfNames.Prev];

                            PdfCosStream trailer = new PdfCosStream();
                            // /Size reflects the highest number seen so far, not the final one;
                            // e.g. after objects up to 40 it is 41 even if object 90 follows.
                            trailer[PdfNames.Size] = new PdfCosNumber((double)(maxObjectNumber + 1));
                            trailer[PdfNames.Root] = root;
                            trailer[PdfNames.Encrypt] = encrypt;
                            trailer[PdfNames.Info] = info;
                            trailer[PdfNames.Prev] = prev;
                            trailer[PdfNames.ID] = id;
                            this.trailers.Insert(0, trailer);
                        }
                    }
                }

                // A dictionary start reached at the top level of the scan is read as a trailer;
                // object dictionaries are normally consumed by ParseRepairedObject before this
                // point.
                if (tokenType == PdfObjectTokenType.DictionaryStart)
                {
                    PdfCosDictionary trailerDictionary = this.parser.ReadDictionary(this.buffer, 0L, 0);
                    if (trailerDictionary == null)
                        continue; // a trailer that does not parse is passed over and the scan goes on
                    if (trailerDictionary[PdfNames.Encrypt] != null)
                        encrypt = trailerDictionary[PdfNames.Encrypt];
                    if (trailerDictionary[PdfNames.ID] != null)
                        id = trailerDictionary[PdfNames.ID];
                    if (trailerDictionary[PdfNames.Root] != null)
                        root = trailerDictionary[PdfNames.Root];
                    if (trailerDictionary[PdfNames.Info] != null)
                        info = trailerDictionary[PdfNames.Info];
                    if (trailerDictionary[PdfNames.Prev] != null)
                        prev = trailerDictionary[PdfNames.Prev];

                    PdfCosStream trailer = new PdfCosStream();
                    trailer[PdfNames.Size] = new PdfCosNumber((double)(maxObjectNumber + 1));
                    trailer[PdfNames.Root] = root;
                    trailer[PdfNames.Encrypt] = encrypt;
                    trailer[PdfNames.Info] = info;
                    trailer[PdfNames.Prev] = prev;
                    trailer[PdfNames.ID] = id;
                    // Inserting at 0 makes the last trailer in the file trailers[0], the one
                    // LoadCatalog and SetupSecurityHandler read.
                    this.trailers.Insert(0, trailer);
                }

                // An unreadable token is stepped over one byte at a time so the scan always moves
                // forward.
                if (tokenType == PdfObjectTokenType.Invalid)
                    this.stream.ReadByte();
            }
            while (tokenType != PdfObjectTokenType.EndOfFile);

            // Sized to the highest number found plus one; each recorded header then fills its slot
            // in scan order, so the last one for a number stays.
            this.EnsureXrefTableSize(maxObjectNumber + 1);
            for (int index = 0; index < foundObjects.Count; index++)
            {
                long[] foundObject = foundObjects[index];
                this.xrefTable[foundObject[0]] = new PdfXrefEntry(foundObject[2], (int)foundObject[1], 'n');
            }

            // Slot 0 is always replaced by a free entry, whatever the scan recorded there.
            this.xrefTable[0] = new PdfXrefEntry(0L, 65536, 'f');
            return true;
        }

        /// <summary>
        /// Reads the body after an 'obj' keyword and leaves the stream past it, returning the
        /// object's dictionary, or null when the body is not a dictionary; a dictionary that fails
        /// to parse throws. When a number follows the dictionary, the position is put back before
        /// it; otherwise tokens are skipped up to 'stream', 'endobj', an invalid token or the end.
        /// After 'stream', with a known length, the data is stepped over, checking for 'endstream'
        /// at the declared end and scanning byte by byte when it is missing.
        /// </summary>
        private PdfCosDictionary ParseRepairedObject(ref PdfCosObject encrypt, ref PdfCosObject id)
        {
            long length = 0;
            long dataStart = 0;
            PdfCosDictionary dictionary = null;
            PdfObjectTokenType tokenType;
            this.parser.Tokenizer.ReadToken(this.buffer, out tokenType);
            if (tokenType == PdfObjectTokenType.DictionaryStart)
            {
                dictionary = this.parser.ReadDictionary(this.buffer, 0L, 0);
                if (dictionary == null)
                    throw new PdfInvalidDataException("Cannot parse dictionary.");

                if (dictionary.SelectSolution("/Type", "") == "/XRef")
                {
                    if (dictionary[PdfNames.Encrypt] != null)
                        encrypt = dictionary[PdfNames.Encrypt];
                    if (dictionary[PdfNames.ID] != null)
                        id = dictionary[PdfNames.ID];
                }

                string subtype = dictionary.SelectSolution("/Subtype", "");
                // A declared /Length of 0 is raised to 1 when /Length is indirect or the object is
                // an image, so the data is skipped by the keyword scan below rather than tokenized
                // by the outer loop.
                length = dictionary.InsertDrive("/Length", 0);
                if (length == 0)
                {
                    if (dictionary[PdfNames.Length] is PdfCosIndirectReference || subtype == "/Image")
                        length++;
                }
            }

            long position = this.parser.Stream.Position;
            this.parser.Tokenizer.ReadToken(this.buffer, out tokenType);
            // A number right after the dictionary is taken as the next object's header, so the
            // position is restored for the outer scan to read it.
            if (tokenType == NumberToken && dictionary != null)
            {
                this.parser.Stream.Position = position;
                return dictionary;
            }

            while (tokenType != PdfObjectTokenType.Stream &&
                tokenType != PdfObjectTokenType.EndObj &&
                tokenType != PdfObjectTokenType.Invalid &&
                tokenType != PdfObjectTokenType.EndOfFile)
                this.parser.Tokenizer.ReadToken(this.buffer, out tokenType);

            if (tokenType == PdfObjectTokenType.Stream)
            {
                // One byte after 'stream' is always consumed, and when it is a carriage return
                // (13) a following line feed (10) is consumed too, so dataStart is the first data
                // byte for CRLF and LF endings alike.
                int value = this.stream.ReadByte();
                if (value == 13)
                {
                    value = this.stream.Peek();
                    if (value == 10)
                        this.stream.ReadByte();
                }

                dataStart = this.stream.Position;
                if (length > 0)
                {
                    this.stream.Position = dataStart + length;
                    this.parser.Tokenizer.ReadToken(this.buffer, out tokenType);
                    // A correct length lands on 'endstream', which the tokenizer confirms before
                    // any scanning.
                    if (tokenType != PdfObjectTokenType.EndStream)
                    {
                        // declared length is wrong - scan for the end of the stream or object
                        this.stream.Position = dataStart;
                        byte[] endStreamKeyword = new byte[] { 0x65, 0x6e, 0x64, 0x73, 0x74, 0x72, 0x65, 0x61, 0x6d }; // 'endstream'
                        byte[] endObjectKeyword = new byte[] { 0x65, 0x6e, 0x64, 0x6f, 0x62, 0x6a }; // 'endobj'
                        // The window is six bytes, the length of 'endobj', so 'endstream' matches
                        // on its first six bytes; the scan ends just past the matching window or
                        // at the end of the file.
                        int keywordLength = endObjectKeyword.Length;
                        this.stream.Read(this.buffer, 0, keywordLength);
                        while (!PdfSyntaxHelper.RangeEquals(this.buffer, 0, endStreamKeyword, 0, keywordLength) &&
                            !PdfSyntaxHelper.RangeEquals(this.buffer, 0, endObjectKeyword, 0, keywordLength))
                        {
                            value = this.stream.ReadByte();
                            if (value == -1)
                                break;

                            // Shifts the window one byte left and appends the new byte, comparing
                            // it again on the next loop test.
                            for (int i = 0; i < keywordLength - 1; i++)
                                this.buffer[i] = this.buffer[i + 1];
                            this.buffer[keywordLength - 1] = (byte)value;
                        }
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Builds the catalog from an already cached root: the first trailer's /Root must be a
        /// reference whose entry already holds the loaded dictionary, e.g. after LoadAllObjects.
        /// Unlike LoadCatalog nothing is loaded, ClonePackage and OriginalObjectNumber are not set
        /// on the Component, and the entry keeps its object.
        /// </summary>
        internal void CreateCatalogFromLoadedRoot()
        {
            PdfCosIndirectReference rootReference = this.trailers[0][PdfNames.Root] as PdfCosIndirectReference;
            if (rootReference != null)
            {
                PdfXrefEntry rootEntry = this.XrefTable[rootReference.ObjectNumber];
                this.catalog = new Component(rootEntry.ReferencedObject as PdfCosDictionary);
            }
        }
    }
}
