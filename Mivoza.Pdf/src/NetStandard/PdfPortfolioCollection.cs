using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Portfolios;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Keeps the collection dictionary and its wrapper objects in step. Each setter writes the
    /// wrapper's dictionary into /Sort, /Schema or /Folders, or clears the entry on null.
    /// </summary>
    internal class PdfPortfolioCollection
    {
        private PdfCosDictionary collectionDictionary;
        private PdfPortfolioItem initialItem;
        private PdfPortfolioSortInformation sortInformation;
        private PdfPortfolioAttributeDefinitions attributeDefinitions;
        private PdfPortfolioFolder rootFolder;

        internal PdfPortfolioCollection()
        {
            collectionDictionary = new PdfCosDictionary();
            collectionDictionary[PdfNames.Type] = PdfNames.Collection;
            // A new collection always starts with a root folder, stored in /Folders.
            SplitQueue = new PdfPortfolioFolder();
        }

        /// <summary>
        /// The given dictionary is kept, not copied, so setters change it. Wrappers are made only
        /// for entries that are dictionaries; other types leave the field null.
        /// </summary>
        internal PdfPortfolioCollection(PdfCosDictionary dictionary)
        {
            collectionDictionary = dictionary;

            PdfCosDictionary sortDict = dictionary[PdfNames.Sort] as PdfCosDictionary;
            if (sortDict != null)
            {
                sortInformation = new PdfPortfolioSortInformation(sortDict);
            }

            PdfCosDictionary schemaDict = dictionary[PdfNames.Schema] as PdfCosDictionary;
            if (schemaDict != null)
            {
                attributeDefinitions = new PdfPortfolioAttributeDefinitions(schemaDict);
            }

            PdfCosDictionary foldersDict = dictionary[PdfNames.Folders] as PdfCosDictionary;
            if (foldersDict != null)
            {
                rootFolder = new PdfPortfolioFolder(foldersDict);
            }
            else
            {
                // A read collection without /Folders gets a new root folder, which adds /Folders
                // to the read dictionary.
                SplitQueue = new PdfPortfolioFolder();
            }
        }

        /// <summary>
        /// Returns the live dictionary that all setters write to.
        /// </summary>
        internal PdfCosDictionary UpdateAspect
        {
            get { return collectionDictionary; }
        }

        internal PdfPortfolioDisplayMode CopyStream
        {
            get
            {
                PdfPortfolioDisplayMode mode = PdfPortfolioDisplayMode.Details;

                // A missing /View reads as "/D", and any unknown value also maps to Details.
                string viewType = collectionDictionary.SelectSolution("/View", "/D");
                switch (viewType)
                {
                    case "/T":
                        mode = PdfPortfolioDisplayMode.Tile;
                        break;

                    case "/H":
                        mode = PdfPortfolioDisplayMode.Hidden;
                        break;

                    default:
                        mode = PdfPortfolioDisplayMode.Details;
                        break;
                }

                return mode;
            }
            set
            {
                // The name written is the first letter of the enum member name, as in Tile giving
                // "/T"; this relies on each member starting with the same letter as its view code.
                string objText = "/" + value.ToString().Substring(0, 1);
                // Details gives "/D" and Hidden gives "/H", and the getter maps both back to the
                // same member.
                collectionDictionary[PdfNames.View] = PdfNames.GetMatchingName(objText);
            }
        }

        /// <summary>
        /// Held only in a field. No dictionary entry is read or written for it, and the reading
        /// constructor leaves it null.
        /// </summary>
        internal PdfPortfolioItem CopyAction
        {
            get { return initialItem; }
            set { initialItem = value; }
        }

        internal PdfPortfolioSortInformation SplitControl
        {
            get { return sortInformation; }
            set
            {
                // The object reference and the /Sort entry change together; assigning the current
                // value again writes nothing.
                if (sortInformation != value)
                {
                    sortInformation = value;
                    if (sortInformation != null)
                    {
                        collectionDictionary[PdfNames.Sort] = sortInformation.UpdateRegistry;
                    }
                    else
                    {
                        collectionDictionary[PdfNames.Sort] = null;
                    }
                }
            }
        }

        internal PdfPortfolioAttributeDefinitions QuoteResource
        {
            get { return attributeDefinitions; }
            set
            {
                // Comparison is by reference, so assigning a different object with the same
                // content still rewrites /Schema.
                if (attributeDefinitions != value)
                {
                    attributeDefinitions = value;
                    if (attributeDefinitions != null)
                    {
                        collectionDictionary[PdfNames.Schema] = attributeDefinitions.BuildBuilder;
                    }
                    else
                    {
                        collectionDictionary[PdfNames.Schema] = null;
                    }
                }
            }
        }

        internal PdfPortfolioFolder SplitQueue
        {
            get { return rootFolder; }
            set
            {
                // Because rootFolder starts null, the new folder assigned in either constructor
                // always passes this check and is written to /Folders.
                if (rootFolder != value)
                {
                    rootFolder = value;
                    if (rootFolder != null)
                    {
                        collectionDictionary[PdfNames.Folders] = rootFolder.UpdateAspect;
                    }
                    else
                    {
                        collectionDictionary[PdfNames.Folders] = null;
                    }
                }
            }
        }
    }
}
