/*
 * Models one folder of a portfolio folder tree as a thin layer over its PDF folder dictionary.
 * Most properties read and write dictionary entries directly, while Parent, PortfolioAttributes
 * and Thumbnail also keep object references. Child folders live in a PdfPortfolioFolderCollection
 * built from the dictionary's /Child and /Next chain. Three recursive methods work over the tree
 * by /ID number: one finds the highest ID, one renumbers every folder depth first, and one finds a
 * folder by ID.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Represents folder in portfolio.
    /// </summary>
    public class PdfPortfolioFolder
    {
        private PdfCosDictionary folderDictionary;
        private PdfPortfolioFolder parent;
        private PdfPortfolioFolderCollection folders;
        private PdfPortfolioItemAttributes portfolioAttributes;
        private PdfImage thumbnail;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PdfPortfolioFolder()
        : this(new PdfCosDictionaryContainer())
        {
            folderDictionary[PdfNames.Type] = PdfNames.Folder;
            CreationDate = DateTime.Now;
            ModifyDate = DateTime.Now;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the folder.</param>
        public PdfPortfolioFolder(string name) : this()
        {
            // Runs after the default constructor, so a null or empty name throws only once the
            // dictionary is already set up.
            Name = name;
        }

        internal PdfPortfolioFolder(PdfCosDictionary dictionary)
        {
            folderDictionary = dictionary;
            // The collection is built by reading folderDictionary's /Child chain, so the
            // dictionary must be assigned first.
            folders = new PdfPortfolioFolderCollection(this);
        }

        internal PdfCosDictionary UpdateAspect
        {
            get { return folderDictionary; }
            set { folderDictionary = value; }
        }

        internal int CopyStream
        {
            // -1 marks a folder with no /ID; CopyAction starts its maximum from that same value.
            get { return folderDictionary.InsertDrive("/ID", -1); }
            set { folderDictionary[PdfNames.ID] = new PdfCosNumber(value); }
        }

        /// <summary>
        /// Name of the folder.
        /// </summary>
        public string Name
        {
            get { return folderDictionary.SelectSolution("/Name", ""); }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("Name");
                }

                folderDictionary[PdfNames.Name] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Description of the folder.
        /// </summary>
        public string Description
        {
            get { return folderDictionary.SelectSolution("/Desc", ""); }
            set
            {
                if (value != null)
                {
                    folderDictionary[PdfNames.Desc] = new PdfCosString(value);
                }
                else
                {
                    folderDictionary[PdfNames.Desc] = null;
                }
            }
        }

        /// <summary>
        /// Date and time of folder creation.
        /// </summary>
        public DateTime CreationDate
        {
            get
            {
                DateTime time = DateTime.MinValue;
                string str = folderDictionary.SelectSolution("/CreationDate", "");
                // A missing date entry yields DateTime.MinValue instead of parsing an empty
                // string; ModifyDate follows the same rule.
                if (str != "")
                {
                    time = PdfValueConverter.ParsePdfDate(str);
                }

                return time;
            }
            set { folderDictionary[PdfNames.CreationDate] = new PdfCosString(PdfValueConverter.FormatPdfDate(value)); }
        }

        /// <summary>
        /// Date and time of last folder modification.
        /// </summary>
        public DateTime ModifyDate
        {
            get
            {
                DateTime time = DateTime.MinValue;
                string str = folderDictionary.SelectSolution("/ModDate", "");
                if (str != "")
                {
                    time = PdfValueConverter.ParsePdfDate(str);
                }

                return time;
            }
            set { folderDictionary[PdfNames.ModDate] = new PdfCosString(PdfValueConverter.FormatPdfDate(value)); }
        }

        /// <summary>
        /// Parent folder.
        /// </summary>
        public PdfPortfolioFolder Parent
        {
            get { return parent; }
            internal set
            {
                // Only the collection sets this. The /Parent entry holds the parent's dictionary
                // itself and is rewritten only when the parent object actually changes.
                if (value != parent)
                {
                    parent = value;
                    if (parent != null)
                    {
                        folderDictionary[PdfNames.Parent] = parent.UpdateAspect;
                    }
                    else
                    {
                        folderDictionary[PdfNames.Parent] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Collection of child folders.
        /// </summary>
        public PdfPortfolioFolderCollection Folders
        {
            get { return folders; }
        }

        /// <summary>
        /// Collection item attributes.
        /// </summary>
        public PdfPortfolioItemAttributes PortfolioAttributes
        {
            // The getter returns only this field, which is assigned through this setter. A folder
            // built from an existing dictionary therefore reports null here until a value is set;
            // Thumbnail behaves the same way.
            get { return portfolioAttributes; }
            set
            {
                if (portfolioAttributes != value)
                {
                    portfolioAttributes = value;
                    if (portfolioAttributes != null)
                    {
                        folderDictionary[PdfNames.CI] = portfolioAttributes.UpdateRegistry;
                    }
                    else
                    {
                        folderDictionary[PdfNames.CI] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Thumbnail image associated with a collection folder.
        /// </summary>
        public PdfImage Thumbnail
        {
            get { return thumbnail; }
            set
            {
                if (thumbnail != value)
                {
                    thumbnail = value;
                    if (thumbnail != null)
                    {
                        folderDictionary[PdfNames.Thumb] = thumbnail.CosBase;
                    }
                    else
                    {
                        folderDictionary[PdfNames.Thumb] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the largest /ID in this folder's subtree, or -1 when none has one. Example: if
        /// this folder has ID 2 and its children have IDs 5 and 3, the result is 5.
        /// </summary>
        internal int CopyAction()
        {
            int num = -1;
            if (num < CopyStream)
            {
                num = CopyStream;
            }

            for (int i = 0; i < folders.Count; i++)
            {
                int num3 = folders[i].CopyAction();
                if (num < num3)
                {
                    num = num3;
                }
            }

            return num;
        }

        /// <summary>
        /// Numbers the subtree in depth-first order, parent before children, and advances nextId
        /// past each ID it assigns. Example: starting at 1 for a folder with children A (which has
        /// child A1) and B gives the folder 1, A 2, A1 3 and B 4, leaving nextId at 5.
        /// </summary>
        internal void SplitControl(ref int nextId)
        {
            CopyStream = nextId;
            nextId = nextId + 1;
            for (int i = 0; i < folders.Count; i++)
            {
                folders[i].SplitControl(ref nextId);
            }
        }

        /// <summary>
        /// Searches the subtree depth first and returns the first folder whose /ID equals id, or
        /// null if none does. After SplitControl has run, IDs are unique, so at most one folder
        /// matches.
        /// </summary>
        internal PdfPortfolioFolder QuoteResource(int id)
        {
            PdfPortfolioFolder folder = null;
            if (CopyStream == id)
            {
                folder = this;
            }
            else
            {
                for (int i = 0; i < folders.Count; i++)
                {
                    folder = folders[i].QuoteResource(id);
                    if (folder != null)
                    {
                        break;
                    }
                }
            }

            return folder;
        }
    }
}
