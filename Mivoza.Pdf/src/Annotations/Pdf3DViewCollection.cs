using System;
using System.Collections.ObjectModel;
using System.Linq;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a collection of 3D views.
    /// </summary>
    public class Pdf3DViewCollection : Collection<Pdf3DView>
    {
        /// <summary>
        /// The document's view array; every change to this collection is mirrored into it at the
        /// same index.
        /// </summary>
        private PdfCosArray _copyAction;

        /// <summary>
        /// Initializes new instance of Pdf3DViewCollection class.
        /// </summary>
        internal Pdf3DViewCollection(PdfCosArray copyAction)
        {
            _copyAction = copyAction;
            for (int i = 0; i < copyAction.Length; i++)
            {
                // Non-dictionary elements are skipped, so collection indexes can differ from array
                // indexes when such elements exist.
                PdfCosDictionary v = copyAction[i] as PdfCosDictionary;
                if (v != null)
                {
                    Pdf3DView view = new Pdf3DView(v);
                    Items.Add(view);
                }
            }
        }

        /// <summary>
        /// Inserts an element into the Collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="newItem">The object to insert.</param>
        protected override void InsertItem(int index, Pdf3DView newItem)
        {
            // A view whose dictionary is already in the array is ignored silently, so the same
            // view cannot be added twice and Add does not throw.
            if (_copyAction.IndexOf(newItem.CopyAction) == -1)
            {
                base.InsertItem(index, newItem);
                _copyAction.Insert(index, newItem.CopyAction);
            }
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="newItem">The new value for the element at the specified index.</param>
        protected override void SetItem(int index, Pdf3DView newItem)
        {
            base.SetItem(index, newItem);
            // Replaces the array element at the collection index, which only matches when the
            // array holds no skipped elements.
            _copyAction[index] = newItem.CopyAction;
        }

        /// <summary>
        /// Removes the element at the specified index of the Collection.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        protected override void RemoveItem(int index)
        {
            // The dictionary is taken before the base removal, because afterwards this index
            // refers to a different view.
            PdfCosDictionary removedDictionary = this[index].CopyAction;
            base.RemoveItem(index);
            // Removes by reference instead of by index, so the right element goes even when
            // indexes have shifted.
            _copyAction.Remove(removedDictionary);
        }

        /// <summary>
        /// Removes all elements from the Collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            // Clears the whole array, including any non-dictionary elements that were never loaded
            // as views.
            _copyAction.Clear();
        }
    }
}
