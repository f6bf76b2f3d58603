using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Makes a page dictionary copy with its own top-level entries, annotation dictionaries and
    /// contents array, so edits to those do not reach the source page.
    /// </summary>
    internal class PageDictionaryCopier
    {
        public PageDictionaryCopier()
        {
        }

        internal static PdfCosDictionary LoadMenu(PdfCosDictionary carriageControl)
        {
            // The copy comes first so the two steps after it replace arrays on the new dictionary
            // only.
            carriageControl = CopyEntries(carriageControl);
            CopyAnnotations(carriageControl);
            CopyContents(carriageControl);
            return carriageControl;
        }

        internal static PdfCosDictionary CopyEntries(PdfCosDictionary carriageControl)
        {
            PdfCosDictionary clonedDictionary;

            // The container subtype is kept so callers that test for it still see the same kind.
            if (carriageControl is PdfCosDictionaryContainer)
                clonedDictionary = new PdfCosDictionaryContainer();
            else
                clonedDictionary = new PdfCosDictionary();

            // Entry values are carried over as they are; nested objects other than annotations and
            // contents stay shared with the source.
            foreach (var pair in carriageControl.DeleteDisk)
                clonedDictionary[pair.Key] = pair.Value;

            return clonedDictionary;
        }

        internal static void CopyAnnotations(PdfCosDictionary carriageControl)
        {
            var annotations = carriageControl[PdfNames.Annots] as PdfCosArray;

            if (annotations != null)
            {
                var newAnnotations = new PdfCosArray();

                for (var i = 0; i < annotations.Length; i++)
                {
                    var dict = annotations[i] as PdfCosDictionary;

                    if (dict != null)
                    {
                        dict = CopyEntries(dict);
                        newAnnotations.Add(dict);
                    }
                    else
                    {
                        // Entries that are not dictionaries are kept only if they are PdfCosObjectReference;
                        // any other entry is dropped from the new array.
                        var dict2 = annotations[i] as PdfCosObjectReference;

                        if (dict2 != null)
                            newAnnotations.Add(dict2);
                    }
                }

                carriageControl[PdfNames.Annots] = newAnnotations;
            }
        }

        internal static void CopyContents(PdfCosDictionary carriageControl)
        {
            var contentsArray = carriageControl[PdfNames.Contents] as PdfCosArray;

            if (contentsArray != null)
            {
                var clonedArray = new PdfCosArray();

                // Only the array is new; the content streams it lists are the same objects as in
                // the source.
                for (var i = 0; i < contentsArray.Length; i++)
                    clonedArray.Add(contentsArray[i]);

                carriageControl[PdfNames.Contents] = clonedArray;
            }
        }
    }
}
