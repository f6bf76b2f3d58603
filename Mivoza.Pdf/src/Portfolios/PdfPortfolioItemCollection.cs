/*
 * Presents the embedded files of a PDF as an ordered list of PdfPortfolioItem and keeps a flat
 * PdfCosArray of alternating key and file-specification entries in step with it. The constructor
 * flattens the embedded-files name tree depth-first into that array and builds one item per pair.
 * After that, every insert, replace, remove and clear through the Collection base edits the list
 * and the array together, with item n at array slots 2n and 2n+1. SearchPartition rewrites each
 * key and then sorts, and the string indexer finds items by key.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Represents portfolio item collection.
    /// </summary>
    public class PdfPortfolioItemCollection : Collection<PdfPortfolioItem>
    {
        private PdfCosArray items;

        /// <summary>
        /// Initializes a new instance of the <see cref="Mivoza.Pdf.Portfolios.PdfPortfolioItemCollection"/> class.
        /// </summary>
        /// <param name="namesDictionary">Dictionary holding the document name trees.</param>
        internal PdfPortfolioItemCollection(PdfCosDictionary namesDictionary)
        {
            PdfCosDictionary names = namesDictionary[PdfNames.Names] as PdfCosDictionary;
            if (names != null)
            {
                PdfCosDictionary embeddedFilesDictionary = names[PdfNames.EmbeddedFiles] as PdfCosDictionary;
                if (embeddedFilesDictionary != null)
                {
                    // BuildBuilder returns a new array, so later edits to the collection change
                    // that array and not the Names arrays inside the loaded tree.
                    this.items = BuildBuilder(embeddedFilesDictionary);
                }
            }

            if (this.items == null)
            {
                this.items = new PdfCosArray();
            }

            // Walks the array in pairs, with slot i holding the key and slot i+1 the specification
            // for item i/2. For example, a six-entry array yields items 0, 1 and 2.
            for (int i = 0; i < this.items.Length; i += 2)
            {
                PdfPortfolioItem item = new PdfPortfolioItem(this.items[i + 1] as PdfCosDictionary);
                item.UpdateAspect = this.items[i] as PdfCosString;
                // Calls the base method directly and so skips the override below, which would
                // insert the pair into the array a second time.
                base.InsertItem(i / 2, item);
            }
        }

        internal PdfCosArray UpdateRegistry
        {
            get
            {
                return this.items;
            }
        }

        private PdfCosArray BuildBuilder(PdfCosDictionary embeddedFilesDictionary)
        {
            PdfCosArray items = new PdfCosArray();

            SearchPlugin(items, embeddedFilesDictionary);

            return items;
        }

        private void SearchPlugin(PdfCosArray items, PdfCosDictionary n)
        {
            // A node's own Names pairs are added before its Kids are visited, so leaf order is
            // kept in the flat array.
            PdfCosArray names = n[PdfNames.Names] as PdfCosArray;
            if (names != null)
            {
                for (int i = 0; i < names.Length; i += 2)
                {
                    PdfCosString key = names[i] as PdfCosString;
                    PdfCosDictionary fileSpecification = names[i + 1] as PdfCosDictionary;
                    // Pairs whose value is not a dictionary are dropped together with their key,
                    // so the array stays even in length.
                    if (fileSpecification != null)
                    {
                        items.Add(key);
                        items.Add(fileSpecification);
                    }
                }
            }

            PdfCosArray kids = n[PdfNames.Kids] as PdfCosArray;
            if (kids != null)
            {
                for (int i = 0; i < kids.Length; i++)
                {
                    PdfCosDictionary node = kids[i] as PdfCosDictionary;
                    SearchPlugin(items, node);
                }
            }
        }

        /// <param name="index">Position of the new item.</param>
        /// <param name="newItem">New item.</param>
        protected override void InsertItem(int index, PdfPortfolioItem newItem)
        {
            // An item that is already present, as the same object, is ignored without error.
            if (this.IndexOf(newItem) == -1)
            {
                base.InsertItem(index, newItem);

                if (string.IsNullOrEmpty(newItem.UpdateAspect.Value))
                {
                    // Count already includes the new item. With Ticks 638000000000000000 and two
                    // items after insertion, the key becomes "6380000000000000002".
                    newItem.UpdateAspect.Value = DateTime.Now.Ticks.ToString() + this.Count.ToString();
                }

                // The key goes before the specification at index*2, matching the layout the
                // constructor built.
                this.items.Insert(index * 2, newItem.UpdateAspect);
                this.items.Insert((index * 2) + 1, newItem.SearchPartition.CosObject);
            }
        }

        /// <param name="index">Position of the item.</param>
        /// <param name="item">Item.</param>
        protected override void SetItem(int index, PdfPortfolioItem item)
        {
            base.SetItem(index, item);

            this.items[index * 2] = item.UpdateAspect;
            // Replaces the pair in place. Sorting relies on this through the indexer, so the array
            // follows each swap.
            this.items[(index * 2) + 1] = item.SearchPartition.CosObject;
        }

        /// <param name="index">Position of the item.</param>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);

            // The higher slot is removed first so the lower index stays valid; for index 1, slot 3
            // goes and then slot 2.
            this.items.RemoveAt((index * 2) + 1);
            this.items.RemoveAt(index * 2);
        }
        /// <summary>
        /// Removes all elements from the Collection.
        /// </summary>
        protected override void ClearItems()
        {
            this.items.Clear();

            base.ClearItems();
        }
        /// <summary>
        /// Sorts items in collection.
        /// </summary>
        internal void SearchPartition()
        {
            WinAnsiEncoding encoding = WinAnsiEncoding.DeployMenuItem;

            int n = 0;

            for (n = 0; n < this.Count; n++)
            {
                // Every key is rewritten through the encoding before any comparison, so the keys
                // themselves change and not just their order.
                this[n].UpdateAspect.Value = encoding.DisconnectServer(encoding.SortConnection(this[n].UpdateAspect.Value));
            }

            bool sorted = false;
            // A bubble sort by ordinal key comparison, repeated until a pass makes no swap, so
            // equal keys keep their order. For keys b, a, c the first pass swaps to a, b, c and
            // the second pass finds nothing to swap.
            while (!sorted)
            {
                sorted = true;
                for (int i = 0; i < this.Count - 1; i++)
                {
                    if (string.CompareOrdinal(this[i].UpdateAspect.Value, this[i + 1].UpdateAspect.Value) > 0)
                    {
                        PdfPortfolioItem temp = this[i];
                        this[i] = this[i + 1];
                        this[i + 1] = temp;
                        sorted = false;
                    }
                }
            }
        }
        /// <summary>
        /// Gets portfolio item collection item with specified name. 
        /// </summary>
        /// <param name="name">Item key.</param>
        public PdfPortfolioItem this[string name]
        {
            get
            {
                PdfPortfolioItem item = null;

                for (int i = 0; i < this.Count; i++)
                {
                    // Compares the key, not the file name, by ordinal equality. The first match
                    // wins, and null is returned when nothing matches.
                    if (this[i].UpdateAspect.Value == name)
                    {
                        item = this[i];
                        break;
                    }
                }

                return item;
            }
        }
    }
}
