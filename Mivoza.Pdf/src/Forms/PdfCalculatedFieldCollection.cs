/*
 * Keeps a list of form fields in step with the form dictionary's CO array, so each change to the
 * list is made at the same position in that array. The constructor fills the list from the stored
 * array, creating an empty one when none exists, and the overrides copy inserts, replacements,
 * removals and clears into it.
 */
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Represents the ordered collection of fields that are calculated when a field value changes.
    /// </summary>
    public class PdfCalculatedFieldCollection : Collection<PdfField>
    {
        /// <summary>
        /// Form whose dictionary holds the CO array that every override reads and writes.
        /// </summary>
        private PdfForm form;

        internal PdfCalculatedFieldCollection(PdfForm form)
        {
            this.form = form;
            if (form != null)
            {
                PdfCosArray calculationOrder = form.CosDictionary[PdfNames.CO] as PdfCosArray;
                if (calculationOrder == null)
                {
                    calculationOrder = new PdfCosArray();
                    form.CosDictionary[PdfNames.CO] = calculationOrder;
                }

                // The stored calculation order is loaded without writing it again, so list and
                // array positions match.
                for (int i = 0; i < calculationOrder.Length; i++)
                {
                    PdfCosDictionary fieldDictionary = calculationOrder[i] as PdfCosDictionary;
                    if (fieldDictionary != null)
                    {
                        // Calls the base insert directly, which skips this class's duplicate check
                        // and array write; entries that are not dictionaries are left out of the
                        // list.
                        base.InsertItem(Count, AcroFormHelper.CreateField(fieldDictionary, false));
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override void InsertItem(int index, PdfField newItem)
        {
            // A field already in the list is ignored, so neither the list nor the array gains a
            // second entry for it.
            if (IndexOf(newItem) == -1)
            {
                PdfCosArray calculationOrder = form.CosDictionary[PdfNames.CO] as PdfCosArray;
                if (calculationOrder == null)
                {
                    calculationOrder = new PdfCosArray();
                    form.CosDictionary[PdfNames.CO] = calculationOrder;
                }

                base.InsertItem(index, newItem);
                // Inserted at the same index as in the list to keep the two aligned; for example,
                // inserting at 1 into a three-entry list moves entries 1 and 2 to positions 2 and
                // 3 in both.
                calculationOrder.Insert(index, newItem.DisconnectServer);
            }
        }

        /// <inheritdoc />
        protected override void SetItem(int index, PdfField newItem)
        {
            base.SetItem(index, newItem);
            PdfCosArray calculationOrder = form.CosDictionary[PdfNames.CO] as PdfCosArray;
            if (calculationOrder == null)
            {
                calculationOrder = new PdfCosArray();
                form.CosDictionary[PdfNames.CO] = calculationOrder;
            }

            calculationOrder[index] = newItem.DisconnectServer;
        }

        /// <inheritdoc />
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            (form.CosDictionary[PdfNames.CO] as PdfCosArray).RemoveAt(index);
        }

        /// <inheritdoc />
        protected override void ClearItems()
        {
            // Sets the CO entry to null rather than emptying the array.
            form.CosDictionary[PdfNames.CO] = null;
            base.ClearItems();
        }
    }
}
