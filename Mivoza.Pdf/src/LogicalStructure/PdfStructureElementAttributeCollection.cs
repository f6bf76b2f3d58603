using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>Represents structure element attribute collection.</summary>
	public class PdfStructureElementAttributeCollection : Collection<PdfStructureElementAttribute>
    {
        /// <summary>
        /// The PDF array mirrors the list: each change to the list is repeated on the array at the
        /// same index.
        /// </summary>
        private PdfCosArray cosArray;

        /// <summary>Creates a new instance of the <see cref="PdfStructureElementAttributeCollection"/> class.</summary>
        public PdfStructureElementAttributeCollection()
        {
            cosArray = new PdfCosArray();
        }

        internal PdfStructureElementAttributeCollection(PdfCosArray attributeDictionaryArray)
        {
            // The existing array is wrapped but the list is not filled from it, so Count starts at
            // 0 while the array may hold entries.
            cosArray = attributeDictionaryArray;
        }

        internal PdfCosObject UpdateRegistry
        {
            get { return cosArray; }
        }

        protected override void InsertItem(int index, PdfStructureElementAttribute newItem)
        {
            // The list is changed first; if that throws, the array stays unchanged.
            base.InsertItem(index, newItem);
            cosArray.Insert(index, newItem.CosDictionary);
        }

        protected override void SetItem(int index, PdfStructureElementAttribute newItem)
        {
            base.SetItem(index, newItem);
            cosArray[index] = newItem.CosDictionary;
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            cosArray.RemoveAt(index);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            cosArray.Clear();
        }
    }
}
