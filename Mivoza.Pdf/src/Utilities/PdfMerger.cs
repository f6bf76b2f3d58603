/*
 * Merges PDF files into one by keeping the first appended file as the base and attaching every
 * later file's objects to it. The first file's page tree is wrapped under a new root Pages node,
 * and each later file's page tree becomes one more kid of that node. Later files also have their
 * outlines, optional content and form fields joined into the base's entries. Dests, JavaScript and
 * EmbeddedFiles name trees from every file are collected into three stores and written back as one
 * Names dictionary at Save. At least one AppendFile call must come before Save or setting
 * DocumentInformation, since both use the base file.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Utilities
{
    public class PdfMerger
    {
        /// <summary>
        /// Null until the first AppendFile, which makes that file the base; every later merge
        /// writes into it.
        /// </summary>
        PdfFile baseFile;
        /// <summary>
        /// Each of the three stores starts as an empty Names array and gathers the matching tree of
        /// every appended file, the first one included.
        /// </summary>
        PdfNameTree destsNameTree;
        PdfNameTree javaScriptNameTree;
        PdfNameTree embeddedFilesNameTree;
        PdfDocumentInformation documentInformation;

        /// <summary>
        /// Only the name-tree stores are built here; the base file is taken from the first
        /// AppendFile call.
        /// </summary>
        public PdfMerger()
        {
            destsNameTree = new PdfNameTree(
                new PdfCosDictionaryContainer(
                    PdfNames.Names, new PdfCosArray()
                    ) 
                    );

            javaScriptNameTree = new PdfNameTree(
                 new PdfCosDictionaryContainer(
                     PdfNames.Names, new PdfCosArray()
                     )
                     );

            embeddedFilesNameTree = new PdfNameTree(
                 new PdfCosDictionaryContainer(
                     PdfNames.Names, new PdfCosArray()
                     )
                     );

        }

        public PdfDocumentInformation DocumentInformation
        {
            get { return documentInformation; }

            // Writes straight into the base file, so it fails if no file has been appended yet.
            // Null also clears the base's Metadata entry, not just DisconnectServer.
            set
            {
                documentInformation = value;
                if (documentInformation != null)
                {
                    baseFile.DisconnectServer = documentInformation.UpdateRegistry;
                }
                else
                {
                    baseFile.DisconnectServer = null;
                    baseFile.SortConnection[PdfNames.Metadata] = null;
                }
            }
        }

        /// <summary>
        /// File.Create replaces any existing file at that path.
        /// </summary>
        public void Save(string fileName, PdfSecurityHandler securityHandler = null, bool enableObjectCompression = false)
        {
            using (System.IO.FileStream fileStream = System.IO.File.Create(fileName))
            {
                Save(fileStream, securityHandler, enableObjectCompression);
                fileStream.Flush();
            }            
        }

        public void AppendFile(string fileName, string password = null)
        {
            using (System.IO.FileStream stream = System.IO.File.OpenRead(fileName))
            {
                AppendFile(stream, password);
            }
        }

        /// <summary>
        /// Files are appended in the given order, so inputFiles[0] becomes the base and its pages
        /// come first. A null or empty list throws before anything is opened.
        /// </summary>
        public static void MergeFiles(string outputFile, params string[] inputFiles)
        {
            if (inputFiles == null || inputFiles.Length == 0)
            {
                throw new ArgumentException("inputFiles cannot be null or empty");
            }

            PdfMerger merger = new PdfMerger();

            for (int i = 0; i < inputFiles.Length; i++)
            {
                merger.AppendFile(inputFiles[i]);
            }

            merger.Save(outputFile, null, false);
        }

        /// <summary>
        /// Same flow as the path overload; the input streams are not closed by this method.
        /// </summary>
        public static void MergeFiles(System.IO.Stream output, params System.IO.Stream[] input)
        {
            if (input == null || input.Length == 0)
            {
                throw new ArgumentException("inputFiles cannot be null or empty");
            }

            PdfMerger merger = new PdfMerger();

            for (int i = 0; i < input.Length; i++)
            {
                merger.AppendFile(input[i]);
            }

            merger.Save(output, null, false);
        }

        /// <summary>
        /// Sixteen bytes are drawn from the Random that TestStream returns before Next is called
        /// for the last argument, and the same bytes go both to the security handler, when there is
        /// one, and to UnregisterToolbar.
        /// </summary>
        public void Save(System.IO.Stream output, PdfSecurityHandler securityHandler = null, bool enableObjectCompression = false)
        {
            Random random = baseFile.TestStream();
            byte[] bytes = new byte[16];
            random.NextBytes(bytes);
            // The base's Names entry is replaced only when at least one store has content;
            // otherwise the first file's own Names entry is kept as it was.
            PdfCosDictionary cosDictionary = BuildNamesDictionary();
            if (cosDictionary.DeleteDisk.Count != 0)
            {
                baseFile.SortConnection[PdfNames.Names] = cosDictionary;
            }
            if (securityHandler != null)
            {
                securityHandler.ProcessXmlFile = bytes;
                securityHandler.FreeConfig();
            }
            baseFile.UnregisterToolbar(output, bytes, securityHandler, enableObjectCompression, random.Next());
        }

        public void AppendFile(System.IO.Stream input, string password = null)
        {
            PdfFileEx file = new PdfFileEx(input, password);
            AppendFile(file);
        }

        /// <summary>
        /// The first file only gets its page tree wrapped and its name trees collected; its
        /// outlines, optional content and form fields stay as they are. Each later file goes
        /// through pages, outlines, optional content, name trees and then form fields.
        /// </summary>
        public void AppendFile(PdfFileEx pdfFile)
        {
            if (baseFile == null)
            {
                baseFile = pdfFile;
                // The old root is kept intact as the sole kid of a new Pages node, so later files
                // can be added as sibling kids. Example: a 3-page first file gives a new root with
                // Count 3 and Kids holding the old root.
                PdfCosDictionary pages = baseFile.SortConnection[PdfNames.Pages] as PdfCosDictionary;
                PdfCosDictionaryContainer dictionary = new PdfCosDictionaryContainer();
                dictionary[PdfNames.Type] = PdfNames.Pages;
                dictionary[PdfNames.Count] = new PdfCosNumber(pages.InsertDrive(PdfNames.Count, 0));
                PdfCosArray kids = new PdfCosArray();
                kids.Add(pages);
                dictionary[PdfNames.Kids] = kids;
                pages[PdfNames.Parent] = dictionary;
                baseFile.SortConnection[PdfNames.Pages] = dictionary;
                PdfCosDictionary cosDictionary = baseFile.SortConnection[PdfNames.Names] as PdfCosDictionary;
                CollectNameTree(destsNameTree, cosDictionary, PdfNames.Dests);
                CollectNameTree(javaScriptNameTree, cosDictionary, PdfNames.JavaScript);
                CollectNameTree(embeddedFilesNameTree, cosDictionary, PdfNames.EmbeddedFiles);
            }
            else
            {
                AppendPages(baseFile, pdfFile);
                AppendOutlines(baseFile, pdfFile);
                AppendOptionalContent(baseFile, pdfFile);
                PdfCosDictionary cosDictionary = pdfFile.SortConnection[PdfNames.Names] as PdfCosDictionary;
                CollectNameTree(destsNameTree, cosDictionary, PdfNames.Dests);
                CollectNameTree(javaScriptNameTree, cosDictionary, PdfNames.JavaScript);
                CollectNameTree(embeddedFilesNameTree, cosDictionary, PdfNames.EmbeddedFiles);                
                AppendFormFields(baseFile, pdfFile);
            }     
        }

        /// <summary>
        /// Adds the appended file's whole page tree as one more kid of the base root and sums the
        /// counts. Example: root Count 3 plus an appended Count 5 gives 8, written to both the root
        /// and AllocateAspect.PageCount.
        /// </summary>
        private void AppendPages(PdfFile baseDocument, PdfFile fileToAppend)
        {
            PdfCosDictionary baseCatalog = baseDocument.SortConnection[PdfNames.Pages] as PdfCosDictionary;
            PdfCosDictionary catalogToAppend = fileToAppend.SortConnection[PdfNames.Pages] as PdfCosDictionary;
            int count = baseCatalog.InsertDrive(PdfNames.Count, 0);
            int toAppendCount = catalogToAppend.InsertDrive(PdfNames.Count, 0);
            count = count + toAppendCount;
            baseCatalog[PdfNames.Count] = new PdfCosNumber(count);
            baseDocument.AllocateAspect.PageCount = count;
            PdfCosArray kids = baseCatalog[PdfNames.Kids] as PdfCosArray;
            kids.Add(catalogToAppend);
            catalogToAppend[PdfNames.Parent] = baseCatalog;
        }

        /// <summary>
        /// If the base has no Outlines, the appended file's entry is taken as is, even when that is
        /// null.
        /// </summary>
        private void AppendOutlines(PdfFile baseDocument, PdfFile fileToAppend)
        {
            PdfCosDictionary baseCatalog = baseDocument.SortConnection[PdfNames.Outlines] as PdfCosDictionary;
            PdfCosDictionary catalogToAppend = fileToAppend.SortConnection[PdfNames.Outlines] as PdfCosDictionary;

            if (baseCatalog == null)
            {
                baseDocument.SortConnection[PdfNames.Outlines] = catalogToAppend;
                return;
            }

            if (catalogToAppend != null)
            {
                var last = baseCatalog[PdfNames.Last] as PdfCosDictionary;
                // A base outline root with no Last item is treated as empty and replaced outright.
                if (last == null)
                {
                    baseDocument.SortConnection[PdfNames.Outlines] = catalogToAppend;
                    return;
                }
                var first = catalogToAppend[PdfNames.First] as PdfCosDictionary;

                if (first != null)
                {
                    // Example: base root Count 4 and appended Count 2 give 6, then the base's last
                    // item links forward to the appended first item and back again.
                    int count = baseCatalog.InsertDrive(PdfNames.Count, 0);
                    int toAppendCount = catalogToAppend.InsertDrive(PdfNames.Count, 0);
                    count = count + toAppendCount;
                    baseCatalog[PdfNames.Count] = new PdfCosNumber(count);
                    last[PdfNames.Next] = first;
                    first[PdfNames.Prev] = last;
                    baseCatalog[PdfNames.Last] = catalogToAppend[PdfNames.Last];
                    // The walk starts at the appended first item, so only the appended top-level
                    // items are moved under the base root; the base's own items already point to
                    // it.
                    while (first != null)
                    {
                        first[PdfNames.Parent] = baseCatalog;
                        first = first[PdfNames.Next] as PdfCosDictionary;
                    }
                }
            }
        }

        /// <summary>
        /// Nothing happens when the appended file has no OCProperties. When the base has none, the
        /// appended dictionary is taken whole; otherwise the OCGs and Configs arrays are
        /// concatenated and the default configurations are merged.
        /// </summary>
        private void AppendOptionalContent(PdfFile baseDocument, PdfFile fileToAppend)
        {
            PdfCosDictionary baseCatalog = baseDocument.SortConnection[PdfNames.OCProperties] as PdfCosDictionary;
            PdfCosDictionary catalogToAppend = fileToAppend.SortConnection[PdfNames.OCProperties] as PdfCosDictionary;
            if (catalogToAppend != null)
            {
                if (baseCatalog == null)
                {
                    baseDocument.SortConnection[PdfNames.OCProperties] = catalogToAppend;
                    return;
                }
                PdfCosArray baseOcgs = baseCatalog[PdfNames.OCGs] as PdfCosArray;
                PdfCosArray ocgsToAppend = catalogToAppend[PdfNames.OCGs] as PdfCosArray;
                if (ocgsToAppend != null)
                {
                    if (baseOcgs == null)
                    {
                        baseCatalog[PdfNames.OCGs] = ocgsToAppend;
                    }
                    else
                    {
                        baseOcgs.AddRange(ocgsToAppend);
                    }
                }

                PdfCosDictionary baseDefaultConfiguration = baseCatalog[PdfNames.D] as PdfCosDictionary;
                PdfCosDictionary defaultConfigurationToAppend = catalogToAppend[PdfNames.D] as PdfCosDictionary;
                if (defaultConfigurationToAppend != null)
                {
                    if (baseDefaultConfiguration == null)
                    {
                        baseCatalog[PdfNames.D] = defaultConfigurationToAppend;
                    }
                    else
                    {
                        MergeOptionalContentConfig(baseDefaultConfiguration, defaultConfigurationToAppend);
                    }
                }

                PdfCosArray configs = baseCatalog[PdfNames.Configs] as PdfCosArray;
                PdfCosArray configsToAppend = catalogToAppend[PdfNames.Configs] as PdfCosArray;
                if (configsToAppend != null)
                {
                    if (configs == null)
                    {
                        baseCatalog[PdfNames.Configs] = configsToAppend;
                    }
                    else
                    {
                        configs.AddRange(configsToAppend);
                    }
                }
            }
        }

        /// <summary>
        /// Single-value entries keep the base's value and are filled from the appended config only
        /// when missing, while list entries are concatenated. Example: base ON [a] and appended ON
        /// [b] give ON [a b].
        /// </summary>
        private void MergeOptionalContentConfig(PdfCosDictionary baseDefaultConfig, PdfCosDictionary defaultConfigToAppend)
        {
            CopyMissingEntry(baseDefaultConfig, defaultConfigToAppend, PdfNames.Name);
            CopyMissingEntry(baseDefaultConfig, defaultConfigToAppend, PdfNames.Creator);
            CopyMissingEntry(baseDefaultConfig, defaultConfigToAppend, PdfNames.BaseState);

            MergeArrayEntry(baseDefaultConfig, defaultConfigToAppend, PdfNames.ON);
            MergeArrayEntry(baseDefaultConfig, defaultConfigToAppend, PdfNames.OFF);

            CopyMissingEntry(baseDefaultConfig, defaultConfigToAppend, PdfNames.Intent);

            MergeArrayEntry(baseDefaultConfig, defaultConfigToAppend, PdfNames.AS);

            MergeArrayEntry(baseDefaultConfig, defaultConfigToAppend, PdfNames.Order);

            CopyMissingEntry(baseDefaultConfig, defaultConfigToAppend, PdfNames.ListMode);

            MergeArrayEntry(baseDefaultConfig, defaultConfigToAppend, PdfNames.RBGroups);

            MergeArrayEntry(baseDefaultConfig, defaultConfigToAppend, PdfNames.Locked);
        }

        /// <summary>
        /// When both sides have the entry, the base value wins and the appended one is dropped.
        /// </summary>
        private void CopyMissingEntry(PdfCosDictionary baseDefaultConfig, PdfCosDictionary defaultConfigToAppend, PdfCosName field)
        {
            PdfCosObject baseResource = baseDefaultConfig[field];
            PdfCosObject resourceToAppend = defaultConfigToAppend[field];
            if (resourceToAppend != null && baseResource == null)
            {
                baseDefaultConfig[field] = resourceToAppend;
                return;
            }
        }

        /// <summary>
        /// A base entry that is missing or is not an array is overwritten by the appended array;
        /// otherwise the appended items are added after the base items.
        /// </summary>
        private void MergeArrayEntry(PdfCosDictionary baseDefaultConfig, PdfCosDictionary defaultConfigToAppend, PdfCosName field)
        {
            PdfCosArray baseQueue = baseDefaultConfig[field] as PdfCosArray;
            PdfCosArray queueToAppend = defaultConfigToAppend[field] as PdfCosArray;

            if (queueToAppend != null)
            {
                if (baseQueue == null)
                {
                    baseDefaultConfig[field] = queueToAppend;
                    return;
                }

                baseQueue.AddRange(queueToAppend);
            }
        }

        /// <summary>
        /// A missing Names dictionary or missing tree is skipped without error. Each found tree is
        /// wrapped, passed through ChangePlugin and only then handed to the store's UpdateAspect.
        /// </summary>
        private void CollectNameTree(PdfNameTree store, PdfCosDictionary namesDictionary, PdfCosName treeName)
        {
            if (namesDictionary != null)
            {
                PdfCosDictionary nameTree = namesDictionary[treeName] as PdfCosDictionary;
                if (nameTree != null)
                {
                    PdfNameTree connection = new PdfNameTree(nameTree);
                    connection.ChangePlugin();
                    store.UpdateAspect(connection);
                }
            }
        }

        /// <summary>
        /// Each store is written only when its SortConnection check returns true, after SortNames
        /// and SearchOutline(32) have run on it, so empty stores add no key.
        /// </summary>
        private PdfCosDictionary BuildNamesDictionary()
        {
            PdfCosDictionary namesDictionary = new PdfCosDictionary();

            if (destsNameTree.SortConnection())
            {
                destsNameTree.SortNames();
                destsNameTree.SearchOutline(32);
                namesDictionary[PdfNames.Dests] = destsNameTree.UpdateRegistry;
            }

            if (javaScriptNameTree.SortConnection())
            {
                javaScriptNameTree.SortNames();
                javaScriptNameTree.SearchOutline(32);
                namesDictionary[PdfNames.JavaScript] = javaScriptNameTree.UpdateRegistry;
            }

            if (embeddedFilesNameTree.SortConnection())
            {
                embeddedFilesNameTree.SortNames();
                embeddedFilesNameTree.SearchOutline(32);
                namesDictionary[PdfNames.EmbeddedFiles] = embeddedFilesNameTree.UpdateRegistry;
            }

            return namesDictionary;
        }

        /// <summary>
        /// If the base has no AcroForm, the appended one is taken whole. Otherwise the base gets a
        /// Fields array if needed and each appended top-level field is merged into it by name.
        /// </summary>
        private void AppendFormFields(PdfFile baseDocument, PdfFile fileToAppend)
        {
            PdfCosDictionary baseCatalog = baseDocument.SortConnection[PdfNames.AcroForm] as PdfCosDictionary;
            PdfCosDictionary catalogToAppend = fileToAppend.SortConnection[PdfNames.AcroForm] as PdfCosDictionary;
            if (catalogToAppend != null)
            {
                if (baseCatalog == null)
                {
                    baseDocument.SortConnection[PdfNames.AcroForm] = catalogToAppend;
                    return;
                }

                PdfCosArray baseFields = baseCatalog[PdfNames.Fields] as PdfCosArray;
                if (baseFields == null)
                {
                    baseFields = new PdfCosArray();
                    baseCatalog[PdfNames.Fields] = baseFields;
                }

                PdfCosArray fieldsToAppend = catalogToAppend[PdfNames.Fields] as PdfCosArray;
                if (fieldsToAppend != null)
                {
                    if (fieldsToAppend.Length > 0)
                    {
                        for (int i = 0; i < fieldsToAppend.Length; i++)
                        {
                            var field = fieldsToAppend[i] as PdfCosDictionary;
                            MergeField(field, baseFields);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Despite the parameter names, baseField is the incoming field and fieldsToAppend is the
        /// existing array it is merged into. Entries that are not dictionaries arrive as null and
        /// are skipped.
        /// </summary>
        private void MergeField(PdfCosDictionary baseField, PdfCosArray fieldsToAppend)
        {
            if (baseField == null)
            {
                return;
            }

            string baseTValue = baseField.GetKeyValueAsString(PdfNames.T, string.Empty);

            // A field with no T value cannot be matched by name, so it is added as a separate
            // field.
            if (baseTValue == string.Empty)
            {
                fieldsToAppend.Add(baseField);
                return;
            }

            bool merged = false;
            // Only the first existing field with the same T value is merged into; if none matches,
            // the incoming field is added after the loop.
            for (int i = 0; i < fieldsToAppend.Length; i++)
            {
                var fieldToMerge = fieldsToAppend[i] as PdfCosDictionary;
                var fieldTValue = fieldToMerge.GetKeyValueAsString(PdfNames.T, string.Empty);

                if (fieldTValue == baseTValue)
                {
                    PdfCosArray baseKids = baseField[PdfNames.Kids] as PdfCosArray;
                    PdfCosArray kids = fieldToMerge[PdfNames.Kids] as PdfCosArray;

                    // When both have kids, each incoming kid is merged by name into the existing
                    // kid array, so nested names match level by level.
                    if (baseKids != null && kids != null)
                    {
                        for (int j = 0; j < baseKids.Length; j++)
                        {
                            this.MergeField(baseKids[j] as PdfCosDictionary, kids);
                        }
                    }
                    else if (baseKids == null && kids == null)
                    {
                        // Neither side has kids: each field is first given a kid array by
                        // SplitFieldAndWidget, then the incoming widgets are appended after the
                        // existing ones. Both rebuilds must happen before the kids are read back,
                        // since the arrays do not exist until then.
                        AcroFormHelper.SplitFieldAndWidget(fieldToMerge);
                        ReplaceFieldWidgetAnnotation(fieldToMerge);
                        AcroFormHelper.SplitFieldAndWidget(baseField);
                        ReplaceFieldWidgetAnnotation(baseField);
                        baseKids = baseField[PdfNames.Kids] as PdfCosArray;
                        kids = fieldToMerge[PdfNames.Kids] as PdfCosArray;
                        kids.AddRange(baseKids);
                    }
                    else if (baseKids == null && kids != null)
                    {
                        // Existing field has kids and the incoming one has none: the incoming
                        // field is split so its widget can be added to the existing kids.
                        AcroFormHelper.SplitFieldAndWidget(baseField);
                        ReplaceFieldWidgetAnnotation(baseField);
                        baseKids = baseField[PdfNames.Kids] as PdfCosArray;
                        kids.AddRange(baseKids);
                    }
                    else
                    {
                        // Incoming field has kids and the existing one has none: the existing
                        // field is split, then the incoming kids are added to its new array.
                        // Example: a field on page 1 merged with one on page 4 ends with kids for
                        // both widgets.
                        AcroFormHelper.SplitFieldAndWidget(fieldToMerge);
                        ReplaceFieldWidgetAnnotation(fieldToMerge);
                        kids = fieldToMerge[PdfNames.Kids] as PdfCosArray;
                        kids.AddRange(baseKids);
                    }
                    merged = true;
                    break;
                }
            }

            if (!merged)
            {
                fieldsToAppend.Add(baseField);
            }
        }

        /// <summary>
        /// After a split, the page's Annots entry that still points to the field dictionary is
        /// swapped for its first kid, so the page lists the widget. Nothing changes when the kid
        /// has no P page or the field is not in that page's Annots.
        /// </summary>
        private void ReplaceFieldWidgetAnnotation(PdfCosDictionary baseField)
        {
            // Assumes SplitFieldAndWidget left at least one kid; an empty or missing /Kids here throws.
            var baseKid = ((baseField[PdfNames.Kids] as PdfCosArray)[0] as PdfCosDictionary);
            var baseKidPage = baseKid[PdfNames.P] as PdfCosDictionary;

            if (baseKidPage != null)
            {
                PdfCosArray pageAnnots = baseKidPage[PdfNames.Annots] as PdfCosArray;
                // A page without Annots gets an empty array; the loop below then finds nothing to
                // replace.
                if (pageAnnots == null)
                {
                    pageAnnots = new PdfCosArray();
                    baseKidPage[PdfNames.Annots] = pageAnnots;
                }
                for (int i = 0; i < pageAnnots.Length; i++)
                {
                    var annotation = pageAnnots[i];
                    // The cast to object makes this a reference comparison, so only the very same
                    // dictionary instance matches, and only the first match is replaced.
                    if ((object)annotation == baseField)
                    {
                        pageAnnots[i] = baseKid;
                        return;
                    }
                }
            }
        }
    }
}
