using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents a viewports.
    /// </summary>
    public class PdfViewportCollection : Collection<PdfViewport>
    {
        /// <summary>
        /// Array kept in step with the list: inserts and removals are mirrored into it.
        /// </summary>
        PdfCosArray cosViewports;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfViewportCollection"/> class.
        /// </summary>
        public PdfViewportCollection()
        {
            cosViewports = new PdfCosArray();
        }

        internal PdfViewportCollection(PdfCosArray cosViewports)
        {
            this.cosViewports = cosViewports;
            // Non-dictionary entries are skipped, so list indexes can fall behind array indexes
            // when the array holds other objects.
            for (int i = 0; i < cosViewports.Length; i++)
            {
                PdfCosDictionary viewportDictionary = cosViewports[i] as PdfCosDictionary;
                if (viewportDictionary != null)
                {
                    PdfViewport viewport = new PdfViewport(viewportDictionary);
                    // Calls the base directly so reading an existing array does not insert its
                    // dictionaries into it again.
                    base.InsertItem(Count, viewport);
                }
            }
        }

        internal PdfCosArray UpdateRegistry
        {
            get { return cosViewports; }
        }

        /// <summary>
        /// Insert the specifed PdfViewport
        /// </summary>
        protected override void InsertItem(int index, PdfViewport newViewport)
        {
            base.InsertItem(index, newViewport);
            // A dictionary already present is not added twice; its array position then stays where
            // it was.
            if (cosViewports.IndexOf(newViewport.SearchPartition) == -1)
            {
                cosViewports.Insert(index, newViewport.SearchPartition);
            }
        }

        /// <summary>
        /// Sets the viewport
        /// </summary>
        protected override void SetItem(int index, PdfViewport viewport)
        {
            // The old viewport's dictionary is replaced in the array at its own position.
            PdfViewport oldViewport = this[index];
            base.SetItem(index, viewport);
            int cosIndex = cosViewports.IndexOf(oldViewport.SearchPartition);
            if (cosIndex != -1)
            {
                cosViewports[cosIndex] = viewport.SearchPartition;
            }
        }

        /// <summary>
        /// Delete the viewport at a given index
        /// </summary>
        protected override void RemoveItem(int index)
        {
            PdfViewport removedViewport = this[index];
            base.RemoveItem(index);
            // Removes by identity of the dictionary rather than by index, since list and array
            // positions may differ.
            cosViewports.Remove(removedViewport.SearchPartition);
        }

        /// <summary>
        /// Clear viewports.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            cosViewports.Clear();
        }
    }
}
