/*
 * Loads a document's named destinations into a list and mirrors the list in a flat COS array of
 * alternating keys and dictionaries, so item i sits at array positions 2i and 2i+1. The
 * constructor reads either the catalog's Dests dictionary or the Names/Dests name tree, flattening
 * the tree recursively, and wraps each entry in a PdfNamedDestination. The overridden insert, set,
 * remove and clear methods edit the array at the same positions as the list. An optional
 * name-to-item dictionary speeds up lookups by name. Sorting swaps items through the indexer, so
 * the array follows each swap.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Destinations
{
    /// <summary>
    /// Represents a PDF named destinations collection.
    /// </summary>
    public class PdfNamedDestinationCollection : Collection<PdfNamedDestination>
    {
        Dictionary<string, PdfNamedDestination> lastVariable;
        PdfCosArray valuesPosition;
        /// <summary>
        /// The boolean argument turns on the name lookup dictionary; without it the string indexer
        /// scans the list.
        /// </summary>
        internal PdfNamedDestinationCollection(PdfCosDictionary lastVariable, bool valuesPosition)
        {
            PdfCosDictionary destNameTree = lastVariable[PdfNames.Dests] as PdfCosDictionary;
            if (destNameTree != null)
            {
                this.valuesPosition = new PdfCosArray();
                // Keys of a Dests dictionary are names, so each is stored as a COS string to match
                // the keys of a name tree.
                foreach (var item in destNameTree.DeleteDisk)
                {
                    this.valuesPosition.Add(new PdfCosString(item.Key.Value));
                    this.valuesPosition.Add(item.Value);
                }
            }
            else
            {
                PdfCosDictionary nameDict = lastVariable[PdfNames.Names] as PdfCosDictionary;
                if (nameDict != null)
                {
                    destNameTree = nameDict[PdfNames.Dests] as PdfCosDictionary;
                    if (destNameTree != null)
                    {
                        // A name tree nests its pairs under Kids, so the tree is flattened into
                        // one array first.
                        this.valuesPosition = SearchPlugin(destNameTree);
                    }
                }
            }
            if (this.valuesPosition == null)
            {
                this.valuesPosition = new PdfCosArray();
            }
            // j counts only the kept entries, so skipped values leave no gaps in the list.
            int j = 0;
            for (int i = 0; i < this.valuesPosition.Length; i += 2)
            {
                PdfCosDictionary dict = this.valuesPosition[i + 1] as PdfCosDictionary;
                if (dict == null)
                {
                    // A bare array value is wrapped in a new dictionary under D, so every item
                    // gets the same dictionary shape.
                    PdfCosArray array = this.valuesPosition[i + 1] as PdfCosArray;
                    if (array != null)
                    {
                        dict = new PdfCosDictionary();
                        dict[PdfNames.D] = array;
                    }
                }
                if (dict != null)
                {
                    PdfNamedDestination dest = new PdfNamedDestination(dict);
                    dest.CopyAction = this.valuesPosition[i] as PdfCosString;
                    // Calls the base insert directly because the pair is already in the array; the
                    // override would insert it a second time.
                    base.InsertItem(j, dest);
                    j++;
                }
            }
            if (valuesPosition)
            {
                this.lastVariable = new Dictionary<string, PdfNamedDestination>();
                for (int i = 0; i < this.Count; i++)
                {
                    // When two items share a name, the later item wins.
                    this.lastVariable[this[i].Name] = this[i];
                }
            }
        }

        internal PdfCosArray BuildBuilder
        {
            get { return valuesPosition; }
        }

        PdfCosArray SearchPlugin(PdfCosDictionary lastVariable)
        {
            PdfCosArray result = new PdfCosArray();
            SearchPartition(result, lastVariable);
            return result;
        }

        void SearchPartition(PdfCosArray lastVariable, PdfCosDictionary valuesPosition)
        {
            SearchPartition(lastVariable, valuesPosition, new List<PdfCosDictionary>());
        }

        /// <summary>
        /// Depth-first walk that appends each valid key/value pair of every Names array in the
        /// tree, in tree order. ancestors holds only the current path: a node already on it is
        /// skipped to stop cycles. Each node is popped on exit, so a node reached by two separate
        /// paths is read twice.
        /// </summary>
        private void SearchPartition(PdfCosArray lastVariable, PdfCosDictionary valuesPosition, List<PdfCosDictionary> ancestors)
        {
            if (valuesPosition == null) { return; }
            for (int a = 0; a < ancestors.Count; a++)
            {
                if (ReferenceEquals(ancestors[a], valuesPosition)) { return; }
            }
            ancestors.Add(valuesPosition);
            PdfCosArray cosArray = valuesPosition[PdfNames.Names] as PdfCosArray;
            if (cosArray != null)
            {
                // Pairs are read two at a time and an odd trailing element is ignored. A pair is
                // also skipped when its key is not a string or its value is neither a dictionary
                // nor an array.
                int count = cosArray.Length / 2;
                for (int i = 0; i < count; i++)
                {
                    PdfCosString cosName = cosArray[2 * i] as PdfCosString;
                    PdfCosObject cosDictObject = cosArray[2 * i + 1] as PdfCosDictionary;
                    if (cosDictObject == null) { cosDictObject = cosArray[2 * i + 1] as PdfCosArray; }
                    if (cosName != null && cosDictObject != null)
                    {
                        lastVariable.Add(cosName);
                        lastVariable.Add(cosDictObject);
                    }
                }
            }
            PdfCosArray kids = valuesPosition[PdfNames.Kids] as PdfCosArray;
            if (kids != null)
            {
                int count = kids.Length;
                for (int i = 0; i < count; i++)
                {
                    PdfCosDictionary kidDict = kids[i] as PdfCosDictionary;
                    if (kidDict != null)
                    {
                        SearchPartition(lastVariable, kidDict, ancestors);
                    }
                }
            }
            ancestors.RemoveAt(ancestors.Count - 1);
        }

        /// <summary>
        /// Inserts an item to the collection at the specified index.
        /// </summary>
        /// <param name="index">The index at which item should be inserted.</param>
        /// <param name="newItem">The item to be inserted.</param>
        protected override void InsertItem(int index, PdfNamedDestination newItem)
        {
            // An item that IndexOf already finds in the collection is not added again.
            if (IndexOf(newItem) == -1)
            {
                base.InsertItem(index, newItem);
                if (string.IsNullOrEmpty(newItem.Name))
                {
                    // An item without a name gets a key built from the clock ticks plus the
                    // current count, and is left out of the lookup dictionary.
                    valuesPosition.Insert(index * 2, new PdfCosString(System.DateTime.Now.Ticks.ToString() + Count));
                }
                else
                {
                    valuesPosition.Insert(index * 2, newItem.CopyAction);
                    if (lastVariable != null)
                    {
                        lastVariable[newItem.Name] = newItem;
                    }
                }
                // Example: inserting at index 1 into [k0 d0 k1 d1] puts the new key at 2 and its
                // dictionary at 3, which shifts k1 and d1 to 4 and 5.
                valuesPosition.Insert(index * 2 + 1, newItem.CopyStream);
            }
        }

        /// <summary>
        /// Replaces the item at the specified index with a new item.
        /// </summary>
        /// <param name="index">The index of the item to be replaced.</param>
        /// <param name="newItem">The new item.</param>
        protected override void SetItem(int index, PdfNamedDestination newItem)
        {
            base.SetItem(index, newItem);
            // Overwrites both slots in place, so the positions of the other items do not change.
            valuesPosition[index * 2] = newItem.CopyAction;
            valuesPosition[index * 2 + 1] = newItem.CopyStream;
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index">The index of the item to remove</param>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            // The higher position is removed first, so position 2i still points at the key for the
            // second removal.
            valuesPosition.RemoveAt(index * 2 + 1);
            valuesPosition.RemoveAt(index * 2);
        }

        /// <summary>
        /// Removes all the items in the collection.
        /// </summary>
        protected override void ClearItems()
        {
            valuesPosition.Clear();
            base.ClearItems();
        }

        internal void UpdateAspect()
        {
            // Bubble sort by Name using string.CompareTo, repeated until a pass makes no swap.
            // Each swap goes through the indexer and so through SetItem, which rewrites both array
            // slots. Example: for "b","a" the first pass swaps the two items and the second pass
            // ends the loop.
            bool done = false;
            while (!done)
            {
                done = true;
                for (int i = 0; i < Count - 1; i++)
                {
                    if (this[i].Name.CompareTo(this[i + 1].Name) > 0)
                    {
                        PdfNamedDestination temp = this[i];
                        this[i] = this[i + 1];
                        this[i + 1] = temp;
                        done = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="PdfNamedDestination"/> with the specified destination name.
        /// </summary>
        /// <param name="name">Represents a destination <see cref="PdfNamedDestination"/> name.</param>
        /// <returns>Returns a destination <see cref="PdfNamedDestination"/> with the specified name.</returns>
        public PdfNamedDestination this[string name]
        {
            get
            {
                // Returns null when no item has that name.
                PdfNamedDestination result = null;
                if (lastVariable != null)
                {
                    if (lastVariable.ContainsKey(name))
                    {
                        result = lastVariable[name];
                    }
                }
                else
                {
                    // Without the lookup dictionary, the first item with a matching name is
                    // returned.
                    for (int i = 0; i < Count; i++)
                    {
                        if (this[i].Name == name)
                        {
                            result = this[i];
                            break;
                        }
                    }
                }
                return result;
            }
        }
    }
}
