/*
 * Builds a copy of a page-like dictionary in which the top level, the /Annots array and the
 * /Contents array are new objects, while the values inside them are shared with the source.
 * CheckDialog makes the top-level copy first and then rebuilds the two arrays on that copy;
 * running the array steps on the original would replace the original's arrays instead.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    internal class DriveProvider
    {
        public DriveProvider() { }

        internal static PdfCosDictionary CheckDialog(PdfCosDictionary dictionary)
        {
            dictionary = OpenDockingPane(dictionary);
            HideDisk(dictionary);
            ClearDialog(dictionary);
            return dictionary;
        }

        internal static PdfCosDictionary OpenDockingPane(PdfCosDictionary source)
        {
            // The copy keeps the container subtype of the source, so a PdfCosDictionaryContainer
            // source yields a PdfCosDictionaryContainer.
            PdfCosDictionary dictionary = source is PdfCosDictionaryContainer ? new PdfCosDictionaryContainer() : new PdfCosDictionary();
            foreach (var pair in source.DeleteDisk)
            {
                dictionary[pair.Key] = pair.Value;
            }

            return dictionary;
        }

        internal static void HideDisk(PdfCosDictionary dictionary)
        {
            PdfCosArray annotations = dictionary[PdfNames.Annots] as PdfCosArray;
            if (annotations != null)
            {
                PdfCosArray newAnnotations = new PdfCosArray();
                for (int i = 0; i < annotations.Length; i++)
                {
                    // Direct annotation dictionaries are copied one level deep, references are
                    // kept as they are, and any other entry is left out; for example, an array of
                    // three items with one number yields two items.
                    PdfCosDictionary annotation = annotations[i] as PdfCosDictionary;
                    if (annotation != null)
                    {
                        annotation = OpenDockingPane(annotation);
                        newAnnotations.Add(annotation);
                    }
                    else
                    {
                        PdfReference reference = annotations[i] as PdfReference;
                        if (reference != null)
                        {
                            newAnnotations.Add(reference);
                        }
                    }
                }

                dictionary[PdfNames.Annots] = newAnnotations;
            }
        }

        internal static void ClearDialog(PdfCosDictionary dictionary)
        {
            PdfCosArray contents = dictionary[PdfNames.Contents] as PdfCosArray;
            if (contents != null)
            {
                PdfCosArray newContents = new PdfCosArray();
                for (int i = 0; i < contents.Length; i++)
                {
                    newContents.Add(contents[i]);
                }

                dictionary[PdfNames.Contents] = newContents;
            }

        }
    }
}
