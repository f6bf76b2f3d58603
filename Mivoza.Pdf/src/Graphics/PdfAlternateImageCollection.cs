/*
 * Keeps a list of alternate images and a COS array of their dictionaries in step. The array that
 * PdfImage.AlternateImages stores under the image's Alternates entry therefore reflects every add,
 * insert, replace, remove and clear made through the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the alternates array, which lets the image be specified in alternate forms.
    /// </summary>
    public class PdfAlternateImageCollection : Collection<PdfAlternateImage>
    {
        #region #Fields (1)

        private PdfCosArray _cosArray;

        #endregion

        #region #Constructors (1)

        /// <summary>
        /// Initializes the new instance of the PdfAlternateImageCollection class.
        /// </summary>
        public PdfAlternateImageCollection()
        {
            _cosArray = new PdfCosArray();
        }

        #endregion

        #region #Override Methods (5)

        protected override void ClearItems()
        {
            base.ClearItems();
            _cosArray.Clear();
        }

        protected override void InsertItem(int index, PdfAlternateImage alternateImage)
        {
            // An item whose dictionary is already in the array is dropped without error, so adding
            // the same alternate twice leaves Count unchanged.
            if (_cosArray.IndexOf(alternateImage.CosDictionary) != -1)
            {
                return;
            }

            base.InsertItem(index, alternateImage);
            // Inserting at the same index keeps position i in the list matching position i in the
            // array.
            _cosArray.Insert(index, alternateImage.CosDictionary);
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before the base removal, since afterwards the index no longer
            // refers to it.
            PdfAlternateImage alternateImage = this[index];
            base.RemoveItem(index);
            _cosArray.Remove(alternateImage.CosDictionary);
        }

        protected override void SetItem(int index, PdfAlternateImage alternateImage)
        {
            base.SetItem(index, alternateImage);
            // Replacing at the same index keeps both sequences aligned item by item.
            _cosArray[index] = alternateImage.CosDictionary;
        }

        #endregion

        #region #Properties (1)

        /// <summary>
        /// Gets the cos array of the PdfAlternateImageCollection object.
        /// </summary>
        internal PdfCosArray CosArray
        {
            get { return _cosArray; }
        }

        #endregion
    }
}
