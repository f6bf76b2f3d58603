/*
 * Keeps a list of structure elements and a Cos array in step: every insert, replace, remove and
 * clear is applied to both at the same index. ShowServer and Content both hand out that same
 * array. When DisconnectServer holds an object, inserted or replacing elements get it as their raw
 * parent.
 */
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>Represents structure element collection.</summary>
	public class PdfStructureElementCollection : Collection<PdfStructureElement>, IPdfStructureElement
    {
        private PdfCosArray cosArray;
        /// <summary>
        /// Optional raw parent; while it is null, added elements keep whatever parent they already
        /// had.
        /// </summary>
        private PdfCosObject parentObject;

        /// <summary>Initializes a new instance of the <see cref="PdfStructureElementCollection"/> class.</summary>
        public PdfStructureElementCollection()
        {
            cosArray = new PdfCosArray();
        }

        internal PdfStructureElementCollection(PdfCosArray structureElementArray, PdfFixedDocument document)
        {
            cosArray = structureElementArray;
            var max = structureElementArray.Length;
            for (int i = 0; i < max; i++)
            {
                // Each entry of the existing array is wrapped as a structure element and added
                // through the base insert, so the array is not written a second time.
                PdfStructureElement item = new PdfStructureElement(structureElementArray[i] as PdfCosDictionary, document);
                base.InsertItem(i, item);
            }
        }
        internal PdfCosObject ShowServer
        {
            get
            {
                return cosArray;
            }
        }

        internal PdfCosObject DisconnectServer
        {
            get
            {
                return parentObject;
            }
            set
            {
                parentObject = value;
            }
        }

        /// <summary>Gets the content.</summary>
        public PdfCosObject Content
        {
            get { return cosArray; }
        }

        protected override void InsertItem(int index, PdfStructureElement newItem)
        {
            var parentObjectRef = parentObject;

            base.InsertItem(index, newItem);

            // ParentObject is set before the dictionary is inserted, and setting it also clears
            // the element's typed Parent.
            if (parentObjectRef != null)
            {
                newItem.ParentObject = parentObjectRef;
            }

            cosArray.Insert(index, newItem.CosDictionary);
        }

        protected override void SetItem(int index, PdfStructureElement newItem)
        {
            var parentObjectRef = parentObject;

            base.SetItem(index, newItem);

            if (parentObjectRef != null)
            {
                newItem.ParentObject = parentObjectRef;
            }

            cosArray[index] = newItem.CosDictionary;
        }

        protected override void RemoveItem(int index)
        {
            // Removal only drops the element from the list and the array; its P entry is left
            // unchanged.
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
