/*
 * Keeps a list of PdfNumberFormat wrappers in step with a COS array of their dictionaries by
 * overriding the Collection hooks, so each insert, replace, remove or clear also edits the array.
 * The loading constructor wraps only the dictionary elements, so list and array positions can
 * differ when the array also holds other objects.
 */
using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents collection of PdfNumberFormat.
    /// </summary>
    public class PdfNumberFormatCollection : Collection<PdfNumberFormat>
    {
        private PdfCosArray cosArray;

        /// <summary>
        /// Initializes new instance of the PdfNumberFormatCollection class.
        /// </summary>
        public PdfNumberFormatCollection()
        {
            this.cosArray = new PdfCosArray();
        }

        internal PdfNumberFormatCollection(PdfCosArray cosArray)
        {
            // Adopts the array itself, so the hooks below edit that same array directly.
            this.cosArray = cosArray;

            for (int i = 0; i < cosArray.Length; i++)
            {
                PdfCosDictionary d = cosArray[i] as PdfCosDictionary;
                if (d != null)
                {
                    PdfNumberFormat numberFormat = new PdfNumberFormat(d);
                    // Calls the base hook so the loaded dictionaries, already present, are not
                    // inserted into the array a second time.
                    base.InsertItem(this.Count, numberFormat);
                }
            }
        }

        internal PdfCosArray CosArray
        {
            get { return this.cosArray; }
        }

        protected override void InsertItem(int index, PdfNumberFormat numberFormat)
        {
            base.InsertItem(index, numberFormat);

            // A dictionary already in the array is not added again, so adding the same format
            // twice gives two list entries but one array entry.
            if (this.cosArray.IndexOf(numberFormat.CosDictionary) == -1)
            {
                // The list index is used as the array position, which lines up only while both
                // hold the same items in the same order.
                this.cosArray.Insert(index, numberFormat.CosDictionary);
            }
        }

        protected override void SetItem(int index, PdfNumberFormat numberFormat)
        {
            PdfNumberFormat oldNumberFormat = this[index];
            base.SetItem(index, numberFormat);

            // The array entry is found by dictionary identity, since the positions may differ.
            int cosIndex = this.cosArray.IndexOf(oldNumberFormat.CosDictionary);
            if (cosIndex != -1)
            {
                this.cosArray[cosIndex] = numberFormat.CosDictionary;
            }
        }

        protected override void RemoveItem(int index)
        {
            PdfNumberFormat numberFormat = this[index];
            base.RemoveItem(index);

            // Removes by dictionary rather than by index, for the same reason that SetItem
            // searches by identity.
            this.cosArray.Remove(numberFormat.CosDictionary);
        }

        protected override void ClearItems()
        {
            base.ClearItems();

            this.cosArray.Clear();
        }
    }
}
