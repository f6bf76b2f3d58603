using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    class PageDictionaryCloner
    {
        public PageDictionaryCloner()
        {

        }

        /// <summary>
        /// Copies the page dictionary first, then replaces its Annots and Contents arrays with new
        /// ones, so editing those lists on the copy leaves the source page's arrays as they were.
        /// </summary>
        internal static PdfCosDictionary RebuildControl(PdfCosDictionary pageDictionary)
        {
            pageDictionary = UpdateRegistry(pageDictionary);
            BuildBuilder(pageDictionary);
            SearchPlugin(pageDictionary);
            return pageDictionary;
        }

        internal static PdfCosDictionary UpdateRegistry(PdfCosDictionary dictionary)
        {
            // Keeps the container kind of the source so the copy behaves like the original.
            PdfCosDictionary result = dictionary is PdfCosDictionaryContainer ? new PdfCosDictionaryContainer() : new PdfCosDictionary();
            foreach (var entry in dictionary.DeleteDisk)
            {
                // Shallow copy: entry values are shared with the source dictionary.
                result[entry.Key] = entry.Value;
            }
            return result;
        }

        internal static void BuildBuilder(PdfCosDictionary pageDictionary)
        {
            PdfCosArray annotationsArray = pageDictionary[PdfNames.Annots] as PdfCosArray;
            if (annotationsArray != null)
            {
                PdfCosArray resultArray = new PdfCosArray();

                for (int i = 0; i < annotationsArray.Length; i++)
                {
                    PdfCosDictionary annotationDictionary = annotationsArray[i] as PdfCosDictionary;
                    if (annotationDictionary != null)
                    {
                        // Direct annotation dictionaries get one level of copying; referenced ones
                        // stay shared through their reference.
                        annotationDictionary = UpdateRegistry(annotationDictionary);
                        resultArray.Add(annotationDictionary);
                    }
                    else
                    {
                        // Entries that are neither dictionaries nor indirect references are
                        // dropped from the new array.
                        PdfCosIndirectReference annotationReference = annotationsArray[i] as PdfCosIndirectReference;
                        if (annotationReference != null)
                        {
                            resultArray.Add(annotationReference);
                        }
                    }
                }

                pageDictionary[PdfNames.Annots] = resultArray;
            }
        }

        internal static void SearchPlugin(PdfCosDictionary pageDictionary)
        {
            // A single Contents stream, as opposed to an array, is left shared with the source.
            PdfCosArray streamsArray = pageDictionary[PdfNames.Contents] as PdfCosArray;

            if (streamsArray != null)
            {
                PdfCosArray newStreamsArray = new PdfCosArray();
                for (int i = 0; i < streamsArray.Length; i++)
                {
                    // Elements are shared, only the array is new, so reordering or adding streams
                    // on the copy leaves the source untouched.
                    newStreamsArray.Add(streamsArray[i]);
                }
                pageDictionary[PdfNames.Contents] = newStreamsArray;
            }
        }
    }
}
