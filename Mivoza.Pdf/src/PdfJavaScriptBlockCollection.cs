/*
 * Keeps a list of JavaScript blocks in step with a flat PDF array of alternating name strings and
 * action dictionaries, where block i sits at slots 2i and 2i+1. The constructor flattens an
 * existing /Names /JavaScript name tree into that array and wraps each pair. After that, each
 * insert, replace, remove and clear made through the collection edits both the list and the array.
 * Blocks added without a name get a generated one.
 */
using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf
{
    public class PdfJavaScriptBlockCollection : Collection<PdfJavaScriptBlock>
    {
        private PdfCosArray def;

        internal PdfJavaScriptBlockCollection(PdfCosDictionary def)
        {
            // Only a /JavaScript entry that is a dictionary is read; otherwise the collection
            // starts from an empty array.
            if (def[PdfNames.Names] is PdfCosDictionary names && !(names[PdfNames.JavaScript] is null)
                && names[PdfNames.JavaScript] is PdfCosDictionary jsDict)
            {
                this.def = GeneratePdfCosArray(jsDict);
            }
            if (this.def is null)
            {
                this.def = new PdfCosArray();
            }
            for (int i = 0; i < this.def.Length; i += 2)
            {
                var block = new PdfJavaScriptBlock(this.def[i + 1] as PdfCosDictionary)
                {
                    CosName = this.def[i] as PdfCosString
                };
                // Calls the base method so that pairs already in the array are not inserted a
                // second time by the override.
                base.InsertItem(i / 2, block);
            }
        }

        internal PdfCosArray CosObject { get { return def; } }

        private PdfCosArray GeneratePdfCosArray(PdfCosDictionary def)
        {
            var pdfCosArray = new PdfCosArray();
            UpdateWithDef(pdfCosArray, def);

            return pdfCosArray;
        }

        /// <summary>
        /// Walks the name tree depth first, appending each node's /Names pairs in order and then
        /// visiting its /Kids. A pair is skipped if its key is not a string or its value is not a
        /// dictionary. An odd last element is ignored because k counts whole pairs, so a /Names
        /// array of 5 items gives k = 2.
        /// </summary>
        private void UpdateWithDef(PdfCosArray array, PdfCosDictionary def)
        {
            if (def[PdfNames.Names] is PdfCosArray namesArray)
            {
                int k = namesArray.Length / 2;
                for (int i = 0; i < k; i++)
                {
                    var key = namesArray[2 * i] as PdfCosString;
                    var item = namesArray[2 * i + 1] as PdfCosDictionary;
                    if (key is object && item is object)
                    {
                        array.Add(key);
                        array.Add(item);
                    }
                }
            }
            if (def[PdfNames.Kids] is PdfCosArray kids)
            {
                for (int i = 0; i < kids.Length; i++)
                {
                    var kid = kids[i] as PdfCosDictionary;
                    UpdateWithDef(array, kid);
                }
            }
        }

        protected override void InsertItem(int index, PdfJavaScriptBlock newItem)
        {
            // Inserting a block that is already in the collection does nothing.
            if (IndexOf(newItem) == -1)
            {
                base.InsertItem(index, newItem);
                if (string.IsNullOrEmpty(newItem.Name))
                {
                    // Count already includes the new block, so with 3 blocks already present the
                    // name is the current tick count followed by 4.
                    newItem.CosName = new PdfCosString(DateTime.Now.Ticks.ToString() + Count.ToString());
                    def.Insert(index * 2, newItem.CosName);
                }
                else
                {
                    def.Insert(index * 2, newItem.CosName);
                }
                def.Insert(index * 2 + 1, newItem.CosObject);
            }
        }

        protected override void SetItem(int index, PdfJavaScriptBlock newItem)
        {
            base.SetItem(index, newItem);

            def[index * 2] = newItem.CosName;
            def[index * 2 + 1] = newItem.CosObject;
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);

            // The value slot is removed first so that the name slot's index stays valid.
            def.RemoveAt(index * 2 + 1);
            def.RemoveAt(index * 2);
        }

        protected override void ClearItems()
        {
            def.Clear();

            base.ClearItems();
        }

        /// <summary>
        /// Bubble sort by Name. Passes repeat until one makes no swap, and each swap goes through
        /// the indexer so that SetItem moves the array pairs as well.
        /// </summary>
        internal void Sort()
        {
            bool change = false;

            while (!change)
            {
                change = true;
                for (int i = 0; i < Count - 1; i++)
                {
                    if (this[i].Name.CompareTo(this[i + 1].Name) > 0)
                    {
                        var blk = this[i];
                        this[i] = this[i + 1];
                        this[i + 1] = blk;
                        change = false;
                    }
                }
            }
        }

        public void Add(string javaScript)
        {
            var block = new PdfJavaScriptBlock();
            block.SourceCode = javaScript;
            base.Add(block);
        }

        public PdfJavaScriptBlock this[string name]
        {
            get
            {
                PdfJavaScriptBlock item = null;
                // A linear search that returns the first block with exactly this name, or null if
                // there is none.
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].Name == name)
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
