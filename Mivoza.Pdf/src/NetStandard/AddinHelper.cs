/*
 * Keeps a portfolio collection dictionary in step with the typed objects that describe it. The
 * parameterless constructor builds a new dictionary typed as a collection and attaches an empty
 * root folder. The other constructor wraps an existing dictionary and builds sort, schema and
 * folder objects from whichever of those entries are dictionaries. The sort, schema and folder
 * setters write the new object's dictionary form back into the collection, so assigning through
 * them is what changes the stored PDF data. The root item is held only in this object.
 */
using System;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Portfolios;

namespace Mivoza.Pdf.NetStandard
{
    internal class AddinHelper
    {
        private PdfCosDictionary collection;
        private PdfPortfolioItem rootItem;
        private PdfPortfolioSortInformation sortInformation;
        private PdfPortfolioAttributeDefinitions attributeDefinitions;
        private PdfPortfolioFolder rootFolder;

        internal AddinHelper()
        {
            collection = new PdfCosDictionary();
            collection[PdfNames.Type] = PdfNames.Collection;
            // Assigning through the property rather than the field also stores the empty folder
            // under /Folders in the new dictionary.
            RootFolder = new PdfPortfolioFolder();
        }

        internal AddinHelper(PdfCosDictionary dictionary)
        {
            collection = dictionary;

            PdfCosDictionary sort = dictionary[PdfNames.Sort] as PdfCosDictionary;
            if (sort != null)
                sortInformation = new PdfPortfolioSortInformation(sort);

            PdfCosDictionary schema = dictionary[PdfNames.Schema] as PdfCosDictionary;
            if (schema != null)
                attributeDefinitions = new PdfPortfolioAttributeDefinitions(schema);

            PdfCosDictionary folders = dictionary[PdfNames.Folders] as PdfCosDictionary;
            if (folders != null)
                rootFolder = new PdfPortfolioFolder(folders);
            else
                RootFolder = new PdfPortfolioFolder();
        }

        internal PdfCosDictionary Dictionary
        {
            get
            {
                return collection;
            }
        }

        internal PdfPortfolioDisplayMode DisplayMode
        {
            get
            {
                // A missing /View entry, read with /D as the fallback, yields Details, and so does
                // any value other than /D, /T or /H.
                PdfPortfolioDisplayMode position = PdfPortfolioDisplayMode.Details;
                string mode = collection.SelectSolution("/View", "/D");
                switch (mode)
                {
                    case "/D":
                        position = PdfPortfolioDisplayMode.Details;
                        break;

                    case "/T":
                        position = PdfPortfolioDisplayMode.Tile;
                        break;

                    case "/H":
                        position = PdfPortfolioDisplayMode.Hidden;
                        break;
                }
                return position;
            }

            set
            {
                // The name is a slash plus the first letter of the enum member's name, so Details
                // gives /D, Tile gives /T and Hidden gives /H, matching the three names the getter
                // reads.
                string mode = "/" + value.ToString().Substring(0, 1);
                collection[PdfNames.View] = (PdfCosObject)PdfNames.GetMatchingName(mode);
            }
        }

        internal PdfPortfolioItem RootItem
        {
            get
            {
                return rootItem;
            }
            set
            {
                rootItem = value;
            }
        }

        internal PdfPortfolioSortInformation SortInformation
        {
            get
            {
                return sortInformation;
            }
            set
            {
                // Assigning the same reference again writes nothing, and a null value stores null
                // under /Sort.
                if (sortInformation != value)
                {
                    sortInformation = value;
                    if (sortInformation != null)
                        collection[PdfNames.Sort] = sortInformation.UpdateRegistry;
                    else
                        collection[PdfNames.Sort] = (PdfCosObject)null;
                }
            }
        }

        internal PdfPortfolioAttributeDefinitions AttributeDefinitions
        {
            get
            {
                return attributeDefinitions;
            }
            set
            {
                if (attributeDefinitions != value)
                {
                    attributeDefinitions = value;
                    if (attributeDefinitions != null)
                        collection[PdfNames.Schema] = attributeDefinitions.BuildBuilder;
                    else
                        collection[PdfNames.Schema] = (PdfCosObject)null;
                }
            }
        }

        internal PdfPortfolioFolder RootFolder
        {
            get
            {
                return rootFolder;
            }
            set
            {
                if (rootFolder != value)
                {
                    rootFolder = value;
                    if (rootFolder != null)
                        collection[PdfNames.Folders] = rootFolder.UpdateAspect;
                    else
                        collection[PdfNames.Folders] = (PdfCosObject)null;
                }
            }
        }
    }
}
