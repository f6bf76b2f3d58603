/*
 * Wraps one embedded file of a PDF portfolio around a FileSpecification, whose EmbeddedFile
 * dictionary holds the EmbeddedFileStream that carries the bytes, MIME type and both dates.
 * Getters walk that three-level chain and return null or DateTime.MinValue when any link is
 * missing. Setters create the missing links before writing, so a partly loaded specification is
 * completed on first write. A separate PdfCosString key travels with the item, and the owning
 * collection uses it as the name-tree key; FileName keeps it equal to the file name. Attributes
 * are mirrored into the specification under PdfNames.CI, while Folder lives only in memory.
 */
using System;

using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Representes an item in portfolio.
    /// </summary>
    public class PdfPortfolioItem
    {
        /// <summary>
        /// Root of the chain that every data property reads and writes; the collection stores its
        /// CosObject next to the key.
        /// </summary>
        private FileSpecification fileSpec;
        /// <summary>
        /// Key for this item in the collection. It starts empty, so
        /// PdfPortfolioItemCollection.InsertItem generates one unless FileName has set it first.
        /// </summary>
        private PdfCosString key;

        /// <summary>
        /// Null unless it was loaded from a PdfNames.CI dictionary or assigned through Attributes.
        /// </summary>
        private PdfPortfolioItemAttributes attributes;

        /// <summary>
        /// Nothing here writes the folder into the file specification.
        /// </summary>
        private PdfPortfolioFolder folder;
        /// <summary>
        /// Initializes a new instance of the <see cref="Mivoza.Pdf.Portfolios.PdfPortfolioItem"/> class.
        /// </summary>
        public PdfPortfolioItem()
        {
            // Builds the full specification chain up front, so every getter below finds all links
            // and returns real values for a new item.
            EmbeddedFileStream embeddedFile = new EmbeddedFileStream();
            EmbeddedFileDictionary embeddedFiles = new EmbeddedFileDictionary();
            embeddedFiles.EmbeddedFile = embeddedFile;
            this.fileSpec = new FileSpecification();
            this.fileSpec.EmbeddedFile = embeddedFiles;
            this.key = new PdfCosString();
            // One timestamp is used for both dates, so a new item starts with CreationDate equal
            // to ModifyDate.
            DateTime now = DateTime.Now;
            this.CreationDate = now;
            this.ModifyDate = now;
        }

        /// <param name="fileSpecification">File specification dictionary.</param>
        internal PdfPortfolioItem(PdfCosDictionary fileSpecification)
        {
            this.key = new PdfCosString();

            // Nothing is built here, because the getters below tolerate missing embedded-file
            // links.
            this.fileSpec = new FileSpecification(fileSpecification);

            // The as-cast yields null for a missing entry or for an entry of another type, and the
            // item then has no attributes.
            PdfCosDictionary itemInformation = fileSpecification[PdfNames.CI] as PdfCosDictionary;
            if (itemInformation != null)
            {
                this.attributes = new PdfPortfolioItemAttributes(itemInformation);
            }

            // These setters fill in the load time only where the loaded file specification
            // carries no date.
            DateTime now = DateTime.Now;
            if (this.CreationDate == DateTime.MinValue)
            {
                this.CreationDate = now;
            }
            if (this.ModifyDate == DateTime.MinValue)
            {
                this.ModifyDate = now;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Mivoza.Pdf.Portfolios.PdfPortfolioItem"/> class.
        /// </summary>
        /// <param name="data">Embedded file data.</param>
        internal PdfPortfolioItem(byte[] data) : this ()
        {
            // this() has already set both dates, and the Payload setter stamps them again with its
            // own calls to DateTime.Now.
            this.Payload = data;
        }

        /// <summary>
        /// Exposes the specification so PdfPortfolioItemCollection can store its CosObject in the
        /// name-tree array.
        /// </summary>
        internal FileSpecification SearchPartition
        {
            get
            {
                return this.fileSpec;
            }

            set
            {
                this.fileSpec = value;
            }
        }

        /// <summary>
        /// Exposes the key that PdfPortfolioItemCollection pairs with the specification. The
        /// collection fills it when empty and compares it in lookups and sorting.
        /// </summary>
        internal PdfCosString UpdateAspect
        {
            get
            {
                return this.key;
            }

            set
            {
                this.key = value;
            }
        }

        /// <summary>
        /// Gets file payload.
        /// </summary>
        public byte[] Payload
        {
            get
            {
                // Stays null when the specification, its EmbeddedFile dictionary or the stream is
                // missing.
                byte[] array = null;

                if (this.fileSpec != null)
                {
                    if (this.fileSpec.EmbeddedFile != null)
                    {
                        if (this.fileSpec.EmbeddedFile.EmbeddedFile != null)
                        {
                            array = this.fileSpec.EmbeddedFile.EmbeddedFile.FileData;
                        }
                    }
                }

                return array;
            }
            set
            {
                // Null is rejected, but an empty array is stored as it is.
                if (value == null)
                {
                    throw new ArgumentNullException("Data");
                }

                // Each missing link is created in order, outer first, so the final assignment
                // never meets a null.
                if (this.fileSpec == null)
                {
                    this.fileSpec = new FileSpecification();
                }

                if (this.fileSpec.EmbeddedFile == null)
                {
                    this.fileSpec.EmbeddedFile = new EmbeddedFileDictionary();
                }

                if (this.fileSpec.EmbeddedFile.EmbeddedFile == null)
                {
                    this.fileSpec.EmbeddedFile.EmbeddedFile = new EmbeddedFileStream();
                }

                this.fileSpec.EmbeddedFile.EmbeddedFile.FileData = value;
                // Replacing the bytes resets CreationDate as well as ModificationDate. The two
                // separate DateTime.Now calls can differ by a tick.
                this.fileSpec.EmbeddedFile.EmbeddedFile.CreationDate = DateTime.Now;
                this.fileSpec.EmbeddedFile.EmbeddedFile.ModificationDate = DateTime.Now;
            }
        }
        /// <summary>
        /// Gets or sets file name.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileSpec.FileName;
            }
            set
            {
                // Writing only on change leaves the key untouched when the same name is set again.
                // Otherwise the key follows the name, so setting FileName before adding the item
                // to a collection decides its key.
                if (value != this.FileName)
                {
                    this.fileSpec.FileName = value;
                    this.key.Value = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets the MIME type. It should be in the format "type/subtype".
        /// </summary>
        public string MimeType
        {
            get
            {
                // Uses the same null-tolerant walk as Payload, so null means no stream or no
                // stored type.
                string mimeType = null;

                if (this.fileSpec != null)
                {
                    if (this.fileSpec.EmbeddedFile != null)
                    {
                        if (this.fileSpec.EmbeddedFile.EmbeddedFile != null)
                        {
                            mimeType = this.fileSpec.EmbeddedFile.EmbeddedFile.MimeType;
                        }
                    }
                }

                return mimeType;
            }
            set
            {
                if (this.fileSpec == null)
                {
                    this.fileSpec = new FileSpecification();
                }

                if (this.fileSpec.EmbeddedFile == null)
                {
                    this.fileSpec.EmbeddedFile = new EmbeddedFileDictionary();
                }

                if (this.fileSpec.EmbeddedFile.EmbeddedFile == null)
                {
                    this.fileSpec.EmbeddedFile.EmbeddedFile = new EmbeddedFileStream();
                }

                // Only ModificationDate changes here; CreationDate is left as it was.
                this.fileSpec.EmbeddedFile.EmbeddedFile.MimeType = value;
                this.fileSpec.EmbeddedFile.EmbeddedFile.ModificationDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Gets or sets the item description.
        /// </summary>
        public string Description
        {
            get
            {
                return this.fileSpec.Description;
            }
            set
            {
                this.fileSpec.Description = value;
                // Goes through the ModifyDate setter, which builds the embedded-file chain if it
                // is missing. Editing only the description can therefore add a stream with no
                // data.
                this.ModifyDate = DateTime.Now;
            }
        }
        /// <summary>
        /// Gets file creation date.
        /// </summary>
        public DateTime CreationDate
        {
            get
            {
                // DateTime.MinValue stands for a missing stream, and the loading constructor
                // compares against it to find a missing date.
                DateTime date = DateTime.MinValue;

                if (this.fileSpec != null)
                {
                    if (this.fileSpec.EmbeddedFile != null)
                    {
                        if (this.fileSpec.EmbeddedFile.EmbeddedFile != null)
                        {
                            date = this.fileSpec.EmbeddedFile.EmbeddedFile.CreationDate;
                        }
                    }
                }

                return date;
            }
            set
            {
                if (this.fileSpec == null)
                {
                    this.fileSpec = new FileSpecification();
                }

                if (this.fileSpec.EmbeddedFile == null)
                {
                    this.fileSpec.EmbeddedFile = new EmbeddedFileDictionary();
                }

                if (this.fileSpec.EmbeddedFile.EmbeddedFile == null)
                {
                    this.fileSpec.EmbeddedFile.EmbeddedFile = new EmbeddedFileStream();
                }

                this.fileSpec.EmbeddedFile.EmbeddedFile.CreationDate = value;
            }
        }
        /// <summary>
        /// Gets file modification date.
        /// </summary>
        public DateTime ModifyDate
        {
            get
            {
                // Same fallback as CreationDate: DateTime.MinValue when any link of the chain is
                // absent.
                DateTime date = DateTime.MinValue;

                if (this.fileSpec != null)
                {
                    if (this.fileSpec.EmbeddedFile != null)
                    {
                        if (this.fileSpec.EmbeddedFile.EmbeddedFile != null)
                        {
                            date = this.fileSpec.EmbeddedFile.EmbeddedFile.ModificationDate;
                        }
                    }
                }

                return date;
            }
            set
            {
                if (this.fileSpec == null)
                {
                    this.fileSpec = new FileSpecification();
                }

                if (this.fileSpec.EmbeddedFile == null)
                {
                    this.fileSpec.EmbeddedFile = new EmbeddedFileDictionary();
                }

                if (this.fileSpec.EmbeddedFile.EmbeddedFile == null)
                {
                    this.fileSpec.EmbeddedFile.EmbeddedFile = new EmbeddedFileStream();
                }

                this.fileSpec.EmbeddedFile.EmbeddedFile.ModificationDate = value;
            }
        }
        /// <summary>
        /// Gets or sets item attributes.
        /// </summary>
        public PdfPortfolioItemAttributes Attributes
        {
            get
            {
                return this.attributes;
            }
            set
            {
                // Uses reference comparison, so reassigning the same object skips the write.
                if (this.attributes != value)
                {
                    this.attributes = value;
                    // Any non-null value replaces the PdfNames.CI entry with that object's
                    // UpdateRegistry dictionary, and null clears the entry.
                    if (this.attributes != null)
                    {
                        this.fileSpec.CosObject[PdfNames.CI] = this.attributes.UpdateRegistry;
                    }
                    else
                    {
                        this.fileSpec.CosObject[PdfNames.CI] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the folder that holds the item.
        /// </summary>
        public PdfPortfolioFolder Folder
        {
            get
            {
                return this.folder;
            }

            set
            {
                this.folder = value;
            }
        }
    }
}
