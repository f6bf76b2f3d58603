using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    /// Keeps the group list and its array in step, matching list items to array entries by their
    /// dictionary object.
    /// </summary>
    internal class PdfOptionalContentGroupList : Collection<PdfOptionalContentGroup>
    {
        internal PdfOptionalContentGroupList()
        {
            // A standalone list owns a fresh array until CosOCGArray is replaced.
            this.cosOCGArray = new PdfCosArray();
        }

        internal PdfOptionalContentGroupList(PdfCosDictionary cosOCPropertiesDictionary)
        {
            // This function is called in graphics resources scope to read existing optional content groups, so we don't check value
            // if modifications are allowed. Modification value is defined while reading or writing optional content groups in document,
            // because there are no necessities to modify collection of optional content groups in other graphics resources.

            this.cosOCGArray = cosOCPropertiesDictionary[PdfNames.OCGs] as PdfCosArray;
            // A missing or non-array OCGs entry is replaced by an empty array, so the dictionary
            // is changed just by reading it.
            if (this.cosOCGArray == null)
            {
                this.cosOCGArray = new PdfCosArray();
                cosOCPropertiesDictionary[PdfNames.OCGs] = this.cosOCGArray;
            }

            // Non-dictionary entries are skipped, so positions in the list can drift from
            // positions in the array.
            for (var i = 0; i < this.cosOCGArray.Length; i++)
            {
                var cosOCG = this.cosOCGArray[i] as PdfCosDictionary;
                if (cosOCG != null)
                {
                    var ocg = new PdfOptionalContentGroup(cosOCG);
                    // Calls the base insert so the array, which already holds these entries, is
                    // not given them a second time.
                    base.InsertItem(this.Count, ocg);
                }
            }
        }

        /// <summary>
        ///     Gets or sets array contained in /OC entry of the OCConfig dictionary that represents collection of optional
        ///     content groups.
        /// </summary>
        internal PdfCosArray CosOCGArray
        {
            // May be replaced after construction, as the properties constructor does for ON, OFF
            // and Locked.
            get => this.cosOCGArray;
            set => this.cosOCGArray = value;
        }

        /// <summary>
        ///     Inserts the group into the collection at the specified index.
        /// </summary>
        /// <param name="index">The index to insert group into.</param>
        /// <param name="newItem">A group to be inserting into collection.</param>
        protected override void InsertItem(int index, PdfOptionalContentGroup newItem)
        {
            // A group already in the list is not added again, but the array check below still
            // runs.
            if (this.IndexOf(newItem) == -1)
                base.InsertItem(index, newItem);

            // Identity lookup on the dictionary prevents a second array entry for one group.
            if (this.cosOCGArray.IndexOf(newItem.SearchPartition) == -1)
            {
                // An index past the end appends rather than throwing.
                if (index > this.cosOCGArray.Length)
                    this.cosOCGArray.Add(newItem.SearchPartition);
                else
                    this.cosOCGArray.Insert(index, newItem.SearchPartition);
            }
        }

        /// <summary>
        ///     Sets the value of the group at the specified index.
        /// </summary>
        /// <param name="index">The index of the group to set at.</param>
        /// <param name="newItem">The group to set.</param>
        protected override void SetItem(int index, PdfOptionalContentGroup newItem)
        {
            // The array entry is found by the replaced group's dictionary, not by list position.
            var arrayIndex = this.cosOCGArray.IndexOf(this[index].SearchPartition);
            base.SetItem(index, newItem);
            if (arrayIndex != -1)
                this.cosOCGArray[arrayIndex] = newItem.SearchPartition;
            else
                this.cosOCGArray[index] = newItem.SearchPartition;
        }

        /// <summary>
        ///     Removes the group at the specified index.
        /// </summary>
        /// <param name="index">The index of the group to remove.</param>
        protected override void RemoveItem(int index)
        {
            var cosOCG = this[index].SearchPartition;
            base.RemoveItem(index);
            // Removes the array entry holding the removed group's dictionary.
            var arrayIndex = this.cosOCGArray.IndexOf(cosOCG);
            if (arrayIndex != -1)
                this.cosOCGArray.RemoveAt(arrayIndex);
        }

        /// <summary>
        ///     Removes all grouops from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            // Clears the shared array, so the dictionary it sits in loses all its entries too.
            this.cosOCGArray.Clear();
        }

        /// <summary>
        ///     Gets the optional content group in collection that represents given optional content group dictionary object.
        /// </summary>
        /// <param name="cosOCG">The optional content group dictionary object.</param>
        /// <returns>
        ///     Optional content group in collection that represents given optional content group dictionary object, or null if
        ///     nothing was found.
        /// </returns>
        internal PdfOptionalContentGroup GetOptionalContentGroupForCosObject(PdfCosObject cosOCG)
        {
            PdfOptionalContentGroup ret = null;

            // Matches list items by object identity of their dictionary.
            foreach (var ocg in this)
            {
                if (object.ReferenceEquals(ocg.SearchPartition, cosOCG))
                {
                    ret = ocg;
                    break;
                }
            }

            // Null when no group in the list has this object.
            return ret;
        }

        /// <summary>
        ///     Array contained in /OC entry of the OCConfig dictionary that represents collection of optional content groups.
        /// </summary>
        private PdfCosArray cosOCGArray;
    }
}
