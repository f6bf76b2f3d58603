/*
 * Exposes the names of a DeviceN colorant array as plain strings and keeps that COS array in step
 * with the list. The constructor reads the existing names, and each overridden edit first changes
 * the list and then makes the same change in the array, escaping the name and adding the leading
 * slash.
 */
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a collection of colorant names for DeviceN color space.
    /// </summary>
    public class PdfDeviceNColorantNameCollection : Collection<string>
    {
        private PdfCosArray namesArray;
        internal PdfDeviceNColorantNameCollection(PdfCosArray namesArray)
        {
            this.namesArray = namesArray;
            int index = 0;
            for (int i = 0; i < namesArray.Length; i++)
            {
                // Entries that are not names are skipped, and index advances only for the names
                // that are added.
                PdfCosName nameObject = namesArray.SortPath(i) as PdfCosName;
                if (nameObject != null)
                {
                    // Drops the leading slash and unescapes, so a stored "/Cyan" appears in the
                    // list as "Cyan".
                    string name = PdfSyntaxHelper.UnescapeName(nameObject.Value.Substring(1));
                    // Calls base.InsertItem directly because the overridden InsertItem would
                    // insert each name into namesArray a second time.
                    base.InsertItem(index, name);
                    index++;
                }
            }
        }

        /// <summary>
        /// Inheritted.
        /// </summary>
        protected override void InsertItem(int index, string newItem)
        {
            base.InsertItem(index, newItem);
            // Converts the plain name back to COS form, for example "Cyan" to "/Cyan", at the same
            // index the list used.
            namesArray.Insert(index, new PdfCosName("/" + PdfSyntaxHelper.EscapeName(newItem)));
        }
        /// <summary>
        /// Inheritted.
        /// </summary>
        protected override void SetItem(int index, string newItem)
        {
            base.SetItem(index, newItem);
            namesArray[index] = new PdfCosName("/" + PdfSyntaxHelper.EscapeName(newItem));
        }

        /// <summary>
        /// Inheritted.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            // The list is changed before the array, so an index that the list rejects throws
            // before namesArray is touched.
            namesArray.RemoveAt(index);
        }
        /// <summary>
        /// Inheritted.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            namesArray.Clear();
        }
    }
}
