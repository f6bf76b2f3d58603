/*
 * PdfPortfolio turns a PdfDocument into a PDF portfolio. Every constructor ends in InitDocument.
 * InitDocument seeds a random 16-byte id, writes a version extension, sets /PageMode to
 * /UseAttachments, clears /Perms, then builds the cover page and the collection state.
 * InitCoverPage makes sure a page tree with at least one page exists and takes its first page as
 * the cover. InitCollection reads or creates the /Collection dictionary and recovers the startup
 * document and folder membership from the key strings of the embedded-file name array. Before Save
 * writes the file, UpdateFileAttachments rebuilds those keys as an optional "<folderId>" prefix
 * plus the file name and stores the array back under /Names /EmbeddedFiles.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Represents PDF Portfolio.
    /// </summary>
    public class PdfPortfolio : PdfDocument
    {
        /// <summary>
        /// Wraps the /Collection dictionary; display mode, startup document, sort, attribute
        /// definitions and folders are all read and written through it.
        /// </summary>
        PdfPortfolioCollection collection;
        /// <summary>
        /// Parent of the cover page, taken from the cover's /Parent in InitCoverPage; the CoverPage
        /// setter edits this dictionary's /Kids array.
        /// </summary>
        PdfCosDictionary pagesDictionary;
        PdfPage coverPage;
        /// <summary>
        /// Last value given to VersionExtension; the setter compares against it by reference.
        /// </summary>
        PdfVersionExtension versionExtension;
        /// <summary>
        /// Built from the catalog in InitCollection; its UpdateRegistry is a flat key/value array,
        /// so item n sits at array indexes 2n and 2n+1.
        /// </summary>
        PdfPortfolioItemCollection items;

        #region Constructors

        /// <summary>
        /// Constructor.
        /// Initializes empty portfolio.
        /// </summary>
        public PdfPortfolio()
        {
            // A new PdfFile has no page tree or collection, so InitDocument creates a single
            // default cover page and a Details-mode collection.
            pdfFile = new PdfFile();
            InitDocument(pdfFile);
        }

        /// <summary>
        /// Opens PDF portfolio.
        /// </summary>
        /// <param name="fileName">Full name of portfolio file.</param>
        public PdfPortfolio(string fileName)
        {
            // InitDocument runs inside the using block, so everything it does with the file
            // happens while the stream is still open.
            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // No password is supplied on this path.
                pdfFile = new PdfFile(fileStream, null, null);
                InitDocument(pdfFile);
                fileStream.Close();
            }
        }

        /// <summary>
        /// Opens PDF portfolio.
        /// </summary>
        /// <param name="fileName">The full name of the portfolio file.</param>
        /// <param name="password">The document password. String.Empty or null if document is not encrypted.</param>
        public PdfPortfolio(string fileName, string password)
        {
            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                pdfFile = new PdfFile(fileStream, password, null);
                InitDocument(pdfFile);
                fileStream.Close();
            }
        }


        /// <summary>
        /// Opens a portfolio on a stream. The current position within the stream is treated as the beginning of the PDF document.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public PdfPortfolio(Stream stream)
            : this(stream, null)
        {
        }

        /// <summary>
        /// Opens a portfolio on a stream. The current position within the stream is treated as the beginning of the PDF document. 
        /// The position of the stream can be changed when accessing a file.
        /// </summary>
        /// <param name="stream">The stream containing a PDF document. The position within the stream will be treated as a beginning of the PDF document.</param>
        /// <param name="password">The document password. String.Empty or null if document is not encrypted.</param>
        public PdfPortfolio(Stream stream, string password)
        {
            // The stream is not disposed here and stays owned by the caller.
            pdfFile = new PdfFile(stream, password, null);
            InitDocument(pdfFile);
        }

        /// <summary>
        /// pdfFile is not set here; InitDocument assigns it from the argument.
        /// </summary>
        internal PdfPortfolio(PdfFile file)
        {
            InitDocument(file);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Implementation of PdfDocument.InitDocument.
        /// </summary>
        /// <param name="file">PDF file.</param>
        protected override void InitDocument(PdfFile file)
        {
            // Set first because the internal constructor passes the file without storing it, and
            // the helpers below read pdfFile.
            pdfFile = file;

            base.InitDocument(file);

            // The id is replaced with 16 fresh random bytes on every init, including for opened
            // files, and is handed to the writer in Save.
            var random = new Random();

            id = new Byte[16];

            for (var i = 0; i < id.Length; i++)
            {
                // Random.Next(256) returns a value from 0 to 255, so the cast to Byte never
                // truncates.
                id[i] = (Byte)random.Next(256);
            }

            // Assigning through the property, not the field, also writes extension level 3 on base
            // version 1.7 into /Extensions /ADBE.
            VersionExtension = new PdfVersionExtension()
            {
                Level = 3,
                PdfVersion = PdfVersion.Version17
            };

            // Makes viewers open the attachments panel; /Perms is cleared by assigning null.
            file.SortConnection[PdfNames.PageMode] = PdfNames.UseAttachments;
            file.SortConnection[PdfNames.Perms] = null;

            InitCoverPage();
            InitCollection();

            // Cleared only after InitCoverPage, whose else branch reads the first page dictionary
            // from AllocateAspect.
            pdfFile.AllocateAspect = null;
        }

        /// <summary>
        /// Ensures the page tree holds at least one page, makes the first page the cover and
        /// records that page's parent as pagesDictionary.
        /// </summary>
        void InitCoverPage()
        {
            var pages = pdfFile.SortConnection[PdfNames.Pages] as PdfCosDictionary;

            if (pages == null)
            {
                // When the catalog has no /Pages, a fresh /Type /Pages node is created and
                // attached.
                pages = new PdfCosDictionaryContainer();
                pages[PdfNames.Type] = PdfNames.Pages;

                pdfFile.SortConnection[PdfNames.Pages] = pages;
            }

            // A 0 from InsertDrive for "/Count" (always the case for the node just created) leads
            // to building one default page and setting /Count to 1.
            if (pages.InsertDrive("/Count", 0) == 0)
            {
                pages[PdfNames.Count] = new PdfCosNumber(1);
                var kids = new PdfCosArray();
                pages[PdfNames.Kids] = kids;

                var firstPage = new PdfCosDictionaryContainer();
                firstPage[PdfNames.Type] = PdfNames.Page;
                // 612 by 792 units, which is 8.5 by 11 inches at PDF's default 72 units per inch.
                firstPage[PdfNames.MediaBox] = new PdfCosArray(new Double[] { 0, 0, 612, 792 });
                firstPage[PdfNames.Resources] = new PdfCosDictionary();
                // The back link lets pagesDictionary be read from the cover's /Parent below,
                // whichever branch ran.
                firstPage[PdfNames.Parent] = pages;

                kids.Add(firstPage);

                coverPage = new PdfPage(firstPage, 3, true, true);
            }
            else
            {
                // An existing non-empty tree keeps its first page as the cover.
                coverPage = new PdfPage(pdfFile.AllocateAspect.PageDictionaries[0], 3, true, true);
            }

            pagesDictionary = coverPage.CosDictionary[PdfNames.Parent] as PdfCosDictionary;
        }

        /// <summary>
        /// Builds items from the catalog, then either wraps an existing /Collection and resolves
        /// its startup document and folders, or creates a new one.
        /// </summary>
        void InitCollection()
        {
            items = new PdfPortfolioItemCollection(pdfFile.SortConnection);

            var collectionDictionary = pdfFile.SortConnection[PdfNames.Collection] as PdfCosDictionary;

            if (collectionDictionary != null)
            {
                collection = new PdfPortfolioCollection(collectionDictionary);
                // An empty result means /D is absent, so no startup document is resolved.
                var documentRef = collection.UpdateAspect.SelectSolution("/D", String.Empty);

                if (documentRef != String.Empty)
                {   
                    // Keys sit at even indexes, so item index is arrayIndex / 2 (key at 4 is item
                    // 2). Every matching key assigns, so with duplicate names the last one wins.
                    for (var arrayIndex = 0; arrayIndex < items.UpdateRegistry.Length; arrayIndex += 2)
                    {
                        var attachmentStringRef = items.UpdateRegistry[arrayIndex] as PdfCosString;

                        if (attachmentStringRef != null)
                        {
                            if (attachmentStringRef.Value == documentRef)
                            {
                                collection.CopyAction = items[arrayIndex / 2];
                            }
                        }
                    }
                }

                // Folder membership is read only when the collection has a folder tree.
                if (collection.SplitQueue != null)
                {
                    for (var arrayIndex = 0; arrayIndex < items.UpdateRegistry.Length; arrayIndex += 2)
                    {
                        var itemAttachmentStringRef = items.UpdateRegistry[arrayIndex] as PdfCosString;

                        if (itemAttachmentStringRef != null)
                        {
                            var fileName = itemAttachmentStringRef.Value;
                            var startPosition = fileName.IndexOf("<");
                            var endPosition = fileName.IndexOf(">");

                            // Accepts names with both brackets and at least one character between
                            // them. For "<12>report.pdf", start 0 and end 3 give Substring(1, 2) =
                            // "12". For "<>x", 0 < 0 fails and the name is skipped. IndexOf finds
                            // the first bracket anywhere in the name, not only at its start.
                            if (startPosition != -1 && endPosition != -1 && startPosition < (endPosition - 1))
                            {
                                var folderIDAsString = fileName.Substring(startPosition + 1, endPosition - startPosition - 1);

                                var index = -1;

                                // Parsed with the invariant culture; a failed parse leaves the
                                // item's folder unset.
                                if (Int32.TryParse(folderIDAsString, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                                {
                                    items[arrayIndex / 2].Folder = collection.SplitQueue.QuoteResource(index);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // New collections start in Details mode and are stored into the catalog at once,
                // so later changes go into the saved document.
                collection = new PdfPortfolioCollection();
                collection.CopyStream = PdfPortfolioDisplayMode.Details;
                pdfFile.SortConnection[PdfNames.Collection] = collection.UpdateAspect;
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets cover page of the portfolio.
        /// </summary>
        public PdfPage CoverPage
        {
            get { return coverPage; }
            set
            {
                if (value == null)
                {
                    // Null is rejected here because the old cover's dictionary is needed to remove
                    // it below.
                    throw new ArgumentNullException("CoverPage cannot be null");
                }

                // The old cover's dictionary is removed and the new one inserted at index 0, so
                // the new cover becomes the first kid; its /Parent is then pointed at this tree.
                var kids = pagesDictionary[PdfNames.Kids] as PdfCosArray;
                kids.Remove(coverPage.CosDictionary);

                coverPage = value;
                kids.Insert(0, coverPage.CosDictionary);
                coverPage.CosDictionary[PdfNames.Parent] = pagesDictionary;
            }
        }

        /// <summary>
        /// Gets or sets the PDF version of the document.
        /// </summary>
        public PdfVersion PdfVersion
        {
            get
            {
                var pdfVersion = PdfVersion.Unknown;
                // The stored name includes the leading slash, so a valid value is exactly four
                // characters, such as "/1.7".
                var versionString = ExtractDeployment.SortConnection.SelectSolution("/Version", String.Empty);

                if (versionString != null)
                {
                    int length = versionString.Length;

                    // Any other length gives Unknown. For a four-character value, the last
                    // character picks a case and the whole string must then match, so "/1.7" gives
                    // Version17 while "/2.0" reaches case '0', fails "/1.0" and stays Unknown.
                    if (length == 4)
                    {
                        switch (versionString[3])
                        {
                            case '0':
                                if (versionString == "/1.0")
                                {
                                    pdfVersion = PdfVersion.Version10;
                                }
                                break;

                            case '1':
                                if (versionString == "/1.1")
                                {
                                    pdfVersion = PdfVersion.Version11;
                                }
                                break;

                            case '2':
                                switch (versionString)
                                {
                                    case "/1.2":
                                        pdfVersion = PdfVersion.Version12;
                                        break;
                                }
                                break;

                            case '3':
                                if (versionString == "/1.3")
                                {
                                    pdfVersion = PdfVersion.Version13;
                                }
                                break;

                            case '4':
                                if (versionString == "/1.4")
                                {
                                    pdfVersion = PdfVersion.Version14;
                                }
                                break;

                            case '5':
                                if (versionString == "/1.5")
                                {
                                    pdfVersion = PdfVersion.Version15;
                                }
                                break;

                            case '6':
                                if (versionString == "/1.6")
                                {
                                    pdfVersion = PdfVersion.Version16;
                                }
                                break;

                            case '7':
                                if (versionString == "/1.7")
                                {
                                    pdfVersion = PdfVersion.Version17;
                                }
                                break;
                        }
                    }
                }

                return pdfVersion;
            }
            set
            {
                if(value == PdfVersion.Unknown)
                {
                    throw new ArgumentOutOfRangeException("PdfVersion", "PdfVersion cannot be set to unknown.");
                }

                // Used for any value the switch below does not list.
                String version = "/1.4";

                switch (value)
                {
                    case PdfVersion.Version10:
                        version = "/1.0";
                        break;
                    case PdfVersion.Version11:
                        version = "/1.1";
                        break;
                    case PdfVersion.Version12:
                        version = "/1.2";
                        break;
                    case PdfVersion.Version13:
                        version = "/1.3";
                        break;
                    case PdfVersion.Version14:
                        version = "/1.4";
                        break;
                    case PdfVersion.Version15:
                        version = "/1.5";
                        break;
                    case PdfVersion.Version16:
                        version = "/1.6";
                        break;
                    case PdfVersion.Version17:
                        version = "/1.7";
                        break;
                }

                // Written as a name object, which adds the leading slash the getter expects.
                ExtractDeployment.SortConnection[PdfNames.Version] = new PdfCosName(version);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="PdfVersionExtension">version extension</see>. Can be set to null to disable extension.
        /// </summary>
        public PdfVersionExtension VersionExtension
        {
            get { return versionExtension; }
            set
            {
                // Assigning the same instance again does nothing.
                if (ReferenceEquals(versionExtension, value) == false)
                {
                    versionExtension = value;

                    if(versionExtension != null)
                    {
                        var extensions = ExtractDeployment.SortConnection[PdfNames.Extensions] as PdfCosDictionary;

                        if(extensions == null)
                        {
                            extensions = new PdfCosDictionary();
                            ExtractDeployment.SortConnection[PdfNames.Extensions] = extensions;
                        }

                        var adbe = extensions[PdfNames.ADBE] as PdfCosDictionary;
                        
                        if(adbe == null)
                        {
                            // When there is no ADBE entry, the extension's own dictionary is
                            // stored; otherwise only its two keys are copied into the existing
                            // entry.
                            extensions[PdfNames.ADBE] = versionExtension.BuildBuilder;
                        }
                        else
                        {
                            adbe[PdfNames.ExtensionLevel] = versionExtension.BuildBuilder[PdfNames.ExtensionLevel];
                            adbe[PdfNames.BaseVersion] = versionExtension.BuildBuilder[PdfNames.BaseVersion];
                        }
                    }
                    else
                    {
                        var extensions = ExtractDeployment.SortConnection[PdfNames.Extensions] as PdfCosDictionary;

                        if (extensions != null)
                        {
                            var adbe = extensions[PdfNames.ADBE] as PdfCosDictionary;
                            if (adbe != null)
                            {
                                // Clearing keeps the /Extensions and /ADBE dictionaries in place
                                // and only nulls their two keys.
                                adbe[PdfNames.ExtensionLevel] = null;
                                adbe[PdfNames.BaseVersion] = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets collection of portfolio items.
        /// </summary>
        public PdfPortfolioItemCollection Items
        {
            get { return items; }
        }

        /// <summary>
        /// Gets or sets display mode of the portfolio.
        /// </summary>
        public PdfPortfolioDisplayMode DisplayMode
        {
            get { return collection.CopyStream; }
            set { collection.CopyStream = value; }
        }

        /// <summary>
        /// Gets or sets startup document.
        /// </summary>
        public PdfPortfolioItem StartupDocument
        {
            get { return collection.CopyAction; }
            set { collection.CopyAction = value; }
        }

        /// <summary>
        /// Gets or sets document sort information.
        /// </summary>
        public PdfPortfolioSortInformation SortInformation
        {
            get { return collection.SplitControl; }
            set { collection.SplitControl = value; }
        }

        /// <summary>
        /// Gets or sets document attribute definitions.
        /// </summary>
        public PdfPortfolioAttributeDefinitions AttributeDefinitions
        {
            get { return collection.QuoteResource; }
            set { collection.QuoteResource = value; }
        }

        public PdfPortfolioFolderCollection Folders
        {
            get { return collection.SplitQueue.Folders; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Called from Save before writing, so the name tree and /D match the current items and
        /// folders.
        /// </summary>
        protected override void UpdateFileAttachments()
        {
            if (collection.SplitQueue != null)
            {
                // Runs SplitControl on the folder tree with a counter that starts at 0 and is
                // passed by reference.
                var folderIndex = 0;
                collection.SplitQueue.SplitControl(ref folderIndex);
            }

            // With no items, /Names and /EmbeddedFiles are left as they are.
            if(items != null && items.Count > 0)
            {
                var names = ExtractDeployment.SortConnection[PdfNames.Names] as PdfCosDictionary;

                if(names == null)
                {
                    names = new PdfCosDictionary();
                    ExtractDeployment.SortConnection[PdfNames.Names] = names;
                }

                var embeddedFiles = names[PdfNames.EmbeddedFiles] as PdfCosDictionary;

                if(embeddedFiles == null)
                {
                    embeddedFiles = new PdfCosDictionaryContainer();
                    names[PdfNames.EmbeddedFiles] = embeddedFiles;
                }

                // Builds each key as "<folder id>" plus the file name, the form InitCollection
                // parses. A folder whose CopyStream is 5 and a file "a.pdf" give "<5>a.pdf"; with
                // no folder the key is just "a.pdf".
                for(var arrayIndex = 0; arrayIndex < items.UpdateRegistry.Length; arrayIndex += 2)
                {
                    var folderIDString = String.Empty;

                    if (items[arrayIndex / 2].Folder != null)
                    {
                        folderIDString = "<" + items[arrayIndex / 2].Folder.CopyStream.ToString() + ">";
                    }

                    var attachmentString = new PdfCosString(folderIDString + items[arrayIndex / 2].FileName);

                    // The same string object goes on the item and into the key slot.
                    items[arrayIndex / 2].UpdateAspect = attachmentString;
                    items.UpdateRegistry[arrayIndex] = attachmentString;

                    if(collection != null)
                    {
                        if(collection.CopyAction != null)
                        {
                            // The startup document is found by reference to the value slot. /D is
                            // then rewritten to the new key so it still points at the renamed
                            // entry.
                            if(ReferenceEquals(items.UpdateRegistry[arrayIndex + 1], collection.CopyAction.SearchPartition.CosObject))
                            {
                                collection.UpdateAspect[PdfNames.D] = attachmentString;
                            }
                        }
                    }
                }

                // Runs only after every key has been rewritten, and before the array is stored.
                items.SearchPartition();

                // The rebuilt flat key/value array becomes the /Names of the embedded-files node.
                embeddedFiles[PdfNames.Names] = items.UpdateRegistry;
            }
        }

        public override void Save(Stream stream, PdfSecurityHandler securityHandler, Boolean enableObjectCompression)
        {
            // Taken before the attachments are updated; its Next() value is passed to the writer
            // with the id created in InitDocument.
            var random = pdfFile.TestStream();

            UpdateFileAttachments();

            pdfFile.UnregisterToolbar(stream, id, securityHandler, enableObjectCompression, random.Next());
        }
        #endregion
    }
}
