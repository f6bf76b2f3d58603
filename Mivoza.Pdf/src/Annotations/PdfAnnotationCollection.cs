using System;
using System.Collections.ObjectModel;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents list of annotations attached to a page.
    /// The annotation is automatically added to the page annotations collection
    /// where it is used.
    /// </summary>
    public class PdfAnnotationCollection : Collection<PdfAnnotation>
    {
        /// <summary>
        /// Every change to this list is mirrored in the page's /Annots array, so list index and
        /// array index must stay equal.
        /// </summary>
        internal PdfAnnotationCollection(PdfPage page)
        {
            this.page = page;
        }

        private PdfPage page;

        /// <summary>
        /// See base class.
        /// </summary>
        protected override void InsertItem(int index, PdfAnnotation newItem)
        {
            // Inserting an annotation already in the list is silently ignored, so no duplicate
            // appears in the list or in /Annots.
            if (this.IndexOf(newItem) == -1)
            {
                // The /Annots array is created on first use so a page with no annotations carries
                // no empty array.
                PdfCosArray annots = this.page.ContentStreamContainer[PdfNames.Annots] as PdfCosArray;
                if (annots == null)
                {
                    annots = new PdfCosArray();
                    this.page.ContentStreamContainer[PdfNames.Annots] = annots;
                }
                base.InsertItem(index, newItem);
                //update annotation PdfPage reference and add to/or create page Annots array 
                newItem.Page = this.page;
                // The array index is kept equal to the list index only if the item was not already
                // in /Annots; if it was, the two may get out of step.
                if (annots.IndexOf(newItem.DisposeToolbar) == -1)
                {
                    annots.Insert(index, newItem.DisposeToolbar);
                    // /P links the annotation back to its page dictionary.
                    newItem.DisposeToolbar[PdfNames.P] = this.page.ContentStreamContainer;
                }
            }
        }
        /// <summary>
        /// See base class.
        /// </summary>
        protected override void SetItem(int index, PdfAnnotation newItem)
        {
            // The replaced annotation is detached before the new one takes its slot.
            this.Items[index].Page = null; //remove annotation from the page
            base.SetItem(index, newItem);
            newItem.Page = this.page;
            PdfCosArray annots = this.page.ContentStreamContainer[PdfNames.Annots] as PdfCosArray;
            if (annots == null)
            {
                annots = new PdfCosArray();
                this.page.ContentStreamContainer[PdfNames.Annots] = annots;
            }
            // Assumes /Annots already holds an entry at this index; a freshly created empty array
            // would fail here.
            annots[index] = newItem.DisposeToolbar; //replace the annotation in the page annots array
            newItem.DisposeToolbar[PdfNames.P] = this.page.ContentStreamContainer;
        }

        /// <summary>
        /// See base class.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            // Detached before removal so the annotation no longer refers to this page.
            this.Items[index].Page = null; //remove annotation from the page
            base.RemoveItem(index);
            (this.page.ContentStreamContainer[PdfNames.Annots] as PdfCosArray).RemoveAt(index); //remove annotation from the page annotations array
        }

        /// <summary>
        /// See base class.
        /// </summary>
        protected override void ClearItems()
        {
            // The page links are cleared before the base list is emptied, because after that the
            // items can no longer be reached.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                this[i].DisposeToolbar[PdfNames.P] = null;
            }
            this.page.ContentStreamContainer[PdfNames.Annots] = null; //remove the page annotations array
            base.ClearItems();
        }

        /// <summary>
        /// Moves annotation one step forward or backward in the annotation collection.
        /// </summary>
        public bool MoveAnnotation(PdfAnnotation annotation, int step)
        {
            int annotationIndex = this.IndexOf(annotation);
            // The target index must stay within 0..Count-1. For example, at index 0 with step -1,
            // or at the last index with step +1, nothing moves and false is returned.
            if ((annotationIndex != -1) &&
                (step != 0) &&
                ((annotationIndex + step >= 0 || step >= 0) && (annotationIndex + step < this.Count || step <= 0)))
            {
                // The base methods are used so that the overridden Remove and Insert do not also
                // edit /Annots; the array is moved by hand below to match.
                base.RemoveItem(annotationIndex);
                base.InsertItem(annotationIndex + step, annotation);
                PdfCosArray annots = this.page.ContentStreamContainer[PdfNames.Annots] as PdfCosArray;
                PdfCosObject item = annots[annotationIndex];
                annots.RemoveAt(annotationIndex);
                annots.Insert(annotationIndex + step, item);
                return true;
            }
            return false;
        }
    }
}
