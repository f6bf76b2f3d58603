using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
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
            // The list is filled from the existing array through the base insert, so the array is
            // not written again; entries that are not dictionaries are kept as null items so that
            // list indexes stay aligned with array positions.
            cosArray = attributeDictionaryArray;
            for (int i = 0; i < attributeDictionaryArray.Length; i++)
            {
                PdfStructureElementAttribute item = null;
                PdfCosDictionary attributeDictionary = attributeDictionaryArray[i] as PdfCosDictionary;
                if (attributeDictionary != null)
                {
                    item = attributeDictionary.GetKeyValueAsString(PdfNames.O, "") == "/UserProperties" ? new PdfUserProperties(attributeDictionary) : new PdfStructureElementAttribute(attributeDictionary);
                }
                base.InsertItem(i, item);
            }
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
