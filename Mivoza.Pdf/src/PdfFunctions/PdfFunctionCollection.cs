/*
 * Keeps a list of PdfFunction objects in step with a PdfCosArray of function dictionaries. The
 * constructor builds the list from the array, and the Collection overrides copy each insert,
 * replace, remove and clear into the array.
 */
using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.PdfFunctions
{
    public class PdfFunctionCollection : Collection<PdfFunction>
    {
        private PdfCosArray m_array;

        internal PdfFunctionCollection(PdfCosArray array)
        {
            m_array = array;
            for (int i = 0; i < array.Length; i++)
            {
                PdfCosDictionaryContainer pdfDictionary = array[i] as PdfCosDictionaryContainer;
                if (pdfDictionary is null)
                {
                    PdfCosDictionary pdfRefDictionary = array[i] as PdfCosDictionary;
                    if (!(pdfRefDictionary is null))
                    {
                        // A plain PdfCosDictionary is converted with SaveComponent first, and
                        // entries that are neither kind are skipped.
                        pdfDictionary = pdfRefDictionary.SaveComponent();
                    }

                }
                if (!(pdfDictionary is null))
                {
                    // An unrecognised FunctionType returns null, which is still added to the list.
                    PdfFunction function = PdfFunction.CreateFromCosFunction(pdfDictionary);
                    // Calls base.InsertItem directly so the entry already in the array is not
                    // inserted again.
                    base.InsertItem(Count, function);
                }
            }
        }

        protected override void InsertItem(int index, PdfFunction newItem)
        {
            // mandatory to implement, InsertItem occurs on Add method.
            base.InsertItem(index, newItem);
            // Skips the array insert when the same dictionary is already there, so it is not
            // duplicated.
            if (m_array.IndexOf(newItem.CosDictionary) == -1)
            {
                m_array.Insert(index, newItem.CosDictionary);
            }
        }

        protected override void SetItem(int index, PdfFunction newItem)
        {
            base.SetItem(index, newItem);

            m_array[index] = newItem.CosDictionary;
        }

        protected override void RemoveItem(int index)
        {
            // Read before removal because base.RemoveItem drops it from the list.
            PdfFunction removedItem = this[index];

            base.RemoveItem(index);

            // Removes from the array by dictionary rather than by index.
            m_array.Remove(removedItem.CosDictionary);
        }

        protected override void ClearItems()
        {
            base.ClearItems();

            m_array.Clear();
        }
    }
}
